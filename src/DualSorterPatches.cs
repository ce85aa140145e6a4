using System;
using System.Collections.Generic;
using GraveyardOrbit.UI;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UIElements;

namespace GraveyardOrbit.Tweaks
{
    // One lane can carry up to two colour rules. The original - one colour - still dominates
    // because everything else in the game reads the machine's `colour` field and has no reason
    // to know there is a second one.
    internal static class DualSorterPatches
    {
        // Click a swatch: Blank clears both colours; the primary again -> off, with the secondary moving up
        // into its place; the secondary again -> off; a new colour fills the primary if it is empty,
        // otherwise it takes the secondary slot.
        [HarmonyPatch(typeof(RefineryLine), "SetSorterColour")]
        internal static class SetSorterColourPatch
        {
            /// <summary>
            /// Returning false skips the stock setter in every sorter case, so this method alone
            /// decides both colours; null or non-sorter machines run the stock code.
            /// </summary>
            static bool Prefix(Machine m, ColourRules.Colour c)
            {
                if (m == null || m.kind != MachineKind.SorterCutter) return true;
                var p = m.colour; var s = SorterColors.Secondary(m);

                // Blank resets both slots at once, so no secondary survives without its primary.
                if (c == ColourRules.Colour.Blank) { m.colour = ColourRules.Colour.Blank; SorterColors.SetSecondary(m, ColourRules.Colour.Blank); return false; }

                // The primary is tested before the secondary, so a click on the primary colour
                // always takes the promote path.
                if (c == p)
                {
                    // Turning the primary off promotes the second colour, so the lane keeps sending.
                    if (s != ColourRules.Colour.Blank) { m.colour = s; SorterColors.SetSecondary(m, ColourRules.Colour.Blank); }
                    else m.colour = ColourRules.Colour.Blank;
                    return false;
                }
                // Removing the secondary leaves the primary as it is.
                if (c == s) { SorterColors.SetSecondary(m, ColourRules.Colour.Blank); return false; }

                // An empty primary takes the new colour and drops any secondary, so on this path a
                // lane never ends up with only a secondary.
                if (p == ColourRules.Colour.Blank) { m.colour = c; SorterColors.SetSecondary(m, ColourRules.Colour.Blank); }
                else SorterColors.SetSecondary(m, c);
                return false;
            }
        }

        // The dial cycle walks every colour the line has seen. When the primary lands on the colour
        // that is already the secondary, the secondary is dropped.
        [HarmonyPatch(typeof(RefinerySim), "CycleSorterColour")]
        internal static class CycleSorterColourPatch
        {
            static bool Prefix(RefinerySim __instance, Machine s)
            {
                if (s == null || s.kind != MachineKind.SorterCutter) return true;
                var line = __instance.Line;
                if (line == null) return true;

                var opts = new List<ColourRules.Colour>();
                // Options keep the palette's order, filtered to colours this line has seen.
                foreach (var x in RefineryPalette.Substrates) if (line.SeenColours.Contains(x)) opts.Add(x);
                // Nothing seen yet: the colour stays put and nothing is saved or rebuilt.
                if (opts.Count == 0) return false;

                // IndexOf gives -1 for a colour not in the list (such as Blank), so the cycle
                // starts at opts[0]; with 3 options, index 2 wraps to 0.
                int i = opts.IndexOf(s.colour);
                var nextColour = opts[(i + 1) % opts.Count];
                s.colour = nextColour;
                // Stops primary and secondary from holding the same colour.
                if (SorterColors.Secondary(s) == nextColour) SorterColors.SetSecondary(s, ColourRules.Colour.Blank);
                // The original is skipped, so saving, rebuilding and raising the economy event
                // have to happen here.
                __instance.SaveState(); __instance.Rebuild(); __instance.OnEconomyChanged?.Invoke();
                return false;
            }
        }

        // The "will this lane take that colour" check: the secondary colour counts as a match too.
        [HarmonyPatch(typeof(RefineryLine), "SortedTo")]
        internal static class SortedToPatch
        {
            static void Postfix(RefineryLine __instance, int lane, ColourRules.Colour c, ref bool __result)
            {
                // A stock match stays a match; Blank never matches through the secondary, because
                // Blank marks an empty secondary.
                if (__result || c == ColourRules.Colour.Blank) return;
                var sorter = __instance.SorterOn(lane);
                if (sorter != null && SorterColors.Secondary(sorter) == c) __result = true;
            }
        }

