using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using InkOverlay.App.Native;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Screen = System.Windows.Forms.Screen;

namespace InkOverlay.App;

/// <summary>
/// The floating toolbar: always on top and never takes focus from the app
/// underneath. It collapses into a small handle that can still be dragged.
/// Dropped near an edge it docks there and lets its items reflow into one bar
/// or two columns.
/// </summary>
public sealed class ToolbarWindow : Window
{
    /// <summary>Room the window leaves around the card for its drop shadow. The
    /// bounding math has to account for it: the shadow can clip the screen even
    /// when the card fits inside the work area.</summary>
    private const double Shadow = 18;

    /// <summary>Gap left between a docked card and the screen edge.</summary>
    private const double EdgeGap = 4;

    /// <summary>How close to an edge a drop has to land to dock.</summary>
    private const double SnapDistance = 90;

    private readonly AppController _c;
    private readonly Dictionary<Tool, ToggleButton> _toolButtons = new();
    private readonly List<(Color color, Border ring)> _swatches = [];
    private readonly List<ToggleButton> _sizeButtons = [];
    private readonly Dictionary<DockMode, ToggleButton> _dockButtons = new();
    private readonly ToggleButton _cursorBtn;
    private readonly ToggleButton _collapseBtn;
    private readonly Path _eyePath;
    private readonly StackPanel _stack;
    private readonly List<UniformGrid> _grids = [];
    private readonly List<Border> _seps = [];
    private readonly Border _grip;
    private readonly Border _panel;
    private readonly Border _pill;
    private readonly Ellipse _pillDot;
    private DockMode _dock;
    private bool _collapsed;
    private bool _inkVisible = true;
    private bool _placed;
    /// <summary>Set while a horizontal bar should be centred in the work area;
    /// cleared once the bar has been placed or moved.</summary>
    private bool _center;

    private bool Horizontal => _dock is DockMode.Top or DockMode.Bottom;

