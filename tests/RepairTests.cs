/*
 * Turns auto-repair on through the cfg and checks what opening the Rebench repairs. Items repaired
 * by any nearby station type are repaired, and station level counts at most four. The per-use cap
 * is clamped, and a run can end early. Nothing is repaired when the feature is off.
 */
using HarmonyLib;
using Xunit;

public class RepairTests
{
    private const string On = "[Auto Repair]\nEnabled = true\n";

    /// <summary>
    /// Calls the screen's private CanRepair through Traverse, so the check runs against the current
    /// station.
    /// </summary>
    private static bool GameCanRepair(ItemDrop.ItemData item)
    {
        return Traverse.Create(Host.Gui).Method("CanRepair", item).GetValue<bool>();
    }

    [Fact]
    public void RepairsWhatAnyNearbyStationCanWhileTheWorkbenchIsOpen()
    {
        using (Host host = new Host(On))
        {
            Host.Place("piece_workbench", 2f);
            Host.Place("forge", 6f, 2);
            // The axe suits the workbench and the mace the forge. The chest suits neither nearby
            // station, so it stays at 10.
            ItemDrop.ItemData axe = Host.Worn("AxeFlint"), mace = Host.Worn("MaceBronze"), chest = Host.Worn("ArmorCarapaceChest");
            host.Use();
            Host.Frames(10);
            Assert.Equal("$piece_workbench", Host.Current.m_name);
            Assert.Equal(100f, axe.m_durability);
            Assert.Equal(100f, mace.m_durability);
            Assert.Equal(10f, chest.m_durability);
            Assert.Contains("Universal Rebench auto-repaired 2 items via native repair (2 nearby station types).", host.Log);
            // Worn again after the session has opened, the mace is refused by the game's own check
            // against the workbench, while the axe still passes.
            mace.m_durability = 10f;
            Assert.False(GameCanRepair(mace));
            Assert.True(GameCanRepair(axe));
        }
    }

    [Fact]
    public void StationLevelCountsAtMostFour()
    {
        using (Host host = new Host(On))
        {
            Host.Place("piece_workbench", 2f);
            Host.Place("forge", 6f, 5);
            // The forge is level 5. The mace needs 4 and is repaired; the axe, moved to the forge
            // at 5, is not, because the level counts as 4.
            ObjectDB.instance.m_recipes.Find(r => r.m_item.name == "MaceBronze").m_minStationLevel = 4;
            ObjectDB.instance.m_recipes.Find(r => r.m_item.name == "AxeFlint").m_craftingStation = ZNetScene.instance.GetPrefab("forge").GetComponent<CraftingStation>();
            ObjectDB.instance.m_recipes.Find(r => r.m_item.name == "AxeFlint").m_minStationLevel = 5;
            ItemDrop.ItemData axe = Host.Worn("AxeFlint"), mace = Host.Worn("MaceBronze");
            host.Use();
            Host.Frames(10);
            Assert.Equal(100f, mace.m_durability);
            Assert.Equal(10f, axe.m_durability);
        }
    }

    [Fact]
    public void CapIsClampedAndARunStopsWhenACallRepairsNothing()
    {
        // A cap of 0 is clamped up to 1, so only one of the two axes is repaired.
        using (Host host = new Host(On + "MaxRepairsPerInteraction = 0\n"))
        {
            Host.Place("piece_workbench", 2f);
            ItemDrop.ItemData first = Host.Worn("AxeFlint"), second = Host.Worn("AxeFlint");
            host.Use();
            Host.Frames(10);
            Assert.Equal(100f, first.m_durability);
            Assert.Equal(10f, second.m_durability);
            Assert.Contains("auto-repaired 1 items", host.Log);
        }
        using (Host host = new Host(On))
        {
            Host.Place("piece_workbench", 2f);
            // With two chests and one axe, exactly one item ends at full durability and the log
            // counts one repair.
            Host.Worn("ArmorCarapaceChest");
            Host.Worn("AxeFlint");
            Host.Worn("ArmorCarapaceChest");
            host.Use();
            Host.Frames(10);
            Assert.Single(Host.Player.GetInventory().GetAllItems(), i => i.m_durability == 100f);
            Assert.Contains("auto-repaired 1 items", host.Log);
        }
    }

    [Fact]
    public void RepairsNothingWhenOff()
    {
        // The default cfg has Enabled = false, so the worn axe stays at 10.
        using (Host host = new Host())
        {
            Host.Place("piece_workbench", 2f);
            ItemDrop.ItemData axe = Host.Worn("AxeFlint");
            host.Use();
            Host.Frames(10);
            Assert.Equal(10f, axe.m_durability);
        }
    }
}
