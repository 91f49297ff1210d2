namespace InkOverlay.Core;

/// <summary>
/// Names of global shortcuts, such as "Ctrl+Shift+P", built from RegisterHotKey modifier flags
/// (Alt 1, Ctrl 2, Shift 4, Win 8) and a Win32 virtual-key code, and parsed back.
/// </summary>
public static class Hotkey
{
    // The order in which the modifiers are written.
    private static readonly (uint flag, string name)[] Modifiers = [(2, "Ctrl"), (1, "Alt"), (4, "Shift"), (8, "Win")];

    /// <summary>The shortcut's name, or null when the key has no supported name.</summary>
    public static string? Format(uint mods, uint vk)
    {
        var key = KeyName(vk);
        if (key == null) return null;
        return string.Join("+", Modifiers.Where(m => (mods & m.flag) != 0).Select(m => m.name).Append(key));
    }

    /// <summary>Reads a name written by Format back into modifiers and key, ignoring case. Fails on
    /// an unknown part, a second key or no key at all.</summary>
    public static bool TryParse(string name, out uint mods, out uint vk)
    {
        mods = 0;
        vk = 0;
        foreach (var part in name.Split('+'))
        {
            var mod = Modifiers.FirstOrDefault(m => m.name.Equals(part.Trim(), StringComparison.OrdinalIgnoreCase));
            if (mod.name != null) { mods |= mod.flag; continue; }
            if (vk != 0) return false;
            vk = KeyCode(part.Trim());
            if (vk == 0) return false;
        }
        return vk != 0;
    }

    /// <summary>Letters A-Z, digits 0-9, F1-F24 and the four arrows; null for any other key.</summary>
    private static string? KeyName(uint vk) => vk switch
    {
        >= 0x41 and <= 0x5A or >= 0x30 and <= 0x39 => ((char)vk).ToString(),
        >= 0x70 and <= 0x87 => "F" + (vk - 0x6F),
        0x25 => "Left",
        0x26 => "Up",
        0x27 => "Right",
        0x28 => "Down",
        _ => null
    };

    private static uint KeyCode(string name)
    {
        for (uint vk = 1; vk < 256; vk++)
            if (string.Equals(KeyName(vk), name, StringComparison.OrdinalIgnoreCase)) return vk;
        return 0;
    }
}