    public ToolbarWindow(AppController c)
    {
        _c = c;
        // Parsed case-insensitively. A missing or unreadable value falls back to Left.
        _dock = Enum.TryParse<DockMode>(c.Settings.DockSide, true, out var dock) ? dock : DockMode.Left;
        _collapsed = c.Settings.Collapsed;
        // A saved top or bottom dock starts centred along its edge.
        _center = Horizontal;

        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        Topmost = true;
        ShowInTaskbar = false;
        ShowActivated = false; // never steal focus from the app you're drawing over
        SizeToContent = SizeToContent.WidthAndHeight;
        Left = c.Settings.FloatLeft;
        Top = c.Settings.FloatTop;

        // The handle exists only from SourceInitialized on. WS_EX_TOOLWINDOW keeps the window out
        // of Alt+Tab, and WS_EX_NOACTIVATE keeps clicks on it from activating it.
        SourceInitialized += (_, _) =>
            WinApi.AddExStyle(new WindowInteropHelper(this).Handle,
                WinApi.WS_EX_TOOLWINDOW | WinApi.WS_EX_NOACTIVATE);
        // _placed is set first so that the resize Relayout causes is snapped too.
        Loaded += (_, _) => { _placed = true; Relayout(); Snap(); };
        SizeChanged += (_, _) =>
        {
            // SizeToContent resizes the window whenever the content reflows. Before Loaded there
            // is no handle or work area, so those resizes are ignored. The Snap here still honours
            // _center once before it is cleared, so later size changes don't re-centre the bar.
            if (_placed)
            {
                Snap();
                _center = false;
            }
        };

        _stack = new StackPanel { Margin = new Thickness(8, 6, 8, 8) };
        var modes = Grid2();
        _cursorBtn = IconButton("M6,3 L6,19 L10,15.5 L12.8,21 L15.2,19.9 L12.4,14.6 L18,14.6 Z",
            "Cursor (click through to the app underneath)", "cursor", () => c.Cursor());
        _collapseBtn = IconButton("M10,6 L16,12 L10,18", "Tuck the toolbar away", "collapse", () => SetCollapsed(true), true);
        modes.Children.Add(_cursorBtn);
        modes.Children.Add(_collapseBtn);
        _stack.Children.Add(modes);

        // The drag handle.
        _grip = new Border { CornerRadius = new CornerRadius(2), Background = new SolidColorBrush(Color.FromArgb(0x70, 0xff, 0xff, 0xff)) };
        _stack.Children.Add(_grip);
        Attach(_grip, () => "Drag to move. Drop near an edge to dock, or away from an edge to float.");

        var tools = Grid2();
        (Tool tool, string path, string label, string action)[] toolDefs =
        [
            (Tool.Pen, "M4,20 L5,15 L15.5,4.5 L19.5,8.5 L9,19 Z M13,7 L17,11", "Pen", "pen"),
            (Tool.Highlighter, "M13.5,4 L20,10.5 L11.5,19 L5,12.5 Z M5,12.5 L3.5,18.5 L8,19.5 M10,19.5 H21", "Highlighter", "highlighter"),
            (Tool.EraseStroke, "M3.5,15.5 L12,5.5 L19.5,11.5 L12.5,19.5 H7.5 Z M8,10.5 L15,16.5", "Eraser (whole stroke)", "eraser"),
            (Tool.ErasePoint, "M12,4 A8,8 0 1 1 11.9,4 M8,12 H16", "Rub out (part of a stroke)", "rubout"),
            (Tool.Line, "M5,19 L19,5", "Line", "line"),
            (Tool.Rectangle, "M5,6 H19 V18 H5 Z", "Box", "box"),
            (Tool.Ellipse, "M3,12 A9,6 0 1 0 21,12 A9,6 0 1 0 3,12", "Oval", "oval"),
            (Tool.Arrow, "M5,19 L19,5 M9,5 H19 V15", "Arrow", "arrow"),
        ];
        foreach (var (tool, path, label, action) in toolDefs)
        {
            var btn = IconButton(path, label, action, () => c.SetTool(tool));
            _toolButtons[tool] = btn;
            tools.Children.Add(btn);
        }
        _stack.Children.Add(tools);
        _stack.Children.Add(Separator());

        var colors = Grid2();
        foreach (var hex in c.Settings.Palette)
            colors.Children.Add(Swatch((Color)ColorConverter.ConvertFromString(hex)));
        _stack.Children.Add(colors);
        _stack.Children.Add(Separator());

        var sizes = Grid2();
        foreach (var sz in AppController.Sizes)
        {
            // A size of 10 gives a dot 12 DIPs across. Its Fill is bound to its own inherited
            // Foreground, so it follows the button's text colour the same way the icon strokes do.
            var dot = new Ellipse { Width = 4 + sz * 0.8, Height = 4 + sz * 0.8 };
            dot.SetBinding(Shape.FillProperty, new System.Windows.Data.Binding
            {
                Path = new PropertyPath(TextElement.ForegroundProperty),
                RelativeSource = System.Windows.Data.RelativeSource.Self
            });
            var btn = Button(dot, $"Pen size {sz:0}", null, () => c.SetSize(sz));
            _sizeButtons.Add(btn);
            sizes.Children.Add(btn);
        }
        _stack.Children.Add(sizes);
        _stack.Children.Add(Separator());

        var dockRow = Grid2();
        (DockMode mode, string path, string label)[] dockDefs =
        [
            (DockMode.Left, "M4,5 H20 V19 H4 Z M9,5 V19", "Dock to the left edge"),
            (DockMode.Right, "M4,5 H20 V19 H4 Z M15,5 V19", "Dock to the right edge"),
            (DockMode.Top, "M4,5 H20 V19 H4 Z M4,10 H20", "Dock along the top (one bar)"),
            (DockMode.Bottom, "M4,5 H20 V19 H4 Z M4,14 H20", "Dock along the bottom (one bar)"),
            (DockMode.Float, "M8,9 H20 V20 H8 Z M4,4 H15 V7", "Undock: float anywhere"),
        ];
        foreach (var (mode, path, label) in dockDefs)
        {
            var btn = IconButton(path, label, null, () => SetDock(mode));
            _dockButtons[mode] = btn;
            dockRow.Children.Add(btn);
        }
        _stack.Children.Add(dockRow);
        _stack.Children.Add(Separator());

        var acts = Grid2();
        acts.Children.Add(IconButton("M9,6 L4,11 L9,16 M4,11 H14 A5,5 0 0 1 14,21 H10", "Undo", "undo", c.Undo, true));
        acts.Children.Add(IconButton("M15,6 L20,11 L15,16 M20,11 H10 A5,5 0 0 0 10,21 H14", "Redo", "redo", c.Redo, true));
        acts.Children.Add(IconButton("M4.5,7 H19.5 M9,7 V4 H15 V7 M6.5,7 L7.5,20 H16.5 L17.5,7", "Clear all ink", "clear", c.Clear, true));
        var eye = IconButton("M2,12 C6,5 18,5 22,12 C18,19 6,19 2,12 Z M9,12 A3,3 0 1 0 15,12 A3,3 0 1 0 9,12",
            "Hide or show the ink (the toolbar stays)", "toggleOverlay", c.ToggleOverlay, true);
        // IconButton always makes the Path the button's Content, so the cast holds and SetState can swap
        // the eye's geometry in place.
        _eyePath = (Path)eye.Content;
        acts.Children.Add(eye);
        acts.Children.Add(IconButton("M9,12 A3,3 0 1 0 15,12 A3,3 0 1 0 9,12 M12,3 V6 M12,18 V21 M3,12 H6 M18,12 H21 M5.6,5.6 L7.7,7.7 M16.3,16.3 L18.4,18.4 M18.4,5.6 L16.3,7.7 M7.7,16.3 L5.6,18.4", "Settings: keyboard shortcuts", null, c.OpenSettings, true));
        acts.Children.Add(IconButton("M12,3 V12 M6.5,6.5 A8,8 0 1 0 17.5,6.5", "Quit InkOverlay", null, c.Quit, true));
        _stack.Children.Add(acts);
        // A top-lit card with a hairline edge and a drop shadow.
        _panel = Card(_stack, Shadow);

        // The pill you're left with when it is collapsed: a handle, not a window.
        _pillDot = new Ellipse { Width = 20, Height = 20, Stroke = new SolidColorBrush(Color.FromArgb(0xb0, 0xff, 0xff, 0xff)), StrokeThickness = 1.5 };
        var pillBtn = new ToggleButton { Style = (Style)Application.Current.FindResource("DockButton"), Width = 44, Height = 44, Content = _pillDot };
        Attach(pillBtn, () => "Show the toolbar (drag to move)");
        Point down = default;
        var dragged = false;
        pillBtn.PreviewMouseLeftButtonDown += (_, e) => { down = e.GetPosition(this); dragged = false; };
        pillBtn.PreviewMouseMove += (_, e) =>
        {
            if (e.LeftButton != MouseButtonState.Pressed || dragged) return;
            // The 8 DIP threshold lets a slightly shaky click still count as a click.
            if ((e.GetPosition(this) - down).Length < 8) return;
            // A drag of the collapsed pill is a move, not a click.
            dragged = true;
            TipWindow.Get().HideTip();
            // DragMove throws if the left button is already up. The empty catch lets FinishDrag
            // still settle the window where it is.
            try { DragMove(); } catch { /* mouse up can race us */ }
            FinishDrag();
        };
        pillBtn.Click += (_, _) =>
        {
            // Unchecked on every click so the pill never shows a latched state.
            pillBtn.IsChecked = false;
            if (!dragged) SetCollapsed(false);
            dragged = false;
        };
        _pill = Card(pillBtn, 24);

        // Margin keeps the DropShadowEffect (which bleeds by depth + blur) inside
        // the window, instead of being clipped at each edge's bounding box.
        var root = new Grid { Margin = new Thickness(Shadow) };
        root.Children.Add(_panel);
        root.Children.Add(_pill);
        Content = root;

        // Dragging an empty part of the bar moves it.
        MouseLeftButtonDown += OnDrag;

        ApplyOrientation();
        ApplyCollapsed();
        UpdateDockButtons();
    }

