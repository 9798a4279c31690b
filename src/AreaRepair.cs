/*
 * Replaces a single hammer repair with an area repair. Run picks a centre according to the
 * configured mode and gathers pieces within a radius based on the tool's quality. It sorts them
 * nearest first and repairs each damaged piece that passes the station, ward and player-built
 * filters. GetMissingStation decides the station filter, and CanAfford and PayCosts handle
 * stamina, eitr and durability, either once per swing or per repaired piece. Afterwards it plays
 * the attack animation and shows one message, chosen in this order: repaired count, missing
 * station, ward, hovered piece already intact, or nothing found.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace HammerRepairRadius;

internal static class AreaRepair
{
    /// <summary>
    /// Reflection accessor for the Character field m_zanim, read after a successful swing to
    /// trigger the tool's attack animation.
    /// </summary>
    private static readonly AccessTools.FieldRef<Character, ZSyncAnimation> ZanimRef =
        AccessTools.FieldRefAccess<Character, ZSyncAnimation>("m_zanim");

    /// <summary>
    /// Reads Player.m_noPlacementCost; when it is true, GetMissingStation waives the
    /// crafting-station requirement.
    /// </summary>
    private static readonly AccessTools.FieldRef<Player, bool> NoPlacementCostRef =
        AccessTools.FieldRefAccess<Player, bool>("m_noPlacementCost");

    /// <summary>
    /// Delegate bound once to Player.GetBuildStamina, so each swing reads the stamina cost without
    /// a reflective lookup.
    /// </summary>
    private static readonly Func<Player, float> GetBuildStamina =
        AccessTools.MethodDelegate<Func<Player, float>>(AccessTools.Method(typeof(Player), "GetBuildStamina"));

    /// <summary>
    /// Shared scratch list reused across swings; Run clears it before filling and again after the
    /// loop, so no pieces stay referenced between calls.
    /// </summary>
    private static readonly List<Piece> piecesBuffer = new List<Piece>();

    internal static void Run(Player player, ItemDrop.ItemData tool)
    {
        // --- find the centre -------------------------------------------------------------
        Vector3 center;
        Piece hovered = player.GetHoveringPiece();
        // HoveredPiece aborts without a target, Player ignores the hover, and the default case
        // (HoveredPieceOrPlayer) falls back to the player's position when nothing is hovered.
        switch (HammerRepairRadiusPlugin.Center.Value)
        {
            case RepairCenter.HoveredPiece:
                if (hovered == null) return; // vanilla requires aiming at a piece
                center = hovered.transform.position;
                break;
            case RepairCenter.Player:
                center = player.transform.position;
                break;
            default:
                center = hovered != null ? hovered.transform.position : player.transform.position;
                break;
        }

        // With the default settings the radius is 5 + 1 × quality, so a quality 3 hammer covers 8
        // m.
        float radius = HammerRepairRadiusPlugin.GetRadius(tool.m_quality);

        // --- collect ---------------------------------------------------------------------
        piecesBuffer.Clear();
        Piece.GetAllPiecesInRadius(center, radius, piecesBuffer);
        // Repair the closest pieces first, so a per-piece cost limit is spent on the nearest ones.
        piecesBuffer.Sort((a, b) =>
            (a.transform.position - center).sqrMagnitude.CompareTo((b.transform.position - center).sqrMagnitude));

        bool perPiece = HammerRepairRadiusPlugin.Costs.Value == CostMode.PerPiece;
        // Stamina is read once before the loop, so PerPiece mode charges the same amount for every
        // piece.
        float buildStamina = GetBuildStamina(player);
        // Caps only the place effects, not the repairs: with a value of 10 and 25 repaired pieces,
        // only the 10 nearest play an effect.
        int maxEffects = HammerRepairRadiusPlugin.MaxEffectsPerSwing.Value;

        int repaired = 0;
        int blockedByStation = 0;
        int blockedByWard = 0;
        string missingStation = null;
        Piece repairedSample = null;

        foreach (Piece piece in piecesBuffer)
        {
            if (piece == null) continue;
            WearNTear wnt = piece.GetComponent<WearNTear>();
            // Pieces without WearNTear and pieces already at full health are skipped without
            // counting as blocked or repaired.
            if (wnt == null || wnt.GetHealthPercentage() >= 1f) continue;
            if (HammerRepairRadiusPlugin.OnlyPlayerBuiltPieces.Value && !piece.IsPlacedByPlayer()) continue;

            string stationNeeded = GetMissingStation(player, piece);
            if (stationNeeded != null)
            {
                blockedByStation++;
                // Only the first missing station name is kept for the message; later ones are only
                // counted.
                missingStation ??= stationNeeded;
                continue;
            }

            // Access is checked at the piece's own position with zero radius and no flash; the
            // flash happens once for the whole circle afterwards if nothing was repaired.
            if (HammerRepairRadiusPlugin.RespectWards.Value &&
                !PrivateArea.CheckAccess(piece.transform.position, 0f, false, false))
            {
                blockedByWard++;
                continue;
            }

            // In PerPiece mode the loop stops at the first piece the player cannot pay for;
            // because the list is sorted nearest first, the farther pieces are left unrepaired.
            if (perPiece && !CanAfford(player, tool, buildStamina))
                break;

            // Costs and the repaired count only follow a Repair call that returns true, so a
            // failed repair costs nothing.
            if (wnt.Repair())
            {
                repaired++;
                repairedSample = piece;

                if (repaired <= maxEffects)
                    piece.m_placeEffect.Create(piece.transform.position, piece.transform.rotation,
                        null, 1f, -1, player.GetZDOID());

                if (perPiece)
                    PayCosts(player, tool, buildStamina);
            }
        }

        piecesBuffer.Clear();

        // --- feedback --------------------------------------------------------------------
        if (repaired > 0)
        {
            player.FaceLookDirection();

            ZSyncAnimation zanim = ZanimRef(player);
            if (zanim != null)
                zanim.SetTrigger(tool.m_shared.m_attack.m_attackAnimation);

            // PerSwing mode pays once here and only when at least one piece was repaired, so a
            // swing that repairs nothing is free.
            if (!perPiece)
                PayCosts(player, tool, buildStamina);

            // repairedSample is the last piece repaired, which is the only one when the count is
            // 1; it supplies the name for the single-piece message.
            string message = repaired == 1
                ? Localization.instance.Localize("$msg_repaired", repairedSample.m_name)
                : $"Repaired {repaired} pieces";
            player.Message(MessageHud.MessageType.TopLeft, message);
        }
        else if (blockedByStation > 0)
        {
            string stationName = missingStation != null ? Localization.instance.Localize(missingStation) : "crafting station";
            player.Message(MessageHud.MessageType.Center, $"Requires a nearby {stationName} to repair");
        }
        else if (blockedByWard > 0)
        {
            // Runs the ward check again over the whole circle with the flash argument set to true,
            // so the blocking wards react visibly.
            PrivateArea.CheckAccess(center, radius, true, false);
            player.Message(MessageHud.MessageType.Center, "$msg_privatezone");
        }
        else if (hovered != null)
        {
            player.Message(MessageHud.MessageType.TopLeft, hovered.m_name + " $msg_doesnotneedrepair");
        }
        else
        {
            player.Message(MessageHud.MessageType.TopLeft, "Nothing nearby needs repair");
        }

        if (HammerRepairRadiusPlugin.LogRepairs.Value)
        {
            HammerRepairRadiusPlugin.Log.LogInfo(
                $"Area repair r={radius:0.#}m (tool level {tool.m_quality}): repaired {repaired}, " +
                $"blocked by station {blockedByStation}, blocked by ward {blockedByWard}");
        }
    }

    /// <returns>The station name that has to be in range, or null when repair is allowed.</returns>
    private static string GetMissingStation(Player player, Piece piece)
    {
        // Station range is measured from the player, not from the piece or the circle centre.
        Vector3 pos = player.transform.position;

        // The station rule is waived when the player has no placement cost or the NoBuildCost
        // global key is set, and pieces without a crafting station never block.
        if (HammerRepairRadiusPlugin.RequireCraftingStation.Value &&
            !NoPlacementCostRef(player) &&
            piece.m_craftingStation != null &&
            CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, pos) == null &&
            !ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoBuildCost))
        {
            return piece.m_craftingStation.m_name;
        }

        if (HammerRepairRadiusPlugin.RespectRepairEnemyStructures.Value)
        {
            // Looks up the other mod's type by name only on the first call and caches the result,
            // even a null one, so later calls do not search again.
            if (!enemyStructuresLookedUp)
            {
                enemyStructuresLookedUp = true;
                enemyStationType = AccessTools.TypeByName("RepairEnemyStructures.RepairRequiresStation");
                if (enemyStationType != null)
                    enemyStationNameField = AccessTools.Field(enemyStationType, "StationName");
            }

            if (enemyStationType != null && enemyStationNameField != null)
            {
                // Only pieces that carry that component are checked, and a null or empty
                // StationName does not block.
                Component comp = piece.GetComponent(enemyStationType);
                if (comp != null &&
                    enemyStationNameField.GetValue(comp) is string stationName &&
                    !string.IsNullOrEmpty(stationName) &&
                    CraftingStation.HaveBuildStationInRange(stationName, pos) == null)
                {
                    return stationName;
                }
            }
        }

        return null;
    }

    private static bool CanAfford(Player player, ItemDrop.ItemData tool, float stamina)
    {
        // Checks the same resources that PayCosts spends: eitr only when the tool's attack uses
        // some, and durability only when the tool uses durability.
        if (!player.HaveStamina(stamina)) return false;
        float eitr = tool.m_shared.m_attack.m_attackEitr;
        if (eitr > 0f && !player.HaveEitr(eitr)) return false;
        if (tool.m_shared.m_useDurability && tool.m_durability <= 0f) return false;
        return true;
    }

    private static void PayCosts(Player player, ItemDrop.ItemData tool, float stamina)
    {
        player.UseStamina(stamina);
        player.UseEitr(tool.m_shared.m_attack.m_attackEitr);
        if (tool.m_shared.m_useDurability)
            tool.m_durability = Mathf.Max(0f, tool.m_durability - tool.m_shared.m_useDurabilityDrain * Game.m_durabilityRate);
    }

    private static bool enemyStructuresLookedUp;
    private static Type enemyStationType;
    private static FieldInfo enemyStationNameField;
}
