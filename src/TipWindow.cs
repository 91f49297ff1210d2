/*
 * Shows a delayed tooltip in a separate, non-activating, click-through topmost window shared by
 * every anchor. Attach wires an anchor's mouse events: MouseEnter arms a 350 ms timer with a
 * pending display action, and leaving or pressing the anchor cancels it and hides the tip. When
 * the timer fires, Display measures the text, converts the anchor's position to physical pixels,
 * places the tip on the side chosen by dock, clamps it to the monitor's working area and moves it
 * with SetWindowPos.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using InkOverlay.App.Native;
using Color = System.Windows.Media.Color;

namespace InkOverlay.App;

/// <summary>
/// A small tooltip rendered as its own passive window (tool window, never activated),
/// so it paints reliably and appears without waiting for focus.
/// </summary>
public sealed class TipWindow : Window
{
    /// <summary>
    /// Stays null until the first Get call creates the shared window.
    /// </summary>
    public static TipWindow Instance { get; private set; }

    private readonly TextBlock _text;
    private readonly DispatcherTimer _delay;
    /// <summary>
    /// Holds the display action armed by the most recent MouseEnter. HideTip clears it so that a
    /// tick already queued shows nothing.
    /// </summary>
    private Action _pending;

    private TipWindow()
    {
        _text = new TextBlock
        {
            Foreground = new SolidColorBrush(Color.FromRgb(0xF5, 0xF0, 0xE8)),
            FontSize = 12.5,
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI")
        };
        _delay = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };

        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        AllowsTransparency = true;
        Background = System.Windows.Media.Brushes.Transparent;
        Topmost = true;
        ShowInTaskbar = false;
        ShowActivated = false;
        SizeToContent = SizeToContent.WidthAndHeight;
        // Starts far off-screen so the first Show does not flash the tip at a default position
        // before SetWindowPos moves it.
        Left = -20000;
        Top = -20000;
        IsHitTestVisible = false; // never eat clicks meant for the button underneath

        var border = new Border
        {
            Margin = new Thickness(10), // room for the drop shadow
            Padding = new Thickness(10, 5, 10, 6),
            CornerRadius = new CornerRadius(8),
            Child = _text,
            Background = new LinearGradientBrush(
                Color.FromRgb(0x3B, 0x34, 0x58), Color.FromRgb(0x1A, 0x16, 0x25), 90),
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x60, 255, 255, 255)),
            BorderThickness = new Thickness(1),
            Effect = new DropShadowEffect { BlurRadius = 10, ShadowDepth = 3, Opacity = 0.6 },
        };
        Content = border;

        SourceInitialized += (_, _) =>
        {
            var h = new WindowInteropHelper(this).Handle;
            // Keeps the tip out of Alt+Tab, prevents activation, and lets mouse input pass through
            // to the windows beneath.
            WinApi.AddExStyle(h, WinApi.WS_EX_TOOLWINDOW | WinApi.WS_EX_NOACTIVATE | WinApi.WS_EX_TRANSPARENT);
        };

        _delay.Tick += (_, _) =>
        {
            _delay.Stop();
            _pending?.Invoke();
        };
    }

    public static TipWindow Get() => Instance ??= new TipWindow();

    public void Attach(System.Windows.FrameworkElement anchor, Func<string> text, Func<string> dock)
    {
        anchor.MouseEnter += (_, _) =>
        {
            // The text and dock are read when the timer fires, not when the mouse enters.
            // Restarting the timer restarts the 350 ms wait on every re-entry.
            _pending = () => Display(anchor, text(), dock());
            _delay.Stop();
            _delay.Start();
        };
        anchor.MouseLeave += (_, _) => HideTip();
        anchor.PreviewMouseDown += (_, _) => HideTip();
    }

    public void HideTip()
    {
        _delay.Stop();
        _pending = null;
        if (IsVisible) Hide();
    }

    /// <summary>Bring the tip back above other topmost windows.</summary>
    public void Raise()
    {
        var h = new WindowInteropHelper(this).Handle;
        if (h != IntPtr.Zero && IsVisible) WinApi.RaiseTopmost(h);
    }

    /// <summary>Shows the tip beside the anchor, kept on the anchor's monitor.</summary>
    private void Display(System.Windows.FrameworkElement anchor, string text, string dock)
    {
        // The anchor may have been hidden during the delay.
        if (!anchor.IsVisible) return;
        _text.Text = text;
        // The tip is measured before it is shown so that DesiredSize holds the new text's size in
        // DIPs.
        Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));

        // Anchor bounds in physical pixels.
        var a = anchor.PointToScreen(new System.Windows.Point(0, 0));
        // PointToScreen returns device pixels, so the tip's DIP size is scaled by the anchor's DPI
        // to match. At 150% a 100-DIP-wide tip becomes 150 pixels.
        var b = anchor.PointToScreen(new System.Windows.Point(anchor.ActualWidth, anchor.ActualHeight));
        var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(anchor);
        double w = DesiredSize.Width * dpi.DpiScaleX;
        double hgt = DesiredSize.Height * dpi.DpiScaleY;
        double gap = 2 * dpi.DpiScaleX;

        double x, y;
        // The tip goes on the side away from the docked edge. With dock "Right" and a.X 1900, w
        // 120 and gap 2, it opens to the left at x = 1778.
        switch (dock)
        {
            case "Right": x = a.X - w - gap; y = (a.Y + b.Y) / 2 - hgt / 2; break;
            case "Top": x = (a.X + b.X) / 2 - w / 2; y = b.Y + gap; break;
            case "Bottom": x = (a.X + b.X) / 2 - w / 2; y = a.Y - hgt - gap; break;
            default: x = b.X + gap; y = (a.Y + b.Y) / 2 - hgt / 2; break; // Left
        }

        // Keep it on the monitor it's showing on.
        var mon = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)((a.X + b.X) / 2), (int)((a.Y + b.Y) / 2))).WorkingArea;
        x = Math.Max(mon.Left, Math.Min(x, mon.Right - w));
        y = Math.Max(mon.Top, Math.Min(y, mon.Bottom - hgt));

        if (!IsVisible) Show();
        var h = new WindowInteropHelper(this).Handle;
        // SWP_NOSIZE keeps the content-sized window and SWP_NOACTIVATE avoids taking focus.
        // HWND_TOPMOST re-asserts topmost order each time the tip is shown.
        WinApi.SetWindowPos(h, WinApi.HWND_TOPMOST, (int)x, (int)y, 0, 0, WinApi.SWP_NOSIZE | WinApi.SWP_NOACTIVATE);
    }
}
