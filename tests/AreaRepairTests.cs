using System.Linq;
using RepairEnemyStructures;
using UnityEngine;
using Xunit;

namespace HammerRepairRadius.Tests;

public class AreaRepairTests
{
    [Fact]
    public void RepairCenterPlacesTheCircleAndMaxRadiusCapsIt()
    {
        using World world = new World("[Radius]\nRepairCenter = HoveredPiece\n");
        WearNTear near = world.Build(1.5f), far = world.Build(19f), beyondCap = world.Build(3f);

        world.Swing();
        Assert.Equal(0.5f, near.GetHealthPercentage());
        Assert.Equal(100f, world.Player.m_stamina);

        // With the circle centred on the player and capped at 2 m, near at 1.5 m is repaired,
        // while beyondCap at 3 m and even the hovered far at 19 m stay at half health.
        HammerRepairRadiusPlugin.Center.Value = RepairCenter.Player;
        HammerRepairRadiusPlugin.MaxRadius.Value = 2f;
        world.Swing(1, far);
        Assert.Equal(new[] { 1f, 0.5f, 0.5f }, new[] { near, far, beyondCap }.Select(w => w.GetHealthPercentage()));
    }

    [Fact]
    public void PiecesNeedTheirStationInRangeUnlessBuildingCostsNothing()
    {
        using World world = new World();
        WearNTear piece = world.Build(1f);
        world.Workbench.transform.position = new Vector3(30f, 0f, 0f);

        world.Swing(1, piece);
        Assert.Equal(0.5f, piece.GetHealthPercentage());
        Assert.Equal("Requires a nearby Workbench to repair", world.Player.m_lastMessage);

        world.Player.m_noPlacementCost = true;
        world.Swing(1, piece);
        Assert.Equal(1f, piece.GetHealthPercentage());

        world.Player.m_noPlacementCost = false;
        piece.m_healthNow = 50f;
        // The NoBuildCost world key lifts the station rule just as the player's no-cost flag does.
        ZoneSystem.instance.m_globalKeys.Add(GlobalKeys.NoBuildCost);
        world.Swing(1, piece);
        Assert.Equal(1f, piece.GetHealthPercentage());
    }

    [Fact]
    public void RepairEnemyStructuresStationIsNeededToo()
    {
        using World world = new World();
        WearNTear piece = world.Build(1f);
        // The station named by RepairRequiresStation is needed besides the workbench the piece was
        // built with, and its localized name goes into the message.
        piece.gameObject.AddComponent<RepairRequiresStation>().StationName = "$piece_stonecutter";

        world.Swing(1, piece);
        Assert.Equal(0.5f, piece.GetHealthPercentage());
        Assert.Equal("Requires a nearby Stonecutter to repair", world.Player.m_lastMessage);

        world.Add<CraftingStation>("piece_stonecutter", 0f).m_name = "$piece_stonecutter";
        world.Swing(1, piece);
        Assert.Equal(1f, piece.GetHealthPercentage());
    }

    [Fact]
    public void WardsAndPiecesNoPlayerBuiltAreLeft()
    {
        using World world = new World("[Rules]\nOnlyPlayerBuiltPieces = true\n");
        WearNTear guarded = world.Build(10f), open = world.Build(5f), wild = world.Build(6f);
        wild.GetComponent<Piece>().m_creator = 0;
        // The ward at 10 m with radius 3 covers guarded but not open at 5 m; wild at 6 m is
        // outside it too and is left only because its creator is 0.
        world.Add<PrivateArea>("guard_stone", 10f).m_radius = 3f;

        world.Swing(1, guarded);
        Assert.Equal(new[] { 0.5f, 1f, 0.5f }, new[] { guarded, open, wild }.Select(w => w.GetHealthPercentage()));
        Assert.Equal("Wood wall repaired", world.Player.m_lastMessage);

        // With open now at full health, only the warded piece is left to try, so the swing reports
        // the ward.
        world.Swing(1, guarded);
        Assert.Equal(0.5f, guarded.GetHealthPercentage());
        Assert.Equal("This area is protected", world.Player.m_lastMessage);
    }

    [Fact]
    public void CostsArePaidPerSwingOrPerPieceNearestFirst()
    {
        using World world = new World();
        WearNTear first = world.Build(1f), second = world.Build(2f), third = world.Build(3f);
        ItemDrop.ItemData hammer = world.Hammer.m_itemData;

        world.Swing(1, first);
        world.Swing(1, first);
        // Per swing, the first swing repairs and pays 10 stamina and 1 durability; the second
        // finds nothing to repair and pays nothing: 100 - 10 = 90, 100 - 1 = 99.
        Assert.Equal((90f, 99f), (world.Player.m_stamina, hammer.m_durability));

        HammerRepairRadiusPlugin.Costs.Value = CostMode.PerPiece;
        first.m_healthNow = second.m_healthNow = third.m_healthNow = 50f;
        world.Player.m_stamina = 25f;
        world.Swing(1, first);
        Assert.Equal(new[] { 1f, 1f, 0.5f }, new[] { first, second, third }.Select(w => w.GetHealthPercentage()));
        // Per piece, nearest first: 25 - 10 - 10 leaves 5, too little for a third 10, so third
        // stays at half and durability drops 99 - 2 = 97.
        Assert.Equal((5f, 97f), (world.Player.m_stamina, hammer.m_durability));

        first.m_healthNow = 50f;
        world.Player.m_stamina = 100f;
        hammer.m_durability = 1f;
        world.Swing(1, first);
        Assert.Equal(new[] { 1f, 0.5f }, new[] { first, third }.Select(w => w.GetHealthPercentage()));
        // Durability 1 pays for the first piece only; at 0 the swing stops before third.
        Assert.Equal(0f, hammer.m_durability);
    }

    [Fact]
    public void MaxEffectsPerSwingCapsTheEffectsNotTheRepairs()
    {
        using World world = new World("[Effects]\nMaxEffectsPerSwing = 1\n");
        WearNTear[] pieces = { world.Build(1f), world.Build(2f), world.Build(3f) };

        world.Swing(1, pieces[0]);

        Assert.All(pieces, w => Assert.Equal(1f, w.GetHealthPercentage()));
        // Three repairs but one placement effect, and one summary message in place of one per
        // piece.
        Assert.Equal(1, pieces.Sum(w => w.GetComponent<Piece>().m_placeEffect.m_played));
        Assert.Equal("Repaired 3 pieces", world.Player.m_lastMessage);
    }

    [Fact]
    public void TheGamesOwnRepairRunsWhenDisabledForOtherToolsAndOutsideBuildMode()
    {
        using World world = new World();
        WearNTear hovered = world.Build(1f), other = world.Build(2f);

        HammerRepairRadiusPlugin.Enabled.Value = false;
        world.Swing(1, hovered);
        Assert.Equal(new[] { 1f, 0.5f }, new[] { hovered, other }.Select(w => w.GetHealthPercentage()));

        HammerRepairRadiusPlugin.Enabled.Value = true;
        hovered.m_healthNow = 50f;
        // A tool that is not the hammer gets the game's own repair of the hovered piece only.
        world.Player.Repair(world.Item("Club").m_itemData, null);
        Assert.Equal(new[] { 1f, 0.5f }, new[] { hovered, other }.Select(w => w.GetHealthPercentage()));

        hovered.m_healthNow = 50f;
        world.Player.m_placeMode = false;
        // Outside build mode nothing is hovered, so nothing is repaired at all.
        world.Swing(1, hovered);
        Assert.Equal(new[] { 0.5f, 0.5f }, new[] { hovered, other }.Select(w => w.GetHealthPercentage()));
    }
}
