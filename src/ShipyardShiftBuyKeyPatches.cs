/*
 * Patches the helper's upgrade buttons while shift is held. BuyUpgrade calls
 * ShipyardShiftBuy.BuyMax for each listed part uid, and BuyCoreUpgrade repeats
 * PartLevels.BuyReactorUpgrade; after at least one purchase, either patch calls
 * ShipyardShiftBuy.Apply once and skips the original.
 */
using System.Collections.Generic;
using System.Linq;
using GraveyardOrbit.UI;
using HarmonyLib;
using UnityEngine;

namespace GraveyardOrbit.Tweaks
{
    // With shift held, the helper's upgrade buttons buy as many levels as possible instead of one.
    internal static class ShipyardShiftBuyKeyPatches
    {
        // A failed guard or a purchase that bought nothing returns true to run the original untouched.
        [HarmonyPatch(typeof(ShipyardAccretionScreen), "BuyUpgrade")]
        internal static class BuyUpgradePatch
        {
            static bool Prefix(ShipyardAccretionScreen __instance, List<int> uids)
            {
                if (!ShipyardShiftBuy.ShiftHeld) return true;
                try
                {
                    var s = GameState.I; var ship = s?.Ship;
                    if (s == null || ship == null) return true;
                    // For uids [3, 7] where only 7 can be bought, any becomes true, Apply runs
                    // once and the original is skipped; uids with no placed part are passed over.
                    bool any = false;
                    foreach (var uid in uids)
                    {
                        var part = ship.placed.FirstOrDefault(p => p.uid == uid);
                        if (part != null && ShipyardShiftBuy.BuyMax(s, part)) any = true;
                    }
                    if (!any) return true;
                    ShipyardShiftBuy.Apply(__instance, true);
                    return false;
                }
                catch { return true; }
            }
        }

        [HarmonyPatch(typeof(ShipyardAccretionScreen), "BuyCoreUpgrade")]
        internal static class BuyCoreUpgradePatch
        {
            static bool Prefix(ShipyardAccretionScreen __instance, bool magnet)
            {
                if (!ShipyardShiftBuy.ShiftHeld) return true;
                try
                {
                    var s = GameState.I;
                    if (s?.Ship == null) return true;
                    bool any = false;
                    // At most six reactor purchases per press, stopping at the first that fails:
                    // with money for two, the third attempt fails, the loop breaks, and any is
                    // already true.
                    for (int i = 0; i < 6; i++)
                    {
                        // magnet is passed through unchanged, so the same loop serves both core
                        // upgrades.
                        if (!PartLevels.BuyReactorUpgrade(s, magnet)) break;
                        any = true;
                    }
                    if (!any) return true;
                    ShipyardShiftBuy.Apply(__instance, true);
                    return false;
                }
                catch { return true; }
            }
        }
    }
}
