namespace InkOverlay.App;

/// <summary>What a press on the overlay does while drawing.</summary>
public enum Tool { Pen, Highlighter, EraseStroke, ErasePoint, Line, Rectangle, Ellipse, Arrow }

/// <summary>Where the toolbar sits: against a screen edge, or floating.</summary>
public enum DockMode { Left, Right, Top, Bottom, Float }
