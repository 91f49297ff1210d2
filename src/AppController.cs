using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using InkOverlay.App.Native;
using InkOverlay.Core;
using Color = System.Windows.Media.Color;

namespace InkOverlay.App;

/// <summary>
/// Joins the windows: holds the drawing state, drives the overlay, keeps the toolbar's buttons in
/// step with it, and runs the global shortcuts.
/// </summary>
public sealed class AppController
{
    /// <summary>The pen sizes on the toolbar, an even count for its two columns.</summary>
    public static readonly double[] Sizes = [2, 3, 4, 6, 8, 10, 14, 18, 24, 32];

    public Settings Settings { get; }

    /// <summary>Every action a shortcut can run, in toolbar order.</summary>
    public (string id, string label, Action run)[] Actions { get; }

    private readonly OverlayWindow _overlay = new();
    private readonly ToolbarWindow _toolbar;
    private readonly IntPtr _hotkeyWindow;
    /// <summary>Shortcut ids that Windows accepted; an id is the action's index plus one.</summary>
    private readonly List<int> _registered = [];
    private SettingsWindow? _settingsWindow;
    private Tool _tool = Tool.Pen;
    private bool _draw;
    private Color _color;
    private double _size = 4;

    public AppController(Settings settings)
    {
        Settings = settings;
        _color = (Color)ColorConverter.ConvertFromString(settings.Palette[0]);
        _toolbar = new ToolbarWindow(this);
        Actions =
        [
            ("cursor", "Cursor (click through)", Cursor),
            ("collapse", "Tuck the toolbar away or bring it back", () => _toolbar.ToggleCollapsed()),
            ("pen", "Pen", () => SetTool(Tool.Pen)),
            ("highlighter", "Highlighter", () => SetTool(Tool.Highlighter)),
            ("eraser", "Eraser (whole stroke)", () => SetTool(Tool.EraseStroke)),
            ("rubout", "Rub out (part of a stroke)", () => SetTool(Tool.ErasePoint)),
            ("line", "Line", () => SetTool(Tool.Line)),
            ("box", "Box", () => SetTool(Tool.Rectangle)),
            ("oval", "Oval", () => SetTool(Tool.Ellipse)),
            ("arrow", "Arrow", () => SetTool(Tool.Arrow)),
            ("undo", "Undo", Undo),
            ("redo", "Redo", Redo),
            ("clear", "Clear all ink", Clear),
            ("toggleOverlay", "Hide or show the ink", ToggleOverlay),
        ];
        ShowOverlay();
        _toolbar.Reveal();
        // The toolbar lives until Quit, so its window receives WM_HOTKEY.
        _hotkeyWindow = new WindowInteropHelper(_toolbar).Handle;
        HwndSource.FromHwnd(_hotkeyWindow).AddHook(OnMessage);
        RegisterHotkeys();
        Update();
    }

    public void Cursor()
    {
        _draw = false;
        Update();
    }

    public void SetTool(Tool tool)
    {
        _tool = tool;
        _draw = true;
        Update();
    }

    public void SetColor(Color color)
    {
        _color = color;
        Update();
    }

    public void SetSize(double size)
    {
        _size = size;
        Update();
    }

    public void Undo()
    {
        _overlay.Undo();
        Update();
    }

    public void Redo()
    {
        _overlay.Redo();
        Update();
    }

    public void Clear()
    {
        _overlay.Clear();
        Update();
    }

    /// <summary>Hides the ink or shows it again; the toolbar stays.</summary>
    public void ToggleOverlay()
    {
        if (_overlay.IsVisible) _overlay.Hide();
        else ShowOverlay();
        Update();
    }

    /// <summary>The label with the action's current shortcut, such as "Pen (Ctrl+Shift+P)".</summary>
    public string TipFor(string label, string id) =>
        Settings.Hotkeys.GetValueOrDefault(id) is { Length: > 0 } keys ? $"{label} ({keys})" : label;

    /// <summary>Shows the shortcuts dialog, or raises the open one. While it is open the shortcuts
    /// are off, so that pressing one reaches its box.</summary>
    public void OpenSettings()
    {
        if (_settingsWindow != null)
        {
            _settingsWindow.Raise();
            return;
        }
        UnregisterHotkeys();
        _settingsWindow = new SettingsWindow(this);
        _settingsWindow.Closed += (_, _) =>
        {
            _settingsWindow = null;
            RegisterHotkeys();
        };
        _settingsWindow.Show();
    }

    public void ApplyHotkeys(Dictionary<string, string> map)
    {
        Settings.Hotkeys = map;
        Settings.Save();
    }

    public void Quit()
    {
        UnregisterHotkeys();
        Application.Current.Shutdown();
    }

    /// <summary>The overlay lands above the other topmost windows, so they are raised over it.</summary>
    private void ShowOverlay()
    {
        _overlay.Show();
        _toolbar.Raise();
        TipWindow.Instance?.Raise();
        _settingsWindow?.Raise();
    }

    private void Update()
    {
        _overlay.Apply(_tool, _draw, _color, _size);
        _toolbar.SetState(_tool, _draw, _color, _size, _overlay.IsVisible);
    }

    /// <summary>Registers each shortcut in Settings.Hotkeys. One that doesn't parse, or that
    /// Windows refuses because another app holds it, stays off.</summary>
    private void RegisterHotkeys()
    {
        for (var i = 0; i < Actions.Length; i++)
        {
            if (Hotkey.TryParse(Settings.Hotkeys.GetValueOrDefault(Actions[i].id) ?? "", out var mods, out var vk)
                && WinApi.RegisterHotKey(_hotkeyWindow, i + 1, mods, vk))
                _registered.Add(i + 1);
        }
    }

    private void UnregisterHotkeys()
    {
        foreach (var id in _registered) WinApi.UnregisterHotKey(_hotkeyWindow, id);
        _registered.Clear();
    }

    private IntPtr OnMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WinApi.WM_HOTKEY && _registered.Contains((int)wParam))
        {
            Actions[(int)wParam - 1].run();
            handled = true;
        }
        return IntPtr.Zero;
    }
}
