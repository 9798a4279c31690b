/*
 * Harmony prefix on Player.Repair: when the local player swings a hammer in build mode, it runs
 * AreaRepair.Run and skips the original method; in every other case the original runs.
 */
using HarmonyLib;

namespace HammerRepairRadius;

[HarmonyPatch(typeof(Player), "Repair")]
internal static class PlayerRepairPatch
{
    private static bool Prefix(Player __instance, ItemDrop.ItemData toolItem)
    {
        if (!HammerRepairRadiusPlugin.Enabled.Value) return true;
        if (__instance != Player.m_localPlayer || !__instance.InPlaceMode()) return true;
        if (!HammerRepairRadiusPlugin.IsHammer(toolItem)) return true;

        AreaRepair.Run(__instance, toolItem);
        return false;
    }
}
