/*
 * Checks how the plug-in raises the hammer's maximum level and adds per-level upgrade costs to its
 * ObjectDB recipe. It also checks that switching the feature off, copying data in, or changing a
 * setting rebuilds the costs from the recipe's own values rather than piling changes on top.
 */
using System.Linq;
using Xunit;

namespace HammerRepairRadius.Tests;

public class HammerUpgradesTests
{
    /// <summary>
    /// Writes the first recipe's requirements as name:amount+perLevel, so "Wood:3+3" means 3 wood
    /// to craft and 3 more per upgrade level.
    /// </summary>
    private static string Resources(ObjectDB db) =>
        string.Join(",", db.m_recipes[0].m_resources.Select(r => $"{r.m_resItem.name}:{r.m_amount}+{r.m_amountPerLevel}"));

    [Fact]
    public void ObjectDBGetsTheUpgradesAndTurningThemOffRestoresTheOriginals()
    {
        using World world = new World();
        ObjectDB db = world.CreateObjectDB();
        ItemDrop.ItemData.SharedData shared = world.Hammer.m_itemData.m_shared;

        Assert.Equal(4, shared.m_maxQuality);
        Assert.Equal("Wood:3+3,Stone:2+0,Flint:0+2", Resources(db));

        HammerRepairRadiusPlugin.EnableHammerUpgrades.Value = false;
        Assert.Equal(1, shared.m_maxQuality);
        // The recipe's own requirements return, each at 1 per level.
        Assert.Equal("Wood:3+1,Stone:2+1", Resources(db));

        HammerRepairRadiusPlugin.EnableHammerUpgrades.Value = true;
        ObjectDB other = world.CreateObjectDB(awake: false);
        other.m_recipes[0].m_resources = other.m_recipes[0].m_resources.Take(1).ToArray();
        // The copied recipe is upgraded too: Stone is gone because the source was trimmed to Wood,
        // and Flint is added again with 0 to craft.
        db.CopyOtherDB(other);
        Assert.Equal("Wood:3+3,Flint:0+2", Resources(db));
    }

    [Fact]
    public void RequirementsSkipBadEntriesMatchWithoutCaseAndSettingChangesNeverStack()
    {
        using World world = new World("[Upgrades]\nUpgradeRequirements = Wood:x,Stone:0,Stone:1:2,Flint:-1,Flint,wood:2,WOOD:4,Resin:5\n");
        ObjectDB db = world.CreateObjectDB();

        // Wood reaches 4 per level from the lowercase and uppercase entries. Resin, which is not a
        // database item, and the Flint entries add nothing.
        Assert.Equal("Wood:3+4,Stone:2+0", Resources(db));

        HammerRepairRadiusPlugin.HammerMaxLevel.Value = 6;
        Assert.Equal(6, world.Hammer.m_itemData.m_shared.m_maxQuality);
        // The new level leaves the costs as they were instead of applying them again.
        Assert.Equal("Wood:3+4,Stone:2+0", Resources(db));

        HammerRepairRadiusPlugin.UpgradeRequirements.Value = "Stone:1";
        // Wood, no longer listed, drops to 0 per level.
        Assert.Equal("Wood:3+0,Stone:2+1", Resources(db));
    }
}
