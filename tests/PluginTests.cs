/*
 * Runs the loaded plug-in end to end: repair around the hovered piece, and the game's single-piece
 * repair once the plug-in is destroyed. It also checks the hammer-only radius line in tooltips and
 * the registration of every setting with ConfigSync when that mod counts as installed.
 */
using System.Linq;
using ConditionalConfigSync;
using Xunit;

namespace HammerRepairRadius.Tests;

public class PluginTests
{
    [Fact]
    public void LoadedPluginRepairsWithinTheRadiusAndUnloadingGivesTheGamesRepair()
    {
        using World world = new World("[Radius]\nBaseRadius = 2\n");
        // Level 2: 2 + 1 x 2 = 4 m around the hovered piece at x = 1.
        WearNTear hovered = world.Build(1f), near = world.Build(4.9f), beyond = world.Build(5.1f);

        // With hovered at x = 1, near is 3.9 m away and inside the radius, while beyond is 4.1 m
        // away and outside it.
        world.Swing(2, hovered);

        // Pieces start at 50 health, so 1 means repaired and 0.5 untouched.
        Assert.Equal(new[] { 1f, 1f, 0.5f }, new[] { hovered, near, beyond }.Select(w => w.GetHealthPercentage()));
        // ConfigSync was not marked installed, so no sync instance exists.
        Assert.Empty(ConfigSync.Instances);

        world.Unload();
        // Both pieces are damaged again so the next swing shows what the game's repair reaches:
        // only the hovered piece.
        hovered.m_healthNow = near.m_healthNow = 50f;
        world.Swing(2, hovered);

        Assert.Equal(new[] { 1f, 0.5f, 0.5f }, new[] { hovered, near, beyond }.Select(w => w.GetHealthPercentage()));
    }

    [Fact]
    public void TooltipShowsTheRadiusOfTheLevelShownForTheHammerOnly()
    {
        using World world = new World();
        ItemDrop.ItemData wood = world.Item("Wood").m_itemData;

        // The radius follows the level passed to GetTooltip rather than the item's stored quality,
        // growing 1 m from level 2 to level 3.
        Assert.EndsWith("\nRepair radius: <color=orange>7 m</color>", ItemDrop.ItemData.GetTooltip(world.Hammer.m_itemData, 2, false));
        Assert.EndsWith("\nRepair radius: <color=orange>8 m</color>", ItemDrop.ItemData.GetTooltip(world.Hammer.m_itemData, 3, true));
        Assert.DoesNotContain("Repair radius", ItemDrop.ItemData.GetTooltip(wood, 1, false));
    }

    [Fact]
    public void WithConfigSyncInstalledTheLockAndEverySettingAreRegistered()
    {
        using World world = new World(configSyncInstalled: true);

        ConfigSync sync = Assert.Single(ConfigSync.Instances);
        Assert.Equal(HammerRepairRadiusPlugin.PluginGuid, sync.Name);
        Assert.Equal("Lock Configuration", sync.LockingEntry.Key);
        Assert.True(sync.LockingEntry.Value);
        // Besides the lock, 16 settings are registered, and the 3 in the Effects and Debug
        // sections are left to each client.
        Assert.Equal(16, sync.Entries.Count);
        Assert.All(sync.Entries, e => Assert.Equal(
            e.Key.Section == "Effects" || e.Key.Section == "Debug" ? ConfigSyncMode.ClientControlled : ConfigSyncMode.ServerControlled,
            e.Value));
        Assert.Equal(3, sync.Entries.Values.Count(mode => mode == ConfigSyncMode.ClientControlled));
    }
}
