// The host. BepInEx's part: load each plugin assembly's [BepInPlugin] types onto a GameObject.
// The game's part: load the world and the local player, raise Jotunn's vanilla-prefabs event,
// place the bench and stations, then play the player's input given on the command line, one
// token a step, printing after each step one line of what the player sees.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Used only when no token is given. Worn items are added at a quarter durability; use opens
    /// the screen only if the player, 1 m away, is within the bench's use distance; walk:5 later
    /// puts the player 5 m off.
    /// </summary>
    private static readonly string[] DefaultWalk = {
        "worn:AxeFlint", "worn:MaceBronze", "hover", "use", "frames:5", "click", "click:1",
        "pad:JoyDPadUp", "pad:JoyButtonA", "pad:JoyDPadDown", "pad:JoyButtonA", "pad:JoyButtonB", "walk:5", "frames:2"
    };
    /// <summary>
    /// Each entry is prefab:metres[:level], with stations on the +z axis, so forge:6:2 is a level-2
    /// forge 6 m from the bench. These are placed only when no token names a station.
    /// </summary>
    private static readonly string[] DefaultStations = { "piece_workbench:2", "forge:6:2", "forge:12", "piece_cauldron:40" };
    private static CraftingStation bench;

    public static void Main(string[] args)
    {
        List<string> tokens = args.Where(a => a != "--craft-filter").ToList();
        // World.Create destroys every root object, so it must run before LoadPlugins makes its
        // manager objects, or they would go with the old world.
        World.Create();
        if (args.Contains("--craft-filter")) LoadPlugins(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "CraftFilter.dll")));
        LoadPlugins(typeof(ObteZo.UniversalRebench.SyvaLinPlugin).Assembly);
        // Raised only after both LoadPlugins calls, so whatever the plugins set up in Awake is in
        // place when it fires.
        PrefabManager.RaiseVanillaPrefabsAvailable();
        if (tokens.Count == 0) tokens.AddRange(DefaultWalk);

        // World.Create puts only stations in the hammer's list, so a null here means no plugin
        // added this piece.
        GameObject rebench = ZNetScene.instance.GetPrefab("_HammerPieceTable").GetComponent<PieceTable>().m_pieces.Find(p => p.name == "piece_syvalin");
        if (rebench == null)
        {
            Console.WriteLine("Hammer: no Universal Rebench to build.");
            return;
        }
        Piece piece = rebench.GetComponent<Piece>();
        Console.WriteLine("Hammer / " + piece.m_category + ": " + piece.m_name + " - " + piece.m_description + " Built near: " +
            Localization.instance.Localize(piece.m_craftingStation.m_name) + ". Needs: " +
            string.Join(", ", piece.m_resources.Select(r => r.m_resItem + " x" + r.m_amount)) + ".");
        bench = UnityEngine.Object.Instantiate(rebench, Vector3.zero, Quaternion.identity).GetComponent<CraftingStation>();
        Console.WriteLine("Placed " + bench.gameObject.name + " (" + bench.m_name + ").");
        // A single station token anywhere in the list suppresses all four defaults.
        if (!tokens.Any(IsStation)) foreach (string station in DefaultStations) Place(station.Split(':'));
        // Stations lie on +z and the player on -x, so a station z metres out is sqrt(1 + z²) m
        // from the player: about 2.24 m for piece_workbench:2.
        Player.m_localPlayer.transform.localPosition = new Vector3(-1f, 0f, 0f);

        foreach (string token in tokens)
        {
            string[] parts = token.Split(':');
            string seen = "";
            switch (parts[0])
            {
                // Runs n - 1 frames; the Step after the switch makes n in all, so frames:5 gives
                // five frames and frames:1 gives one.
                case "frames": for (int i = 1; i < int.Parse(parts[1]); i++) Frames.Step(); break;
                // Rich-text tags are stripped and line breaks become " / " so the hover text fits
                // on the step's single line.
                case "hover": seen = " | hover: " + Regex.Replace(bench.GetHoverText(), "<.*?>", "").Replace("\n", " / "); break;
                case "use": bench.Interact(Player.m_localPlayer, false, false); break;
                // This sets an absolute position, not a step: walk:5 puts the player at x = -5,
                // which is 5 m from the bench.
                case "walk": Player.m_localPlayer.transform.localPosition = new Vector3(-float.Parse(parts[1]), 0f, 0f); break;
                case "click": Click(parts.Length == 1 ? "header" : parts[1]); break;
                case "pad": ZInput.Press(parts[1]); break;
                case "worn": AddWorn(parts[1]); break;
                default: if (IsStation(token)) Place(parts); else Console.WriteLine("  (no station prefab named " + parts[0] + ")"); break;
            }
            // Every token, frames included, ends with one frame, so Update code reacts to it
            // before the line is printed. A pad press is seen only during this frame.
            Frames.Step();
            Console.WriteLine("> " + token + seen + " | " + Describe());
        }
    }

    private static void LoadPlugins(Assembly assembly)
    {
        // Each plugin's Awake runs inside AddComponent, in the order GetTypes lists the types.
        GameObject manager = new GameObject("BepInEx_Manager");
        foreach (Type type in assembly.GetTypes())
            if (type.GetCustomAttribute<BepInPlugin>() != null) manager.AddComponent(type);
    }

    /// <summary>A token whose first part names a game prefab is a station token.</summary>
    private static bool IsStation(string token)
    {
        return ZNetScene.instance.GetPrefab(token.Split(':')[0]) != null;
    }

    /// <summary>prefab:metres[:level] places a station that far from the bench.</summary>
    private static void Place(string[] parts)
    {
        GameObject prefab = ZNetScene.instance.GetPrefab(parts[0]);
        // Metres are measured along +z from the bench at the origin. Without a level part, the
        // prefab's own level stays.
        float metres = float.Parse(parts[1]);
        CraftingStation station = UnityEngine.Object.Instantiate(prefab, new Vector3(0f, 0f, metres), Quaternion.identity).GetComponent<CraftingStation>();
        if (parts.Length > 2) station.m_level = int.Parse(parts[2]);
    }

    private static void AddWorn(string name)
    {
        // The item shares its prefab's SharedData. Durability is a quarter of the maximum, for
        // example 25 of 100, so the item counts as worn.
        ItemDrop.ItemData.SharedData shared = ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData.m_shared;
        Player.m_localPlayer.GetInventory().AddItem(new ItemDrop.ItemData { m_shared = shared, m_durability = shared.m_maxDurability / 4f });
    }

    private static Transform Popup(string path)
    {
        // The popup is found from the root canvas above the station-name label. A null result
        // means the popup has not been built.
        Canvas canvas = InventoryGui.instance.m_craftingStationName.GetComponentInParent<Canvas>();
        return canvas.rootCanvas.transform.Find("SyvaLinPopupCanvas/RebenchStationDropdown/" + path);
    }

    private static void Click(string target)
    {
        Transform rows = Popup("StationScrollFrame/Viewport/AllStations");
        int.TryParse(target, out int row);
        Transform clicked = target == "header" ? InventoryGui.instance.m_craftingStationName.transform.Find("SolvoRiaStationNameDropdown")
            : target == "out" ? Popup("DismissStationDropdown") : rows != null && row >= 1 && row <= rows.childCount ? rows.GetChild(row - 1) : null;
        if (clicked != null && clicked.gameObject.activeInHierarchy) clicked.GetComponent<Button>().onClick.Invoke();
        else Console.WriteLine("  (nothing to click there)");
    }

    private static string Describe()
    {
        InventoryGui gui = InventoryGui.instance;
        CraftingStation station = Player.m_localPlayer.GetCurrentCraftingStation();
        string line = "station: " + (station != null ? Localization.instance.Localize(station.m_name) + " at " +
            Vector3.Distance(bench.transform.position, station.transform.position) + " m" : "none");
        if (!InventoryGui.IsVisible()) line += " | crafting screen closed";
        else
        {
            // GetSelectedRecipeIndex is private, so it is called through Traverse; 1 is added to
            // print a 1-based number.
            line += " | recipe " + (Traverse.Create(gui).Method("GetSelectedRecipeIndex", false).GetValue<int>() + 1);
            Transform button = gui.m_craftingStationName.transform.Find("SolvoRiaStationNameDropdown");
            if (button != null && button.gameObject.activeInHierarchy)
            {
                line += " | header: [" + button.Find("Label").GetComponent<TMP_Text>().text + " v]";
                if (button.GetComponent<Image>().color.r > 0.5f) line += " (selector focused)";
            }
            else line += " | header: " + gui.m_craftingStationName.text;
            Transform rows = Popup("StationScrollFrame/Viewport/AllStations");
            if (rows != null && rows.gameObject.activeInHierarchy) line += " | list:" + Rows(rows);
        }
        foreach (ItemDrop.ItemData item in Player.m_localPlayer.GetInventory().GetAllItems())
            line += " | " + Localization.instance.Localize(item.m_shared.m_name) + " " + item.m_durability + "/" + item.GetMaxDurability();
        return line;
    }

    /// <summary>The rows inside the viewport, the focused one marked with '>'.</summary>
    private static string Rows(Transform rows)
    {
        // World corners run bottom-left, top-left, top-right, bottom-right, so index 0 gives a
        // bottom edge and index 1 a top edge.
        Vector3[] view = new Vector3[4], row = new Vector3[4];
        ((RectTransform)rows.parent).GetWorldCorners(view);
        string text = "";
        for (int i = 0; i < rows.childCount; i++)
        {
            ((RectTransform)rows.GetChild(i)).GetWorldCorners(row);
            // A row more than 1 unit past the viewport's bottom or top edge is out of view and
            // left out.
            if (row[0].y < view[0].y - 1f || row[1].y > view[1].y + 1f) continue;
            // Rows use a lower threshold than the header: a red channel above 0.2 marks focus.
            bool focused = rows.GetChild(i).GetComponent<Image>().color.r > 0.2f;
            text += " " + (focused ? ">" : "") + (i + 1) + " " + rows.GetChild(i).Find("Label").GetComponent<TMP_Text>().text + ";";
        }
        return text + " (" + rows.childCount + " in all)";
    }
}
