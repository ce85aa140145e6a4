/*
 * Adds a BUY ALL button to the shipyard accretion screen's helper panel and keeps its state
 * current. After BuildHelperUi, the postfix reads the private _hlp, _hlpHead and _hlpScroll
 * elements by reflection, builds a framed button, wires both pointer clicks and pad navigation to
 * ShipyardBuyAll.Run, and inserts it into the helper root. After each RenderHelper,
 * ShipyardBuyAll.UpdateButton is called again on the same screen.
 */
using System;
using GraveyardOrbit.UI;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UIElements;

namespace GraveyardOrbit.Tweaks
{
    internal static class ShipyardBuyAllPatches
    {
        // Runs after BuildHelperUi has built the helper's chrome on a screen instance.
        // Harmony binds the patched instance by the parameter name `__instance`, so the name here matters.
        [HarmonyPatch(typeof(ShipyardAccretionScreen), "BuildHelperUi")]
        internal static class BuildHelperPatch
        {
            static void Postfix(ShipyardAccretionScreen __instance)
            {
                try
                {
                    var root = Traverse.Create(__instance).Field("_hlp").GetValue<VisualElement>();
                    var head = Traverse.Create(__instance).Field("_hlpHead").GetValue<VisualElement>();
                    var scroll = Traverse.Create(__instance).Field("_hlpScroll").GetValue<VisualElement>();
                    // The lookup by the name buy-all keeps repeated BuildHelperUi calls from
                    // adding a second button; with no root there is nothing to attach to.
                    if (root == null || root.Q<Button>("buy-all") != null) return;

                    var host = new VisualElement { name = "buy-all-host" };
                    host.style.flexShrink = 0;
                    host.style.paddingLeft = 4; host.style.paddingRight = 16; host.style.paddingTop = 4; host.style.paddingBottom = 12;

                    var btn = new Button { name = "buy-all" };
                    btn.AddToClassList("pad-nav");
                    btn.style.flexDirection = FlexDirection.Row;
                    btn.style.alignItems = Align.Center;
                    btn.style.flexShrink = 0;
                    btn.style.paddingLeft = 20; btn.style.paddingRight = 18; btn.style.paddingTop = 16; btn.style.paddingBottom = 16;
                    btn.style.marginBottom = 0;
                    // Background and borders are cleared so only the SlabFrame drawn behind the
                    // button gives it a shape.
                    btn.style.backgroundColor = Color.clear;
                    btn.style.borderLeftWidth = 0; btn.style.borderRightWidth = 0; btn.style.borderTopWidth = 0; btn.style.borderBottomWidth = 0;
                    var frame = new SlabFrame { Notch = 14f, Stroke = 2f, StrokeColor = MetaUi.Fade(MetaUi.Orange, .55f), FillColor = MetaUi.Hex(0x17130F), TintColor = Color.clear };
                    frame.Behind(btn);
                    // Switches between the idle look and the focused look: thicker, lighter
                    // stroke, warmer fill and an orange tint.
                    Action<bool> highlight = on =>
                    {
                        frame.Stroke = on ? 4f : 2f;
                        frame.StrokeColor = on ? Color.Lerp(MetaUi.OrangeLt, Color.white, .45f) : MetaUi.Fade(MetaUi.Orange, .55f);
                        frame.FillColor = on ? MetaUi.Hex(0x2E1C0A) : MetaUi.Hex(0x17130F);
                        frame.TintColor = on ? MetaUi.Fade(MetaUi.Orange, .3f) : Color.clear;
                    };
                    // Label in the meta UI's text style over the dark slab.
                    var lbl = MetaUi.Text(Loc.T("station.shipyard.buy_all", "BUY ALL"), MetaUi.Face.Jost, 24f, MetaUi.Ink, 1.5f);
                    lbl.style.flexGrow = 1;
                    btn.Add(lbl);
                    // One action is shared by the mouse click and the pad confirm, so both routes
                    // run the same purchase.
                    Action go = () => ShipyardBuyAll.Run(__instance);
                    btn.clicked += go;
                    // Pad focus highlights only while the button is enabled, but blur always
                    // resets; the last delegate supplies the prompt words, with BUY ALL first and
                    // the exit word last.
                    PadNav.Register(btn, go, () => { if (btn.enabledSelf) highlight(true); }, () => highlight(false), null, null, null, null, null, () => new[] { Loc.T("station.shipyard.buy_all", "BUY ALL"), null, null, PadNav.ExitWord });
                    // Hover follows the same rule as pad focus: a disabled button never lights up.
                    btn.RegisterCallback<PointerEnterEvent>(_ => { if (btn.enabledSelf) highlight(true); });
                    btn.RegisterCallback<PointerLeaveEvent>(_ => highlight(false));
                    host.Add(btn);

                    // If the head sits at index 0, the host goes in at 0, above it; with no head
                    // but the scroll at index 2, it goes in before the scroll; if neither is
                    // found, it is appended at the end.
                    var anchor = head != null ? root.IndexOf(head) : (scroll != null ? root.IndexOf(scroll) : -1);
                    if (anchor < 0) root.Add(host); else root.Insert(anchor, host);
                    // Sets the initial state right away instead of waiting for the next
                    // RenderHelper.
                    ShipyardBuyAll.UpdateButton(__instance);
                }
                catch { /* the button is a convenience; a failed build must not break the helper itself */ }
            }
        }

        // Keeps affordability and count live as money and slots move underneath the panel.
        [HarmonyPatch(typeof(ShipyardAccretionScreen), "RenderHelper")]
        internal static class RenderHelperPatch
        {
            static void Postfix(ShipyardAccretionScreen __instance) => ShipyardBuyAll.UpdateButton(__instance);
        }
    }
}
