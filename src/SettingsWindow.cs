/*
 * Lets the user rebind the global keyboard shortcuts. One row is built per entry of
 * AppController.Actions, and each row's read-only box is keyed by action id in _boxes. Keystrokes
 * are captured in Capture, which checks them for clashes against the other boxes and shows any
 * problem in _msg. Nothing reaches the controller until Save, which sends every box's text to
 * ApplyHotkeys and then closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using InkOverlay.App.Native;
using InkOverlay.Core;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace InkOverlay.App;

public sealed class SettingsWindow : Window
{
    /// <summary>
    /// Supplies the action list, the current hotkeys and the ApplyHotkeys target.
    /// </summary>
    private readonly AppController _c;
    /// <summary>
    /// Maps action id to its shortcut box. This is the only place pending edits live until Save
    /// reads them back.
    /// </summary>
    private readonly Dictionary<string, TextBox> _boxes = new();
    /// <summary>
    /// Single red status line shared by all rows for validation messages. Clearing it or rebinding
    /// a key empties it.
    /// </summary>
    private readonly TextBlock _msg = new()
    {
        Foreground = new SolidColorBrush(Color.FromRgb(0xF8, 0x71, 0x71)),
        Margin = new Thickness(0, 6, 0, 0),
        TextWrapping = TextWrapping.Wrap
    };

    public SettingsWindow(AppController c)
    {
        _c = c;
        Title = "InkOverlay shortcuts";
        Width = 430;
        SizeToContent = SizeToContent.Height;
        MaxHeight = 760;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Topmost = true;
        ResizeMode = ResizeMode.NoResize;
        Background = new SolidColorBrush(Color.FromRgb(0x1A, 0x16, 0x25));
        Foreground = new SolidColorBrush(Color.FromRgb(0xF5, 0xF0, 0xE8));
        try { Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/InkOverlay.ico")); } catch { }

        var panel = new StackPanel();
        // Rows follow the order of c.Actions, and the third tuple element is not used here.
        foreach (var (id, label, _) in c.Actions) panel.Children.Add(MakeRow(id, label));

        var buttons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
        var reset = new Button { Content = "Reset to defaults", Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(0, 0, 8, 0) };
        // Only refills the boxes with the defaults, and an id with no default gets an empty box.
        // Nothing is applied until Save is pressed.
        reset.Click += (_, _) =>
        {
            var defs = Settings.DefaultHotkeys();
            foreach (var (id, box) in _boxes) box.Text = defs.GetValueOrDefault(id) ?? "";
            _msg.Text = "";
        };
        var save = new Button { Content = "Save", Padding = new Thickness(18, 4, 18, 4), Margin = new Thickness(0, 0, 8, 0), IsDefault = true };
        save.Click += (_, _) => Save();
        var cancel = new Button { Content = "Cancel", Padding = new Thickness(14, 4, 14, 4), IsCancel = true };
        buttons.Children.Add(reset);
        buttons.Children.Add(save);
        buttons.Children.Add(cancel);

        var scroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 560, Content = panel };

        var root = new StackPanel { Margin = new Thickness(16) };
        root.Children.Add(new TextBlock { Text = "Keyboard shortcuts", FontSize = 18, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 2) });
        root.Children.Add(new TextBlock { Text = "They work from any app, even while the toolbar is tucked away.", Opacity = 0.7, Margin = new Thickness(0, 0, 0, 8), TextWrapping = TextWrapping.Wrap });
        root.Children.Add(scroll);
        root.Children.Add(_msg);
        root.Children.Add(buttons);
        Content = root;
    }

    /// <summary>Bring the window back above other topmost windows.</summary>
    public void Raise()
    {
        // The handle is zero before the window has first been shown, so the call is skipped until
        // a native window exists.
        var h = new WindowInteropHelper(this).Handle;
        if (h != IntPtr.Zero && IsVisible) WinApi.RaiseTopmost(h);
    }

    /// <summary>
    /// Lays out a label (star column), a fixed 170-pixel shortcut box and an auto-width clear
    /// button, and registers the box in _boxes under id.
    /// </summary>
    private UIElement MakeRow(string id, string label)
    {
        var row = new Grid { Margin = new Thickness(0, 2, 0, 2) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(170) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        row.Children.Add(new TextBlock { Text = label, VerticalAlignment = System.Windows.VerticalAlignment.Center });

        // Read-only so keystrokes never insert characters. Input arrives only through
        // PreviewKeyDown, and the transparent caret hides the editing cue.
        var box = new TextBox
        {
            Text = _c.Settings.Hotkeys.GetValueOrDefault(id) ?? "",
            IsReadOnly = true, // typed into below, not editable as text
            Padding = new Thickness(6, 3, 6, 3),
            Cursor = System.Windows.Input.Cursors.Arrow,
            Background = new SolidColorBrush(Color.FromRgb(0x25, 0x20, 0x38)),
            Foreground = Foreground,
            CaretBrush = Brushes.Transparent,
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x55, 255, 255, 255)),
            ToolTip = "Click, then press the shortcut. Backspace clears."
        };
        box.PreviewKeyDown += (_, e) => Capture(id, box, e);
        Grid.SetColumn(box, 1);
        row.Children.Add(box);

        var clear = new Button { Content = "x", Width = 24, Margin = new Thickness(4, 0, 0, 0), ToolTip = "Clear" };
        clear.Click += (_, _) => box.Text = "";
        Grid.SetColumn(clear, 2);
        row.Children.Add(clear);

        _boxes[id] = box;
        return row;
    }

    /// <summary>
    /// Handled is set first so that no key reaches the TextBox or triggers default navigation. Lone
    /// modifier presses return silently, which lets the user hold Ctrl or Alt before pressing the
    /// real key.
    /// </summary>
    private void Capture(string id, TextBox box, System.Windows.Input.KeyEventArgs e)
    {
        e.Handled = true;
        // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        if (key is Key.None or Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin)
            return;

        var mods = Keyboard.Modifiers;
        if ((key is Key.Back or Key.Delete) && mods == ModifierKeys.None)
        {
            box.Text = "";
            _msg.Text = "";
            return;
        }
        // Because every key is marked handled, plain Tab would otherwise be recorded instead of
        // moving focus, so focus is moved by hand.
        if (key == Key.Tab && mods == ModifierKeys.None)
        {
            box.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            return;
        }

        // Builds a Win32 hotkey modifier mask: Alt=1, Control=2, Shift=4, Win=8, so Ctrl+Shift
        // gives 6.
        uint m = 0;
        if (mods.HasFlag(ModifierKeys.Control)) m |= 0x0002;
        if (mods.HasFlag(ModifierKeys.Alt)) m |= 0x0001;
        if (mods.HasFlag(ModifierKeys.Shift)) m |= 0x0004;
        if (mods.HasFlag(ModifierKeys.Windows)) m |= 0x0008;
        if (m == 0)
        {
            _msg.Text = "Use at least one of Ctrl, Alt, Shift or Win so it doesn't fire while you type.";
            return;
        }

        uint vk = (uint)KeyInterop.VirtualKeyFromKey(key);
        var name = Hotkey.Format(m, vk);
        // A null result means Hotkey.Format rejected this key, and the box keeps its previous
        // text.
        if (name == null) { _msg.Text = "That key isn't supported. Try a letter, number, F-key or arrow."; return; }

        // Compares the new name case-insensitively with every other box's current text, pending
        // edits included. If "Ctrl+Z" already sits in another row, the new binding is refused.
        var clash = _boxes.FirstOrDefault(kv => kv.Key != id && string.Equals(kv.Value.Text, name, StringComparison.OrdinalIgnoreCase));
        if (clash.Key != null)
        {
            var other = _c.Actions.First(a => a.id == clash.Key).label;
            _msg.Text = $"{name} is already used by \"{other}\". Change or clear that one first.";
            return;
        }
        _msg.Text = "";
        box.Text = name;
    }

    private void Save()
    {
        // Sends each id's trimmed text, including empty strings for cleared rows, and closes
        // whatever ApplyHotkeys does with them.
        _c.ApplyHotkeys(_boxes.ToDictionary(kv => kv.Key, kv => kv.Value.Text.Trim()));
        Close();
    }
}
