/*
 * Changes the hammer's item data and recipe so it can be upgraded, and puts the captured originals
 * back when upgrades are turned off. Apply runs from the ObjectDB postfixes and whenever an
 * upgrade setting changes. It keeps the first max quality and resources it saw for each SharedData
 * and Recipe object, so later calls restore those values rather than its own edits.
 * ParseRequirements turns the config string into per-level amounts, which Apply merges into the
 * recipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HammerRepairRadius;

internal static class HammerUpgrades
{
    private const string HammerPrefab = "Hammer";

    private static Recipe cachedRecipe;
    private static Piece.Requirement[] originalResources;
    private static ItemDrop.ItemData.SharedData cachedShared;
    /// <summary>
    /// Holds −1 until the first SharedData is captured.
    /// </summary>
    private static int originalMaxQuality = -1;

    /// <summary>
    /// Raises the hammer's maximum quality and rewrites its recipe resources so it can be upgraded
    /// at the workbench. The original max quality and resources are remembered, and restored when
    /// upgrades are turned off.
    /// </summary>
    internal static void Apply()
    {
        ObjectDB db = ObjectDB.instance;
        if (db == null) return;

        GameObject prefab = db.GetItemPrefab(HammerPrefab);
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        Recipe recipe = db.m_recipes.FirstOrDefault(r => r != null && r.m_item != null && r.m_item.name == HammerPrefab);

        if (drop == null || recipe == null)
        {
            HammerRepairRadiusPlugin.Log.LogWarning("Could not find the Hammer item or recipe; upgrades not applied.");
            return;
        }

        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
        // Originals are captured only when a different SharedData or Recipe object appears, such
        // as after a new ObjectDB. Repeated calls on the same objects keep the first values, not
        // the values Apply wrote itself.
        if (cachedShared != shared)
        {
            cachedShared = shared;
            originalMaxQuality = shared.m_maxQuality;
        }
        if (cachedRecipe != recipe)
        {
            cachedRecipe = recipe;
            originalResources = recipe.m_resources;
        }

        if (!HammerRepairRadiusPlugin.EnableHammerUpgrades.Value)
        {
            shared.m_maxQuality = originalMaxQuality;
            recipe.m_resources = originalResources;
            return;
        }

        // Values below 1 become 1.
        shared.m_maxQuality = Mathf.Max(1, HammerRepairRadiusPlugin.HammerMaxLevel.Value);

        // Per-level amounts from the config, keyed by item prefab name.
        Dictionary<string, int> configured = ParseRequirements(HammerRepairRadiusPlugin.UpgradeRequirements.Value);

        // Copy the original recipe resources, giving the configured per-level amount to those that match,
        // then append any remaining materials from UpgradeRequirements.
        List<Piece.Requirement> requirements = new List<Piece.Requirement>();
        foreach (Piece.Requirement req in originalResources)
        {
            if (req == null) continue;
            // Builds new Requirement objects, so the originals stay unchanged for restoring; the
            // per-level amount is 0 unless the config sets one.
            Piece.Requirement copy = new Piece.Requirement
            {
                m_resItem = req.m_resItem,
                m_amount = req.m_amount,
                m_extraAmountOnlyOneIngredient = req.m_extraAmountOnlyOneIngredient,
                m_upgraderResource = req.m_upgraderResource,
                m_recover = req.m_recover,
                m_amountPerLevel = 0
            };

            string name = req.m_resItem != null ? req.m_resItem.name : null;
            if (name != null && configured.TryGetValue(name, out int perLevel))
            {
                copy.m_amountPerLevel = perLevel;
                // Removed here so the next loop only appends materials that the recipe does not
                // already contain.
                configured.Remove(name);
            }

            requirements.Add(copy);
        }

        // With the default Wood:3,Flint:2 and a recipe that already lists Wood, Wood gets 3 per
        // level, and Flint is appended with a base of 0 and 2 per level.
        foreach (KeyValuePair<string, int> entry in configured)
        {
            GameObject itemPrefab = db.GetItemPrefab(entry.Key);
            ItemDrop itemDrop = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
            if (itemDrop == null)
            {
                HammerRepairRadiusPlugin.Log.LogWarning($"UpgradeRequirements: item prefab '{entry.Key}' not found.");
                continue;
            }

            requirements.Add(new Piece.Requirement
            {
                m_resItem = itemDrop,
                m_amount = 0,
                m_amountPerLevel = entry.Value,
                m_recover = true
            });
        }

        recipe.m_resources = requirements.ToArray();
    }

    private static Dictionary<string, int> ParseRequirements(string value)
    {
        // Item names match case-insensitively, and when a name appears twice the last amount wins.
        Dictionary<string, int> result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        foreach (string section in value.Split(','))
        {
            string[] parts = section.Split(':');
            // Malformed sections, blank names and amounts that fail to parse or are not positive
            // are skipped; for example, "Wood:3, :2,Stone:x" yields only Wood=3.
            if (parts.Length != 2) continue;

            string itemName = parts[0].Trim();
            if (itemName.Length == 0) continue;
            if (!int.TryParse(parts[1].Trim(), out int amount) || amount <= 0) continue;

            result[itemName] = amount;
        }

        return result;
    }
}
