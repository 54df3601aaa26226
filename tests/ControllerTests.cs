/*
 * Drives the station selector with gamepad presses through Host.Pad, which presses one button and
 * then steps one frame, and reads back the recipe index, the selector highlight, the list rows and
 * the current station. Focus moves up from the recipe list onto the header selector. A opens the
 * list and then picks the focused row, and B backs out one level per press. The last test runs the
 * example host as a child process and checks its printed log lines at fixed offsets from the first
 * pad press.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class ControllerTests
{
    [Fact]
    public void PadMovesFromTheFirstRecipeToTheSelectorAndPicksAStation()
    {
        using (Host host = new Host())
        {
            // Use opens the workbench first, so the forge is the station to switch to; rows sort
            // by name, which puts FORGE before WORKBENCH.
            Host.Place("piece_workbench", 2f);
            CraftingStation forge = Host.Place("forge", 6f, 2);
            host.Use();
            Host.Pad("JoyDPadDown");
            Assert.Equal(1, Host.Recipe);
            Host.Pad("JoyDPadUp");
            Assert.Equal(0, Host.Recipe);
            Assert.False(Host.SelectorLit);
            // With the first recipe already selected, Up moves focus to the selector instead of
            // changing the recipe.
            Host.Pad("JoyDPadUp");
            Assert.True(Host.SelectorLit);
            Host.Pad("JoyButtonA");
            Assert.Equal(new[] { "FORGE - LVL 2", "WORKBENCH - LVL 1" }, Host.Rows());
            // The list opens with focus on its first row, the forge, so a second A picks it and
            // closes the list.
            Host.Pad("JoyButtonA");
            Assert.Same(forge, Host.Current);
            Assert.False(Host.ListOpen);
            // Right moves focus off the selector, back to the screen.
            Host.Pad("JoyDPadRight");
            Assert.False(Host.SelectorLit);
        }
    }

    [Fact]
    public void RowFocusWrapsAtBothEnds()
    {
        using (Host host = new Host())
        {
            Host.Place("piece_workbench", 2f);
            Host.Place("forge", 6f);
            CraftingStation cauldron = Host.Place("piece_cauldron", 8f);
            host.Use();
            Host.Pad("JoyDPadUp");
            Host.Pad("JoyButtonA");
            // Up on the first row wraps to the last row, the workbench.
            Host.Pad("JoyDPadUp");
            Host.Pad("JoyButtonA");
            Assert.Equal("$piece_workbench", Host.Current.m_name);
            Host.Pad("JoyButtonA");
            // The reopened list focuses row 0 (cauldron) again, so three Downs go 0→1→2→0 and wrap
            // back onto the cauldron.
            Host.Pad("JoyDPadDown");
            Host.Pad("JoyDPadDown");
            Host.Pad("JoyDPadDown");
            Host.Pad("JoyButtonA");
            Assert.Same(cauldron, Host.Current);
        }
    }

    [Fact]
    public void BClosesTheListThenLeavesTheSelectorWithTheInventoryStillOpen()
    {
        using (Host host = new Host())
        {
            Host.Place("piece_workbench", 2f);
            host.Use();
            Host.Pad("JoyDPadUp");
            Host.Pad("JoyButtonA");
            // Each B undoes one level: first the open list, then the selector focus, and only the
            // third closes the inventory.
            Host.Pad("JoyButtonB");
            Assert.False(Host.ListOpen);
            Assert.True(Host.SelectorLit);
            Host.Pad("JoyButtonB");
            Assert.False(Host.SelectorLit);
            Assert.True(InventoryGui.IsVisible());
            Host.Pad("JoyButtonB");
            Assert.False(InventoryGui.IsVisible());
        }
    }

    /// <summary>The filter plugin can't be unloaded, so this runs the example host with it in a process of its own.</summary>
    [Fact]
    public void FilterHandsItsHeaderFocusToTheSelectorAndBack()
    {
        // The child runs in a fresh temporary directory, deleted afterwards, so any relative paths
        // it writes stay out of the test folder.
        string folder = Directory.CreateTempSubdirectory().FullName;
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "--craft-filter", "use", "pad:JoyDPadUp",
            "pad:JoyDPadLeft", "pad:JoyButtonA", "pad:JoyDPadDown", "pad:JoyButtonA", "pad:JoyButtonA", "pad:JoyDPadRight", "pad:JoyDPadLeft", "pad:JoyButtonB" })
            start.ArgumentList.Add(arg);
        string[] lines;
        using (Process example = Process.Start(start))
        {
            lines = example.StandardOutput.ReadToEnd().Split('\n');
            example.WaitForExit();
        }
        Directory.Delete(folder, true);
        // The other lines are read by their distance from the echo of the first Up press, because
        // the filter plugin logs its own focus changes between the echoed presses.
        int up = Array.FindIndex(lines, l => l.StartsWith("> pad:JoyDPadUp"));
        Assert.Equal("[Info   :Craft Filter] Filter focus: header", lines[up - 1]);
        Assert.DoesNotContain("selector focused", lines[up]);
        Assert.Equal("[Info   :Craft Filter] Filter focus: none", lines[up + 1]);
        Assert.Contains("selector focused", lines[up + 3]);
        Assert.Contains("list: >1 FORGE - LVL 2; 2 WORKBENCH - LVL 1;", lines[up + 4]);
        Assert.Contains("recipe 1 |", lines[up + 5]);
        // The later A presses switch the station to the workbench with no list printed. The lines
        // checked at up+9 and up+14 show focus handed back to the filter header, without the
        // selector lit.
        Assert.StartsWith("> pad:JoyButtonA | station: Workbench", lines[up + 7]);
        Assert.DoesNotContain("list:", lines[up + 7]);
        Assert.StartsWith("> pad:JoyButtonA", lines[up + 8]);
        Assert.DoesNotContain("list:", lines[up + 8]);
        Assert.Equal("[Info   :Craft Filter] Filter focus: header", lines[up + 9]);
        Assert.DoesNotContain("selector focused", lines[up + 10]);
        Assert.Equal("[Info   :Craft Filter] Filter focus: header", lines[up + 14]);
        Assert.DoesNotContain("selector focused", lines[up + 15]);
    }
}
