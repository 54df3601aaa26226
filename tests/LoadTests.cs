/*
 * Checks loading alone. With no cfg, the plugin logs its load message with no API warnings and
 * writes defaults. An edited cfg changes behaviour, and keys it lacks are still written.
 */
using System.IO;
using Xunit;

public class LoadTests
{
    [Fact]
    public void LoadsWithDefaultsAndWritesThemToTheCfg()
    {
        // With start false, only the plugin's own load runs.
        using (Host host = new Host(start: false))
        {
            Assert.Contains("[Info   :SyvaLin] SyvaLin 1.0.3 loaded. Native station-name dropdown; Craft Filter remains optional.", host.Log);
            Assert.DoesNotContain("Required crafting API missing", host.Log);
            Assert.DoesNotContain("unavailable", host.Log);
            Assert.DoesNotContain("Unexpected RepairOneItem signature", host.Log);
            string cfg = File.ReadAllText(Host.ConfigPath);
            Assert.Contains("[General]", cfg);
            Assert.Contains("StationSearchRadius = 15", cfg);
            Assert.Contains("[Auto Repair]", cfg);
            Assert.Contains("Enabled = false", cfg);
        }
    }

    [Fact]
    public void ReadsEditedValuesFromTheCfg()
    {
        using (Host host = new Host("[General]\nStationSearchRadius = 5\n"))
        {
            // With a radius of 5, the workbench at 2 m is listed and the forge at 6 m is not.
            Host.Place("piece_workbench", 2f);
            Host.Place("forge", 6f);
            host.Use();
            Assert.Equal(new[] { "WORKBENCH - LVL 1" }, Host.OpenList());
            Assert.Contains("ShowRemote = true", File.ReadAllText(Host.ConfigPath));
        }
    }
}
