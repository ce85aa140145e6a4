using System.Linq;
using GraveyardOrbit.UI;
using HarmonyLib;
using UnityEngine;

namespace GraveyardOrbit.Tweaks
{
    internal static class ShipyardShiftBuyGridPatches
    {
        // A shift-click on an owned part that can still be upgraded buys it up as far as possible
        // instead of running the stock click action.
        [HarmonyPatch(typeof(ShipyardAccretionScreen), "ClickAction")]
        internal static class ClickActionPatch
        {
            static bool Prefix(ShipyardAccretionScreen __instance)
            {
                try
                {
                    // The pressed-item record is read through reflection; any failure lands in the
                    // catch and the stock click runs.
                    var down = Traverse.Create(__instance).Field("_down").GetValue();
                    if (down == null) return true;
                    var t = Traverse.Create(down);
                    var kind = t.Field("kind").GetValue<string>();
                    var shift = t.Field("shift").GetValue<bool>();
                    var uid = t.Field("uid").GetValue<int>();

                    // Only shift-clicks on parts of the ship are taken over.
                    if (!shift || kind != "ship") return true;

                    var s = GameState.I; var ship = s?.Ship;
                    // While a part is being carried (pick set), the stock click handles it.
                    if (ship == null || ship.pick != null) return true;

                    var part = ship.placed.FirstOrDefault(p => p.uid == uid);
                    if (part == null || !ShipyardShiftBuy.CanBuyMax(s, part)) return true;

                    // The reactor clears the selection; any other part is reselected for upgrades.
                    if (ShipyardShiftBuy.BuyMax(s, part))
                    {
                        // A selection failure is swallowed, so the purchase still gets applied.
                        try
                        {
                            if (part.type == "reactor") __instance.ClearSelection();
                            else __instance.SelectPartsForUpgrades(new[] { uid });
                        }
                        catch { }
                        ShipyardShiftBuy.Apply(__instance, true);
                        return false;
                    }
                    // A purchase that bought nothing falls back to the stock click.
                    return true;
                }
                catch { return true; }
            }
        }
    }
}
