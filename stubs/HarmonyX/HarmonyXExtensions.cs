// Stand-in for HarmonyX, the Harmony fork the mod loader ships: its one member the mod calls that
// Lib.Harmony lacks, handed on to Lib.Harmony.
namespace HarmonyLib;

public static class HarmonyXExtensions
{
    /// <summary>Removes every patch this Harmony instance made.</summary>
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
