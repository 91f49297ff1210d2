using InkOverlay.Core;

namespace InkOverlay.Core.Tests;

public sealed class SettingsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void A_missing_or_corrupt_file_gives_the_defaults()
    {
        var corrupt = Path.Combine(_dir, "corrupt.json");
        File.WriteAllText(corrupt, "{ not json");
        foreach (var path in new[] { Path.Combine(_dir, "missing.json"), corrupt })
        {
            var s = Settings.Load(path);
            Assert.Equal("Left", s.DockSide);
            Assert.Equal(Settings.DefaultHotkeys(), s.Hotkeys);
        }
    }

    [Fact]
    public void Save_then_load_keeps_the_state()
    {
        var path = Path.Combine(_dir, "sub", "settings.json");
        var s = Settings.Load(path);
        s.DockSide = "Float";
        s.Collapsed = true;
        s.FloatLeft = 321.5;
        s.FloatTop = 45;
        s.Hotkeys["pen"] = "";
        s.Hotkeys["line"] = "Alt+F2";
        s.Save();

        var back = Settings.Load(path);
        Assert.Equal(("Float", true, 321.5, 45.0), (back.DockSide, back.Collapsed, back.FloatLeft, back.FloatTop));
        Assert.Equal(s.Hotkeys, back.Hotkeys);
        Assert.Equal("", back.Hotkeys["pen"]);
    }
}
