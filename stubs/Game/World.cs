// Stand-in for the game's world state and text: global keys, the English localization table, and
// the durability rate of the world's settings.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public enum GlobalKeys
{
    NoBuildCost
}

public class ZoneSystem
{
    public static ZoneSystem instance = new ZoneSystem();

    public HashSet<GlobalKeys> m_globalKeys = new HashSet<GlobalKeys>();

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
}

public class Game
{
    public static float m_durabilityRate = 1f;
}

public class Localization
{
    public static Localization instance = new Localization();

    private readonly Dictionary<string, string> english = new Dictionary<string, string>
    {
        ["msg_repaired"] = "$1 repaired",
        ["msg_doesnotneedrepair"] = "doesn't need repair",
        ["msg_privatezone"] = "This area is protected",
        ["msg_missingstation"] = "Requires a crafting station",
        ["piece_workbench"] = "Workbench",
        ["piece_stonecutter"] = "Stonecutter",
        ["piece_woodwall"] = "Wood wall",
        ["piece_stonewall"] = "Stone wall",
        ["item_hammer"] = "Hammer",
    };

    /// <summary>Replaces each $token by its English text, then $1, $2, ... by the localized words.</summary>
    public string Localize(string text, params string[] words)
    {
        string result = Regex.Replace(text, @"\$([a-z]\w*)", m => english.TryGetValue(m.Groups[1].Value, out string s) ? s : m.Value);
        for (int i = 0; i < words.Length; i++)
            result = result.Replace("$" + (i + 1), Localize(words[i]));
        return result;
    }
}