    // --- live app state ------------------------------------------------

    public void SetState(Tool tool, bool draw, Color color, double size, bool inkVisible)
    {
        _cursorBtn.IsChecked = !draw;
        foreach (var (t, b) in _toolButtons) b.IsChecked = draw && t == tool;
        foreach (var (swatchColor, ring) in _swatches)
            ring.BorderBrush = swatchColor == color ? Brushes.White : Brushes.Transparent;
        // Ties go to the earlier size, since only a strictly smaller distance moves nearest.
        var nearest = 0;
        for (var i = 1; i < AppController.Sizes.Length; i++)
            if (Math.Abs(AppController.Sizes[i] - size) < Math.Abs(AppController.Sizes[nearest] - size)) nearest = i;
        for (var i = 0; i < _sizeButtons.Count; i++) _sizeButtons[i].IsChecked = i == nearest;
        _pillDot.Fill = new SolidColorBrush(color);
        _inkVisible = inkVisible;
        _eyePath.Data = Geometry.Parse(inkVisible
            ? "M2,12 C6,5 18,5 22,12 C18,19 6,19 2,12 Z M9,12 A3,3 0 1 0 15,12 A3,3 0 1 0 9,12"
            : "M2,12 C6,5 18,5 22,12 C18,19 6,19 2,12 Z M9,12 A3,3 0 1 0 15,12 A3,3 0 1 0 9,12 M4,4 L20,20");
    }

