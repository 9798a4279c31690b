/*
 * Builds a throwaway scene for each test. It writes a .cfg into a fresh config folder and then
 * adds the plug-in, a workbench, a local player in build mode and a hammer. Pieces and ObjectDBs
 * are added on demand, and Dispose tears everything down. Tests run one at a time because
 * Paths.ConfigPath, the plug-in's settings, the plug-in registry, ConfigSync.Instances, the local
 * player and the global keys are static and shared between worlds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using ConditionalConfigSync;
using HammerRepairRadius;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HammerRepairRadius.Tests;

/// <summary>
/// A small base laid out through the stand-ins: the plug-in loaded from a .cfg as the loader does,
/// a workbench and the local player in build mode at the origin, and a hammer.
/// </summary>
internal sealed class World : IDisposable
{
    /// <summary>
    /// Each GameObject made through this world, destroyed in Dispose.
    /// </summary>
    private readonly List<GameObject> objects = new List<GameObject>();
    private HammerRepairRadiusPlugin plugin;

    public readonly Player Player;
    public readonly CraftingStation Workbench;
    public readonly ItemDrop Hammer;

    public World(string cfg = "", bool configSyncInstalled = false)
    {
        // A new folder per world keeps each test's .cfg apart from every other run.
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "hammer-repair-radius-" + Guid.NewGuid());
        Directory.CreateDirectory(Paths.ConfigPath);
        // Written before the plug-in component is added, so the file is in place when the plug-in
        // reads its settings.
        File.WriteAllText(Path.Combine(Paths.ConfigPath, HammerRepairRadiusPlugin.PluginGuid + ".cfg"), cfg);
        if (configSyncInstalled)
            Chainloader.PluginInfos[HammerRepairRadiusPlugin.ConfigSyncGuid] = new PluginInfo();
        plugin = Add<HammerRepairRadiusPlugin>("BepInEx_Manager", 0f);

        Workbench = Add<CraftingStation>("piece_workbench", 0f);
        Workbench.m_name = "$piece_workbench";
        Player = Add<Player>("Player", 0f);
        Player.m_placeMode = true;
        // Static, so it points at this player until another world replaces it.
        Player.m_localPlayer = Player;
        Hammer = Item("Hammer");
        Hammer.m_itemData.m_shared.m_useDurability = true;
    }

    public T Add<T>(string name, float x) where T : Component, new()
    {
        GameObject gameObject = new GameObject(name);
        // Objects lie on the x axis, so the distance between two of them is the difference of
        // their x values.
        gameObject.transform.position = new Vector3(x, 0f, 0f);
        objects.Add(gameObject);
        return gameObject.AddComponent<T>();
    }

    public ItemDrop Item(string name) => Add<ItemDrop>(name, 0f);

    /// <summary>A piece built by the player with the workbench, at that health of 100.</summary>
    public WearNTear Build(float x, float health = 50f)
    {
        Piece piece = Add<Piece>("piece", x);
        piece.m_name = "$piece_woodwall";
        piece.m_craftingStation = Workbench;
        piece.m_creator = 1;
        WearNTear wearNTear = piece.gameObject.AddComponent<WearNTear>();
        // With the default of 50, GetHealthPercentage reads 0.5 until repaired.
        wearNTear.m_healthNow = health;
        return wearNTear;
    }

    public void Swing(int level = 1, WearNTear hovered = null)
    {
        // Passing no piece clears the hover, so the swing has no target.
        Player.m_hoveringPiece = hovered != null ? hovered.GetComponent<Piece>() : null;
        // The level is carried by the item's quality, which sets the repair radius.
        Hammer.m_itemData.m_quality = level;
        Player.Repair(Hammer.m_itemData, null);
    }

    /// <summary>An ObjectDB made the way the game makes it: its data is in place before Awake runs.</summary>
    public ObjectDB CreateObjectDB(bool awake = true)
    {
        GameObject gameObject = new GameObject("_GameMain");
        // Inactive before the component is added, so Awake waits until the object is activated
        // with its items and recipe in place.
        gameObject.SetActive(false);
        objects.Add(gameObject);
        ObjectDB db = gameObject.AddComponent<ObjectDB>();
        // Registered first so GetItemPrefab can resolve the requirements by name.
        db.m_items.AddRange(new[] { Hammer.gameObject, Item("Wood").gameObject, Item("Stone").gameObject, Item("Flint").gameObject });
        Recipe recipe = new Recipe { m_item = Hammer };
        // Wood 3 and Stone 2 are the craft amounts the upgrade tests see as the first number of
        // each entry.
        recipe.m_resources = new[]
        {
            new Piece.Requirement { m_resItem = db.GetItemPrefab("Wood").GetComponent<ItemDrop>(), m_amount = 3 },
            new Piece.Requirement { m_resItem = db.GetItemPrefab("Stone").GetComponent<ItemDrop>(), m_amount = 2 },
        };
        db.m_recipes.Add(recipe);
        // With awake false, Awake never runs, leaving an unmodified source for CopyOtherDB.
        gameObject.SetActive(awake);
        return db;
    }

    public void Unload() => UnityEngine.Object.Destroy(plugin);

    public void Dispose()
    {
        Unload();
        foreach (GameObject gameObject in objects)
            UnityEngine.Object.Destroy(gameObject);
        // Static registries are emptied so the next world starts with no installed plug-ins, sync
        // instances or global keys.
        Chainloader.PluginInfos.Clear();
        ConfigSync.Instances.Clear();
        ZoneSystem.instance.m_globalKeys.Clear();
        // Removes the config folder along with its .cfg.
        Directory.Delete(Paths.ConfigPath, true);
    }
}
