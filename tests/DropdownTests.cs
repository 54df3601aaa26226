/*
 * Checks the dropdown added to the crafting screen's station-name label: the header button and its
 * text, the popup rows, row clicks, the dismiss layer, row sizing and scrolling. It also checks
 * that the game's own label is hidden only while the Rebench's session owns the screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DropdownTests
{
    [Fact]
    public void HeaderListsTheStationsAndSwitchesOnAClick()
    {
        using (Host host = new Host())
        {
            Host.Place("piece_workbench", 2f);
            CraftingStation forge = Host.Place("forge", 6f, 2);
            host.Use();
            // The header shows the station the session opened, which is the workbench when one is
            // near.
            Assert.True(Host.HeaderButton.gameObject.activeInHierarchy);
            Assert.Equal("WORKBENCH - LVL 1", Host.Header);
            Assert.Equal(new[] { "FORGE - LVL 2", "WORKBENCH - LVL 1" }, Host.OpenList());
            Host.Click(Host.RowsRoot.GetChild(0));
            Assert.False(Host.ListOpen);
            Assert.Same(forge, Host.Current);
            Assert.Equal("FORGE - LVL 2", Host.Header);
            // The label still reads FORGE three frames later, so the per-frame updates keep the
            // picked station.
            Host.Frames(3);
            Assert.Equal("FORGE - LVL 2", Host.Header);
            Assert.True(InventoryGui.IsVisible());
        }
    }

    [Fact]
    public void NativeLabelIsHiddenOnlyWhileTheScreenIsTheRebenchs()
    {
        using (Host host = new Host())
        {
            CraftingStation workbench = Host.Place("piece_workbench", 2f);
            TMP_Text native = Host.Gui.m_craftingStationName;
            Color original = native.color;
            host.Use();
            // While the session is active, the native label is hidden by setting its alpha to 0,
            // with its text left in place.
            Assert.Equal(0f, native.color.a);
            Host.Gui.Hide();
            Host.Frames(1);
            Assert.Equal(original, native.color);
            // UseTests shows the header button surviving 5 frames after Hide and gone by 15, so
            // this wait lets the session end before the vanilla workbench opens.
            Host.Frames(15);
            Host.Player.transform.localPosition = new Vector3(0f, 0f, 1.5f);
            Assert.True(workbench.Interact(Host.Player, false, false));
            Host.Frames(2);
            Assert.Equal(original, native.color);
            Assert.Equal("Workbench", native.text);
        }
    }

    [Fact]
    public void ShowsAsManyRowsAsFitAndScrollsToTheFocusedRow()
    {
        using (Host host = new Host())
        {
            for (int i = 0; i < 20; i++)
            {
                // Each clone is placed 0.5 m further out (2 m to 11.5 m) and gets its own object
                // name, so the scan keeps all twenty as separate prefabs.
                GameObject station = Object.Instantiate(ZNetScene.instance.GetPrefab("piece_stonecutter"), new Vector3(0f, 0f, 2f + i * 0.5f), Quaternion.identity);
                station.name = "piece_bench_" + (char)('a' + i);
                station.GetComponent<CraftingStation>().m_name = "$piece_bench";
            }
            host.Use();
            Host.Pad("JoyDPadUp");
            Host.Pad("JoyButtonA");
            Assert.Equal(20, Host.Rows().Count);
            Assert.Equal("BENCH T - LVL 1", Host.Rows()[19]);
            RectTransform viewport = (RectTransform)Host.RowsRoot.parent;
            // The viewport fits 18 rows of 26 units each (468), fewer than the 20 rows, so the
            // list must scroll.
            Assert.Equal(18 * 26f, viewport.rect.height);
            ScrollRect scroll = viewport.parent.GetComponent<ScrollRect>();
            Assert.Equal(1f, scroll.verticalNormalizedPosition);
            // Up from row 0 wraps to row 19 and scrolls to the bottom (0). Down then wraps back to
            // row 0 and scrolls to the top (1).
            Host.Pad("JoyDPadUp");
            Assert.True(Focused(19));
            Assert.Equal(0f, scroll.verticalNormalizedPosition);
            Host.Pad("JoyDPadDown");
            Assert.True(Focused(0));
            Assert.Equal(1f, scroll.verticalNormalizedPosition);
        }
    }

    /// <summary>
    /// A focused row is tinted with its red channel above 0.2.
    /// </summary>
    private static bool Focused(int row) { return Host.RowsRoot.GetChild(row).GetComponent<Image>().color.r > 0.2f; }

    [Fact]
    public void ListClosesOnAClickOutsideOrASecondClickOnTheButton()
    {
        using (Host host = new Host())
        {
            Host.Place("piece_workbench", 2f);
            host.Use();
            Host.OpenList();
            // The dismiss button closes the list when clicked, and so does a second click on the
            // header. Neither closes the inventory.
            Host.Click(Host.Popup("DismissStationDropdown"));
            Assert.False(Host.ListOpen);
            Host.OpenList();
            Host.Click(Host.HeaderButton);
            Assert.False(Host.ListOpen);
            Assert.True(InventoryGui.IsVisible());
        }
    }
}
