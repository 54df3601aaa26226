// Stand-in for the optional filter plugin the code names Craft Filter, written from the calls
// that SyvaLin makes to it. Its pad focus is -1 (none), 0 (its header area) or 1 (the recipe
// list); up on the first recipe moves it to the header, where A opens or closes its popup and
// down returns to the recipes.
using BepInEx;
using HarmonyLib;
using System.Runtime.CompilerServices;

namespace ObteZo.ModOrigin
{
    [BepInPlugin("craftfilter.standin", "Craft Filter", "1.0.0")]
    public class ModOriginPlugin : BaseUnityPlugin
    {
        public static int padFilterFocus = 1;
        public static bool padPopupOpen;
        private static BepInEx.Logging.ManualLogSource log;

        private void Awake()
        {
            log = Logger;
            new Harmony("craftfilter.standin").Patch(AccessTools.Method(typeof(InventoryGui), "UpdateRecipeGamepadInput"),
                prefix: new HarmonyMethod(typeof(ModOriginPlugin), nameof(RecipeInputPrefix)));
        }

        private static bool RecipeInputPrefix()
        {
            return !HandleRecipeGamepadInput();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HandleRecipeGamepadInput()
        {
            if (padFilterFocus == 0)
            {
                if (ZInput.GetButtonDown("JoyButtonA")) padPopupOpen = !padPopupOpen;
                else if (ZInput.GetButtonDown("JoyDPadDown") && !padPopupOpen) padFilterFocus = 1;
                else return true;
                PaintPadFocus();
                return true;
            }
            int selected = Traverse.Create(InventoryGui.instance).Method("GetSelectedRecipeIndex", false).GetValue<int>();
            if (padFilterFocus != 1 || !ZInput.GetButtonDown("JoyDPadUp") || selected != 0) return false;
            padFilterFocus = 0;
            PaintPadFocus();
            return true;
        }

        public static void PaintPadFocus()
        {
            string area = padFilterFocus == 0 ? "header" : padFilterFocus == 1 ? "recipes" : "none";
            log.LogInfo("Filter focus: " + area + (padPopupOpen ? ", popup open" : ""));
        }
    }
}