    public void Raise()
    {
        var h = new WindowInteropHelper(this).Handle;
        // Does nothing before a handle exists or while the window is hidden.
        if (h != IntPtr.Zero && IsVisible) WinApi.RaiseTopmost(h);
    }

    public void ToggleCollapsed() => SetCollapsed(!_collapsed);

    /// <summary>Shows the toolbar, expanding it if it was collapsed, and brings
    /// it to the front.</summary>
    public void Reveal()
    {
        if (!IsVisible) Show();
        if (_collapsed) SetCollapsed(false);
        Raise();
    }

    // --- layout ---------------------------------------------------------

    private void SetCollapsed(bool v)
    {
        _collapsed = v;
        TipWindow.Get().HideTip();
        ApplyCollapsed();
        // UpdateLayout pushes the new size into ActualWidth/ActualHeight before Snap reads them.
        // Before Loaded, only the visibility changes and the state is saved.
        if (_placed) { Relayout(); UpdateLayout(); Snap(); }
        Save();
    }

    private void ApplyCollapsed()
    {
        _panel.Visibility = _collapsed ? Visibility.Collapsed : Visibility.Visible;
        _pill.Visibility = _collapsed ? Visibility.Visible : Visibility.Collapsed;
    }

    private void SetDock(DockMode mode)
    {
        TipWindow.Get().HideTip();
        var was = Horizontal;
        _dock = mode;
        // Centre the bar when it turns from a column into a row.
        _center = Horizontal && !was;
        ApplyOrientation();
        Relayout();
        UpdateLayout();
        Snap();
        UpdateDockButtons();
        Save();
    }

    private void UpdateDockButtons()
    {
        foreach (var (mode, b) in _dockButtons) b.IsChecked = mode == _dock;
    }

    private void Save()
    {
        _c.Settings.DockSide = _dock.ToString();
        _c.Settings.Collapsed = _collapsed;
        // Only a floating position is stored, so docking keeps the last float spot for the next
        // time the bar floats.
        if (_dock == DockMode.Float)
        {
            _c.Settings.FloatLeft = Left;
            _c.Settings.FloatTop = Top;
        }
        _c.Settings.Save();
    }

    private void OnDrag(object _, MouseButtonEventArgs e)
    {
        // Let buttons and swatches handle their own clicks; only an empty
        // area of the chrome starts a drag.
        if (e.OriginalSource is DependencyObject d && IsInteractive(d)) return;
        TipWindow.Get().HideTip();
        // A failed DragMove means the window never moved, so there is nothing to dock.
        try { DragMove(); } catch { return; }
        FinishDrag();
    }

