/*
 * Each Host builds a new world, writes or removes the plugin's cfg, sends console output into a
 * buffer for Log, and adds the plugin to a manager object. Unless start is false, it also raises
 * Jotunn's vanilla-prefabs event, places the Rebench at the origin and puts the player 1 m away.
 * The static helpers place stations, move the player, step frames, press buttons and find the
 * dropdown's objects by path. Because all of this is global state, tests use a Host in a using
 * block and never run in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using Jotunn.Managers;
using ObteZo.UniversalRebench;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the host and the game around one plugin: a new world, the plugin loaded from its .cfg,
/// Jotunn's event, a placed Rebench and the player 1 m from it. Dispose destroys the plugin.
/// </summary>
public sealed class Host : IDisposable
{
    /// <summary>
    /// This path is relative to the working directory.
    /// </summary>
    public const string ConfigPath = "BepInEx/config/obtezo.universalrebench.cfg";
    private readonly StringWriter log = new StringWriter();
    /// <summary>
    /// The real console writer is kept here so that Dispose can restore it.
    /// </summary>
    private readonly TextWriter console = Console.Out;
    private readonly GameObject manager;
    /// <summary>
    /// Bench stays null when start is false.
    /// </summary>
    public CraftingStation Bench;

    public Host(string config = null, bool start = true)
    {
        // A leftover cfg would change the plugin's settings; with none, the plugin writes its
        // defaults.
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
        if (config != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, config);
        }
        // Output is redirected before the plugin loads, so its load message lands in Log.
        Console.SetOut(log);
        World.Create();
        manager = new GameObject("BepInEx_Manager");
        manager.AddComponent<SyvaLinPlugin>();
        // With start false, the host stops right after the plugin loads: no prefab event, no
        // bench, and the player is not moved.
        if (!start) return;
        PrefabManager.RaiseVanillaPrefabsAvailable();
        Bench = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("piece_syvalin"), Vector3.zero, Quaternion.identity).GetComponent<CraftingStation>();
        Walk(1f);
    }

    public string Log { get { return log.ToString(); } }
    public static Player Player { get { return Player.m_localPlayer; } }
    public static InventoryGui Gui { get { return InventoryGui.instance; } }
    public static CraftingStation Current { get { return Player.GetCurrentCraftingStation(); } }

    /// <summary>
    /// Stations go along the z axis, metres from the Rebench at the origin, while the player stands
    /// on the x axis.
    /// </summary>
    public static CraftingStation Place(string prefab, float metres, int level = 1)
    {
        CraftingStation station = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), new Vector3(0f, 0f, metres), Quaternion.identity).GetComponent<CraftingStation>();
        station.m_level = level;
        return station;
    }

    /// <summary>
    /// Places the player on the negative x axis, so metres is the distance to the Rebench.
    /// </summary>
    public static void Walk(float metres) { Player.transform.localPosition = new Vector3(-metres, 0f, 0f); }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) UnityEngine.Frames.Step();
    }

    /// <summary>
    /// Needs a Bench, so this only works with start true. It steps one frame so the session can
    /// build its UI, and returns what Interact returned.
    /// </summary>
    public bool Use()
    {
        bool used = Bench.Interact(Player, false, false);
        Frames(1);
        return used;
    }

    public static void Pad(string button)
    {
        ZInput.Press(button);
        Frames(1);
    }

    /// <summary>
    /// This is null whenever no Rebench session has added the dropdown to the native label.
    /// </summary>
    public static Transform HeaderButton { get { return Gui.m_craftingStationName.transform.Find("SolvoRiaStationNameDropdown"); } }
    public static string Header { get { return HeaderButton.Find("Label").GetComponent<TMP_Text>().text; } }
    /// <summary>
    /// The selector counts as lit when its red channel is above 0.5.
    /// </summary>
    public static bool SelectorLit { get { return HeaderButton.GetComponent<Image>().color.r > 0.5f; } }
    /// <summary>
    /// Calls the screen's private GetSelectedRecipeIndex through Harmony's Traverse.
    /// </summary>
    public static int Recipe { get { return Traverse.Create(Gui).Method("GetSelectedRecipeIndex", false).GetValue<int>(); } }

    public static Transform Popup(string path)
    {
        return Gui.m_craftingStationName.GetComponentInParent<Canvas>().rootCanvas.transform.Find("SyvaLinPopupCanvas/RebenchStationDropdown/" + path);
    }

    public static Transform RowsRoot { get { return Popup("StationScrollFrame/Viewport/AllStations"); } }
    /// <summary>
    /// The list counts as closed when the rows object is missing or inactive.
    /// </summary>
    public static bool ListOpen { get { Transform rows = RowsRoot; return rows != null && rows.gameObject.activeInHierarchy; } }

    public static List<string> Rows()
    {
        List<string> rows = new List<string>();
        if (!ListOpen) return rows;
        for (int i = 0; i < RowsRoot.childCount; i++) rows.Add(RowsRoot.GetChild(i).Find("Label").GetComponent<TMP_Text>().text);
        return rows;
    }

    /// <summary>
    /// Invokes onClick directly, with no pointer event.
    /// </summary>
    public static void Click(Transform target) { target.GetComponent<Button>().onClick.Invoke(); }

    /// <summary>Opens the crafting screen's station list and reads its rows.</summary>
    public static List<string> OpenList()
    {
        Click(HeaderButton);
        return Rows();
    }

    public static ItemDrop.ItemData Worn(string prefab)
    {
        // A new item shares the prefab's shared data and starts worn at durability 10, so a repair
        // shows up as 100.
        ItemDrop.ItemData item = new ItemDrop.ItemData { m_shared = ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared, m_durability = 10f };
        Player.GetInventory().AddItem(item);
        return item;
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(manager);
        Console.SetOut(console);
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
    }
}
