/*
 * Turns two clicked points into a single ink stroke shaped as a line, rectangle, ellipse or arrow.
 * Each shape's outline is written as consecutive stylus points, so one stroke draws the whole
 * figure.
 */
using System.Windows.Input;
using System.Windows.Ink;
using Point = System.Windows.Point;

namespace InkOverlay.App;

/// <summary>Builds a clean click-to-click shape from two points.</summary>
internal static class ShapeTool
{
    public static bool IsShape(Tool t) => t is Tool.Line or Tool.Rectangle or Tool.Ellipse or Tool.Arrow;

    public static Stroke Build(Tool tool, Point a, Point b, DrawingAttributes attrs)
    {
        var pts = new StylusPointCollection();
        void p(double x, double y) => pts.Add(new StylusPoint(x, y));

        switch (tool)
        {
            case Tool.Line:
                p(a.X, a.Y); p(b.X, b.Y);
                break;
            case Tool.Rectangle:
                // Five points, with the last repeating the first, close the outline. a and b may
                // be any two opposite corners.
                p(a.X, a.Y); p(b.X, a.Y); p(b.X, b.Y); p(a.X, b.Y); p(a.X, a.Y);
                break;
            case Tool.Ellipse:
                var cx = (a.X + b.X) / 2; var cy = (a.Y + b.Y) / 2;
                var rx = Math.Abs(b.X - a.X) / 2; var ry = Math.Abs(b.Y - a.Y) / 2;
                // The loop runs i = 0 to 72 inclusive, giving 73 points spaced 5 degrees apart.
                // The last point equals the first, so the ellipse closes.
                const int steps = 72;
                for (int i = 0; i <= steps; i++)
                {
                    var ang = i * Math.PI * 2 / steps;
                    p(cx + rx * Math.Cos(ang), cy + ry * Math.Sin(ang));
                }
                break;
            case Tool.Arrow:
                var angle = Math.Atan2(b.Y - a.Y, b.X - a.X);
                // The head length grows with pen width but never drops below 14: width 2 gives 14,
                // width 5 gives 20.
                var head = Math.Max(14, attrs.Width * 4);
                p(a.X, a.Y); p(b.X, b.Y);
                p(b.X - head * Math.Cos(angle - 0.45), b.Y - head * Math.Sin(angle - 0.45));
                // Going back to the tip between the two barbs lets one continuous stroke draw both
                // sides of the head. Each barb sits 0.45 radians either side of the shaft,
                // pointing back from b.
                p(b.X, b.Y);
                p(b.X - head * Math.Cos(angle + 0.45), b.Y - head * Math.Sin(angle + 0.45));
                break;
        }

        // The attributes are cloned so the caller's pen is not changed. Curve fitting is turned
        // off to keep corners and arrow barbs sharp.
        var sharp = attrs.Clone();
        sharp.FitToCurve = false;
        return new Stroke(pts, sharp);
    }
}