    /// <summary>Settles a window that has just been moved, docking it to the
    /// nearest edge when it was set down close enough.</summary>
    private void FinishDrag()
    {
        var wa = WorkArea();
        if (wa.IsEmpty) return;
        // Distance from the card (not the window) to each of the four edges.
        var dL = (Left + Shadow) - wa.Left;
        var dR = wa.Right - (Left + ActualWidth - Shadow);
        var dT = (Top + Shadow) - wa.Top;
        var dB = wa.Bottom - (Top + ActualHeight - Shadow);
        // Ties resolve in the order Left, Right, Top, Bottom. A card dropped partly off screen has
        // a negative distance, which is the smallest, so it docks to that edge.
        var nearest = Math.Min(Math.Min(dL, dR), Math.Min(dT, dB));
        // Example: a card 50 from the left and 400 from the top docks Left. A card more than 90
        // from every edge floats.
        var mode = nearest > SnapDistance ? DockMode.Float
            : nearest == dL ? DockMode.Left
            : nearest == dR ? DockMode.Right
            : nearest == dT ? DockMode.Top : DockMode.Bottom;
        // Setting the dock to where it already was still runs the full relayout:
        // a drag is how you correct a placement that turned out wrong.
        _dock = mode;
        _center = false;
        ApplyOrientation();
        Relayout();
        UpdateLayout();
        Snap();
        UpdateDockButtons();
        Save();
    }

    private void ApplyOrientation()
    {
        var horizontal = Horizontal;
        _stack.Orientation = horizontal ? Orientation.Horizontal : Orientation.Vertical;
        foreach (var g in _grids)
        {
            // With Columns 0 and Rows 1, UniformGrid gives each item its own column in a single
            // row. With Rows 0 and two columns, it adds as many rows as needed.
            g.Columns = horizontal ? 0 : 2;
            g.Rows = horizontal ? 1 : 0;
        }
        foreach (var s in _seps)
        {
            if (horizontal)
            {
                s.Width = 1;
                s.Height = 30;
                s.Margin = new Thickness(6, 0, 6, 0);
                s.VerticalAlignment = VerticalAlignment.Center;
            }
            else
            {
                // NaN (auto) lets the line stretch across the column.
                s.Width = double.NaN;
                s.Height = 1;
                s.Margin = new Thickness(6);
                s.VerticalAlignment = VerticalAlignment.Stretch;
            }
            // On a horizontal bar each separator is a vertical line, so its fade runs at 90°, top
            // to bottom.
            s.Background = SepBrush(horizontal);
        }
        _grip.Width = horizontal ? 4 : 28;
        _grip.Height = horizontal ? 28 : 4;
        _grip.Margin = horizontal ? new Thickness(2, 0, 8, 0) : new Thickness(0, 2, 0, 6);
        _grip.VerticalAlignment = horizontal ? VerticalAlignment.Center : VerticalAlignment.Stretch;
        _grip.HorizontalAlignment = horizontal ? HorizontalAlignment.Stretch : HorizontalAlignment.Center;

        // Point the collapse chevron towards the edge the bar is docked to.
        var angle = _dock switch { DockMode.Left => 180, DockMode.Top => -90, DockMode.Bottom => 90, _ => 0 };
        if (_collapseBtn.Content is UIElement art)
        {
            art.RenderTransformOrigin = new Point(0.5, 0.5);
            art.RenderTransform = new RotateTransform(angle);
        }
    }

    private void Relayout()
    {
        // Reset before measuring so DesiredSize is the unscaled length. With the old
        // ScaleTransform in place, the measurement would already include it. A collapsed toolbar
        // is left unscaled.
        _panel.LayoutTransform = Transform.Identity;
        if (_collapsed) return;

        var wa = WorkArea();
        if (wa.IsEmpty) return;
        _panel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var desired = Horizontal ? _panel.DesiredSize.Width : _panel.DesiredSize.Height;
        var avail = (Horizontal ? wa.Width : wa.Height) - Shadow * 2 - EdgeGap * 2;
        // Scale is never above 1 and never below 0.5, and Max(desired, 1) avoids dividing by zero.
        // Example: a work area 1040 high gives avail = 1040 - 36 - 8 = 996. A desired height of
        // 1200 then gives s = 0.83.
        var s = Math.Clamp(avail / Math.Max(desired, 1), 0.5, 1);
        if (s < 1) _panel.LayoutTransform = new ScaleTransform(s, s);
    }

