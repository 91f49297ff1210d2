using System.Text.Json;

namespace InkOverlay.Core;

/// <summary>
/// The saved state, kept as JSON in the user's application-data folder
/// (InkOverlay/settings.json). A missing or unreadable file gives the defaults.
/// </summary>
public sealed class Settings
{
    public static string DefaultPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "InkOverlay", "settings.json");

    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    /// <summary>Where Save writes: the file the settings were loaded from.</summary>
    private string _path = DefaultPath;

    /// <summary>A DockMode name: Left, Right, Top, Bottom or Float.</summary>
    public string DockSide { get; set; } = "Left";
    public bool Collapsed { get; set; }
    public double FloatLeft { get; set; } = 120;
    public double FloatTop { get; set; } = 120;

    /// <summary>The toolbar's colours, an even count for its two columns.</summary>
    public List<string> Palette { get; set; } =
        ["#EF4444", "#F59E0B", "#FACC15", "#22C55E", "#3B82F6", "#A855F7", "#FFFFFF", "#111827"];

    /// <summary>Action id to shortcut name, "" for none.</summary>
    public Dictionary<string, string> Hotkeys { get; set; } = DefaultHotkeys();

    /// <summary>The shortcuts a new install starts with. Actions left out have none.</summary>
    public static Dictionary<string, string> DefaultHotkeys() => new()
    {
        ["cursor"] = "Ctrl+Shift+M",
        ["collapse"] = "Ctrl+Shift+T",
        ["pen"] = "Ctrl+Shift+P",
        ["highlighter"] = "Ctrl+Shift+H",
        ["eraser"] = "Ctrl+Shift+E",
        ["undo"] = "Ctrl+Shift+U",
        ["clear"] = "Ctrl+Shift+K",
        ["toggleOverlay"] = "Ctrl+Shift+I",
    };

    public static Settings Load(string? path = null)
    {
        path ??= DefaultPath;
        Settings s;
        try { s = JsonSerializer.Deserialize<Settings>(File.ReadAllText(path)) ?? new(); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { s = new(); }
        s._path = path;
        return s;
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(this, Json));
    }
}
