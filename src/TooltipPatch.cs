using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace HammerRepairRadius;

[HarmonyPatch]
internal static class TooltipPatch
{
    // Several GetTooltip overloads exist, so pick the static one whose first two parameters are
    // (ItemData, int) instead of pinning a specific parameter count.
    private static MethodBase TargetMethod() =>
        AccessTools.GetDeclaredMethods(typeof(ItemDrop.ItemData))
            .First(m => m.Name == "GetTooltip" &&
                        m.IsStatic &&
                        m.GetParameters().Length >= 2 &&
                        m.GetParameters()[0].ParameterType == typeof(ItemDrop.ItemData) &&
                        m.GetParameters()[1].ParameterType == typeof(int));

    /// <summary>
    /// Harmony binds the item and qualityLevel arguments by parameter name, so the target overload
    /// must use those names.
    /// </summary>
    private static void Postfix(ItemDrop.ItemData item, int qualityLevel, ref string __result)
    {
        if (!HammerRepairRadiusPlugin.ShowRadiusInTooltip.Value) return;
        if (!HammerRepairRadiusPlugin.Enabled.Value) return;
        if (!HammerRepairRadiusPlugin.IsHammer(item)) return;

        // qualityLevel is the quality being displayed, so this also previews the radius the next
        // upgrade level will give once the workbench screen is open.
        __result += $"\nRepair radius: <color=orange>{HammerRepairRadiusPlugin.GetRadius(qualityLevel):0.#} m</color>";
    }
}