    /// <summary>Moves the window so the card sits against the edge it's docked
    /// to, or in plain view of the screen when it's floating.</summary>
    private void Snap()
    {
        var wa = WorkArea();
        if (wa.IsEmpty) return;
        var w = ActualWidth;
        var h = ActualHeight;
        // The window edge sits Shadow outside the work area, so it is the card, not the shadow
        // margin, that lands EdgeGap inside it.
        var dockedL = wa.Left - Shadow + EdgeGap;
        // The Max keeps the clamp range from turning inside out. If the window is wider than the
        // work area, dockedR falls back to dockedL and the clamp below pins the card to the left
        // edge. With a work area of 0..1920 and a width of 300, dockedL = 0 - 18 + 4 = -14, which
        // puts the card at 4. dockedR = 1920 - 300 + 18 - 4 = 1634, which puts the card's right
        // edge at 1916.
        var dockedR = Math.Max(dockedL, wa.Right - w + Shadow - EdgeGap);
        var dockedT = wa.Top - Shadow + EdgeGap;
        var dockedB = Math.Max(dockedT, wa.Bottom - h + Shadow - EdgeGap);

        // Centring runs before the switch, so a top or bottom dock sets only Top while Left stays
        // centred. The clamp below still applies afterwards.
        if (_center)
            Left = (wa.Left + wa.Right) / 2 - w / 2;

        switch (_dock)
        {
            case DockMode.Left: Left = dockedL; break;
            case DockMode.Right: Left = dockedR; break;
            case DockMode.Top: Top = dockedT; break;
            case DockMode.Bottom: Top = dockedB; break;
        }
        // Keep the card inside the work area.
        Left = Math.Min(Math.Max(Left, dockedL), dockedR);
        Top = Math.Min(Math.Max(Top, dockedT), dockedB);
    }

    /// <summary>The working area of this window's screen, in DIPs.</summary>
    private Rect WorkArea()
    {
        var handle = new WindowInteropHelper(this).Handle;
        if (handle == IntPtr.Zero) return Rect.Empty;
        // Screen.FromHandle picks the screen holding the largest part of the window.
        var b = Screen.FromHandle(handle).WorkingArea; // device pixels
        var src = PresentationSource.FromVisual(this);
        // Without a presentation source, device pixels are taken as DIPs. At 150% scaling, a work
        // area 2880 pixels wide becomes 1920 DIPs.
        var k = src?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity; // DIPs per device pixel
        return new Rect(k.Transform(new Point(b.Left, b.Top)), k.Transform(new Point(b.Right, b.Bottom)));
    }

    // --- chrome pieces --------------------------------------------------

    /// <summary>Attaches a themed tooltip, placed by whatever edge the
    /// toolbar is currently docked to.</summary>
    private void Attach(FrameworkElement el, Func<string> text) =>
        TipWindow.Get().Attach(el, text, () => _dock switch
        {
            DockMode.Right => "Right",
            DockMode.Top => "Top",
            DockMode.Bottom => "Bottom",
            _ => "Left"
        });

