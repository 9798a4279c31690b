using HarmonyLib;

namespace HammerRepairRadius;

[HarmonyPatch]
internal static class ObjectDBPatches
{
    // Runs after the game (and any other mod patching ObjectDB) has finished with the item and recipes.
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    [HarmonyPostfix]
    private static void AwakePostfix() => HammerUpgrades.Apply();

    /// <summary>
    /// CopyOtherDB replaces the item and recipe data, so the changes have to be applied again
    /// afterwards.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
    [HarmonyPostfix]
    private static void CopyOtherDBPostfix() => HammerUpgrades.Apply();
}
