// Stand-in for the game's classes that the plugin uses: plain state and the plain rules its
// callers rely on. World.Create builds what the game holds when a world is loaded: its prefabs
// (blank placeholder art), items and recipes, words, inventory screen and the local player.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Humanoid : MonoBehaviour { }

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private readonly Inventory m_inventory = new Inventory();
    private CraftingStation m_currentStation;

    public CraftingStation GetCurrentCraftingStation() { return m_currentStation; }
    public void SetCraftingStation(CraftingStation station) { m_currentStation = station; }
    public Inventory GetInventory() { return m_inventory; }

    public void Message(MessageHud.MessageType type, string msg)
    {
        // Prints to the console, where the game's Player.Message shows the text on the HUD.
        Console.WriteLine("[Message:" + type + "] " + Localization.instance.Localize(msg));
    }
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public float m_rangeBuild = 10f;
    public bool m_canRepair = true;
    public float m_useDistance = 2f;
    // The level its extensions give.
    public int m_level = 1;

    /// <summary>
    /// checkExtensions is ignored and the stored m_level is returned as it is, where the game
    /// counts the extensions placed around the station.
    /// </summary>
    public int GetLevel(bool checkExtensions = true) { return m_level; }

    // Roof and fire needs are not part of this world: every station meets them.
    public bool CheckUsable(Player player, bool showMessage) { return true; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool InUseDistance(Humanoid human)
    {
        return Vector3.Distance(human.transform.position, transform.position) < m_useDistance;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_use");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool repeat, bool alt)
    {
        Player player = user as Player;
        if (repeat || player == null || player != Player.m_localPlayer || !InUseDistance(user) || !CheckUsable(player, true)) return false;
        player.SetCraftingStation(this);
        InventoryGui.instance.Show();
        return true;
    }
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public string m_category = "";
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];

    public class Requirement
    {
        public string m_resItem;
        public int m_amount;
        public bool m_recover;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) { return m_prefabs.Find(p => p.name == name); }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public float m_durability = 100f;

        public float GetMaxDurability() { return m_shared.m_maxDurability; }

        public class SharedData
        {
            public string m_name = "";
            public bool m_canBeReparied = true;
            public float m_maxDurability = 100f;
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public void AddItem(ItemDrop.ItemData item) { m_inventory.Add(item); }
    public List<ItemDrop.ItemData> GetAllItems() { return m_inventory; }

    public void GetWornItems(List<ItemDrop.ItemData> worn)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_shared.m_canBeReparied && item.m_durability < item.GetMaxDurability()) worn.Add(item);
    }
}

public class Recipe
{
    public ItemDrop m_item;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    public GameObject GetItemPrefab(string name) { return m_items.Find(i => i.name == name); }

    public Recipe GetRecipe(ItemDrop.ItemData item)
    {
        return m_recipes.Find(r => r.m_item != null && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
    }
}

public class Localization
{
    private static readonly Regex Token = new Regex(@"\$(\w+)");
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>
    {
        { "KEY_Use", "E" }, { "piece_use", "Use" }, { "msg_repaired", "Repaired" },
        { "piece_workbench", "Workbench" },
        { "piece_forge", "Forge" }, { "piece_blackforge", "Black forge" }, { "piece_magetable", "Galdr table" },
        { "piece_artisanstation", "Artisan table" }, { "piece_stonecutter", "Stonecutter" }, { "piece_cauldron", "Cauldron" },
        { "item_axe_flint", "Flint axe" }, { "item_club", "Club" }, { "item_mace_bronze", "Bronze mace" }, { "item_chest_carapace", "Carapace breastplate" }
    };

    public static Localization instance { get; internal set; }

    /// <summary>Replaces each known $token with its word; an unknown token stays as it is.</summary>
    public string Localize(string text)
    {
        return Token.Replace(text, m =>
        {
            string word;
            return m_translations.TryGetValue(m.Groups[1].Value, out word) ? word : m.Value;
        });
    }
}

/// <summary>Press is the player's input: the button is down during the next frame only.</summary>
public static class ZInput
{
    private static readonly Dictionary<string, int> pressed = new Dictionary<string, int>();
    private static bool gamepad;

    public static void Press(string name)
    {
        pressed[name] = Time.frameCount + 1;
        gamepad = name.StartsWith("Joy", StringComparison.Ordinal);
    }

    public static bool GetButtonDown(string name)
    {
        int frame;
        return pressed.TryGetValue(name, out frame) && frame == Time.frameCount;
    }

    public static bool IsGamepadActive() { return gamepad; }
    public static void ResetButtonStatus(string name) { pressed.Remove(name); }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public TMP_Text m_craftingStationName;
    private GameObject m_root;
    private RectTransform m_crafting;
    private RectTransform m_recipeListRoot;
    private Button m_tabCraft;
    private int m_selectedRecipe;

