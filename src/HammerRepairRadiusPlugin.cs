/*
 * Plugin entry point that binds every setting, registers the settings with ConditionalConfigSync
 * when that plugin is present, and applies the Harmony patches. Gameplay and upgrade settings are
 * bound as server-controlled and effect and debug settings as client-controlled; without the sync
 * plugin both kinds are plain local settings. Changing any of the three upgrade settings reruns
 * HammerUpgrades.Apply, so the item data follows the new values. IsHammer and GetRadius are shared
 * helpers, and ConfigSyncBridge holds the direct references to the sync library's types.
 */
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace HammerRepairRadius;

/// <summary>
/// Decides where AreaRepair centres its circle; HoveredPieceOrPlayer is the default mode.
/// </summary>
public enum RepairCenter
{
    HoveredPieceOrPlayer,
    HoveredPiece,
    Player
}

/// <summary>
/// PerSwing charges once after a swing that repaired something; PerPiece charges after each
/// repaired piece and stops at the first one the player cannot afford.
/// </summary>
public enum CostMode
{
    PerSwing,
    PerPiece
}

/// <summary>
/// The soft dependency lets the plugin load without ConfigSync, and when ConfigSync is present it
/// loads first.
/// </summary>
[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInDependency(ConfigSyncGuid, BepInDependency.DependencyFlags.SoftDependency)]
public class HammerRepairRadiusPlugin : BaseUnityPlugin
{
    public const string PluginGuid = "com.drabevex.hammerrepairradius";
    public const string PluginName = "Hammer Repair Radius";
    public const string PluginVersion = "1.0.1";

    /// <summary>
    /// Prefab name that IsHammer compares against the item's drop prefab.
    /// </summary>
    internal const string HammerPrefab = "Hammer";
    internal const string ConfigSyncGuid = "_shudnal.ConditionalConfigSync";

    /// <summary>
    /// Set in Awake before any binding; both Bind helpers and the lock entry depend on it.
    /// </summary>
    internal static bool ConfigSyncInstalled;
    private static ConfigEntry<bool> lockConfigurationSetting;

    internal static ManualLogSource Log;

    // Repair behaviour
    internal static ConfigEntry<bool> Enabled;
    internal static ConfigEntry<float> BaseRadius;
    internal static ConfigEntry<float> RadiusPerLevel;
    internal static ConfigEntry<float> MaxRadius;
    internal static ConfigEntry<RepairCenter> Center;
    internal static ConfigEntry<bool> RequireCraftingStation;
    internal static ConfigEntry<bool> RespectWards;
    internal static ConfigEntry<bool> OnlyPlayerBuiltPieces;
    internal static ConfigEntry<bool> RespectRepairEnemyStructures;
    internal static ConfigEntry<CostMode> Costs;

    // Hammer item tweaks
    internal static ConfigEntry<bool> EnableHammerUpgrades;
    internal static ConfigEntry<int> HammerMaxLevel;
    internal static ConfigEntry<string> UpgradeRequirements;

    internal static ConfigEntry<int> MaxEffectsPerSwing;
    internal static ConfigEntry<bool> ShowRadiusInTooltip;
    internal static ConfigEntry<bool> LogRepairs;

    private static Harmony harmony;

