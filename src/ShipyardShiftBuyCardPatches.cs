/*
 * Lets a shift-click on the shipyard's hover card buy a placed part up. ShowPartCard adds
 * ShipyardShiftBuy.Hint to the card's first row; HideCard keeps a placed part's card open while
 * shift is held; BuildCard makes the card take clicks only while shift is down and sends a
 * shift-click on the first row to ShipyardShiftBuy.BuyMax. All three read the screen's private
 * _card, _cardUid and _cardShopId fields by reflection.
 */
using System.Linq;
using GraveyardOrbit.UI;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UIElements;

namespace GraveyardOrbit.Tweaks
{
    internal static class ShipyardShiftBuyCardPatches
    {
        [HarmonyPatch(typeof(ShipyardAccretionScreen), "ShowPartCard")]
        internal static class ShowPartCardPatch
        {
            // Appends the shift hint to the card's first row when the part can be bought up.
            // Skipped under pad navigation.
            static void Postfix(ShipyardAccretionScreen __instance, AccretionShip.PlacedPart p)
            {
                try
                {
                    if (PadNav.Active || p == null) return;
                    // The reactor gets no hint.
                    if (p.type == "reactor") return;
                    var s = GameState.I;
                    if (s == null) return;
                    // CanBuyMax is the same test the click handler uses, so the hint appears only
                    // where a shift-click would act.
                    if (!ShipyardShiftBuy.CanBuyMax(s, p)) return;

                    var card = Traverse.Create(__instance).Field("_card").GetValue<TipCardKit.Card>();
                    if (card?.rows == null || card.rows.Length == 0) return;
                    var row = card.rows[0];
                    // A hidden first row gets no hint.
                    if (row?.root == null || row.root.style.display == DisplayStyle.None) return;
                    row.sub.text += " · " + ShipyardShiftBuy.Hint;
                }
                catch { /* cosmetic; never break the card */ }
            }
        }

        [HarmonyPatch(typeof(ShipyardAccretionScreen), "HideCard")]
        internal static class HideCardPatch
        {
            /// <summary>
            /// Returning false keeps the card up; when shift is not held, the original hides it as
            /// usual.
            /// </summary>
            static bool Prefix(ShipyardAccretionScreen __instance)
            {
                if (!ShipyardShiftBuy.ShiftHeld) return true;
                try
                {
                    var t = Traverse.Create(__instance);
                    // Card hiding goes ahead as normal during a selection.
                    if (t.Field("_selecting").GetValue<bool>()) return true;
                    // A drag in progress hides the card as usual.
                    if (t.Field("_drag").GetValue() != null) return true;
                    var uid = t.Field("_cardUid").GetValue<int>();
                    var shopId = t.Field("_cardShopId").GetValue<string>();
                    // Only a card on a placed part stays: uid 5 with no shop id returns false and
                    // the card remains, while uid -1 or any shop id runs the original and hides
                    // it.
                    return uid < 0 || shopId != null;
                }
                catch { return true; }
            }
        }

        [HarmonyPatch(typeof(ShipyardAccretionScreen), "BuildCard")]
        internal static class BuildCardPatch
        {
            static void Postfix(ShipyardAccretionScreen __instance)
            {
                try
                {
                    var card = Traverse.Create(__instance).Field("_card").GetValue<TipCardKit.Card>();
                    if (card?.rows == null || card.rows.Length == 0) return;
                    var row = card.rows[0]?.root; if (row == null) return;

                    // Card and row ignore the pointer, except while shift is held over a visible card:
                    // then they take clicks, so a shift-click on the row can buy the part up.
                    card.root.pickingMode = PickingMode.Ignore;
                    row.pickingMode = PickingMode.Ignore;
                    // Rechecked every 50 ms, so the picking mode follows shift within that
                    // interval; a row with no panel is detached and falls back to Ignore.
                    card.root.schedule.Execute(() =>
                    {
                        try
                        {
                            var want = ShipyardShiftBuy.ShiftHeld && card.root.style.display != DisplayStyle.None && row.panel != null
                                ? PickingMode.Position : PickingMode.Ignore;
                            if (card.root.pickingMode != want) card.root.pickingMode = want;
                            if (row.pickingMode != want) row.pickingMode = want;
                        }
                        catch { }
                    }).Every(50);

                    // The placed-part checks are repeated at click time, because the card may now
                    // show a different part or a shop entry.
                    row.RegisterCallback<ClickEvent>(evt => {
                        if (!evt.shiftKey) return;
                        try
                        {
                            var uid = Traverse.Create(__instance).Field("_cardUid").GetValue<int>();
                            var shopId = Traverse.Create(__instance).Field("_cardShopId").GetValue<string>();
                            if (uid < 0 || shopId != null) return;
                            var s = GameState.I; var ship = s?.Ship;
                            var part = ship?.placed.FirstOrDefault(p => p.uid == uid);
                            if (part == null || part.type == "reactor" || !ShipyardShiftBuy.CanBuyMax(s, part)) return;
                            // Stops the click from also reaching the elements above the row.
                            evt.StopPropagation();
                            ShipyardShiftBuy.Apply(__instance, ShipyardShiftBuy.BuyMax(s, part));
                        }
                        catch { }
                    });
                }
                catch { }
            }
        }
    }
}