    /// <summary>Builds its crafting panel under its canvas, in screen pixels.</summary>
    private void Awake()
    {
        instance = this;
        m_root = Panel("root", transform, Vector2.zero, new Vector2(1920f, 1080f)).gameObject;
        m_root.SetActive(false);
        m_crafting = Panel("Crafting", m_root.transform, new Vector2(100f, 100f), new Vector2(600f, 800f));
        m_tabCraft = Panel("TabCraft", m_crafting, new Vector2(0f, 800f), new Vector2(150f, 40f)).gameObject.AddComponent<Button>();
        m_recipeListRoot = Panel("RecipeList", m_crafting, Vector2.zero, new Vector2(600f, 740f));
        m_craftingStationName = Panel("StationName", m_crafting, new Vector2(150f, 760f), new Vector2(300f, 30f)).gameObject.AddComponent<TextMeshProUGUI>();
        m_craftingStationName.font = new TMP_FontAsset { name = "AveriaSerifLibre-Bold" };
        m_craftingStationName.fontSize = 24f;
        m_craftingStationName.color = new Color(1f, 0.82f, 0.54f);
    }

    private static RectTransform Panel(string name, Transform parent, Vector2 position, Vector2 size)
    {
        RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.zero;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    public static bool IsVisible() { return instance != null && instance.m_root.activeSelf; }

    public void Show()
    {
        m_root.SetActive(true);
        m_selectedRecipe = 0;
    }

    public void Hide()
    {
        m_root.SetActive(false);
        Player.m_localPlayer.SetCraftingStation(null);
    }

    /// <summary>While shown: B closes it, and so does leaving the station's use distance.</summary>
    private void Update()
    {
        if (!IsVisible()) return;
        Player player = Player.m_localPlayer;
        CraftingStation station = player.GetCurrentCraftingStation();
        if (ZInput.GetButtonDown("JoyButtonB") || (station != null && !station.InUseDistance(player)))
        {
            Hide();
            return;
        }
        if (ZInput.IsGamepadActive()) UpdateRecipeGamepadInput();
        m_craftingStationName.text = station != null ? Localization.instance.Localize(station.m_name) : "";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateRecipeGamepadInput()
    {
        CraftingStation station = Player.m_localPlayer.GetCurrentCraftingStation();
        int count = station == null ? 0 : ObjectDB.instance.m_recipes.FindAll(r => r.m_craftingStation != null && r.m_craftingStation.m_name == station.m_name).Count;
        if (ZInput.GetButtonDown("JoyDPadUp")) m_selectedRecipe = Mathf.Max(0, m_selectedRecipe - 1);
        if (ZInput.GetButtonDown("JoyDPadDown")) m_selectedRecipe = Mathf.Max(0, Mathf.Min(count - 1, m_selectedRecipe + 1));
    }

    private bool InCraftTab() { return m_tabCraft.gameObject.activeInHierarchy; }
    private int GetSelectedRecipeIndex(bool acceptOneLevelHigher) { return m_selectedRecipe; }

    /// <summary>The current station repairs an item whose recipe names it, at the recipe's level.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CanRepair(ItemDrop.ItemData item)
    {
        CraftingStation station = Player.m_localPlayer.GetCurrentCraftingStation();
        Recipe recipe = ObjectDB.instance.GetRecipe(item);
        if (station == null || recipe == null || !item.m_shared.m_canBeReparied) return false;
        bool named = (recipe.m_repairStation != null && recipe.m_repairStation.m_name == station.m_name) ||
            (recipe.m_craftingStation != null && recipe.m_craftingStation.m_name == station.m_name);
        return named && station.GetLevel() >= recipe.m_minStationLevel;
    }

    private void RepairOneItem()
    {
        Player player = Player.m_localPlayer;
        CraftingStation station = player.GetCurrentCraftingStation();
        if (station == null || !station.CheckUsable(player, true)) return;
        List<ItemDrop.ItemData> worn = new List<ItemDrop.ItemData>();
        player.GetInventory().GetWornItems(worn);
        foreach (ItemDrop.ItemData item in worn)
        {
            if (!CanRepair(item)) continue;
            item.m_durability = item.GetMaxDurability();
            player.Message(MessageHud.MessageType.TopLeft, "$msg_repaired " + item.m_shared.m_name);
            return;
        }
    }
}

public static class World
{
    private static readonly string[] Stations = {
        "piece_workbench", "$piece_workbench", "forge", "$piece_forge", "piece_blackforge", "$piece_blackforge",
        "piece_magetable", "$piece_magetable", "piece_artisanstation", "$piece_artisanstation",
        "piece_stonecutter", "$piece_stonecutter", "piece_cauldron", "$piece_cauldron"
    };

    /// <summary>Unloads the previous world, if any, and loads a new one.</summary>
    public static void Create()
    {
        foreach (GameObject go in GameObject.all.FindAll(g => g.transform.parent == null)) UnityEngine.Object.Destroy(go);
        GameObject prefabs = new GameObject("_GamePrefabs");
        prefabs.SetActive(false);
        ZNetScene.instance = new GameObject("_ZNetScene").AddComponent<ZNetScene>();
        PieceTable hammer = Prefab(prefabs, "_HammerPieceTable").AddComponent<PieceTable>();
        for (int i = 0; i < Stations.Length; i += 2)
        {
            GameObject station = Prefab(prefabs, Stations[i]);
            station.AddComponent<CraftingStation>().m_name = Stations[i + 1];
            station.AddComponent<Piece>().m_name = Stations[i + 1];
            hammer.m_pieces.Add(station);
        }
        AddArtisanModel(ZNetScene.instance.GetPrefab("piece_artisanstation"));

        ObjectDB.instance = new GameObject("_ObjectDB").AddComponent<ObjectDB>();
        AddItem(prefabs, "AxeFlint", "$item_axe_flint", "piece_workbench", 1);
        AddItem(prefabs, "Club", "$item_club", "piece_workbench", 1);
        AddItem(prefabs, "MaceBronze", "$item_mace_bronze", "forge", 2);
        AddItem(prefabs, "ArmorCarapaceChest", "$item_chest_carapace", "piece_blackforge", 1);
        Localization.instance = new Localization();

        GameObject gui = new GameObject("GUI", typeof(RectTransform), typeof(Canvas));
        RectTransform screen = (RectTransform)gui.transform;
        screen.sizeDelta = new Vector2(1920f, 1080f);
        screen.localPosition = new Vector3(960f, 540f, 0f);
        gui.AddComponent<InventoryGui>();
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
    }

    private static GameObject Prefab(GameObject holder, string name)
    {
        GameObject prefab = new GameObject(name);
        prefab.transform.SetParent(holder.transform, false);
        ZNetScene.instance.m_prefabs.Add(prefab);
        return prefab;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static Texture2D Blank(string name, int size)
    {
        Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = name };
        Color32[] grey = new Color32[size * size];
        for (int i = 0; i < grey.Length; i++) grey[i] = new Color32(128, 128, 128, 255);
        texture.SetPixels32(grey);
        return texture;
    }

    /// <summary>A blank placeholder holding the parts, names and textures the plugin looks for.</summary>
    private static void AddArtisanModel(GameObject artisan)
    {
        GameObject table = Child(Child(Child(artisan, "New"), "high"), "ArtisanTable.004");
        Mesh mesh = new Mesh { name = "ArtisanTable.004", vertices = new[] { new Vector3(-1f, 0f, -0.5f), new Vector3(1f, 1.2f, 0.5f) } };
        mesh.RecalculateBounds();
        table.AddComponent<MeshFilter>().sharedMesh = mesh;
        Material body = new Material("ArtisanTable");
        body.SetTexture("_MainTex", Blank("Artisan_Table_d", 256));
        body.SetColor("_Color", Color.white);
        table.AddComponent<MeshRenderer>().sharedMaterials = new[] { body };

        GameObject tear = Child(artisan, "Tear");
        Material liquid = new Material("TearChanal");
        liquid.SetTexture("_MainTex", Blank("TearChanal_d", 128));
        liquid.SetColor("_Color", Color.white);
        tear.AddComponent<MeshRenderer>().sharedMaterials = new[] { liquid };
        GameObject smoke = Child(tear, "smoke_expl");
        ParticleSystem.MainModule main = smoke.AddComponent<ParticleSystem>().main;
        main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 1f, 1f, 0.6f));
        Material mist = new Material("smoke_soft");
        mist.SetColor("_TintColor", new Color(1f, 1f, 1f, 0.5f));
        smoke.AddComponent<ParticleSystemRenderer>().sharedMaterials = new[] { mist };
    }

    private static void AddItem(GameObject holder, string prefab, string token, string station, int level)
    {
        ItemDrop item = Prefab(holder, prefab).AddComponent<ItemDrop>();
        item.m_itemData.m_shared.m_name = token;
        ObjectDB.instance.m_items.Add(item.gameObject);
        ObjectDB.instance.m_recipes.Add(new Recipe
        {
            m_item = item,
            m_craftingStation = ZNetScene.instance.GetPrefab(station).GetComponent<CraftingStation>(),
            m_minStationLevel = level
        });
    }
}