    private void Awake()
    {
        Log = Logger;

        // This check must run before any Bind call, because both Bind helpers read
        // ConfigSyncInstalled.
        ConfigSyncInstalled = Chainloader.PluginInfos.ContainsKey(ConfigSyncGuid);
        if (ConfigSyncInstalled)
        {
            // The lock entry exists only when the sync plugin is installed, and it is registered
            // before any other entry.
            lockConfigurationSetting = Config.Bind("General", "Lock Configuration", true,
                "If on, the configuration is locked and can be changed by server admins only.");
            InitConfigSync(lockConfigurationSetting);
        }
        else
        {
            Log.LogInfo("ConditionalConfigSync not found; using local config only (no server sync).");
        }

        // Gameplay rules live in the server.
        Enabled = BindServerControlled("General", nameof(Enabled), true,
            "Turn area repair on or off. When off, the hammer repairs one piece like vanilla.");
        BaseRadius = BindServerControlled("Radius", nameof(BaseRadius), 5f,
            "Base repair radius in meters. Radius = BaseRadius + RadiusPerLevel x tool level. " +
            "With the defaults, a level 1 hammer repairs within 6 m and a level 4 hammer within 9 m. " +
            "Set BaseRadius to 4 if you want a level 1 hammer to be exactly 5 m.");
        RadiusPerLevel = BindServerControlled("Radius", nameof(RadiusPerLevel), 1f,
            "Extra meters of radius for every level (quality) of the hammer.");
        // GetRadius applies the cap only when this value is above 0, so 0 or a negative value
        // means no cap.
        MaxRadius = BindServerControlled("Radius", nameof(MaxRadius), 0f,
            "Upper limit on the radius in meters. 0 = no limit.");
        Center = BindServerControlled("Radius", "RepairCenter", RepairCenter.HoveredPieceOrPlayer,
            "Where the repair circle is centred. HoveredPieceOrPlayer = the piece you aim at, or yourself if you aim at nothing. " +
            "HoveredPiece = only works when aiming at a piece (like vanilla). Player = always centred on you.");
        RequireCraftingStation = BindServerControlled("Rules", nameof(RequireCraftingStation), true,
            "Vanilla rule: a piece only gets repaired if the crafting station it was built with is in range of you.");
        RespectWards = BindServerControlled("Rules", nameof(RespectWards), true,
            "Skip pieces inside wards you do not have access to.");
        OnlyPlayerBuiltPieces = BindServerControlled("Rules", nameof(OnlyPlayerBuiltPieces), false,
            "Only repair pieces that a player built (skips dungeon and enemy structures).");
        RespectRepairEnemyStructures = BindServerControlled("Rules", "RespectRepairEnemyStructuresStations", true,
            "If the Repair Enemy Structures mod is installed, honour its per-structure station requirements during area repair.");
        Costs = BindServerControlled("Costs", "CostMode", CostMode.PerSwing,
            "PerSwing = stamina and durability are paid once per swing, like a single vanilla repair. " +
            "PerPiece = paid for every piece repaired (stops when you run out).");

        // Hammer progression (affects the item assets, so server-controlled too)
        EnableHammerUpgrades = BindServerControlled("Upgrades", nameof(EnableHammerUpgrades), true,
            "Vanilla hammers cannot be upgraded, so they stay at level 1. Turn this on to allow upgrading the hammer at the workbench so the radius can grow.");
        // BepInEx enforces the 1–10 range on this entry.
        HammerMaxLevel = BindServerControlled("Upgrades", nameof(HammerMaxLevel), 4,
            new ConfigDescription("Highest level the hammer can be upgraded to. Each level needs a higher workbench level.",
                new AcceptableValueRange<int>(1, 10)));
        // Parsed by HammerUpgrades.ParseRequirements; malformed pairs are skipped there.
        UpgradeRequirements = BindServerControlled("Upgrades", nameof(UpgradeRequirements), "Wood:3,Flint:2",
            "Materials needed per upgrade level, as ItemPrefab:amount pairs separated by commas. The amount is multiplied by (level - 1), so going to level 3 costs twice as much as level 2.");

        // Visual/logging things stay local so everyone can prefer their own experience.
        MaxEffectsPerSwing = BindClientControlled("Effects", nameof(MaxEffectsPerSwing), 10,
            "Most repair sound/particle effects played per swing, so big repairs do not get loud. 0 = none.");
        ShowRadiusInTooltip = BindClientControlled("Effects", nameof(ShowRadiusInTooltip), true,
            "Show the repair radius in the hammer tooltip (also shows the next level's radius in the upgrade screen).");
        LogRepairs = BindClientControlled("Debug", nameof(LogRepairs), false,
            "Log a line every time an area repair runs.");

        // Re-apply the item changes whenever an admin pushes new server config.
        EnableHammerUpgrades.SettingChanged += (_, __) => HammerUpgrades.Apply();
        HammerMaxLevel.SettingChanged += (_, __) => HammerUpgrades.Apply();
        UpgradeRequirements.SettingChanged += (_, __) => HammerUpgrades.Apply();

        // PatchAll applies the [HarmonyPatch] classes in this assembly, such as the repair,
        // tooltip and ObjectDB patches.
        harmony = new Harmony(PluginGuid);
        harmony.PatchAll();
    }

    /// <summary>
    /// Overload that wraps a plain description string in a ConfigDescription.
    /// </summary>
    private ConfigEntry<T> BindServerControlled<T>(string section, string key, T defaultValue, string description)
        => BindServerControlled(section, key, defaultValue, new ConfigDescription(description));