    private static bool IsInteractive(DependencyObject d)
    {
        while (d is not null)
        {
            // Swatch rings carry the "nodrag" tag, so pressing one doesn't start a window drag.
            if (d is ToggleButton || (d is FrameworkElement fe && Equals(fe.Tag, "nodrag"))) return true;
            // Walks up until it reaches a ToggleButton or a "nodrag" element. The logical parent
            // is used where there is no visual one.
            d = VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d);
        }
        return false;
    }

    /// <summary>A card with a top-lit fill, an etched edge and a drop shadow,
    /// with a glint laid over its top.</summary>
    private Border Card(UIElement child, double radius)
    {
        var card = new Border
        {
            CornerRadius = new CornerRadius(radius),
            Child = child,
            Background = new LinearGradientBrush(
                new GradientStopCollection
                {
                    new(Color.FromRgb(0x3b, 0x34, 0x58), 0),
                    new(Color.FromRgb(0x25, 0x20, 0x38), .5),
                    new(Color.FromRgb(0x15, 0x12, 0x20), 1)
                }, 90),
            BorderBrush = new LinearGradientBrush(
                new GradientStopCollection
                {
                    new(Color.FromArgb(0x90, 0xff, 0xff, 0xff), 0),
                    new(Color.FromArgb(0x18, 0xff, 0xff, 0xff), .5),
                    new(Color.FromArgb(0x50, 0, 0, 0), 1)
                }, 90),
            BorderThickness = new Thickness(1),
            Effect = new DropShadowEffect { BlurRadius = 22, ShadowDepth = 6, Direction = 270, Opacity = .65, Color = Colors.Black }
        };
        // The glint lives in its own layer over the card.
        var glint = new Border
        {
            CornerRadius = new CornerRadius(radius),
            IsHitTestVisible = false,
            Height = 40,
            VerticalAlignment = VerticalAlignment.Top,
            Background = new LinearGradientBrush(
                Color.FromArgb(0x30, 0xff, 0xff, 0xff), Colors.Transparent, 90)
        };
        // The glint is layered over the card in a shared grid. Because it isn't hit-testable,
        // presses reach the card and can start a drag.
        return new Border
        {
            Child = new Grid
            {
                Children =
                {
                    card,
                    glint
                }
            }
        };
    }

    private static Brush SepBrush(bool vertical) => new LinearGradientBrush(
        new GradientStopCollection
        {
            new(Colors.Transparent, 0),
            new(Color.FromArgb(0x55, 0xff, 0xff, 0xff), 0.5),
            new(Colors.Transparent, 1)
        }, vertical ? 90 : 0);

    private Border Separator()
    {
        // ApplyOrientation gives it its size for the current orientation.
        var b = new Border { Height = 1, Margin = new Thickness(6) };
        _seps.Add(b);
        return b;
    }

    /// <summary>An icon grid that reflows between one long bar and two columns.</summary>
    private UniformGrid Grid2()
    {
        var g = new UniformGrid { Columns = 2 };
        _grids.Add(g);
        return g;
    }

    private Border Swatch(Color col)
    {
        var dot = new Ellipse
        {
            Width = 20, Height = 20, Margin = new Thickness(2),
            Fill = new SolidColorBrush(col),
            Stroke = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)), // a darker edge holds white/yellow together
            StrokeThickness = 1,
            Effect = new DropShadowEffect { BlurRadius = 4, ShadowDepth = 1.5, Opacity = .5 }
        };
        var ring = new Border
        {
            Width = 30, Height = 30, CornerRadius = new CornerRadius(15),
            BorderThickness = new Thickness(2), Tag = "nodrag",
            BorderBrush = Brushes.Transparent,
            Background = Brushes.Transparent,
            Cursor = Cursors.Hand, Margin = new Thickness(2),
            Child = dot
        };
        ring.MouseLeftButtonUp += (_, _) => _c.SetColor(col);
        // ToString gives #AARRGGBB, so an opaque #FF00FF00 is shown as #00FF00.
        Attach(ring, () => "Color " + col.ToString().Replace("#FF", "#"));
        _swatches.Add((col, ring));
        return ring;
    }

    private ToggleButton Button(UIElement content, string label, string? actionId, Action a, bool momentary = false)
    {
        var b = new ToggleButton { Style = (Style)Application.Current.FindResource("DockButton"), Content = content };
        // The text is built each time the tip is shown, not once here.
        Attach(b, () => actionId is null ? label : _c.TipFor(label, actionId));
        // Momentary buttons run their action and then uncheck at once, so they never stay latched.
        b.Click += (_, _) => { a(); if (momentary) b.IsChecked = false; };
        return b;
    }

    private ToggleButton IconButton(string pathData, string label, string? actionId, Action a, bool momentary = false)
    {
        var art = new Path
        {
            Data = Geometry.Parse(pathData), StrokeThickness = 1.8,
            Width = 24, Height = 24, Stretch = Stretch.None,
            StrokeLineJoin = PenLineJoin.Round, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round
        };
        art.SetBinding(Shape.StrokeProperty, new System.Windows.Data.Binding
        {
            Path = new PropertyPath(TextElement.ForegroundProperty),
            RelativeSource = System.Windows.Data.RelativeSource.Self
        });
        return Button(art, label, actionId, a, momentary);
    }
}
