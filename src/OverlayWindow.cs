using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using InkOverlay.App.Native;
using Point = System.Windows.Point;

namespace InkOverlay.App;

/// <summary>
/// The ink: a transparent, topmost window over every screen that is never activated. While
/// drawing it takes the mouse everywhere; in cursor mode every click passes through it to the app
/// underneath while the ink stays in view.
/// </summary>
public sealed class OverlayWindow : Window
{
    private readonly InkCanvas _ink = new() { Background = Brushes.Transparent };
    /// <summary>Each step is what one StrokesChanged added and removed.</summary>
    private readonly Stack<(StrokeCollection added, StrokeCollection removed)> _undo = new();
    private readonly Stack<(StrokeCollection added, StrokeCollection removed)> _redo = new();
    /// <summary>Set while the overlay changes the strokes itself (undo, redo, a shape's preview),
    /// so those changes are no step.</summary>
    private bool _quiet;
    private bool _draw;
    private Tool _tool;
    /// <summary>The shape being dragged out, from press to release.</summary>
    private Tool? _shape;
    private Point _start;
    private Stroke? _preview;

    public OverlayWindow()
    {
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        Topmost = true;
        ShowInTaskbar = false;
        ShowActivated = false;
        Left = SystemParameters.VirtualScreenLeft;
        Top = SystemParameters.VirtualScreenTop;
        Width = SystemParameters.VirtualScreenWidth;
        Height = SystemParameters.VirtualScreenHeight;
        Content = _ink;

        // The handle exists only from SourceInitialized on. Cursor mode needs WS_EX_TRANSPARENT.
        SourceInitialized += (_, _) =>
            WinApi.AddExStyle(Handle, WinApi.WS_EX_TOOLWINDOW | WinApi.WS_EX_NOACTIVATE | (_draw ? 0 : WinApi.WS_EX_TRANSPARENT));

        _ink.Strokes.StrokesChanged += (_, e) =>
        {
            if (_quiet) return;
            _undo.Push((e.Added, e.Removed));
            _redo.Clear();
        };

        // Shapes: a press sets one end, a drag shows the shape, the release leaves it as one stroke.
        _ink.PreviewMouseLeftButtonDown += (_, e) =>
        {
            if (!_draw || !ShapeTool.IsShape(_tool)) return;
            _shape = _tool;
            _start = e.GetPosition(_ink);
            _ink.CaptureMouse();
        };
        _ink.PreviewMouseMove += (_, e) =>
        {
            if (_shape is not { } shape) return;
            Quietly(() =>
            {
                if (_preview != null) _ink.Strokes.Remove(_preview);
                _preview = ShapeTool.Build(shape, _start, e.GetPosition(_ink), _ink.DefaultDrawingAttributes);
                _ink.Strokes.Add(_preview);
            });
        };
        _ink.PreviewMouseLeftButtonUp += (_, e) =>
        {
            if (_shape is not { } shape) return;
            _shape = null;
            _ink.ReleaseMouseCapture();
            if (_preview != null) Quietly(() => _ink.Strokes.Remove(_preview));
            _preview = null;
            var end = e.GetPosition(_ink);
            if (end != _start) _ink.Strokes.Add(ShapeTool.Build(shape, _start, end, _ink.DefaultDrawingAttributes));
        };
    }

    private IntPtr Handle => new WindowInteropHelper(this).Handle;

    /// <summary>Draws with the tool, colour and size, or, when not drawing, lets every click
    /// through.</summary>
    public void Apply(Tool tool, bool draw, Color color, double size)
    {
        _tool = tool;
        _draw = draw;
        var attrs = new DrawingAttributes { Color = color, Width = size, Height = size, FitToCurve = true };
        if (tool == Tool.Highlighter)
        {
            attrs.IsHighlighter = true;
            attrs.Width = attrs.Height = size * 3;
        }
        _ink.DefaultDrawingAttributes = attrs;
        _ink.EditingMode = tool switch
        {
            Tool.Pen or Tool.Highlighter => InkCanvasEditingMode.Ink,
            Tool.EraseStroke => InkCanvasEditingMode.EraseByStroke,
            Tool.ErasePoint => InkCanvasEditingMode.EraseByPoint,
            _ => InkCanvasEditingMode.None
        };
        // Alpha 1 is invisible but still takes the mouse.
        _ink.Background = draw ? new SolidColorBrush(Color.FromArgb(1, 0, 0, 0)) : Brushes.Transparent;
        if (Handle == IntPtr.Zero) return;
        if (draw) WinApi.RemoveExStyle(Handle, WinApi.WS_EX_TRANSPARENT);
        else WinApi.AddExStyle(Handle, WinApi.WS_EX_TRANSPARENT);
    }

    public void Undo()
    {
        if (_undo.Count == 0) return;
        var step = _undo.Pop();
        Quietly(() => { _ink.Strokes.Remove(step.added); _ink.Strokes.Add(step.removed); });
        _redo.Push(step);
    }

    public void Redo()
    {
        if (_redo.Count == 0) return;
        var step = _redo.Pop();
        Quietly(() => { _ink.Strokes.Remove(step.removed); _ink.Strokes.Add(step.added); });
        _undo.Push(step);
    }

    /// <summary>Removes all the ink as one step.</summary>
    public void Clear() => _ink.Strokes.Clear();

    private void Quietly(Action change)
    {
        _quiet = true;
        try { change(); }
        finally { _quiet = false; }
    }
}