    private ConfigEntry<T> BindServerControlled<T>(string section, string key, T defaultValue, ConfigDescription description)
    {
        // The entry is always bound locally; when the sync plugin is present it is also registered
        // as server-controlled.
        ConfigEntry<T> entry = Config.Bind(section, key, defaultValue, description);
        if (ConfigSyncInstalled)
            RegisterSynced(entry, serverControlled: true);
        return entry;
    }

    private ConfigEntry<T> BindClientControlled<T>(string section, string key, T defaultValue, string description)
    {
        // Same as the server-controlled binding, but registered as client-controlled, so each
        // player keeps their own value.
        ConfigEntry<T> entry = Config.Bind(section, key, defaultValue, description);
        if (ConfigSyncInstalled)
            RegisterSynced(entry, serverControlled: false);
        return entry;
    }

    /// <summary>
    /// The ConditionalConfigSync API types live in its own assembly, which is only loaded
    /// when that plugin is actually installed. Putting these calls in a separate class keeps
    /// that reference out of the method metadata, otherwise loading this plugin without
    /// ConfigSync would try to JIT the reference and throw FileNotFoundException.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void InitConfigSync(ConfigEntry<bool> lockEntry)
    {
        ConfigSyncBridge.Init(lockEntry);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void RegisterSynced<T>(ConfigEntry<T> entry, bool serverControlled)
    {
        ConfigSyncBridge.Add(entry, serverControlled);
    }

    private void OnDestroy()
    {
        // Removes only the patches made under this plugin's Harmony id, leaving other mods'
        // patches in place.
        harmony?.UnpatchSelf();
        harmony = null;
    }

    internal static bool IsHammer(ItemDrop.ItemData item)
    {
        if (item == null) return false;
        // When the item has a drop prefab, the prefab name alone decides.
        if (item.m_dropPrefab != null) return item.m_dropPrefab.name == HammerPrefab;
        // Fallback: compare the shared data with the real prefab.
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(HammerPrefab) : null;
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        // Otherwise the item counts as a hammer only if it uses the same SharedData object as the
        // registered Hammer prefab; the method returns false while ObjectDB is not ready.
        return drop != null && drop.m_itemData.m_shared == item.m_shared;
    }

    internal static float GetRadius(int quality)
    {
        // A quality below 1 counts as 1. With defaults 5 and 1, quality 0 gives 6 m; with
        // MaxRadius set to 7, a quality 4 hammer gets 7 m instead of 9 m.
        float radius = BaseRadius.Value + RadiusPerLevel.Value * Mathf.Max(1, quality);
        if (MaxRadius.Value > 0f)
            radius = Mathf.Min(radius, MaxRadius.Value);
        // The final clamp keeps negative settings from producing a negative radius: a base of −10
        // at quality 2 gives 0.
        return Mathf.Max(0f, radius);
    }
}

internal static class ConfigSyncBridge
{
    /// <summary>
    /// Set by Init; Add needs Init to have run first, which Awake ensures by initialising sync
    /// before any binding.
    /// </summary>
    private static ConditionalConfigSync.ConfigSync configSync;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Init(ConfigEntry<bool> lockEntry)
    {
        configSync = new ConditionalConfigSync.ConfigSync(HammerRepairRadiusPlugin.PluginGuid)
        {
            DisplayName = HammerRepairRadiusPlugin.PluginName,
            CurrentVersion = HammerRepairRadiusPlugin.PluginVersion,
            MinimumRequiredVersion = HammerRepairRadiusPlugin.PluginVersion,
            // Vanilla clients can still connect; only ConfigSync-aware mods get checked.
            ModRequired = false,
            ModRequirementMode = ConditionalConfigSync.ModRequirementMode.CheckIfPresent,
        };

        // Registers the Lock Configuration entry as the lock for this plugin's server-controlled
        // entries.
        configSync.AddLockingConfigEntry(lockEntry);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Add<T>(ConfigEntry<T> entry, bool serverControlled)
    {
        // Maps the boolean to the sync mode: true is server-controlled, false is
        // client-controlled.
        configSync.AddConfigEntry(entry, serverControlled
            ? ConditionalConfigSync.ConfigSyncMode.ServerControlled
            : ConditionalConfigSync.ConfigSyncMode.ClientControlled);
    }
}
