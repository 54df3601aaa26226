/*
 * Checks what opening the Rebench does. It opens the workbench, or else the first station by name.
 * The scan keeps the closest of each prefab within a clamped radius. The hover text changes only
 * on the Rebench. Use is refused when the key is held, for another player, from too far, or while
 * the inventory is open. The session ends when the player or the station leaves, or when the
 * screen stays closed.
 */
using UnityEngine;
using Xunit;

public class UseTests
{
    [Fact]
    public void UsingTheRebenchOpensTheWorkbenchOrFirstStationAndKeepsAFarStationOpen()
    {
        using (Host host = new Host())
        {
            // With no workbench near, the only station, a forge about 6 m from the player, is
            // opened.
            CraftingStation forge = Host.Place("forge", 6f, 2);
            Assert.True(host.Use());
            Assert.Same(forge, Host.Current);
            Host.Frames(30);
            Assert.True(InventoryGui.IsVisible());
            Assert.Same(forge, Host.Current);
            Assert.Equal("FORGE - LVL 2", Host.Header);
            // Even at that range, InUseDistance reports true for the forge, so the screen stays
            // open for 30 frames.
            Assert.True(forge.InUseDistance(Host.Player));
        }
    }

    [Fact]
    public void HoverTextIsTheRebenchsOwnOnlyOnTheRebench()
    {
        using (Host host = new Host())
        {
            Assert.Equal("Universal Rebench\n[<color=yellow><b>E</b></color>] Craft & Repair", host.Bench.GetHoverText());
            Assert.Equal("Workbench\n[<color=yellow><b>E</b></color>] Use", Host.Place("piece_workbench", 2f).GetHoverText());
        }
    }

    [Fact]
    public void ScanListsTheClosestOfEachPrefabWithinTheClampedRadiusByName()
    {
        using (Host host = new Host())
        {
            // Only the nearer forge (4 m, level 3) is kept, and the 9 m one is dropped. The
            // stonecutter clone is renamed into a spinning wheel; the log shows its name without
            // "(Clone)". The cauldron at 16 m is outside the default radius of 15.
            CraftingStation near = Host.Place("forge", 4f, 3);
            Host.Place("forge", 9f, 1);
            Host.Place("piece_blackforge", 5f);
            GameObject wheel = Object.Instantiate(ZNetScene.instance.GetPrefab("piece_stonecutter"), new Vector3(0f, 0f, 7f), Quaternion.identity);
            wheel.name = "piece_spinning_wheel(Clone)";
            wheel.GetComponent<CraftingStation>().m_name = "$piece_spinningwheel";
            Host.Place("piece_cauldron", 16f);
            host.Use();
            Assert.Equal(new[] { "BLACK FORGE - LVL 1", "FORGE - LVL 3", "SPINNING WHEEL - LVL 1" }, Host.OpenList());
            // With no workbench, the first row by name is opened.
            Assert.Equal("$piece_blackforge", Host.Current.m_name);
            Assert.Contains("Station found: Black forge [piece_blackforge] level 1 distance 5.0m", host.Log);
            Assert.Contains("Station found: spinning wheel [piece_spinning_wheel] level 1 distance 7.0m", host.Log);
            // Row 1 is FORGE - LVL 3, so clicking it picks the nearer forge.
            Host.Click(Host.RowsRoot.GetChild(1));
            Assert.Same(near, Host.Current);
        }
        using (Host host = new Host("[General]\nStationSearchRadius = 1\n"))
        {
            // Radius 1 still lists the stations at 0.5 m and 1.9 m but not the one at 2.5 m, and
            // radius 100 keeps 29 m but not 31 m, so the setting is clamped at both ends.
            Host.Place("piece_workbench", 1.9f);
            Host.Place("forge", 2.5f);
            Host.Place("piece_cauldron", 0.5f);
            host.Use();
            Assert.Equal(new[] { "CAULDRON - LVL 1", "WORKBENCH - LVL 1" }, Host.OpenList());
            Assert.Equal("$piece_workbench", Host.Current.m_name);
        }
        using (Host host = new Host("[General]\nStationSearchRadius = 100\n"))
        {
            Host.Place("piece_workbench", 31f);
            Host.Place("forge", 29f);
            host.Use();
            Assert.Equal(new[] { "FORGE - LVL 1" }, Host.OpenList());
        }
    }

    [Fact]
    public void NothingOpensOnAHeldKeyForAnotherPlayerWithTheInventoryOpenOrFromAfar()
    {
        using (Host host = new Host())
        {
            CraftingStation workbench = Host.Place("piece_workbench", 2f);
            // Holding the key, another player and standing 3.2 m away all make Interact return
            // false and open nothing.
            Assert.False(host.Bench.Interact(Host.Player, true, false));
            Player other = new GameObject("Other").AddComponent<Player>();
            Assert.False(host.Bench.Interact(other, false, false));
            Host.Walk(3.2f);
            Assert.False(host.Bench.Interact(Host.Player, false, false));
            Assert.False(InventoryGui.IsVisible());
            Assert.False(workbench.Interact(Host.Player, false, false));

            Host.Walk(1f);
            // At 1.5 m the vanilla workbench opens on its own. The Rebench then refuses use,
            // because the inventory is open, and adds no header button.
            Host.Player.transform.localPosition = new Vector3(0f, 0f, 1.5f);
            Assert.True(workbench.Interact(Host.Player, false, false));
            Assert.False(host.Bench.Interact(Host.Player, false, false));
            Assert.Null(Host.HeaderButton);
            Host.Frames(30);
            Assert.Same(workbench, Host.Current);
            // Back at x = -1 the player is about 2.24 m from the workbench, and the vanilla screen
            // closes without the Rebench keeping it open.
            Host.Walk(1f);
            Host.Frames(1);
            Assert.False(InventoryGui.IsVisible());
        }
        using (Host host = new Host())
        {
            // With the only station 20 m out, Use still returns true but shows the centre message
            // and opens no screen.
            Host.Place("piece_workbench", 20f);
            Assert.True(host.Use());
            Assert.Contains("[Message:Center] No nearby crafting stations. Build a Workbench first.", host.Log);
            Assert.False(InventoryGui.IsVisible());
        }
    }

    [Fact]
    public void SessionEndsWhenThePlayerLeavesTheStationLeavesOrTheScreenStaysClosed()
    {
        using (Host host = new Host())
        {
            Host.Place("forge", 6f);
            host.Use();
            // Walking 3.2 m from the Rebench ends the session within two frames and removes the
            // header button.
            Host.Walk(3.2f);
            Host.Frames(2);
            Assert.False(InventoryGui.IsVisible());
            Assert.Null(Host.HeaderButton);
        }
        using (Host host = new Host())
        {
            CraftingStation forge = Host.Place("forge", 6f);
            host.Use();
            // Moving the forge to 16 m, outside the radius, also ends the session.
            forge.transform.localPosition = new Vector3(0f, 0f, 16f);
            Host.Frames(2);
            Assert.False(InventoryGui.IsVisible());
            Assert.Null(Host.HeaderButton);
        }
        using (Host host = new Host())
        {
            Host.Place("piece_workbench", 2f);
            host.Use();
            // After Hide the header button still exists 5 frames later and is gone by 15, so a
            // closed screen ends the session only after a delay.
            Host.Gui.Hide();
            Host.Frames(5);
            Assert.NotNull(Host.HeaderButton);
            Host.Frames(10);
            Assert.Null(Host.HeaderButton);
        }
    }
}
