/*
 * Adds a buildable bench, cloned from the Artisan Table, that opens the crafting screen of real
 * crafting stations standing near it. When it is used, the plugin scans for nearby stations and
 * runs the chosen station's own Interact. A range postfix keeps that station usable while the
 * player stays at the bench. An overlay dropdown on the crafting-station name switches between
 * stations by mouse or gamepad, and can hand gamepad focus to and from an optional filter plugin.
 * An opt-in coroutine calls the game's one-item repair repeatedly, with repair eligibility widened
 * only for the length of each call. All of this shares static session state (activeBench,
 * activeSource, stationChoices), which Update and the inventory postfix tear down once the player
 * walks away or the screen closes.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ObteZo.UniversalRebench
{
    /// <summary>
    /// Single plugin component; every patch it installs reads the static fields below, so only one
    /// session (one bench, one routed source station) exists at a time.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public sealed class SyvaLinPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "obtezo.universalrebench";
        public const string PluginName = "SyvaLin";
        public const string PluginVersion = "1.0.3";

        /// <summary>
        /// Prefab name of the new piece; IsOurBench matches placed instances by this prefix, so
        /// "piece_syvalin(Clone)" also counts.
        /// </summary>
        private const string PieceName = "piece_syvalin";
        private const string ArtisanName = "piece_artisanstation";
        /// <summary>
        /// Maximum player-to-bench distance in metres; beyond this PlayerNearBench fails, and
        /// Update ends the session on its next frame.
        /// </summary>
        private const float UseRadius = 3.1f;

        private Harmony harmony;
        private ConfigEntry<float> searchRadius;
        private ConfigEntry<string> benchHex;
        private ConfigEntry<string> peltHex;
        private ConfigEntry<string> metalHex;
        private ConfigEntry<string> gemLiquidHex;
        private ConfigEntry<string> mistHex;
        private ConfigEntry<bool> mistEnabled;
        private ConfigEntry<bool> showRemote;
        private ConfigEntry<float> remoteScale;
        private ConfigEntry<float> remoteOffsetX;
        private ConfigEntry<float> remoteOffsetY;
        private ConfigEntry<float> remoteOffsetZ;
        private ConfigEntry<string> chainHex;
        private ConfigEntry<string> toolsHex;
        private ConfigEntry<bool> appearanceMaterialReport;
        private ConfigEntry<bool> autoRepairEnabled;
        private ConfigEntry<int> maxAutoRepairs;
        /// <summary>
        /// Reused buffer for worn items; refilled on each repair iteration so durability can be
        /// summed before and after the same native call.
        /// </summary>
        private static readonly List<ItemDrop.ItemData> repairSnapshot = new List<ItemDrop.ItemData>();
        /// <summary>
        /// Recipe lookups keyed by the item's shared name, including null results so an item with
        /// no recipe is not looked up again; cleared before and after each repair run.
        /// </summary>
        private static readonly Dictionary<string, Recipe> repairRecipes = new Dictionary<string, Recipe>();
        /// <summary>
        /// True only while the reflective RepairOneItem call runs, so ScopedCanRepairPostfix widens
        /// CanRepair for the auto-repair loop and nowhere else.
        /// </summary>
        private static bool repairEligibilityScope;
        private static MethodInfo nativeRepairOne;
        /// <summary>
        /// Set only when CanRepair is patched and RepairOneItem has an accepted signature;
        /// StartAutoRepair does nothing without it.
        /// </summary>
        private static bool nativeRepairReady;
        private static Coroutine repairRoutine;

        private static SyvaLinPlugin instance;
        /// <summary>
        /// The bench the player used; null whenever no session is active.
        /// </summary>
        private static CraftingStation activeBench;
        /// <summary>
        /// The real station whose crafting screen is open; the local player's current crafting
        /// station is compared against it to decide whether the screen belongs to this session.
        /// </summary>
        private static CraftingStation activeSource;
        /// <summary>
        /// Nearby stations found by the last scan, one per prefab name, sorted by display name; the
        /// dropdown rows and optionIndex index into this list.
        /// </summary>
        private static readonly List<StationChoice> stationChoices = new List<StationChoice>();
        /// <summary>
        /// Time of the last routing; Update allows one second after it for the inventory to appear
        /// before a hidden inventory ends the session.
        /// </summary>
        private static float proxyLastUsed;
        /// <summary>
        /// True only during the native Interact call in RouteTo, so InUseDistancePostfix reports
        /// the target in range before it has become the current station.
        /// </summary>
        private static bool pendingNativeInteraction;
        /// <summary>
        /// Last frame on which the filter plugin's gamepad handler is swallowed; -1 disables the
        /// swallow.
        /// </summary>
        private static int suppressFilterThroughFrame = -1;

        /// <summary>
        /// The InventoryGui the header was built for; a different instance makes
        /// InventoryUpdatePostfix build the header again.
        /// </summary>
        private static InventoryGui trackedGui;
        private static GameObject headerOverlay;
        private static GameObject stationButton;
        private static TextMeshProUGUI buttonLabel;
        private static TextMeshProUGUI dropdownArrow;
        private static GameObject optionsPanel;
        /// <summary>
        /// Whether the dropdown list exists; optionIndex is the highlighted row, valid only while
        /// this is true.
        /// </summary>
        private static bool optionsOpen;
        private static int optionIndex;
        /// <summary>
        /// Upper bound on rows shown at once; longer lists scroll inside the frame.
        /// </summary>
        private const int MaxVisibleRows = 18;
        /// <summary>
        /// Row pitch in UI units; each row is 25 tall, leaving a 1-unit gap between rows.
        /// </summary>
        private const float OptionHeight = 26f;
        private static Transform craftingTabParent;
        private static readonly List<Button> optionButtons = new List<Button>();
        private static ScrollRect stationScroll;
        /// <summary>
        /// The native station-name text, whose alpha is zeroed while the dropdown covers it; the
        /// original color is kept so it can be restored exactly.
        /// </summary>
        private static TMP_Text hiddenNativeStationName;
        private static Color nativeStationNameOriginalColor;
        private static readonly Color NormalOption = new Color(0.15f, 0.13f, 0.11f, 1f);
        private static readonly Color SelectedOption = new Color(0.28f, 0.21f, 0.10f, 1f);
        /// <summary>
        /// While true, gamepad directions and A drive the dropdown instead of the recipe list.
        /// </summary>
        private static bool gamepadSelectorFocus;
        /// <summary>
        /// Set when the optional filter plugin's handler was patched; GamepadRecipePrefix then
        /// leaves the craft tab to that bridge.
        /// </summary>
        private static bool craftFilterBridgeEnabled;
        /// <summary>
        /// Reflected ZInput methods, resolved once by ResolveGamepadInput; every pad helper returns
        /// false when they are missing.
        /// </summary>
        private static MethodInfo padPressed;
        private static MethodInfo padActive;
        private static MethodInfo padReset;
        private static bool padResolved;
        private static float nextHeaderAttempt;
        /// <summary>
        /// Reflected static members of the optional filter plugin, resolved once by
        /// CraftFilterOnHeader.
        /// </summary>
        private static FieldInfo craftFilterFocus;
        private static FieldInfo craftFilterPopup;
        private static MethodInfo craftFilterPaint;
        private static bool filterResolved;
        /// <summary>
        /// Cached recipe list root of trackedGui, which gives CraftPanelVisible its fast path.
        /// </summary>
        private static RectTransform nativeRecipeListRoot;
        /// <summary>
        /// Text whose font the dropdown labels copy and whose GetPreferredValues sizes the list
        /// width.
        /// </summary>
        private static TMP_Text dropdownFontSource;
        private static readonly string[] PeltPartNames = new string[] {
            "pelt", "hide", "leather", "fur", "skin", "cloth", "rug", "fabric", "trollhide"
        };
        private static readonly string[] ChainPartNames = new string[] {
            "chain", "links", "chainlink", "link_chain", "hanginglink"
        };
        private static readonly string[] ToolPartNames = new string[] {
            "tools", "tool_", "_tool", "hammer", "tongs", "anvil", "pliers", "wrench",
            "chisel", "saw", "axehead", "axe_head", "clamp", "vise", "vice", "file_tool"
        };
        /// <summary>
        /// Frames to wait after the inventory appears before the first repair; the session is
        /// checked again on each of them.
        /// </summary>
        private const int InitialRepairDelayFrames = 3;

        /// <summary>
        /// One dropdown entry: the nearest station of a given prefab, with the level read at scan
        /// time as a fallback for CurrentLevel.
        /// </summary>
        private sealed class StationChoice
        {
            public CraftingStation Station;
            public string DisplayName;
            public string PrefabName;
            public float Distance;
            public int Level;
        }

        /// <summary>
        /// Binds config, subscribes registration to the vanilla-prefab event and installs every
        /// patch; setting instance first matters because the static patches check it.
        /// </summary>
        private void Awake()
        {
            instance = this;

            searchRadius = Config.Bind(
                "General", "StationSearchRadius", 15f,
                "Maximum distance in metres from the Universal Rebench to any real crafting station (2–30). Does not change vanilla station requirements.");
            benchHex = Config.Bind("Appearance", "BenchHex", "#101010",
                "Color of the Universal Rebench body. Edit this hex value, then restart Valheim.");
            peltHex = Config.Bind(
                "Appearance", "PeltHex", "#0095da",
                "Pelt texture color (Rebench Blue by default). Existing configs keep their saved value. Restart Valheim after editing.");
            metalHex = Config.Bind(
                "Appearance", "MetalHex", "#777B82",
                "Experimental shared metal atlas region tint for chain, tools, gears, and pestle. These components are NOT independently isolated. Restart Valheim after editing.");
            gemLiquidHex = Config.Bind(
                "Appearance", "GemLiquidHex", "#e91919",
                "Optional color for an identifiable Artisan Table TearChanal/TearChannel diffuse texture. If no matching texture exists on the cloned model, the original crystal and liquid appearance is preserved. Restart Valheim after editing.");
            mistEnabled = Config.Bind(
                "Appearance", "TintCrystalMist", true,
                "Tint only the smoke particles behind the crystal. The pelt, crystal, and liquid are unchanged.");
            mistHex = Config.Bind(
                "Appearance", "CrystalMistHex", "#e91919",
                "Color for the mist behind the hanging crystal. Restart Valheim after changing.");
            showRemote = Config.Bind("Appearance", "ShowRemote", true,
                "Show a small decorative universal TV remote resting on the blue pelt. Restart Valheim after changing.");
            remoteScale = Config.Bind("Remote Position", "Scale", 1f,
                "Remote size multiplier (0.5 to 1.5). Restart Valheim after changing.");
            remoteOffsetX = Config.Bind("Remote Position", "OffsetX", -0.25f,
                "Fine-tune remote placement left/right in bench-local meters. Restart Valheim after changing.");
            remoteOffsetY = Config.Bind("Remote Position", "OffsetY", -0.51f,
                "Fine-tune remote placement height in bench-local meters. Restart Valheim after changing.");
            remoteOffsetZ = Config.Bind("Remote Position", "OffsetZ", 1f,
                "Fine-tune remote placement front/back in bench-local meters. Restart Valheim after changing.");
            chainHex = Config.Bind(
                "Appearance", "ChainHex", "#e91919",
                "Reserved for a future independently colorable chain; Artisan Table currently shares its texture/mesh.");
            toolsHex = Config.Bind(
                "Appearance", "ToolsHex", "#C0C0C0",
                "Reserved for future independently colorable tools; not applied in this build.");
            appearanceMaterialReport = Config.Bind("Appearance", "LogMaterialMap", false,
                "Legacy v0.1.13 diagnostic option. The texture-atlas tint now logs a compact result automatically.");
            autoRepairEnabled = Config.Bind(
                "Auto Repair", "Enabled", false,
                "Experimental: when opening Universal Rebench, repair eligible worn items using Valheim's native repair routine. Off by default. Does not move or equip any items.");
            maxAutoRepairs = Config.Bind(
                "Auto Repair", "MaxRepairsPerInteraction", 64,
                "Hard safety limit (1-128) for auto repairs per Rebench interaction. One native repair call per frame; stops immediately if no repair occurs.");

            // Piece registration needs the vanilla Artisan Table prefab, so it waits for this
            // event; RegisterBench unsubscribes itself on its first run.
            PrefabManager.OnVanillaPrefabsAvailable += RegisterBench;
            harmony = new Harmony(PluginGuid);
            // Interact and InUseDistance are the routing core and log an error when absent; hover
            // text is cosmetic and patched only if present.
            PatchRequired("Interact", nameof(InteractPrefix), true);
            PatchRequired("InUseDistance", nameof(InUseDistancePostfix), false);
            PatchOptional("GetHoverText", nameof(HoverTextPostfix), false);
            // Each of these helpers handles its own missing API, so one failing leaves the others
            // in place.
            PatchInventoryUpdate();
            PatchGamepadNavigation();
            PatchCraftFilterInputBridge();
            PatchScopedRepairEligibility();
            Logger.LogInfo("SyvaLin 1.0.3 loaded. Native station-name dropdown; Craft Filter remains optional.");
        }

        /// <summary>
        /// Unsubscribes, stops any repair coroutine, destroys the UI and clears the session before
        /// removing every patch this Harmony id made.
        /// </summary>
        private void OnDestroy()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterBench;
            StopAutoRepair();
            ResetSession();
            if (harmony != null) harmony.UnpatchAll(harmony.Id);
            if (instance == this) instance = null;
        }

        /// <summary>
        /// Patches a CraftingStation method as prefix or postfix; when either method cannot be
        /// found it logs an error and patches nothing.
        /// </summary>
        private void PatchRequired(string methodName, string patchName, bool isPrefix)
        {
            MethodInfo target = AccessTools.Method(typeof(CraftingStation), methodName);
            MethodInfo patch = AccessTools.Method(typeof(SyvaLinPlugin), patchName);
            if (target == null || patch == null)
            {
                Logger.LogError("Required crafting API missing: " + methodName + ". Prototype cannot provide station routing.");
                return;
            }
            if (isPrefix) harmony.Patch(target, prefix: new HarmonyMethod(patch));
            else harmony.Patch(target, postfix: new HarmonyMethod(patch));
        }

        /// <summary>
        /// Same as PatchRequired but silent when the target or patch method is missing.
        /// </summary>
        private void PatchOptional(string methodName, string patchName, bool isPrefix)
        {
            MethodInfo target = AccessTools.Method(typeof(CraftingStation), methodName);
            MethodInfo patch = AccessTools.Method(typeof(SyvaLinPlugin), patchName);
            if (target == null || patch == null) return;
            if (isPrefix) harmony.Patch(target, prefix: new HarmonyMethod(patch));
            else harmony.Patch(target, postfix: new HarmonyMethod(patch));
        }

        /// <summary>
        /// Postfix on InventoryGui.Update that shows, sizes and hides the dropdown header each
        /// frame.
        /// </summary>
        private void PatchInventoryUpdate()
        {
            MethodInfo target = AccessTools.Method(typeof(InventoryGui), "Update");
            MethodInfo patch = AccessTools.Method(typeof(SyvaLinPlugin), nameof(InventoryUpdatePostfix));
            if (target == null || patch == null)
            {
                Logger.LogWarning("InventoryGui.Update unavailable; station-name dropdown cannot be displayed.");
                return;
            }
            harmony.Patch(target, postfix: new HarmonyMethod(patch));
        }

        /// <summary>
        /// Enables auto-repair only if CanRepair(ItemData) and RepairOneItem both exist; the
        /// eligibility postfix is installed before nativeRepairReady is set.
        /// </summary>
        private void PatchScopedRepairEligibility()
        {
            MethodInfo target = AccessTools.Method(typeof(InventoryGui), "CanRepair", new Type[] { typeof(ItemDrop.ItemData) });
            MethodInfo patch = AccessTools.Method(typeof(SyvaLinPlugin), nameof(ScopedCanRepairPostfix));
            nativeRepairOne = AccessTools.Method(typeof(InventoryGui), "RepairOneItem");
            if (target == null || patch == null || nativeRepairOne == null)
            {
                Logger.LogWarning("Native repair API unavailable. Experimental auto-repair disabled; all other Rebench functions remain enabled.");
                return;
            }
            ParameterInfo[] p = nativeRepairOne.GetParameters();
            // Accepts RepairOneItem() or RepairOneItem(bool); for example a (bool, int) signature
            // or a single int parameter is rejected, which leaves auto-repair off.
            if (p.Length != 0 && (p.Length != 1 || p[0].ParameterType != typeof(bool)))
            {
                Logger.LogWarning("Unexpected RepairOneItem signature. Experimental auto-repair disabled.");
                return;
            }
            harmony.Patch(target, postfix: new HarmonyMethod(patch));
            nativeRepairReady = true;
        }

        /// <summary>
        /// Turns a false CanRepair into true for an item the routed stations could repair; it never
        /// turns true into false and does nothing outside the repair scope.
        /// </summary>
        private static void ScopedCanRepairPostfix(ItemDrop.ItemData item, ref bool __result)
        {
            if (!repairEligibilityScope || __result || item == null || item.m_shared == null ||
                !item.m_shared.m_canBeReparied || activeBench == null || instance == null) return;
            Player player = Player.m_localPlayer;
            // The player must still be within UseRadius of the bench, the same check that keeps
            // the session alive.
            if (player == null || !PlayerNearBench(player, activeBench)) return;
            try
            {
                Recipe recipe;
                string name = item.m_shared.m_name;
                if (string.IsNullOrEmpty(name)) return;
                // A missing recipe is cached as null too, so with ten worn items of one name
                // ObjectDB is searched once per run.
                if (!repairRecipes.TryGetValue(name, out recipe))
                {
                    recipe = ObjectDB.instance != null ? ObjectDB.instance.GetRecipe(item) : null;
                    repairRecipes[name] = recipe;
                }
                if (recipe == null) return;
                // Any scanned station may qualify, not only the one currently routed, provided it
                // can repair, is still within the search radius and passes its own usable check.
                foreach (StationChoice choice in stationChoices)
                {
                    CraftingStation station = choice.Station;
                    if (station == null || !station.m_canRepair || !instance.SourceWithinRange(activeBench, station)) continue;
                    // Matches by station m_name against either the recipe's repair station or its
                    // crafting station.
                    bool eligible = (recipe.m_repairStation != null && recipe.m_repairStation.m_name == station.m_name) ||
                                    (recipe.m_craftingStation != null && recipe.m_craftingStation.m_name == station.m_name);
                    // The station level is capped at 4 before comparing; for example a level-6
                    // station meets a recipe needing 4, and one at level 3 does not.
                    if (!eligible || Mathf.Min(station.GetLevel(true), 4) < recipe.m_minStationLevel ||
                        !station.CheckUsable(player, false)) continue;
                    __result = true;
                    return;
                }
            }
            catch (Exception e)
            {
                if (instance != null) instance.Logger.LogWarning("Auto-repair eligibility check skipped: " + e.Message);
            }
        }

        /// <summary>
        /// Restarts the repair coroutine for the current bench and source; it needs OpenDefault to
        /// have routed first so activeSource is set.
        /// </summary>
        private void StartAutoRepair()
        {
            StopAutoRepair();
            if (!autoRepairEnabled.Value || !nativeRepairReady || activeBench == null || activeSource == null) return;
            repairRoutine = StartCoroutine(AutoRepairOnce(activeBench, activeSource));
        }

        /// <summary>
        /// Stops the coroutine and clears the scope flag and both caches, so a stopped run cannot
        /// leave CanRepair widened.
        /// </summary>
        private void StopAutoRepair()
        {
            if (repairRoutine != null)
            {
                StopCoroutine(repairRoutine);
                repairRoutine = null;
            }
            repairEligibilityScope = false;
            repairRecipes.Clear();
            repairSnapshot.Clear();
        }

        /// <summary>
        /// Waits up to 10 frames for the inventory, then InitialRepairDelayFrames more, then calls
        /// native repair once per frame until it stops helping or the cap is reached.
        /// </summary>
        private IEnumerator AutoRepairOnce(CraftingStation bench, CraftingStation source)
        {
            int attempts = 0;
            while (!InventoryGui.IsVisible() && attempts++ < 10) yield return null;
            Player player = Player.m_localPlayer;
            if (player == null || !InventoryGui.IsVisible() || !CanAutoRepairHere(player, bench, source))
            {
                repairRoutine = null;
                yield break;
            }
            for (int i = 0; i < InitialRepairDelayFrames; i++)
            {
                if (player == null || !InventoryGui.IsVisible() || !CanAutoRepairHere(player, bench, source))
                {
                    repairRoutine = null;
                    yield break;
                }
                yield return null;
            }
            int repaired = 0;
            // The configured cap is clamped; 0 becomes 1 and 200 becomes 128.
            int cap = Mathf.Clamp(maxAutoRepairs.Value, 1, 128);
            repairRecipes.Clear();
            try
            {
                // The session is checked again each iteration; moving away or switching station
                // ends the loop.
                while (repaired < cap && CanAutoRepairHere(player, bench, source))
                {
                    InventoryGui gui = InventoryGui.instance;
                    if (gui == null || !InventoryGui.IsVisible()) break;
                    Inventory inventory = player.GetInventory();
                    if (inventory == null) break;
                    repairSnapshot.Clear();
                    inventory.GetWornItems(repairSnapshot);
                    // No worn items left means nothing to repair, so the loop ends.
                    if (repairSnapshot.Count == 0) break;
                    // Success is measured by total durability rather than by the call's return,
                    // with negative durability counted as zero.
                    float before = 0f;
                    foreach (ItemDrop.ItemData item in repairSnapshot)
                        if (item != null && item.m_shared != null) before += Mathf.Max(0f, item.m_durability);
                    // Scope is on only around the reflective call, and the inner finally turns it
                    // off even if Invoke throws.
                    repairEligibilityScope = true;
                    try
                    {
                        // The one-bool form gets false; the parameterless form gets null
                        // arguments.
                        object[] args = nativeRepairOne.GetParameters().Length == 0 ? null : new object[] { false };
                        nativeRepairOne.Invoke(gui, args);
                    }
                    finally { repairEligibilityScope = false; }
                    float after = 0f;
                    foreach (ItemDrop.ItemData item in repairSnapshot)
                        if (item != null && item.m_shared != null) after += Mathf.Max(0f, item.m_durability);
                    // Stops as soon as a call raises total durability by no more than 0.001, so an
                    // item the game will not fix cannot cause up to cap empty calls.
                    if (after <= before + 0.001f) break;
                    repaired++;
                    // One repair per frame, which gives the game a frame to process each before
                    // the next.
                    yield return null;
                }
            }
            finally
            {
                repairEligibilityScope = false;
                repairSnapshot.Clear();
                repairRecipes.Clear();
                repairRoutine = null;
            }
            if (repaired > 0)
                Logger.LogInfo("Universal Rebench auto-repaired " + repaired + " items via native repair (" + stationChoices.Count + " nearby station types).");
        }

        /// <summary>
        /// Requires the same bench and source that started the run, the player at the bench, the
        /// source within the search radius and still the player's current station, and the source
        /// able to repair and usable.
        /// </summary>
        private bool CanAutoRepairHere(Player player, CraftingStation bench, CraftingStation source)
        {
            return player != null && activeBench == bench && activeSource == source && PlayerNearBench(player, bench) &&
                SourceWithinRange(bench, source) && player.GetCurrentCraftingStation() == source &&
                source.m_canRepair && source.CheckUsable(player, false);
        }

        /// <summary>
        /// Prefix on the recipe gamepad handler for entering and driving the selector, and a
        /// first-priority Update prefix so B is handled before the inventory reacts.
        /// </summary>
        private void PatchGamepadNavigation()
        {
            MethodInfo target = AccessTools.Method(typeof(InventoryGui), "UpdateRecipeGamepadInput");
            MethodInfo patch = AccessTools.Method(typeof(SyvaLinPlugin), nameof(GamepadRecipePrefix));
            if (target == null || patch == null)
            {
                Logger.LogWarning("Controller navigation callback unavailable; mouse selection still works.");
                return;
            }
            harmony.Patch(target, prefix: new HarmonyMethod(patch) { priority = Priority.First });

            MethodInfo cancel = AccessTools.Method(typeof(InventoryGui), "Update");
            MethodInfo cancelPatch = AccessTools.Method(typeof(SyvaLinPlugin), nameof(GamepadCancelPrefix));
            if (cancel != null && cancelPatch != null)
                harmony.Patch(cancel, prefix: new HarmonyMethod(cancelPatch) { priority = Priority.First });
        }

        /// <summary>
        /// Looks up the optional filter plugin by full type name; if it is absent nothing is
        /// patched and the bridge stays off.
        /// </summary>
        private void PatchCraftFilterInputBridge()
        {
            Type filter = AccessTools.TypeByName("ObteZo.ModOrigin.ModOriginPlugin");
            if (filter == null) return;
            MethodInfo handler = AccessTools.Method(filter, "HandleRecipeGamepadInput");
            MethodInfo prefix = AccessTools.Method(typeof(SyvaLinPlugin), nameof(CraftFilterInputPrefix));
            if (handler != null && prefix != null)
            {
                harmony.Patch(handler, prefix: new HarmonyMethod(prefix) { priority = Priority.First });
                craftFilterBridgeEnabled = true;
                Logger.LogInfo("Optional Craft Filter controller-focus handoff enabled.");
            }
        }

        /// <summary>
        /// Prefix on the optional Craft Filter mod's gamepad handler. For one frame after a
        /// dropdown selection with A, it swallows that mod's input so the same press is not acted
        /// on again. While our selector has focus, input goes to the dropdown alone. Pressing left while
        /// the filter's header area is focused, with its popup closed, hands focus to our selector.
        /// </summary>
        private static bool CraftFilterInputPrefix(ref bool __result)
        {
            // Swallows the handler on this frame and the next after an A selection, since
            // HandleSelectorInput sets the frame to the current frame plus one.
            if (Time.frameCount <= suppressFilterThroughFrame) { __result = false; return false; }
            // Outside this session's craft tab, or without a gamepad, the filter plugin runs
            // normally.
            if (trackedGui == null || !IsOurCraftingScreen(trackedGui) || !IsCraftTab(trackedGui) || !PadActive()) return true;

            if (gamepadSelectorFocus) { HandleSelectorInput(trackedGui); __result = true; return false; }
            if (CraftFilterOnHeader() && PadLeft()) { EnterSelectorFocus(); __result = false; return false; }
            return true;
        }

        /// <summary>
        /// Takes gamepad focus and writes -1 into the filter plugin's focus field, then asks it to
        /// repaint, so its focus no longer sits on the area CraftFilterOnHeader tests.
        /// </summary>
        private static void EnterSelectorFocus()
        {
            gamepadSelectorFocus = true;
            try
            {
                // Reflection failures are only logged; selector focus stays taken either way.
                if (craftFilterFocus != null) craftFilterFocus.SetValue(null, -1);
                if (craftFilterPaint != null) craftFilterPaint.Invoke(null, null);
            }
            catch (Exception e) { if (instance != null) instance.Logger.LogWarning("Filter focus handoff: " + e.Message); }
            if (instance != null) instance.Logger.LogInfo("Rebench controller focus entered.");
        }

        /// <summary>
        /// Closes the list, drops selector focus and, on the craft tab with the bridge resolved,
        /// writes 0 back into the filter's focus field, the value CraftFilterOnHeader treats as the
        /// header area.
        /// </summary>
        private static void ReturnSelectorFocusToCrafting(InventoryGui gui)
        {
            if (optionsOpen) CloseOptions();
            gamepadSelectorFocus = false;
            if (!IsCraftTab(gui) || craftFilterFocus == null) return;
            try
            {
                craftFilterFocus.SetValue(null, 0);
                if (craftFilterPaint != null) craftFilterPaint.Invoke(null, null);
            }
            catch (Exception e) { if (instance != null) instance.Logger.LogWarning("Return to Type filter: " + e.Message); }
        }

        /// <summary>
        /// With the list open, up or down moves the highlight with wrap-around and A routes to the
        /// highlighted station; with the list closed, A opens it and right or down gives focus
        /// back.
        /// </summary>
        private static void HandleSelectorInput(InventoryGui gui)
        {
            if (instance == null) return;
            if (optionsOpen)
            {
                if (stationChoices.Count == 0) { CloseOptions(); return; }
                // Wraps in both directions; with 5 choices, up from row 0 gives (0-1+5)%5 = 4 and
                // down from row 4 gives 0.
                if (PadUp()) instance.FocusOption((optionIndex - 1 + stationChoices.Count) % stationChoices.Count);
                else if (PadBelow()) instance.FocusOption((optionIndex + 1) % stationChoices.Count);
                else if (PadDown("JoyButtonA") && optionIndex >= 0 && optionIndex < stationChoices.Count)
                {
                    // Marks this frame and the next so the filter plugin's handler does not also
                    // act on the same A press.
                    suppressFilterThroughFrame = Time.frameCount + 1;
                    instance.RouteTo(stationChoices[optionIndex]);
                }
                return;
            }
            // Opening always starts the highlight on row 0, since OpenOptions resets optionIndex.
            if (PadDown("JoyButtonA")) instance.OpenOptions();
            else if (PadRight() || PadBelow()) ReturnSelectorFocusToCrafting(gui);
        }

        /// <summary>
        /// Calls InventoryGui.InCraftTab by reflection on every call; a missing method or any
        /// exception counts as not on the craft tab.
        /// </summary>
        private static bool IsCraftTab(InventoryGui gui)
        {
            if (gui == null) return false;
            try
            {
                MethodInfo method = AccessTools.Method(typeof(InventoryGui), "InCraftTab", Type.EmptyTypes);
                return method != null && (bool)method.Invoke(gui, null);
            }
            catch { return false; }
        }

        /// <summary>
        /// Resolves once, even on failure, so a missing ZInput is not searched for again every
        /// frame.
        /// </summary>
        private static void ResolveGamepadInput()
        {
            if (padResolved) return;
            padResolved = true;
            Type zinput = AccessTools.TypeByName("ZInput");
            if (zinput == null) return;
            padPressed = AccessTools.Method(zinput, "GetButtonDown", new Type[] { typeof(string) });
            padActive = AccessTools.Method(zinput, "IsGamepadActive", Type.EmptyTypes);
            padReset = AccessTools.Method(zinput, "ResetButtonStatus", new Type[] { typeof(string) });
        }

        private static bool PadActive()
        {
            ResolveGamepadInput();
            try { return padActive != null && (bool)padActive.Invoke(null, null); }
            catch { return false; }
        }

        /// <summary>
        /// Reports a button press for the named input, or false when GetButtonDown was not found or
        /// throws.
        /// </summary>
        private static bool PadDown(string name)
        {
            try { return padPressed != null && (bool)padPressed.Invoke(null, new object[] { name }); }
            catch { return false; }
        }

        /// <summary>
        /// Each direction accepts the D-pad and either stick.
        /// </summary>
        private static bool PadUp() { return PadDown("JoyDPadUp") || PadDown("JoyLStickUp") || PadDown("JoyRStickUp"); }
        private static bool PadBelow() { return PadDown("JoyDPadDown") || PadDown("JoyLStickDown") || PadDown("JoyRStickDown"); }
        private static bool PadLeft() { return PadDown("JoyDPadLeft") || PadDown("JoyLStickLeft") || PadDown("JoyRStickLeft"); }
        private static bool PadRight() { return PadDown("JoyDPadRight") || PadDown("JoyLStickRight") || PadDown("JoyRStickRight"); }

        /// <summary>
        /// Resolves the filter plugin's static fields on first use; true only when its focus field
        /// holds 0 and its popup is not open.
        /// </summary>
        private static bool CraftFilterOnHeader()
        {
            if (!filterResolved)
            {
                filterResolved = true;
                Type plugin = AccessTools.TypeByName("ObteZo.ModOrigin.ModOriginPlugin");
                if (plugin != null)
                {
                    craftFilterFocus = AccessTools.Field(plugin, "padFilterFocus");
                    craftFilterPopup = AccessTools.Field(plugin, "padPopupOpen");
                    craftFilterPaint = AccessTools.Method(plugin, "PaintPadFocus");
                }
            }
            if (craftFilterFocus == null) return false;
            try
            {
                bool filterPopupOpen = craftFilterPopup != null && (bool)craftFilterPopup.GetValue(null);
                int focusedCraftArea = (int)craftFilterFocus.GetValue(null);
                return focusedCraftArea == 0 && !filterPopupOpen;
            }
            catch { return false; }
        }

        /// <summary>
        /// The full test that the visible crafting screen belongs to this session: header button
        /// active, player at the bench, inventory visible, routed station current and craft panel
        /// shown.
        /// </summary>
        private static bool IsOurCraftingScreen(InventoryGui gui)
        {
            return gui != null && stationButton != null && stationButton.activeInHierarchy &&
                activeBench != null && activeSource != null && Player.m_localPlayer != null &&
                PlayerNearBench(Player.m_localPlayer, activeBench) && InventoryGui.IsVisible() &&
                Player.m_localPlayer.GetCurrentCraftingStation() == activeSource && CraftPanelVisible(gui);
        }

        /// <summary>
        /// Runs first in InventoryGui.Update. B first closes the list, then returns selector
        /// focus to crafting, as right does. The button status is then reset so the native Update does not also treat B as
        /// closing the inventory.
        /// </summary>
        private static void GamepadCancelPrefix(InventoryGui __instance)
        {
            // Acts only with selector focus on this session's screen and a gamepad active.
            if (!gamepadSelectorFocus || !IsOurCraftingScreen(__instance) || !PadActive()) return;
            if (!PadDown("JoyButtonB")) return;

            if (optionsOpen)
                CloseOptions();
            else
                ReturnSelectorFocusToCrafting(__instance);

            try
            {
                // Clears B's pressed state after handling, which is how the native Update is kept
                // from seeing the same press.
                if (padReset != null) padReset.Invoke(null, new object[] { "JoyButtonB" });
            }
            catch { }
        }

        /// <summary>
        /// Runs first in the native recipe gamepad handler; returning false skips the native
        /// handler for this frame.
        /// </summary>
        private static bool GamepadRecipePrefix(InventoryGui __instance)
        {
            // Any frame outside this session drops selector focus, so it cannot survive into
            // another crafting screen.
            if (!IsOurCraftingScreen(__instance) || !PadActive())
            {
                gamepadSelectorFocus = false;
                return true;
            }
            // With the filter bridge on and the craft tab shown, focus entry goes through
            // CraftFilterInputPrefix, so the native handler runs unchanged here.
            if (craftFilterBridgeEnabled && IsCraftTab(__instance)) return true;

            if (gamepadSelectorFocus)
            {
                HandleSelectorInput(__instance);
                return false;
            }

            // Focus enters only on an up press while the first recipe (index 0) is selected; any
            // other index, or a missing method, keeps native navigation.
            if (!PadUp()) return true;
            try
            {
                MethodInfo getIndex = AccessTools.Method(typeof(InventoryGui), "GetSelectedRecipeIndex", new Type[] { typeof(bool) });
                if (getIndex == null || (int)getIndex.Invoke(__instance, new object[] { false }) != 0) return true;
            }
            catch { return true; }
            EnterSelectorFocus();
            return false;
        }

        /// <summary>
        /// Clones the Artisan Table into a Hammer piece, renames and restricts its station
        /// component, recolors and decorates the prefab, then registers it.
        /// </summary>
        private void RegisterBench()
        {
            // Unsubscribes first, so the piece is registered at most once even though the event
            // can fire again.
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterBench;
            try
            {
                PieceConfig config = new PieceConfig();
                config.Name = "Universal Rebench";
                config.Description = "One bench, many stations. Requires nearby real crafting stations.";
                config.PieceTable = "Hammer";
                config.Category = "Crafting";
                // Building the piece needs a nearby workbench and 6 each of the three listed
                // items.
                config.CraftingStation = "piece_workbench";
                config.AddRequirement("FineWood", 6, true);
                config.AddRequirement("GreydwarfEye", 6, true);
                config.AddRequirement("SurtlingCore", 6, true);

                CustomPiece piece = new CustomPiece(PieceName, ArtisanName, config);
                if (piece.PiecePrefab == null || piece.Piece == null)
                {
                    Logger.LogError("Could not clone the Artisan Table. No custom bench registered.");
                    return;
                }
                CraftingStation station = piece.PiecePrefab.GetComponent<CraftingStation>();
                if (station == null)
                {
                    Logger.LogError("The cloned Artisan Table has no CraftingStation component. Aborting registration.");
                    return;
                }
                // Zero build range and no repair flag leave crafting and repair to the routed real
                // stations; the bench only forwards the interaction.
                station.m_name = "Universal Rebench";
                station.m_rangeBuild = 0f;
                station.m_canRepair = false;
                // Appearance changes go onto the prefab before AddPiece, so every placed copy
                // inherits them.
                RecolorBench(piece.PiecePrefab);
                TintCrystalMist(piece.PiecePrefab);
                if (showRemote.Value)
                {
                    // A failure in the remote is logged and skipped without stopping registration.
                    try { AddDecorativeRemote(piece.PiecePrefab); }
                    catch (Exception remoteError) { Logger.LogWarning("Decorative remote skipped: " + remoteError); }
                }
                PieceManager.Instance.AddPiece(piece);
                Logger.LogInfo("Registered piece_syvalin as a separate Hammer crafting piece.");
            }
            catch (Exception e)
            {
                Logger.LogError("Failed to register Universal Rebench: " + e);
            }
        }

        private static bool HasNamedPart(string identity, string[] names)
        {
            for (int i = 0; i < names.Length; i++)
                if (identity.IndexOf(names[i], StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            return false;
        }

        private static string RendererPath(Transform transform, Transform root)
        {
            List<string> path = new List<string>();
            Transform current = transform;
            int guard = 0;
            while (current != null && guard++ < 32)
            {
                path.Add(current.name);
                if (current == root) break;
                current = current.parent;
            }
            path.Reverse();
            return string.Join("/", path.ToArray());
        }

        /// <summary>
        /// Recolors only particle systems named smoke_expl whose direct parent is named Tear,
        /// giving each renderer new material copies tinted the configured hue.
        /// </summary>
        private void TintCrystalMist(GameObject prefab)
        {
            if (!mistEnabled.Value) return;
            // An unparsable hex falls back to the same red as the default setting.
            Color mist = ParseColor(mistHex.Value, new Color(0.914f, 0.098f, 0.098f));
            ParticleSystem[] systems = prefab.GetComponentsInChildren<ParticleSystem>(true);
            int updated = 0;
            for (int i = 0; i < systems.Length; i++)
            {
                ParticleSystem ps = systems[i];
                if (ps == null || ps.gameObject.name != "smoke_expl") continue;
                Transform parent = ps.transform.parent;
                if (parent == null || parent.name != "Tear") continue;
                try
                {
                    // Keep the emitter's original opacity but apply the requested hue.
                    ParticleSystem.MainModule main = ps.main;
                    Color original = main.startColor.color;
                    // Only RGB comes from the config; the start color's alpha is carried over.
                    main.startColor = new ParticleSystem.MinMaxGradient(new Color(mist.r, mist.g, mist.b, original.a));
                    ParticleSystemRenderer renderer = ps.GetComponent<ParticleSystemRenderer>();
                    if (renderer != null)
                    {
                        Material[] materials = renderer.sharedMaterials;
                        if (materials != null && materials.Length > 0)
                        {
                            // Materials are copied instead of edited, so the Artisan Table
                            // prefab's shared materials keep their color.
                            Material[] fresh = new Material[materials.Length];
                            for (int m = 0; m < materials.Length; m++)
                            {
                                Material source = materials[m];
                                if (source == null) continue;
                                Material replacement = new Material(source);
                                replacement.name = "SolvoRia_Mist_" + source.name;
                                // Shaders with _TintColor are tinted through it; otherwise _Color
                                // is used, and a material with neither stays an untinted copy.
                                if (replacement.HasProperty("_TintColor"))
                                {
                                    Color tint = replacement.GetColor("_TintColor");
                                    replacement.SetColor("_TintColor", new Color(mist.r, mist.g, mist.b, tint.a));
                                }
                                else if (replacement.HasProperty("_Color"))
                                {
                                    Color tint = replacement.GetColor("_Color");
                                    replacement.SetColor("_Color", new Color(mist.r, mist.g, mist.b, tint.a));
                                }
                                fresh[m] = replacement;
                            }
                            renderer.sharedMaterials = fresh;
                        }
                    }
                    updated++;
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Crystal mist tint could not be applied: " + e.Message);
                }
            }
            if (updated > 0)
                Logger.LogInfo("Crystal mist tint applied to " + updated + " Tear/smoke_expl system(s).");
            else
                Logger.LogWarning("Crystal mist emitter Tear/smoke_expl was not found; leaving original mist unchanged.");
        }

        /// <summary>
        /// Copies the template and turns it into a flat color: a white main texture, no normal map,
        /// low metallic, no emission, with the color set under both _Color and _BaseColor to suit
        /// either property name.
        /// </summary>
        private static Material MakeRemoteMaterial(Material template, Color color, string label)
        {
            Material material = new Material(template);
            material.name = "RebenchRemote_" + label;
            if (material.HasProperty("_MainTex")) material.SetTexture("_MainTex", Texture2D.whiteTexture);
            if (material.HasProperty("_BumpMap")) material.SetTexture("_BumpMap", null);
            if (material.HasProperty("_Metallic")) material.SetFloat("_Metallic", 0.15f);
            if (material.HasProperty("_Color")) material.SetColor("_Color", color);
            if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", color);
            if (material.HasProperty("_EmissionColor")) material.SetColor("_EmissionColor", Color.black);
            return material;
        }

        /// <summary>
        /// Builds a small box mesh, parents it to the prefab on top of the table mesh using the
        /// table's bounds plus config offsets, and gives it six flat-colored materials copied from
        /// the table's style.
        /// </summary>
        private void AddDecorativeRemote(GameObject prefab)
        {
            // Each step that cannot find the mesh or a material returns with a warning, so the
            // bench is registered without the remote.
            Transform tableRoot = prefab.transform.Find("New/high/ArtisanTable.004");
            if (tableRoot == null) { Logger.LogWarning("Decorative remote: intact Artisan Table mesh not found; placement skipped."); return; }
            Mesh tableMesh = null; MeshFilter mf = tableRoot.GetComponent<MeshFilter>();
            if (mf != null) tableMesh = mf.sharedMesh;
            // Falls back to a skinned mesh when the node has no MeshFilter mesh.
            if (tableMesh == null) { SkinnedMeshRenderer sk = tableRoot.GetComponent<SkinnedMeshRenderer>(); if (sk != null) tableMesh = sk.sharedMesh; }
            if (tableMesh == null) { Logger.LogWarning("Decorative remote: no mesh bounds available; placement skipped."); return; }
            Bounds b = tableMesh.bounds;
            // Places the remote at the bounds' centre in x, 89% of the way up in y and 61% along
            // z; with y bounds 0 to 1 that gives y = 0.89.
            Vector3 local = new Vector3(b.center.x,
                Mathf.Lerp(b.min.y, b.max.y, 0.89f),
                Mathf.Lerp(b.min.z, b.max.z, 0.61f));
            // Converts from table-local to prefab-local space, then adds the configured offsets
            // and a fixed 0.024 lift on y.
            Vector3 pos = prefab.transform.InverseTransformPoint(tableRoot.TransformPoint(local));
            pos += new Vector3(remoteOffsetX.Value, remoteOffsetY.Value + 0.024f, remoteOffsetZ.Value);
            Renderer tableRenderer = tableRoot.GetComponent<Renderer>();
            Material style = null;
            if (tableRenderer != null)
            {
                Material[] materials = tableRenderer.sharedMaterials;
                // Prefers a material whose name contains ArtisanTable, then the renderer's first
                // shared material.
                for (int i = 0; i < materials.Length; i++) if (materials[i] != null && materials[i].name.Contains("ArtisanTable")) { style = materials[i]; break; }
                if (style == null) style = tableRenderer.sharedMaterial;
            }
            if (style == null) { Logger.LogWarning("Decorative remote: no suitable Valheim material found; skipped."); return; }
            RemoteMeshBuilder builder = new RemoteMeshBuilder();
            builder.Box(new Vector3(0f, 0.000f, 0.000f), new Vector3(0.062f, 0.018f, 0.198f), 0); // shell
            builder.Box(new Vector3(0f, 0.010f, 0.000f), new Vector3(0.055f, 0.003f, 0.181f), 1); // face
            builder.Box(new Vector3(0f, 0.014f, 0.074f), new Vector3(0.013f, 0.003f, 0.012f), 3); // power
            builder.Box(new Vector3(0f, 0.014f, 0.029f), new Vector3(0.038f, 0.003f, 0.038f), 2);
            builder.Box(new Vector3(0f, 0.016f, 0.029f), new Vector3(0.015f, 0.003f, 0.015f), 1);
            // Nine keypad boxes in a 3x3 grid, 0.017 apart, centred on x and stepping toward
            // negative z.
            for (int row = 0; row < 3; row++) for (int col = 0; col < 3; col++)
                builder.Box(new Vector3((col - 1) * 0.017f, 0.014f, -0.008f - row * 0.017f), new Vector3(0.011f, 0.003f, 0.009f), 2);
            builder.Box(new Vector3(-0.018f, 0.014f, -0.075f), new Vector3(0.008f, 0.003f, 0.008f), 3); // red
            builder.Box(new Vector3(-0.006f, 0.014f, -0.075f), new Vector3(0.008f, 0.003f, 0.008f), 4); // blue
            builder.Box(new Vector3( 0.006f, 0.014f, -0.075f), new Vector3(0.008f, 0.003f, 0.008f), 5); // yellow
            builder.Box(new Vector3( 0.018f, 0.014f, -0.075f), new Vector3(0.008f, 0.003f, 0.008f), 2);
            // The remote gets only a mesh and a renderer; no collider is added.
            GameObject remote = new GameObject("Universal_Remote_EasterEgg");
            remote.transform.SetParent(prefab.transform, false);
            remote.transform.localPosition = pos;
            remote.transform.localRotation = Quaternion.Euler(0f, -20f, 0f);
            // Scale is clamped; 2 becomes 1.5 and 0.2 becomes 0.5.
            remote.transform.localScale = Vector3.one * Mathf.Clamp(remoteScale.Value, 0.5f, 1.5f);
            remote.AddComponent<MeshFilter>().sharedMesh = builder.Build();
            // Order matters: slot i colors submesh i, so box material indexes 0 to 5 pick shell,
            // face, buttons, red, blue and yellow.
            remote.AddComponent<MeshRenderer>().sharedMaterials = new Material[] {
                MakeRemoteMaterial(style, new Color(0.07f, 0.075f, 0.085f), "Shell"),
                MakeRemoteMaterial(style, new Color(0.14f, 0.15f, 0.16f), "Face"),
                MakeRemoteMaterial(style, new Color(0.48f, 0.50f, 0.53f), "Buttons"),
                MakeRemoteMaterial(style, new Color(0.91f, 0.10f, 0.10f), "Red"),
                MakeRemoteMaterial(style, new Color(0.00f, 0.58f, 0.86f), "Blue"),
                MakeRemoteMaterial(style, new Color(0.95f, 0.72f, 0.15f), "Yellow")
            };
            Logger.LogInfo("Decorative TV remote attached to Universal Rebench at " + pos + " (scale " + remote.transform.localScale.x + "). Model bounds: " + b);
        }

        /// <summary>
        /// Gives every renderer material copies, replacing the Artisan Table diffuse atlas with a
        /// region-tinted copy and any Tear diffuse texture with a tinted copy; other materials stay
        /// as unchanged copies.
        /// </summary>
        private void RecolorBench(GameObject prefab)
        {
            Color bench = ParseColor(benchHex.Value, new Color(0.063f, 0.063f, 0.063f));
            Color pelt = ParseColor(peltHex.Value, new Color(0f, 0.584f, 0.855f));
            Color metal = ParseColor(metalHex.Value, new Color(0.467f, 0.482f, 0.510f));
            Color gemLiquid = ParseColor(gemLiquidHex.Value, new Color(0.914f, 0.098f, 0.098f));
            Renderer[] renderers = prefab.GetComponentsInChildren<Renderer>(true);
            // Tinted textures are cached by source texture instance id, so an atlas shared by many
            // material slots is recolored once.
            Dictionary<int, Texture2D> atlases = new Dictionary<int, Texture2D>();
            Dictionary<int, Texture2D> tears = new Dictionary<int, Texture2D>();
            int recolored = 0, tearCount = 0, preserved = 0;
            for (int r = 0; r < renderers.Length; r++)
            {
                Renderer renderer = renderers[r];
                Material[] materials = renderer.sharedMaterials;
                if (materials == null || materials.Length == 0) continue;
                // A null source slot stays null in the new array, since the loop skips it.
                Material[] fresh = new Material[materials.Length];
                for (int m = 0; m < materials.Length; m++)
                {
                    Material source = materials[m];
                    if (source == null) continue;
                    Material replacement = new Material(source);
                    replacement.name = "SolvoRia_" + source.name;
                    Texture2D srcTex = source.HasProperty("_MainTex") ? source.GetTexture("_MainTex") as Texture2D : null;
                    // The atlas is recognised only by its exact texture names.
                    if (srcTex != null && (srcTex.name == "Artisan_Table_d" || srcTex.name == "Artisan_Table_Worn_d"))
                    {
                        int key = srcTex.GetInstanceID();
                        Texture2D tinted;
                        if (!atlases.TryGetValue(key, out tinted))
                        {
                            tinted = CreateTintedAtlas(srcTex, bench, pelt, metal);
                            if (tinted != null) atlases[key] = tinted;
                        }
                        if (tinted != null)
                        {
                            replacement.SetTexture("_MainTex", tinted);
                            // Base colors are reset to white so the new texture shows without a
                            // prior multiply.
                            if (replacement.HasProperty("_Color")) replacement.SetColor("_Color", Color.white);
                            if (replacement.HasProperty("_BaseColor")) replacement.SetColor("_BaseColor", Color.white);
                            recolored++;
                        }
                    }
                    else
                    {
                        string tearProperty;
                        // Materials without the atlas are searched for a Tear texture under any
                        // texture property, and the tint goes back under that same property.
                        Texture2D tearSource = FindNamedTearTexture(source, out tearProperty);
                        if (tearSource != null)
                        {
                            int key = tearSource.GetInstanceID();
                            Texture2D tinted;
                            if (!tears.TryGetValue(key, out tinted))
                            {
                                tinted = CreateTintedTear(tearSource, gemLiquid);
                                if (tinted != null) tears[key] = tinted;
                            }
                            if (tinted != null)
                            {
                                replacement.SetTexture(tearProperty, tinted);
                                // Base colors are reset only when the Tear texture is in a
                                // main-map slot, where they would multiply it.
                                if (tearProperty == "_MainTex" || tearProperty == "_BaseMap")
                                {
                                    if (replacement.HasProperty("_Color")) replacement.SetColor("_Color", Color.white);
                                    if (replacement.HasProperty("_BaseColor")) replacement.SetColor("_BaseColor", Color.white);
                                }
                                tearCount++;
                            }
                            else preserved++;
                        }
                        else preserved++; // crystal, metal, and other materials untouched
                    }
                    fresh[m] = replacement;
                }
                renderer.sharedMaterials = fresh;
            }
            Logger.LogInfo("Rebench atlas appearance: " + atlases.Count + " Artisan texture(s) recolored, " + recolored + " material slots; " + tears.Count + " Tear texture(s), " + tearCount + " Tear material slots; " + preserved + " other slots preserved. MetalHex affects one shared metal UV region.");
            if (tearCount == 0)
                Logger.LogInfo("Rebench optional Tear tint not applied: no usable TearChanal/TearChannel diffuse texture found on the cloned prefab; original crystal and liquid preserved.");
            if (recolored == 0)
                Logger.LogWarning("Rebench pelt tint inactive: could not find/read Artisan_Table_d. The original Artisan Table appearance was preserved.");
        }

        /// <summary>
        /// Case-insensitive prefix match on three spellings of the Tear diffuse name.
        /// </summary>
        private static bool IsNamedTearTexture(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            return name.StartsWith("TearChanal_d", StringComparison.OrdinalIgnoreCase) ||
                   name.StartsWith("TearChannel_d", StringComparison.OrdinalIgnoreCase) ||
                   name.StartsWith("TearChanel_d", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the first Texture2D across the material's texture properties whose name passes
        /// IsNamedTearTexture, with its property name; failures on a property are skipped.
        /// </summary>
        private static Texture2D FindNamedTearTexture(Material material, out string propertyName)
        {
            propertyName = null;
            if (material == null) return null;
            string[] properties;
            try { properties = material.GetTexturePropertyNames(); }
            catch { return null; }
            if (properties == null) return null;
            foreach (string property in properties)
            {
                Texture2D texture = null;
                try { texture = material.GetTexture(property) as Texture2D; } catch { continue; }
                if (texture != null && IsNamedTearTexture(texture.name))
                {
                    propertyName = property;
                    return texture;
                }
            }
            return null;
        }

        /// <summary>
        /// Recolors the atlas by region: right-hand columns split into a lower pelt region and an
        /// upper metal region, everything else bench color, each scaled by the pixel's luminance.
        /// </summary>
        private Texture2D CreateTintedAtlas(Texture2D source, Color benchColor, Color peltColor, Color metalColor)
        {
            // Only textures between 128 and 1024 on each side are processed; anything else returns
            // null and the material keeps its original texture.
            if (source.width < 128 || source.height < 128 || source.width > 1024 || source.height > 1024)
            {
                Logger.LogWarning("Rebench skipped unexpected texture dimensions for " + source.name + ": " + source.width + "x" + source.height);
                return null;
            }
            RenderTexture previous = RenderTexture.active;
            RenderTexture temporary = null;
            Texture2D dst = null;
            try
            {
                // Copying through a temporary render texture lets ReadPixels read the pixels even
                // when the source texture is not CPU-readable.
                temporary = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32);
                Graphics.Blit(source, temporary);
                RenderTexture.active = temporary;
                dst = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false);
                dst.ReadPixels(new Rect(0f, 0f, source.width, source.height), 0, 0, false);
                dst.Apply(false, false);
                Color32[] px = dst.GetPixels32();
                // Region edges scale with texture size; at 512x512, pixels from column 312
                // rightward and below row 200 count as pelt.
                int peltStartX = Mathf.RoundToInt(source.width * 156f / 256f);
                int peltEndY = Mathf.RoundToInt(source.height * 100f / 256f);
                int pelt = 0;
                for (int y = 0; y < source.height; y++)
                {
                    for (int x = 0; x < source.width; x++)
                    {
                        int i = y * source.width + x;
                        Color32 p = px[i];
                        // Luminance uses 0.299, 0.587 and 0.114 weights; pixel rows begin at the
                        // bottom, so a small y is near the bottom of the texture.
                        float lum = (p.r * 0.299f + p.g * 0.587f + p.b * 0.114f) / 255f;
                        bool isPelt = x >= peltStartX && y < peltEndY;
                        bool isMetal = x >= peltStartX && y >= peltEndY;
                        Color tint = isPelt ? peltColor : (isMetal ? metalColor : benchColor);
                        // Gain keeps some shading; a pelt pixel with luminance 0.5 gets 0.38 +
                        // 0.56 = 0.94 times the pelt color, and bright pixels can exceed 1 before
                        // the clamp below.
                        float gain = isPelt ? 0.38f + 1.12f * lum : (isMetal ? 0.55f + 0.95f * lum : 0.45f + 1.0f * lum);
                        // Channels are clamped to 0–255 and the source alpha is kept.
                        px[i] = new Color32(
                            (byte)Mathf.Clamp(Mathf.RoundToInt(tint.r * gain * 255f), 0, 255),
                            (byte)Mathf.Clamp(Mathf.RoundToInt(tint.g * gain * 255f), 0, 255),
                            (byte)Mathf.Clamp(Mathf.RoundToInt(tint.b * gain * 255f), 0, 255),
                            p.a);
                        if (isPelt) pelt++;
                    }
                }
                dst.SetPixels32(px);
                // The second argument frees the CPU copy, so the texture is not readable
                // afterwards.
                dst.Apply(false, true);
                dst.name = "SolvoRia_Colored_" + source.name;
                Logger.LogInfo("Rebench recolored texture " + source.name + " (" + source.width + "x" + source.height + ") including " + pelt + " pelt-region pixels.");
                return dst;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Rebench could not recolor " + source.name + ": " + e.Message);
                // A partly built texture is destroyed on failure; the finally below restores the
                // active render texture and returns the temporary one.
                if (dst != null) UnityEngine.Object.Destroy(dst);
                return null;
            }
            finally
            {
                RenderTexture.active = previous;
                if (temporary != null) RenderTexture.ReleaseTemporary(temporary);
            }
        }

        /// <summary>
        /// Same read-back as CreateTintedAtlas but with a single tint for every pixel and a limit
        /// of 2048 on each side.
        /// </summary>
        private Texture2D CreateTintedTear(Texture2D source, Color tearColor)
        {
            if (source.width < 128 || source.height < 128 || source.width > 2048 || source.height > 2048)
            {
                Logger.LogWarning("Rebench skipped unexpected Tear texture dimensions: " + source.width + "x" + source.height);
                return null;
            }
            RenderTexture previous = RenderTexture.active;
            RenderTexture temporary = null;
            Texture2D dst = null;
            try
            {
                temporary = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32);
                Graphics.Blit(source, temporary);
                RenderTexture.active = temporary;
                dst = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false);
                dst.ReadPixels(new Rect(0f, 0f, source.width, source.height), 0, 0, false);
                dst.Apply(false, false);
                Color32[] px = dst.GetPixels32();
                for (int i = 0; i < px.Length; i++)
                {
                    Color32 p = px[i];
                    float lum = (p.r * 0.299f + p.g * 0.587f + p.b * 0.114f) / 255f;
                    // Gain runs from 0.53 for black to 1.18 for white, then is clamped to 1, so
                    // any pixel with luminance above about 0.72 takes the full tint.
                    float gain = Mathf.Clamp01(0.53f + 0.65f * lum);
                    px[i] = new Color32(
                        (byte)Mathf.Clamp(Mathf.RoundToInt(tearColor.r * gain * 255f), 0, 255),
                        (byte)Mathf.Clamp(Mathf.RoundToInt(tearColor.g * gain * 255f), 0, 255),
                        (byte)Mathf.Clamp(Mathf.RoundToInt(tearColor.b * gain * 255f), 0, 255),
                        p.a);
                }
                dst.SetPixels32(px);
                dst.Apply(false, true);
                dst.name = "SolvoRia_Colored_" + source.name;
                Logger.LogInfo("Rebench recolored Tear texture " + source.name + " (" + source.width + "x" + source.height + ").");
                return dst;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Rebench could not recolor Tear texture " + source.name + ": " + e.Message);
                if (dst != null) UnityEngine.Object.Destroy(dst);
                return null;
            }
            finally
            {
                RenderTexture.active = previous;
                if (temporary != null) RenderTexture.ReleaseTemporary(temporary);
            }
        }

        /// <summary>
        /// A null or unparsable string returns the fallback; "#0095da" parses to about (0, 0.584,
        /// 0.855).
        /// </summary>
        private static Color ParseColor(string text, Color fallback)
        {
            Color parsed;
            if (!ColorUtility.TryParseHtmlString(text ?? "", out parsed)) return fallback;
            return parsed;
        }

        private static bool IsOurBench(CraftingStation station)
        {
            return station != null && station.gameObject != null && station.gameObject.name.StartsWith(PieceName, StringComparison.Ordinal);
        }

        /// <summary>
        /// Prefix on CraftingStation.Interact: other stations run normally, while for this bench
        /// the native method is skipped and, if the checks pass, the session opens.
        /// </summary>
        private static bool InteractPrefix(CraftingStation __instance, Humanoid __0, bool __1, ref bool __result)
        {
            if (!IsOurBench(__instance) || instance == null) return true;
            // Reports not handled unless the session opens; a true second argument, a non-local
            // user, an inventory already open or a player outside UseRadius are all refused.
            __result = false;
            if (__1 || __0 == null || __0 != Player.m_localPlayer || InventoryGui.IsVisible() || !PlayerNearBench(Player.m_localPlayer, __instance))
                return false;
            instance.OpenDefault(__instance);
            __result = true;
            return false;
        }

        /// <summary>
        /// Replaces this bench's hover text; $KEY_Use is localized to the bound key, with a plain
        /// string when Localization is absent.
        /// </summary>
        private static void HoverTextPostfix(CraftingStation __instance, ref string __result)
        {
            if (!IsOurBench(__instance)) return;
            string text = "Universal Rebench\n[<color=yellow><b>$KEY_Use</b></color>] Craft & Repair";
            __result = Localization.instance != null ? Localization.instance.Localize(text) : "Universal Rebench\nCraft & Repair";
        }

        /// <summary>
        /// Postfix on InUseDistance: only the routed source station, only while the player is at
        /// the bench and the source is within the search radius, is reported in range.
        /// </summary>
        private static void InUseDistancePostfix(CraftingStation __instance, ref bool __result)
        {
            if (__result || instance == null || activeSource == null || activeBench == null || __instance != activeSource) return;
            Player player = Player.m_localPlayer;
            if (!PlayerNearBench(player, activeBench) || !instance.SourceWithinRange(activeBench, activeSource)) return;
            // Before routing has made the station current, pendingNativeInteraction covers the
            // native Interact call in RouteTo.
            if (pendingNativeInteraction || (player != null && player.GetCurrentCraftingStation() == activeSource)) __result = true;
        }

        /// <summary>
        /// Closes any list, scans, picks the workbench or else the first station by name, routes to
        /// it, then starts auto-repair, which needs activeSource from RouteTo.
        /// </summary>
        private void OpenDefault(CraftingStation bench)
        {
            CloseOptions();
            activeBench = bench;
            ScanStationsOnce(bench);
            // With no stations in range the bench is released and the player is told why.
            if (stationChoices.Count == 0)
            {
                if (Player.m_localPlayer != null) Player.m_localPlayer.Message(MessageHud.MessageType.Center, "No nearby crafting stations. Build a Workbench first.");
                activeBench = null;
                return;
            }
            StationChoice choice = stationChoices.Find(s => s.PrefabName == "piece_workbench") ?? stationChoices[0];
            Logger.LogInfo("Rebench opened, " + stationChoices.Count + " real station types; starting with " + choice.DisplayName + ".");
            RouteTo(choice);
            StartAutoRepair();
        }

        /// <summary>
        /// Collects every loaded CraftingStation within the clamped radius except this bench's own
        /// instances, keeps the nearest per prefab name and sorts by display name.
        /// </summary>
        private void ScanStationsOnce(CraftingStation bench)
        {
            stationChoices.Clear();
            if (bench == null) return;
            // Radius is clamped; a config of 50 searches 30 metres and 1 searches 2.
            float radius = Mathf.Clamp(searchRadius.Value, 2f, 30f);
            Dictionary<string, StationChoice> deduped = new Dictionary<string, StationChoice>(StringComparer.Ordinal);
            foreach (CraftingStation station in UnityEngine.Object.FindObjectsByType<CraftingStation>(FindObjectsSortMode.None))
            {
                if (station == null || IsOurBench(station) || station.gameObject == null) continue;
                float distance = Vector3.Distance(bench.transform.position, station.transform.position);
                if (distance > radius) continue;
                // Stripping "(Clone)" makes placed copies of one prefab share a key.
                string raw = station.gameObject.name.Replace("(Clone)", "").Trim();
                if (string.IsNullOrEmpty(raw)) continue;
                string display = HumanizeStationPrefab(raw);
                string localized = TryLocalizeStationName(station.m_name);
                // A localized m_name wins over the prefab-derived name unless it is empty or still
                // starts with "$".
                if (!string.IsNullOrEmpty(localized) && !localized.StartsWith("$", StringComparison.Ordinal)) display = localized;
                int level = 0; try { level = station.GetLevel(true); } catch (Exception) { }
                StationChoice existing;
                // Keeps the nearest of each prefab; forges at 4 m and 9 m leave only the 4 m one.
                if (!deduped.TryGetValue(raw, out existing) || existing.Distance > distance)
                    deduped[raw] = new StationChoice { Station = station, PrefabName = raw, DisplayName = display, Distance = distance, Level = level };
            }
            stationChoices.AddRange(deduped.Values);
            // FindObjectsByType returns no set order, so sorting gives the list a repeatable
            // order.
            stationChoices.Sort((a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.OrdinalIgnoreCase));
            foreach (StationChoice choice in stationChoices)
                Logger.LogInfo("  Station found: " + choice.DisplayName + " [" + choice.PrefabName + "] level " + choice.Level + " distance " + choice.Distance.ToString("F1") + "m");
        }

        /// <summary>
        /// Fixed names for known prefabs; others lose a "piece_" prefix and have underscores turned
        /// into spaces.
        /// </summary>
        private static string HumanizeStationPrefab(string prefab)
        {
            switch (prefab)
            {
                case "piece_workbench": return "Workbench";
                case "forge": return "Forge";
                case "piece_blackforge": return "Black Forge";
                case "piece_magetable": return "Galdr Table";
                case "piece_artisanstation": return "Artisan Table";
                case "piece_stonecutter": return "Stonecutter";
                case "piece_cauldron": return "Cauldron";
                default:
                    // For example "piece_foo_bar" becomes "foo bar".
                    string clean = prefab.StartsWith("piece_", StringComparison.Ordinal) ? prefab.Substring(6) : prefab;
                    return clean.Replace('_', ' ');
            }
        }

        /// <summary>
        /// Tokens starting with "$" go through Localization.Localize by reflection; other strings
        /// come back unchanged, and any lookup failure returns null.
        /// </summary>
        private static string TryLocalizeStationName(string token)
        {
            if (string.IsNullOrEmpty(token) || !token.StartsWith("$", StringComparison.Ordinal)) return token;
            try
            {
                Type localization = AccessTools.TypeByName("Localization");
                if (localization == null) return null;
                const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
                // Reads instance as a static property first, then as a static field.
                PropertyInfo instanceProperty = localization.GetProperty("instance", flags);
                object localeInstance = instanceProperty != null ? instanceProperty.GetValue(null, null) : null;
                if (localeInstance == null)
                {
                    FieldInfo instanceField = localization.GetField("instance", flags);
                    if (instanceField != null) localeInstance = instanceField.GetValue(null);
                }
                if (localeInstance == null) return null;
                MethodInfo method = localization.GetMethod("Localize", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new[] { typeof(string) }, null);
                return method != null ? method.Invoke(localeInstance, new object[] { token }) as string : null;
            }
            catch (Exception) { return null; }
        }

        private static bool PlayerNearBench(Player player, CraftingStation bench)
        {
            return player != null && bench != null && Vector3.Distance(player.transform.position, bench.transform.position) <= UseRadius;
        }

        /// <summary>
        /// Uses the same clamped radius as the scan, so a station found there stays valid until it
        /// or the bench moves.
        /// </summary>
        private bool SourceWithinRange(CraftingStation bench, CraftingStation source)
        {
            if (bench == null || source == null) return false;
            float radius = Mathf.Clamp(searchRadius.Value, 2f, 30f);
            return Vector3.Distance(bench.transform.position, source.transform.position) <= radius;
        }

        /// <summary>
        /// Makes the chosen station current by calling its own Interact for the local player,
        /// keeping the previous source if the call fails or selects something else.
        /// </summary>
        private void RouteTo(StationChoice choice)
        {
            // A running repair is stopped because its checks compare against the source that is
            // about to change.
            if (repairRoutine != null) StopAutoRepair();
            CraftingStation target = choice != null ? choice.Station : null;
            // On failure the list stays open and the player sees a message.
            if (target == null || activeBench == null || !SourceWithinRange(activeBench, target) || !PlayerNearBench(Player.m_localPlayer, activeBench))
            {
                if (Player.m_localPlayer != null) Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Crafting station unavailable or out of range.");
                return;
            }
            CloseOptions();
            CraftingStation previous = activeSource;
            // activeSource and the pending flag are set before Interact, so InUseDistancePostfix
            // already accepts the target during the call.
            activeSource = target;
            proxyLastUsed = Time.time;
            pendingNativeInteraction = true;
            try
            {
                target.Interact(Player.m_localPlayer, false, false);
                // Success is checked from the player's current station, not from Interact's
                // return.
                if (Player.m_localPlayer.GetCurrentCraftingStation() != target)
                {
                    Logger.LogWarning("Native interaction did not select " + choice.DisplayName + ".");
                    activeSource = previous;
                    return;
                }
                UpdateHeaderLabel();
                Logger.LogInfo("Rebench selected " + choice.DisplayName + " level " + target.GetLevel(true) + ".");
            }
            catch (Exception e)
            {
                activeSource = previous;
                Logger.LogError("Rebench station switch failed: " + e);
            }
            finally
            {
                pendingNativeInteraction = false;
            }
        }

        /// <summary>
        /// Runs after every InventoryGui.Update; outside the session it hides the button and
        /// restores the native name, inside it builds the header when needed and refreshes size,
        /// color and label.
        /// </summary>
        private static void InventoryUpdatePostfix(InventoryGui __instance)
        {
            if (instance == null) return;
            // Unlike IsOurCraftingScreen, this omits the bench-distance and button checks, since
            // it decides whether the button should show.
            bool ourOpen = activeBench != null && activeSource != null && Player.m_localPlayer != null &&
                InventoryGui.IsVisible() && Player.m_localPlayer.GetCurrentCraftingStation() == activeSource &&
                CraftPanelVisible(__instance);
            if (!ourOpen)
            {
                gamepadSelectorFocus = false;
                if (optionsOpen) CloseOptions();
                if (stationButton != null && stationButton.activeSelf) stationButton.SetActive(false);
                SetNativeNameHidden(false);
                return;
            }
            // A new InventoryGui instance or a destroyed button makes the header be built again.
            if (trackedGui != __instance || stationButton == null)
            {
                if (Time.unscaledTime >= nextHeaderAttempt)
                    instance.CreateHeader(__instance);
            }
            if (stationButton == null) return;
            if (!stationButton.activeSelf) stationButton.SetActive(true);
            // Re-applied each frame, so the native text stays invisible under the button.
            SetNativeNameHidden(true);
            RefreshHeaderSize(__instance);
            if (stationButton != null)
            {
                Image buttonImage = stationButton.GetComponent<Image>();
                // A brighter brown marks selector focus for gamepad users.
                if (buttonImage != null) buttonImage.color = gamepadSelectorFocus ? new Color(0.52f, 0.34f, 0.12f, 1f) : new Color(0.24f, 0.16f, 0.08f, 0.97f);
            }
            UpdateHeaderLabel();
        }

        /// <summary>
        /// Returns true when the station-name label is active and the crafting tab is shown; any
        /// reflection failure counts as not visible.
        /// </summary>
        private static bool CraftPanelVisible(InventoryGui ui)
        {
            if (ui == null || ui.m_craftingStationName == null || !ui.m_craftingStationName.gameObject.activeInHierarchy)
                return false;
            try
            {
                // For the tracked GUI the cached recipe root and tab parent avoid reflection every
                // frame.
                if (trackedGui == ui && nativeRecipeListRoot != null)
                {
                    if (!nativeRecipeListRoot.gameObject.activeInHierarchy) return false;
                    if (craftingTabParent != null) return craftingTabParent.gameObject.activeInHierarchy;
                    return true;
                }
                // Otherwise reads private fields by name: recipe list root, then the craft tab's
                // parent, then the crafting object.
                RectTransform list = Traverse.Create(ui).Field("m_recipeListRoot").GetValue<RectTransform>();
                if (list == null || !list.gameObject.activeInHierarchy) return false;
                Component craftTab = Traverse.Create(ui).Field("m_tabCraft").GetValue() as Component;
                if (craftTab != null && craftTab.transform.parent != null)
                    return craftTab.transform.parent.gameObject.activeInHierarchy;
                object crafting = Traverse.Create(ui).Field("m_crafting").GetValue();
                Component craftingComponent = crafting as Component;
                if (craftingComponent != null) return craftingComponent.gameObject.activeInHierarchy;
                GameObject craftingGo = crafting as GameObject;
                // A missing crafting object is treated as visible once the recipe list is active.
                return craftingGo == null || craftingGo.activeInHierarchy;
            }
            catch { return false; }
        }

        /// <summary>
        /// Ends the session when the player leaves the bench or the source leaves range, or when
        /// the inventory has been hidden and more than one second has passed since the last
        /// routing.
        /// </summary>
        private void Update()
        {
            if (activeBench == null) return;
            Player player = Player.m_localPlayer;
            if (player == null || !PlayerNearBench(player, activeBench) || (activeSource != null && !SourceWithinRange(activeBench, activeSource)) || (Time.time - proxyLastUsed > 1f && !InventoryGui.IsVisible()))
            {
                ResetSession();
                return;
            }
            // Closes the list when the crafting panel disappears while the session continues.
            if (optionsOpen && !CraftPanelVisible(trackedGui)) CloseOptions();
        }

        /// <summary>
        /// Shows the routed station as upper-case name and live level, for example "FORGE - LVL 3";
        /// it writes only when the text changes, since it runs every frame.
        /// </summary>
        private static void UpdateHeaderLabel()
        {
            if (buttonLabel == null || activeSource == null) return;
            StationChoice choice = stationChoices.Find(c => c.Station == activeSource);
            string station = choice != null ? choice.DisplayName : HumanizeStationPrefab(activeSource.gameObject.name.Replace("(Clone)", "").Trim());
            int level = CurrentLevel(activeSource, choice != null ? choice.Level : 1);
            string next = station.Trim().ToUpperInvariant() + " - LVL " + level;
            if (buttonLabel.text != next) buttonLabel.text = next;
        }

        /// <summary>
        /// Live level from GetLevel(true), or the fallback if the station is gone or the call
        /// throws.
        /// </summary>
        private static int CurrentLevel(CraftingStation station, int fallback)
        {
            if (station == null) return fallback;
            try { return station.GetLevel(true); }
            catch (Exception) { return fallback; }
        }

        /// <summary>
        /// Hides by alpha instead of deactivating, because the button is a child of this label and
        /// would be hidden with it.
        /// </summary>
        private static void SetNativeNameHidden(bool hidden)
        {
            if (hiddenNativeStationName == null) return;
            if (!hidden)
                hiddenNativeStationName.color = nativeStationNameOriginalColor;
            else
                hiddenNativeStationName.color = new Color(
                    nativeStationNameOriginalColor.r,
                    nativeStationNameOriginalColor.g,
                    nativeStationNameOriginalColor.b,
                    0f);
        }

        /// <summary>
        /// Sizes the button from the label's parent width: with a parent 600 wide the width is at
        /// least 300 and at most 468, and a 24-tall label gives height 30.
        /// </summary>
        private static void RefreshHeaderSize(InventoryGui ui)
        {
            if (stationButton == null || ui == null || ui.m_craftingStationName == null) return;
            RectTransform native = ui.m_craftingStationName.rectTransform;
            RectTransform rect = stationButton.transform as RectTransform;
            if (native == null || rect == null) return;
            RectTransform parent = native.parent as RectTransform;
            // Falls back to the label's own width when the parent is missing or no wider than 10.
            float availableWidth = parent != null && parent.rect.width > 10f ? parent.rect.width : native.rect.width;
            // Leave a margin on both sides of the recipe frame so the new
            // dropdown never touches the inventory/recipe division.
            float availableMax = Mathf.Max(180f, availableWidth - 132f);
            float width = Mathf.Clamp(Mathf.Max(native.rect.width, availableWidth * 0.50f), 180f, availableMax);
            // Keep the complete TTF/TMP line inside the band without changing its size.
            float height = Mathf.Clamp(Mathf.Max(30f, native.rect.height + 4f), 30f, 42f);
            Vector2 next = new Vector2(width, height);
            // Skips assignments under 0.5 units of change, so an unchanged size does not rebuild
            // the layout every frame.
            if ((rect.sizeDelta - next).sqrMagnitude > 0.25f) rect.sizeDelta = next;
        }

        /// <summary>
        /// Creates a stretched, auto-sized, non-clickable TextMeshPro label using the source's
        /// font, shrinking down to 10 points and ending overflowing text with an ellipsis.
        /// </summary>
        private static TextMeshProUGUI AddLabel(Transform parent, TMP_Text source, string text, float size)
        {
            GameObject go = new GameObject("Label", typeof(RectTransform));
            // Populate TextMeshPro before it wakes. This avoids its zero-point-size warning
            // in deferred/base-game inventory panels that can instantiate this while inactive.
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            RectTransform rt = (RectTransform)go.transform;
            // Fills the parent, with 8 units of padding on the left and 4 on the right.
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(8f, 0f); rt.offsetMax = new Vector2(-4f, 0f);
            TextMeshProUGUI label = go.AddComponent<TextMeshProUGUI>();
            label.font = source.font;
            label.fontSize = size;
            label.enableAutoSizing = true;
            label.fontSizeMin = 10f;
            label.fontSizeMax = size;
            label.color = new Color(0.94f, 0.77f, 0.41f);
            label.alignment = TextAlignmentOptions.MidlineLeft;
            label.raycastTarget = false;
            label.overflowMode = TextOverflowModes.Ellipsis;
            label.text = text;
            go.SetActive(true);
            return label;
        }

        /// <summary>
        /// Creates an image button under the parent; the click listener calls onClick each time.
        /// </summary>
        private static GameObject MakeButton(string name, Transform parent, Action onClick, Color color)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent, false);
            go.GetComponent<Image>().color = color;
            go.GetComponent<Button>().onClick.AddListener(() => onClick());
            return go;
        }

        /// <summary>
        /// Builds the dropdown button inside the native station-name label and a separate overlay
        /// canvas for the list, then records the native text so it can be hidden and restored.
        /// </summary>
        private void CreateHeader(InventoryGui ui)
        {
            // Tears down any earlier header first, so at most one button and overlay exist.
            ResetUI();
            if (ui == null || ui.m_craftingStationName == null || ui.m_craftingStationName.font == null) return;
            Component craftTab = Traverse.Create(ui).Field("m_tabCraft").GetValue() as Component;
            craftingTabParent = craftTab != null ? craftTab.transform.parent : null;
            nativeRecipeListRoot = Traverse.Create(ui).Field("m_recipeListRoot").GetValue<RectTransform>();
            if (nativeRecipeListRoot == null) return;

            TMP_Text source = ui.m_craftingStationName;
            RectTransform nativeName = source.rectTransform;
            Canvas nativeCanvas = source.GetComponentInParent<Canvas>();
            if (nativeName == null || nativeCanvas == null || nativeCanvas.rootCanvas == null) return;
            dropdownFontSource = source;

            // Real UI button inside Valheim's own crafting layout. Valheim owns its
            // position completely; this deliberately has no inventory-mod offset.
            stationButton = MakeButton("SolvoRiaStationNameDropdown", nativeName, ToggleOptions, new Color(0.24f, 0.16f, 0.08f, 0.97f));
            // Centred on the native label; RefreshHeaderSize later replaces the 240x30 size.
            RectTransform buttonRect = (RectTransform)stationButton.transform;
            buttonRect.anchorMin = new Vector2(0.5f, 0.5f);
            buttonRect.anchorMax = new Vector2(0.5f, 0.5f);
            buttonRect.pivot = new Vector2(0.5f, 0.5f);
            buttonRect.anchoredPosition = Vector2.zero;
            buttonRect.sizeDelta = new Vector2(240f, 30f);
            Outline outline = stationButton.AddComponent<Outline>();
            outline.effectColor = new Color(0.72f, 0.47f, 0.16f, 0.94f);
            outline.effectDistance = new Vector2(1f, -1f);
            outline.useGraphicAlpha = false;
            // The placeholder text is replaced by UpdateHeaderLabel at the end of this method.
            buttonLabel = AddLabel(stationButton.transform, source, "WORKBENCH - LVL 1", 18f);
            buttonLabel.fontStyle = FontStyles.Normal;
            buttonLabel.fontSizeMin = 14f;
            // The right margin leaves room for the arrow label placed below.
            buttonLabel.rectTransform.offsetMax = new Vector2(-31f, 0f);
            dropdownArrow = AddLabel(stationButton.transform, source, "▼", 17f);
            dropdownArrow.fontStyle = FontStyles.Normal;
            dropdownArrow.alignment = TextAlignmentOptions.MidlineRight;
            dropdownArrow.rectTransform.anchorMin = new Vector2(1f, 0f);
            dropdownArrow.rectTransform.anchorMax = new Vector2(1f, 1f);
            dropdownArrow.rectTransform.offsetMin = new Vector2(-32f, 0f);
            dropdownArrow.rectTransform.offsetMax = new Vector2(-10f, 0f);
            // Unity navigation is turned off; gamepad control comes through the patched handlers.
            stationButton.GetComponent<Button>().navigation = new Navigation { mode = Navigation.Mode.None };
            stationButton.transform.SetAsLastSibling();

            // Dropdown alone lives outside Valheim's autolayout and can extend down.
            headerOverlay = new GameObject("SyvaLinPopupCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            // The overlay spans the root canvas, so the list can extend outside the recipe panel.
            headerOverlay.transform.SetParent(nativeCanvas.rootCanvas.transform, false);
            RectTransform overlayRect = (RectTransform)headerOverlay.transform;
            overlayRect.anchorMin = Vector2.zero; overlayRect.anchorMax = Vector2.one;
            overlayRect.offsetMax = overlayRect.offsetMin = Vector2.zero;
            Canvas overlayCanvas = headerOverlay.GetComponent<Canvas>();
            // Its own sorting order draws the list above the inventory; it stays inactive until
            // OpenOptions.
            overlayCanvas.overrideSorting = true;
            overlayCanvas.sortingOrder = 14980;
            headerOverlay.SetActive(false);
            trackedGui = ui;
            // nextHeaderAttempt is the gate InventoryUpdatePostfix checks before calling this
            // method.
            nextHeaderAttempt = 0f;
            hiddenNativeStationName = source;
            nativeStationNameOriginalColor = source.color;
            RefreshHeaderSize(ui);
            UpdateHeaderLabel();
            SetNativeNameHidden(true);
            Logger.LogInfo("Rebench dropdown attached to native crafting-station NAME label (no inventory-mod-specific offsets).");
        }

        private void ToggleOptions()
        {
            if (optionsOpen) { CloseOptions(); return; }
            OpenOptions();
        }

        /// <summary>
        /// Builds the list on the overlay below the button: a full-screen transparent dismiss
        /// button, then a scrolling frame with one row per station, highlight on row 0.
        /// </summary>
        private void OpenOptions()
        {
            if (headerOverlay == null || stationButton == null || trackedGui == null || !CraftPanelVisible(trackedGui)) return;
            // Any old panel is destroyed first, so reopening never stacks two lists.
            CloseOptions();
            if (stationChoices.Count == 0) return;
            optionsOpen = true;
            optionIndex = 0;
            headerOverlay.SetActive(true);
            optionsPanel = new GameObject("RebenchStationDropdown", typeof(RectTransform));
            optionsPanel.transform.SetParent(headerOverlay.transform, false);
            RectTransform panelRect = (RectTransform)optionsPanel.transform;
            panelRect.anchorMin = Vector2.zero; panelRect.anchorMax = Vector2.one;
            panelRect.offsetMax = panelRect.offsetMin = Vector2.zero;
            // Clicks outside the list land on this clear button and close the list.
            GameObject dismiss = MakeButton("DismissStationDropdown", optionsPanel.transform, CloseOptions, Color.clear);
            RectTransform dismissRect = (RectTransform)dismiss.transform;
            dismissRect.anchorMin = Vector2.zero; dismissRect.anchorMax = Vector2.one;
            dismissRect.offsetMax = dismissRect.offsetMin = Vector2.zero;
            dismiss.GetComponent<Button>().navigation = new Navigation { mode = Navigation.Mode.None };

            RectTransform parent = (RectTransform)headerOverlay.transform;
            // Width starts at the button's width and grows to fit the longest row text plus 32.
            float width = ((RectTransform)stationButton.transform).rect.width;
            if (dropdownFontSource != null)
            {
                foreach (StationChoice choice in stationChoices)
                {
                    string itemText = choice.DisplayName.ToUpperInvariant() + " - LVL " + CurrentLevel(choice.Station, choice.Level);
                    float itemWidth = dropdownFontSource.GetPreferredValues(itemText).x + 32f;
                    width = Mathf.Max(width, itemWidth);
                }
            }
            // Capped to the overlay width minus 16, but never below 120.
            width = Mathf.Min(width, Mathf.Max(120f, parent.rect.width - 16f));
            Vector3[] corners = new Vector3[4];
            ((RectTransform)stationButton.transform).GetWorldCorners(corners);
            Canvas canvas = headerOverlay.GetComponent<Canvas>();
            // Screen-space overlay canvases take a null camera; others use the canvas camera.
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            Vector2 bottomLeft;
            // Corner 0 is the button's bottom-left; if it cannot be mapped into overlay space the
            // list is not shown.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, RectTransformUtility.WorldToScreenPoint(cam, corners[0]), cam, out bottomLeft))
            {
                CloseOptions();
                return;
            }
            // Rows that fit below the button: with the button bottom 300 above the overlay bottom,
            // (300-12)/26 gives 11, then the station count and 18 limit it further, with at least
            // 1.
            float buttonBottom = bottomLeft.y - parent.rect.yMin;
            int spaceBelowRows = Mathf.Max(1, Mathf.FloorToInt((buttonBottom - 12f) / OptionHeight));
            int visible = Mathf.Min(stationChoices.Count, Mathf.Min(MaxVisibleRows, spaceBelowRows));
            float height = visible * OptionHeight;
            // x is kept so the whole width stays on the overlay.
            float xFromLeft = Mathf.Clamp(bottomLeft.x - parent.rect.xMin, 0f, Mathf.Max(0f, parent.rect.width - width));
            // topY is at least the list height, so a list anchored by its top edge never hangs
            // past the overlay bottom.
            float topY = Mathf.Clamp(buttonBottom, height, parent.rect.height);

            GameObject frame = new GameObject("StationScrollFrame", typeof(RectTransform), typeof(Image), typeof(ScrollRect));
            frame.transform.SetParent(optionsPanel.transform, false);
            RectTransform frameRect = (RectTransform)frame.transform;
            frameRect.anchorMin = Vector2.zero;
            frameRect.anchorMax = Vector2.zero;
            // Anchored at the overlay's bottom-left with a top-left pivot, so anchoredPosition
            // places the list's top-left corner.
            frameRect.pivot = new Vector2(0f, 1f);
            frameRect.sizeDelta = new Vector2(width, height);
            frameRect.anchoredPosition = new Vector2(xFromLeft, topY);
            frame.GetComponent<Image>().color = new Color(0.09f, 0.08f, 0.07f, 0.99f);

            GameObject viewport = new GameObject("Viewport", typeof(RectTransform), typeof(Image), typeof(RectMask2D));
            viewport.transform.SetParent(frame.transform, false);
            RectTransform viewportRect = (RectTransform)viewport.transform;
            viewportRect.anchorMin = Vector2.zero; viewportRect.anchorMax = Vector2.one;
            viewportRect.offsetMax = viewportRect.offsetMin = Vector2.zero;
            // A near-transparent image keeps the viewport a valid mask while RectMask2D clips the
            // rows.
            viewport.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.001f);
            viewport.GetComponent<Image>().raycastTarget = false;

            GameObject content = new GameObject("AllStations", typeof(RectTransform));
            content.transform.SetParent(viewport.transform, false);
            RectTransform contentRect = (RectTransform)content.transform;
            contentRect.anchorMin = new Vector2(0f, 1f);
            contentRect.anchorMax = new Vector2(1f, 1f);
            contentRect.pivot = new Vector2(0.5f, 1f);
            // Content height covers every row, so the scroll range spans all stations even when
            // few are visible.
            contentRect.sizeDelta = new Vector2(0f, stationChoices.Count * OptionHeight);
            contentRect.anchoredPosition = Vector2.zero;

            stationScroll = frame.GetComponent<ScrollRect>();
            stationScroll.viewport = viewportRect;
            stationScroll.content = contentRect;
            stationScroll.horizontal = false;
            stationScroll.vertical = true;
            stationScroll.inertia = false;
            stationScroll.movementType = ScrollRect.MovementType.Clamped;
            stationScroll.scrollSensitivity = 125f;
            stationScroll.verticalNormalizedPosition = 1f;

            optionButtons.Clear();
            for (int i = 0; i < stationChoices.Count; i++)
            {
                // The index is copied so each row's lambda routes to its own entry, looked up when
                // clicked.
                int index = i;
                StationChoice choice = stationChoices[i];
                GameObject option = MakeButton("Station_" + choice.PrefabName, content.transform, () => RouteTo(stationChoices[index]), i == optionIndex ? SelectedOption : NormalOption);
                RectTransform optionRect = (RectTransform)option.transform;
                optionRect.anchorMin = new Vector2(0f, 1f);
                optionRect.anchorMax = new Vector2(1f, 1f);
                optionRect.pivot = new Vector2(0.5f, 1f);
                optionRect.sizeDelta = new Vector2(0f, 25f);
                optionRect.anchoredPosition = new Vector2(0f, -i * OptionHeight);
                TextMeshProUGUI label = AddLabel(option.transform, dropdownFontSource, choice.DisplayName.ToUpperInvariant() + " - LVL " + CurrentLevel(choice.Station, choice.Level), 16f);
                label.fontStyle = FontStyles.Normal;
                label.fontSizeMin = 13f;
                optionButtons.Add(option.GetComponent<Button>());
            }

            for (int i = 0; i < optionButtons.Count; i++)
            {
                // Explicit navigation with wrap-around from the last row to the first and back.
                optionButtons[i].navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = optionButtons[(i + optionButtons.Count - 1) % optionButtons.Count],
                    selectOnDown = optionButtons[(i + 1) % optionButtons.Count]
                };
            }
            frame.transform.SetAsLastSibling();
            // Forces layout so the scroll position set next uses the final sizes, starting at the
            // top.
            Canvas.ForceUpdateCanvases();
            stationScroll.StopMovement();
            stationScroll.verticalNormalizedPosition = 1f;
        }

        internal static void NotifyOptionFocus(int index)
        {
            if (instance != null) instance.FocusOption(index);
        }

        /// <summary>
        /// Moves the highlight to a valid row, recolors every row and scrolls it into view;
        /// out-of-range indexes and a closed list are ignored.
        /// </summary>
        private void FocusOption(int index)
        {
            if (!optionsOpen || index < 0 || index >= stationChoices.Count) return;
            optionIndex = index;
            for (int i = 0; i < optionButtons.Count; i++)
                if (optionButtons[i] != null) optionButtons[i].GetComponent<Image>().color = i == index ? SelectedOption : NormalOption;
            ScrollToSelection();
        }

        /// <summary>
        /// Scrolls just enough to show optionIndex; with a 130-tall viewport (5 rows) and 12
        /// stations, row 6 gives first row 2 and position 1 - 2/7, about 0.714.
        /// </summary>
        private static void ScrollToSelection()
        {
            if (stationScroll == null || stationScroll.viewport == null) return;
            int visibleRows = Mathf.Max(1, Mathf.FloorToInt(stationScroll.viewport.rect.height / OptionHeight));
            // Nothing to scroll when every row fits.
            if (stationChoices.Count <= visibleRows) return;
            int maxFirstRow = stationChoices.Count - visibleRows;
            // A normalized position of 1 is the top, so first visible row = (1 - position) x
            // maxFirstRow, rounded.
            int firstVisibleRow = Mathf.RoundToInt((1f - stationScroll.verticalNormalizedPosition) * maxFirstRow);
            int nextFirstRow = firstVisibleRow;
            if (optionIndex < firstVisibleRow) nextFirstRow = optionIndex;
            else if (optionIndex >= firstVisibleRow + visibleRows) nextFirstRow = optionIndex - visibleRows + 1;
            stationScroll.verticalNormalizedPosition = 1f - (float)Mathf.Clamp(nextFirstRow, 0, maxFirstRow) / maxFirstRow;
        }

        /// <summary>
        /// Destroys the list and hides the overlay; it only clears state, so calling it when
        /// nothing is open does no harm.
        /// </summary>
        private static void CloseOptions()
        {
            optionsOpen = false;
            if (optionsPanel != null) UnityEngine.Object.Destroy(optionsPanel);
            optionsPanel = null;
            optionButtons.Clear();
            stationScroll = null;
            if (headerOverlay != null) headerOverlay.SetActive(false);
        }

        /// <summary>
        /// Restores the native label before dropping the reference, destroys the button and
        /// overlay, and clears every UI reference and selector focus.
        /// </summary>
        private static void ResetUI()
        {
            SetNativeNameHidden(false);
            CloseOptions();
            if (stationButton != null) UnityEngine.Object.Destroy(stationButton);
            if (headerOverlay != null) UnityEngine.Object.Destroy(headerOverlay);
            headerOverlay = null;
            stationButton = null;
            buttonLabel = null;
            dropdownArrow = null;
            hiddenNativeStationName = null;
            nativeStationNameOriginalColor = default(Color);
            trackedGui = null;
            craftingTabParent = null;
            nativeRecipeListRoot = null;
            gamepadSelectorFocus = false;
            dropdownFontSource = null;
        }

        /// <summary>
        /// Stops repair, destroys the UI and forgets the scan, bench and source, so the next bench
        /// use starts fresh.
        /// </summary>
        private static void ResetSession()
        {
            if (instance != null) instance.StopAutoRepair();
            ResetUI();
            suppressFilterThroughFrame = -1;
            stationChoices.Clear();
            activeSource = null;
            activeBench = null;
        }

        /// <summary>
        /// Minimal decorative mesh built from boxes: a compact body, recessed face,
        /// power marker, D-pad, keypad, and four colored keycaps. No collider or functionality.
        /// </summary>
        private sealed class RemoteMeshBuilder
        {
            /// <summary>
            /// Each box face gets its own four vertices, so every face has a flat normal.
            /// </summary>
            private readonly List<Vector3> vertices = new List<Vector3>();
            private readonly List<Vector3> normals = new List<Vector3>();
            private readonly List<Vector2> uvs = new List<Vector2>();
            /// <summary>
            /// Six index lists, one submesh per remote material; a box material index must be 0 to
            /// 5.
            /// </summary>
            private readonly List<int>[] submeshes = new List<int>[6];

            public RemoteMeshBuilder()
            {
                for (int i = 0; i < submeshes.Length; i++) submeshes[i] = new List<int>();
            }

            /// <summary>
            /// Adds one quad as triangles a-b-c and a-c-d, with UVs covering the full 0 to 1
            /// square.
            /// </summary>
            private void Face(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 n, int material)
            {
                int start = vertices.Count;
                vertices.Add(a); vertices.Add(b); vertices.Add(c); vertices.Add(d);
                for (int i = 0; i < 4; i++) normals.Add(n);
                uvs.Add(new Vector2(0f, 0f)); uvs.Add(new Vector2(1f, 0f));
                uvs.Add(new Vector2(1f, 1f)); uvs.Add(new Vector2(0f, 1f));
                submeshes[material].Add(start); submeshes[material].Add(start + 1); submeshes[material].Add(start + 2);
                submeshes[material].Add(start); submeshes[material].Add(start + 2); submeshes[material].Add(start + 3);
            }

            /// <summary>
            /// Adds an axis-aligned box as six faces, 24 vertices and 12 triangles; the remote's 18
            /// boxes give 432 vertices and 216 triangles.
            /// </summary>
            public void Box(Vector3 center, Vector3 size, int material)
            {
                // The eight corners are named by which of min or max each axis takes.
                Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
                Vector3 a = new Vector3(min.x, min.y, min.z), b = new Vector3(min.x, min.y, max.z);
                Vector3 c = new Vector3(min.x, max.y, min.z), d = new Vector3(min.x, max.y, max.z);
                Vector3 e = new Vector3(max.x, min.y, min.z), f = new Vector3(max.x, min.y, max.z);
                Vector3 g = new Vector3(max.x, max.y, min.z), h = new Vector3(max.x, max.y, max.z);
                Face(d, h, g, c, Vector3.up, material); Face(e, f, b, a, Vector3.down, material);
                Face(h, d, b, f, Vector3.forward, material); Face(c, g, e, a, Vector3.back, material);
                Face(d, c, a, b, Vector3.left, material); Face(g, h, f, e, Vector3.right, material);
            }

            /// <summary>
            /// Copies the lists into a new mesh with six submeshes in material-index order, then
            /// computes its bounds.
            /// </summary>
            public Mesh Build()
            {
                Mesh mesh = new Mesh();
                mesh.name = "UniversalRebench_DecorativeTVRemote";
                mesh.vertices = vertices.ToArray();
                mesh.normals = normals.ToArray();
                mesh.uv = uvs.ToArray();
                mesh.subMeshCount = submeshes.Length;
                for (int i = 0; i < submeshes.Length; i++) mesh.SetTriangles(submeshes[i].ToArray(), i);
                mesh.RecalculateBounds();
                return mesh;
            }
        }
    }
}
