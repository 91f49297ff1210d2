using InkOverlay.Core;

namespace InkOverlay.Core.Tests;

public class HotkeyTests
{
    [Theory]
    [InlineData(0x6u, 0x50u, "Ctrl+Shift+P")]
    [InlineData(0xFu, 0x31u, "Ctrl+Alt+Shift+Win+1")]
    [InlineData(0x1u, 0x87u, "Alt+F24")]
    [InlineData(0x8u, 0x25u, "Win+Left")]
    public void Format_writes_modifiers_in_order_then_the_key(uint mods, uint vk, string name) =>
        Assert.Equal(name, Hotkey.Format(mods, vk));

    [Fact]
    public void Format_gives_null_for_an_unsupported_key() => Assert.Null(Hotkey.Format(0x2, 0x88)); // past F24

    [Fact]
    public void TryParse_reads_back_what_Format_wrote_ignoring_case()
    {
        Assert.True(Hotkey.TryParse(Hotkey.Format(0xF, 0x75)!, out var mods, out var vk));
        Assert.Equal((0xFu, 0x75u), (mods, vk));
        Assert.True(Hotkey.TryParse("ctrl+SHIFT+down", out mods, out vk));
        Assert.Equal((0x6u, 0x28u), (mods, vk));
    }

    [Theory]
    [InlineData("Ctrl+Shift")]
    [InlineData("Ctrl+Space")]
    [InlineData("Ctrl+P+Q")]
    public void TryParse_fails_on_a_bad_name(string name) => Assert.False(Hotkey.TryParse(name, out _, out _));
}