        // The label printed on the sorter's own display face in the refinery: both colours.
        [HarmonyPatch(typeof(RefineryPalette), "LabelOf")]
        internal static class LabelOfPatch
        {
            static void Postfix(Machine m, ref string __result)
            {
                if (m == null || m.kind != MachineKind.SorterCutter) return;
                var s = SorterColors.Secondary(m);
                if (s == ColourRules.Colour.Blank) return;
                // A sorter with only a secondary shows its primary as ANY.
                var primary = m.colour == ColourRules.Colour.Blank ? Loc.T("station.refinery.color_any", "ANY") : RefineryPalette.Name(m.colour);
                __result = Loc.F("station.refinery.machine_sorter_dual", "{primary}+{secondary}\nSORTER", new (string Name, object Value)[]
                {
                    new("primary", primary),
                    new("secondary", RefineryPalette.Name(s)),
                });
            }
        }

        /// <summary>
        /// Replaces the stock sorter card text outright; other card kinds keep their text.
        /// </summary>
        [HarmonyPatch(typeof(RefineryScreen), "PartDesc")]
        internal static class PartDescPatch
        {
            static void Postfix(RefineryScreen.CardKind kind, ref string __result)
            {
                if (kind != RefineryScreen.CardKind.SorterCutter) return;
                __result = Loc.T("station.refinery.desc_sorter_dual", "Sits at the start of a lane and sends one or two colours down it. Click a colour to add it; click it again to remove it. Max two. One lane always stays open.");
            }
        }

        /// <summary>
        /// Only the Dial card of a selected sorter is rewritten; every other card state passes
        /// through unchanged.
        /// </summary>
        [HarmonyPatch(typeof(RefineryScreen), nameof(RefineryScreen.State))]
        internal static class DialStatePatch
        {
            static void Postfix(RefineryScreen.CardKind kind, RefineryScreen __instance, ref RefineryScreen.CardState __result)
            {
                if (kind != RefineryScreen.CardKind.Dial) return;
                var sorter = __instance.Selected;
                if (sorter == null || sorter.kind != MachineKind.SorterCutter) return;
                var s = SorterColors.Secondary(sorter);
                __result.desc = Loc.T("station.refinery.dial_desc_dual", "Click a colour to select it; click it again to remove it. Up to two colours go down this lane.");
                var p = sorter.colour == ColourRules.Colour.Blank ? Loc.T("station.refinery.dial_no_color", "NO COLOR") : RefineryPalette.Name(sorter.colour);
                // Both colours, so the second one is on screen as well.
                __result.progress = s == ColourRules.Colour.Blank ? p : p + " + " + RefineryPalette.Name(s);
            }
        }

        // The sorter's popover gets the two-colour wording and marks the secondary swatch.
        // Only sorters are touched; other machines' popovers keep their wording.
        [HarmonyPatch(typeof(RefineryScreen), nameof(RefineryScreen.OpenSocket))]
        internal static class SorterPopoverPatch
        {
            static void Postfix(RefineryScreen __instance, Machine m)
            {
                if (m == null || m.kind != MachineKind.SorterCutter) return;
                var pop = __instance.Popover; if (pop == null) return;
                var desc = pop.Q<Label>(null, "rl-opt__desc");
                if (desc != null) desc.text = Loc.T("station.refinery.dial_desc_dual", "Click a colour to select it; click it again to remove it. Up to two colours go down this lane.");
                // Mark the secondary colour, so it can be told apart from the others.
                var s = SorterColors.Secondary(m);
                foreach (var c in RefineryPalette.Substrates)
                {
                    // Buttons are found by the name "pop-dial-" plus the colour; a colour without
                    // a button is skipped.
                    var b = pop.Q<Button>("pop-dial-" + c, null);
                    if (b != null) b.text = RefineryPalette.Name(c) + (s == c ? "  +" : "");
                }
            }
        }

        // With a second colour the sorter is drawn again on top: the fill is two octagon halves, one per colour,
        // and the frame takes a blend of both.
        // A lane with one colour still matches the original - the early return leaves every path on the old code.
        [HarmonyPatch(typeof(RefineryLineElement), "DrawMachine")]
        internal static class SorterDrawPatch
        {
            /// <summary>
            /// Shared buffers are cleared before every use, so each draw makes no new lists.
            /// </summary>
            static readonly List<Vector2> Poly = new List<Vector2>(8);
            static readonly List<Vector2> Upper = new List<Vector2>(12), Lower = new List<Vector2>(12);

            static void Postfix(Painter2D p, Machine m, Vector2 c, bool ghost)
            {
                if (m == null || m.kind != MachineKind.SorterCutter) return;
                var secondary = SorterColors.Secondary(m);
                if (secondary == ColourRules.Colour.Blank) return;
                // Base size 124 times the board scale; at Scale 0.5 that gives 62, with a notch of
                // 5.58.
                float sz = 124f * (RefineryLine.Board != null ? RefineryLine.Board.Scale : 1f);
                // Too small to draw; the stock drawing is left as is.
                if (sz <= 1f) return;
                float notch = sz * 0.09f;
                var fillA = m.colour == ColourRules.Colour.Blank ? RefineryPalette.Sorter : RefineryPalette.Of(m.colour);
                var fillB = RefineryPalette.Of(secondary);

                BuildOctagon(Poly, c, sz, notch);
                // Split along the diagonal x+y through the centre.
                float split = c.x + c.y;
                ClipHalf(Poly, Upper, split, upper: true);
                ClipHalf(Poly, Lower, split, upper: false);

                // Ghosts stay at a fixed 0.5; live sorters pulse between 0.35 and 0.65.
                float alpha = ghost ? 0.5f : 0.5f + 0.15f * Mathf.Sin(Time.realtimeSinceStartup * 9f);
                // A dark base fill under the translucent halves hides the stock drawing beneath.
                p.fillColor = new Color(0.055f, 0.06f, 0.07f, ghost ? 0.5f : 0.95f);
                FillPoly(p, Poly);
                var tintA = Color.Lerp(fillA, Color.white, 0.25f);
                var tintB = Color.Lerp(fillB, Color.white, 0.25f);
                p.fillColor = new Color(tintA.r, tintA.g, tintA.b, alpha);
                FillPoly(p, Upper);
                p.fillColor = new Color(tintB.r, tintB.g, tintB.b, alpha);
                FillPoly(p, Lower);

                var edge = Color.Lerp(fillA, fillB, 0.5f);
                p.strokeColor = Color.Lerp(edge, Color.white, 0.3f);
                p.lineWidth = 3f;
                RefineryLineElement.Octagon(p, c, sz, notch);
                p.Stroke();
                var gc = Color.Lerp(edge, Color.white, 0.45f);
                // Glyph scale is sz/78, about 1.59 at the base size of 124.
                RefineryLineElement.Glyph(p, m.kind, c, sz / 78f, m.level, gc, 0f, 0f);
            }

            /// <summary>
            /// Eight corners, each cut back by notch, written in order around the square starting
            /// from the top edge.
            /// </summary>
            static void BuildOctagon(List<Vector2> into, Vector2 c, float size, float notch)
            {
                float h = size * 0.5f;
                into.Clear();
                into.Add(new Vector2(c.x - h + notch, c.y - h)); into.Add(new Vector2(c.x + h - notch, c.y - h));
                into.Add(new Vector2(c.x + h, c.y - h + notch)); into.Add(new Vector2(c.x + h, c.y + h - notch));
                into.Add(new Vector2(c.x + h - notch, c.y + h)); into.Add(new Vector2(c.x - h + notch, c.y + h));
                into.Add(new Vector2(c.x - h, c.y + h - notch)); into.Add(new Vector2(c.x - h, c.y - h + notch));
            }

            // One half of `src` by the sign of x+y against `split`; edges crossing the line get the crossing point.
            static void ClipHalf(List<Vector2> src, List<Vector2> into, float split, bool upper)
            {
                into.Clear();
                for (int a = 0; a < src.Count; a++)
                {
                    var prev = src[a]; var cur = src[(a + 1) % src.Count];
                    float dp = prev.x + prev.y - split, dc = cur.x + cur.y - split;
                    // A point exactly on the line counts for both halves, so both share the cut
                    // chord.
                    bool pin = upper ? dp <= 0 : dp >= 0, cin = upper ? dc <= 0 : dc >= 0;
                    if (pin) into.Add(prev);
                    // Signs differ here, so dp - dc is never zero and t stays in [0, 1].
                    if (pin != cin) { float t = dp / (dp - dc); into.Add(new Vector2(prev.x + (cur.x - prev.x) * t, prev.y + (cur.y - prev.y) * t)); }
                }
            }

            static void FillPoly(Painter2D p, List<Vector2> pts)
            {
                // Fewer than three points form no area, so nothing is filled.
                if (pts.Count < 3) return;
                p.BeginPath(); p.MoveTo(pts[0]);
                for (int a = 1; a < pts.Count; a++) p.LineTo(pts[a]);
                p.ClosePath(); p.Fill();
            }
        }
    }
}
