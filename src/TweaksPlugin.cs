using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using GraveyardOrbit.Audio;
using GraveyardOrbit.UI;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using UC = GraveyardOrbit.UI.UpgradeCards;

namespace GraveyardOrbit.Tweaks
{
    /// <summary>Mod-only QoL tweaks:
    /// <list type="bullet">
    /// <item>drone buy / level prices cut in half, repair set to 100;</item>
    /// <item>the igniter gains two new levels (4.5 / 6 rocks per second) for
    /// $200 / $350;</item>
    /// <item>every sorter holds two colours instead of one;</item>
    /// <item>refund of the shards spent on miner colour specs;</item>
    /// <item>BUY ALL button in the shipyard's simple helper view;</item>
    /// <item>shift+click in the shipyard buys as many levels as affordable.</item></list></summary>
    [BepInPlugin(PluginGuid, "Graveyard Orbit Tweaks", PluginVersion)]
    public sealed class TweaksPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "dordevo.graveyardorbit.tweaks";
        public const string PluginVersion = "0.4.0";

        internal static ManualLogSource Log;
        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            _harmony = new Harmony(PluginGuid);
            try
            {
                // PatchAll is wrapped so that a failing patch is logged instead of throwing out of
                // Awake. Patches applied before the failure stay in place.
                _harmony.PatchAll(typeof(TweaksPlugin).Assembly);
                Log.LogInfo("Tweaks loaded:");
                Log.LogInfo("  drones: buy/upgrade prices halved, repair = $100");
                Log.LogInfo("  igniter: levels 2 and 3 (4.5 / 6 rocks/s) for $200 / $350");
                Log.LogInfo("  sorter: two colours per sorter (no extra cost)");
                Log.LogInfo("  scrap: refunds shards spent on miner colour specs");
                Log.LogInfo("  shipyard: BUY ALL button in the simple helper view");
                Log.LogInfo("  shipyard: shift+click a part, upgrade key or level-up row to buy max");
            }
            catch (Exception e) { Log.LogError("Tweaks patch failure: " + e); }
        }

        private void OnDestroy()
        {
            // Removes only patches registered under PluginGuid. It does nothing if Awake never
            // created the instance.
            try { _harmony?.UnpatchAll(PluginGuid); } catch { }
        }
    }

    // ------------------------------------------------------------------ drone prices

    internal static class DronePricePatches
    {
        private static DronePrice Half(DronePrice p)
        {
            // Money is half the price, never below $1; green / shard rungs are unchanged.
            int money = (int)Math.Round(p.Money * 0.5, MidpointRounding.AwayFromZero);
            // Midpoint rounds away from zero: $5 gives 2.5, which becomes $3. $1 gives 0.5, which
            // becomes 1. A result of 0 is raised to $1.
            return new DronePrice(Math.Max(1, money), p.Green, p.ShardKey, p.Shards);
        }

        [HarmonyPatch(typeof(DroneEconomy), "BuyPriceAt")]
        internal static class BuyHalfPatch
        {
            /// <summary>
            /// The try/catch keeps the base price if the replacement throws.
            /// </summary>
            private static void Postfix(ref DronePrice __result)
            { try { __result = Half(__result); } catch { } }
        }

        [HarmonyPatch(typeof(DroneEconomy), "LevelPriceAt")]
        internal static class LevelHalfPatch
        {
            private static void Postfix(ref DronePrice __result)
            { try { __result = Half(__result); } catch { } }
        }

        [HarmonyPatch(typeof(DroneEconomy), "RepairPriceAt")]
        internal static class RepairPatch
        {
            /// <summary>
            /// The money rung becomes a flat $100 whatever the base price was, and it is not
            /// halved. The other rungs pass through unchanged.
            /// </summary>
            private static void Postfix(ref DronePrice __result)
            { try { __result = new DronePrice(100, __result.Green, __result.ShardKey, __result.Shards); } catch { } }
        }
    }

    // ------------------------------------------------------------------ two-colour sorters

    internal static class SorterColors
    {
        /// <summary>Value stored when the sorter has no secondary colour.</summary>
        private const byte NoSecondary = 7;

        /// <summary>The sorter's second lane colour, or <see cref="ColourRules.Colour.Blank"/>.
        /// It is stored in <c>Machine.lucky</c> (1 … 5; anything else means unset).</summary>
        internal static ColourRules.Colour Secondary(Machine m)
        {
            // Only sorters read lucky as a colour, so any other machine kind reports Blank whatever
            // lucky holds.
            if (m == null || m.kind != MachineKind.SorterCutter) return ColourRules.Colour.Blank;
            int v = m.lucky;
            return v >= 1 && v <= 5 ? (ColourRules.Colour)v : ColourRules.Colour.Blank;
        }

        internal static void SetSecondary(Machine m, ColourRules.Colour c)
        {
            if (m != null) m.lucky =
                (byte)c >= 1 && (byte)c <= 5 ? (byte)c : NoSecondary;
        }
    }

    // ------------------------------------------------------------------ igniter levels 2 and 3

    internal static class IgniterPatches
    {
        /// <summary>Level price: $200 to reach level 2, $350 to reach level 3.</summary>
        private static int LevelPrice(Machine m)
        {
            // Level 1 or below costs $200, and level 2 or more costs $350. A null machine also
            // gets $350. The cap at level 3 is checked separately by callers.
            if (m == null || m.level >= 2) return 350;
            return 200;
        }

        private static float Rate(int level)
        {
            if (level >= 3) return 6f;
            if (level == 2) return 4.5f;
            return 3f;
        }

        [HarmonyPatch(typeof(RefineryLine), "LevelUp")]
        internal static class LevelUpPatch
        {
            private static bool Prefix(Machine m)
            {
                if (m == null || m.kind != MachineKind.Refinery) return true;
                if (m.level >= 3) return true;   // already capped
                // Returning false skips the original method, so refinery levels 1 → 2 → 3 come
                // only from here. Other kinds, and igniters already at 3, fall through to the base
                // method.
                m.level++;
                return false;                    // skip the base's L1->L2 cap
            }
        }

        [HarmonyPatch(typeof(RefineryLine), "RateOf")]
        internal static class RatePatch
        {
            private static void Postfix(Machine m, ref float __result)
            {
                if (m != null && m.kind == MachineKind.Refinery) __result = Rate(m.level);
            }
        }

        [HarmonyPatch(typeof(RefineryScreen), "Levels")]
        internal static class LevelsPatch
        {
            private static void Postfix(Machine m, ref bool __result)
            {
                // Forces levelling on for every igniter so the LEVEL card is offered.
                if (m != null && m.kind == MachineKind.Refinery) __result = true;
            }
        }

        [HarmonyPatch(typeof(RefineryScreen), "LevelPrice")]
        internal static class LevelPricePatch
        {
            private static void Postfix(Machine m, ref int __result)
            {
                if (m != null && m.kind == MachineKind.Refinery) __result = LevelPrice(m);
            }
        }

        /// <summary>After each sim tick, igniters that fired in this tick get their next
        /// ready time rescheduled from the levelled rate.</summary>
        [HarmonyPatch(typeof(RefinerySim), "Tick")]
        internal static class SimTickPatch
        {
            private static void Postfix(RefinerySim __instance)
            {
                float now = __instance.Clock;
                IReadOnlyList<RefinerySim.MachineStat> stats = __instance.Machines;
                for (int i = 0; i < stats.Count; ++i)
                {
                    RefinerySim.MachineStat s = stats[i];
                    // Exact float equality picks out only stats whose lastFire holds this tick's
                    // Clock value. This overwrites whatever ready time the base tick set.
                    if (s?.m != null && s.m.kind == MachineKind.Refinery && s.lastFire == now)
                        s.ready = now + 1f / Rate(s.m.level);
                }
            }
        }

        [HarmonyPatch(typeof(RefineryScreen), "Numbers")]
        internal static class NumbersPatch
        {
            private static void Postfix(RefineryScreen __instance, Machine m, ref string __result)
            {
                if (m == null || m.kind != MachineKind.Refinery) return;
                int hits = 0;
                try
                {
                    // Reads the private "_sim" field by name. If the lookup fails, the return
                    // leaves the base text in place.
                    hits = Traverse.Create(__instance).Field("_sim")
                                   .GetValue<RefinerySim>()?.StatOf(m)?.visitHits ?? 0;
                }
                catch { return; }
                // "0.#" prints 3 as "3", 4.5 as "4.5" and 6 as "6".
                __result = Loc.F("station.refinery.num_igniter", "{rate} ROCKS / S · IGNITED {n} THIS HAUL",
                    ("rate", Rate(m.level).ToString("0.#")), ("n", hits));
            }
        }

        [HarmonyPatch(typeof(RefineryScreen), "State")]
        internal static class LevelCardPatch
        {
            /// <summary>Reports the LEVEL card's cost, cap and text for the 3-level igniter.</summary>
            private static void Postfix(RefineryScreen.CardKind kind, RefineryScreen __instance,
                                        ref RefineryScreen.CardState __result)
            {
                if (kind != RefineryScreen.CardKind.Level) return;
                Machine m = __instance.Selected;
                if (m == null || m.kind != MachineKind.Refinery) return;
                int price = LevelPrice(m);
                bool maxed = m.level >= 3;
                // With no GameState, money counts as 0, so neither price (200 or 350) is
                // affordable.
                int money = GameState.I != null ? GameState.I.Money : 0;
                __result.cost = price;
                __result.maxed = maxed;
                __result.affordable = !maxed && money >= price;
                // Gives, for example, "LEVEL 2 / 3".
                __result.progress = string.Format("LEVEL {0} / 3", m.level);
                __result.desc = maxed ? ""
                    : m.level < 2 ? "Triggers faster: 4.5 rocks / s."
                    : "Triggers faster: 6 rocks / s.";
            }
        }
    }

    // ------------------------------------------------------------------ scrap refund
    /// <summary>Refunds the shards spent on a drone's colour specs: each distinct colour
    /// returns <see cref="DroneCatalog.ColourShards"/> of that colour, and the grants are
    /// remembered for <see cref="Describe"/>.</summary>
    internal static class ScrapRefund
    {
        private static readonly List<(string Key, int Shards)> Refunded = new();

        internal static bool HasRefund => Refunded.Count > 0;

        internal static void Clear() => Refunded.Clear();

        internal static void GrantFor(DroneData d)
        {
            // Each grant replaces the previous record, so Describe reports only the most recent
            // drone. A null drone, or a zero shard price, leaves HasRefund false.
            Refunded.Clear();
            if (d == null) return;
            int shards = DroneCatalog.ColourShards;
            if (shards <= 0) return;                  // nothing was paid, nothing to refund
            // A colour shared by several specs is refunded once.
            var seen = new HashSet<string>();
            foreach (DroneSpec s in d.Specs)
            {
                if (!DroneCatalog.IsColourSpec(s)) continue;
                string key = ColourTokens.KeyOfColour(DroneCatalog.SpecColour(s));
                if (string.IsNullOrEmpty(key) || !seen.Add(key)) continue;   // none / shared colour
                ColourTokens.Grant(key, shards);
                Refunded.Add((key, shards));
            }
        }

        internal static string Describe()
        {
            if (Refunded.Count == 0) return null;
            var sb = new System.Text.StringBuilder();
            foreach ((string key, int n) in Refunded)
            {
                if (sb.Length > 0) sb.Append(" · ");
                sb.Append('+').Append(n).Append(' ');
                // The singular name is used only for exactly one shard. The result looks like "+3
                // <name> · +3 <name>".
                sb.Append(n == 1 ? ColourTokens.Name(key) : ColourTokens.NamePlural(key));
            }
            return sb.ToString();
        }
    }

    // ------------------------------------------------------------------ BUY ALL

    /// <summary>Backs the single-click BUY ALL button in the shipyard accretion view:
    /// buys normal parts cheapest first, then drives, then reactor upgrades.</summary>
    internal static class ShipyardBuyAll
    {
        private sealed class Candidate
        {
            internal AccretionShip.PlacedPart part;   // normal-shape upgrades
            internal long cost;
            internal int level;
            internal int uid;                          // stable tie-breaker
            internal bool magnet;                      // reactor choice
        }

        /// <summary>True when any buyable affordable tier exists right now.</summary>
        internal static bool CanBuyAnything()
        {
            GameState gs = GameState.I;
            AccretionShip ship = gs?.Ship;
            if (gs == null || ship == null) return false;

            foreach (Candidate c in NormalCandidates(ship))
                if (c.cost <= gs.Money && IsLegal(c.part, gs, ship, out _)) return true;
            foreach (Candidate c in DriveCandidates(ship))
                if (c.cost <= gs.Money && PartLevels.CanBuy(gs, c.part)) return true;
            return ReactorCandidates(gs, ship).Count > 0;   // maxed and unbuyable reactors are excluded before this
        }

        /// <summary>Buys everything affordable; refreshes the screen if anything was bought,
        /// otherwise just updates the button.</summary>
        internal static void Run(ShipyardAccretionScreen screen)
        {
            GameState gs = GameState.I;
            AccretionShip ship = gs?.Ship;
            if (gs == null || ship == null) return;
            bool bought = false;

            // Parts go first, then drives until none can be bought, then reactors until none can
            // be bought.
            BuyNormal(gs, ship, ref bought);
            while (TryBuyDrive(gs, ship)) bought = true;
            while (TryBuyReactor(gs, ship)) bought = true;

            // One sound and one refresh per click, however many levels were bought.
            if (bought)
            {
                Sfx.Play("buy");
                screen.ProbeRefresh();
            }
            else UpdateButton(screen);
        }

        private static void BuyNormal(GameState gs, AccretionShip ship, ref bool bought)
        {
            var failed = new HashSet<int>();   // uids that failed since the last purchase
            // Each pass rebuilds and re-sorts the candidates, because a purchase changes that
            // part's level and cost and can change which parts are legal. A pass ends after at
            // most one purchase, and a pass with no purchase ends the loop. The guard caps the
            // total at 500 passes.
            for (int guard = 0; guard++ < 500; )
            {
                List<Candidate> list = NormalCandidates(ship);
                list.Sort(CompareNormal);
                bool boughtThisPass = false;
                foreach (Candidate c in list)
                {
                    if (failed.Contains(c.uid)) continue;
                    // cost-ascending order: once the cheapest is unaffordable, no dearer is
                    if (c.cost > gs.Money) break;
                    if (!IsLegal(c.part, gs, ship, out bool energyBlocked))
                    {
                        if (energyBlocked)
                        {
                            // blocked on energy: try a drive / reactor first
                            if (TryBuyDrive(gs, ship)) { bought = true; failed.Clear(); boughtThisPass = true; break; }
                            // A reactor purchase counts as buying something, but this part is
                            // still marked failed and the pass goes on. Only a drive purchase
                            // restarts the pass.
                            if (TryBuyReactor(gs, ship)) bought = true;
                        }
                        // A part that fails stays skipped only until the next successful purchase
                        // clears the set. Without the set, a pass would retry the same unbuyable
                        // part forever.
                        failed.Add(c.uid);
                        continue;
                    }
                    if (PartLevels.Buy(gs, c.part))
                    {
                        bought = true; failed.Clear(); boughtThisPass = true; break;
                    }
                    failed.Add(c.uid);
                }
                if (!boughtThisPass) break;
            }
        }

        /// <summary>Whether the part's next level may be bought, ignoring money. When the
        /// refusal is not "does not fit", <paramref name="energyBlocked"/> tells whether the
        /// next level's energy step would exceed the ship's energy cap.</summary>
        private static bool IsLegal(AccretionShip.PlacedPart p, GameState gs,
                                    AccretionShip ship, out bool energyBlocked)
        {
            energyBlocked = false;
            if (PartLevels.IsMaxed(p)) return false;               // purchase no-op
            if (!PartTiers.UsesLadder(p))
                return PartLevels.CanBuy(gs, p);                   // legacy fallback path
            if (PartTiers.IsLadderMaxed(p)) return false;
            if (PartTiers.CanLevelUpIgnoringMoney(gs, p, out string reason)) return true;

            // The text is built with the same Loc.T key and default as the refusal it is compared
            // to. Changing either one makes "does not fit" refusals be read as possible energy
            // blocks.
            if (reason != Loc.T("data.parts.level_no_fit", "Does not fit"))
            {
                int energyStep = PartTiers.EnergyStepOfNext(p);
                // Used 8, cap 10, next step 3: 8 + 3 = 11 > 10, so the part counts as
                // energy-blocked. A step of 0 never counts.
                energyBlocked = energyStep > 0 && ship.EnergyUsed + energyStep > ship.EnergyCap;
            }
            return false;
        }

        private static List<Candidate> NormalCandidates(AccretionShip ship)
        {
            var list = new List<Candidate>();
            foreach (UC.CardModel card in UC.BuildCards())
            {
                if (card.kind != "part") continue;
                // Only parts that currently have an upgrade card are considered. Drives are left
                // to DriveCandidates.
                AccretionShip.PlacedPart p = ship.placed.FirstOrDefault(x => x.uid == card.uid);
                if (p == null || AccretionShip.IsDrive(p)) continue;
                if (PartLevels.IsMaxed(p)) continue;
                // A part off the ladder needs level data for its model, or it is not a candidate.
                if (!PartTiers.UsesLadder(p) && !PartLevels.HasLevels(card.modelId)) continue;
                list.Add(new Candidate { part = p, cost = PartLevels.CostOf(p),
                                         level = p.level, uid = p.uid });
            }
            return list;
        }

        private static List<Candidate> DriveCandidates(AccretionShip ship)
        {
            var list = new List<Candidate>();
            foreach (AccretionShip.PlacedPart d in ship.placed)
            {
                // Level 5 is treated as the drive cap here.
                if (!AccretionShip.IsDrive(d) || d.level >= 5) continue;
                list.Add(new Candidate { part = d, cost = PartLevels.CostOf(d),
                                         level = d.level, uid = d.uid });
            }
            return list;
        }

        private static List<Candidate> ReactorCandidates(GameState gs, AccretionShip ship)
        {
            var list = new List<Candidate>();
            AddReactor(gs, ship, true, list);
            AddReactor(gs, ship, false, list);
            return list;
        }

        private static void AddReactor(GameState gs, AccretionShip ship,
                                       bool magnet, List<Candidate> list)
        {
            int level = magnet ? ship.magnetLevel : ship.boostLevel;
            if (level >= 5) return;                                  // no-op
            if (!PartLevels.CanBuyReactorUpgrade(gs, magnet, level)) return;
            // Magnet and boost are priced on the same "REACTOR" ladder, each at its own level.
            // Magnet at 2 and boost at 1 compare Cost("REACTOR", 2) with Cost("REACTOR", 1).
            list.Add(new Candidate { cost = PartLevels.Cost("REACTOR", level),
                                     level = level, magnet = magnet });
        }

        private static int CompareNormal(Candidate a, Candidate b)
        {
            int k = a.cost.CompareTo(b.cost);
            if (k != 0) return k;
            k = a.level.CompareTo(b.level);   // lower level first on tied cost
            return k != 0 ? k : a.uid.CompareTo(b.uid);
        }

        private static int CompareDrive(Candidate a, Candidate b)
        {
            int k = a.level.CompareTo(b.level);   // lowest-level drive first
            if (k != 0) return k;
            k = a.cost.CompareTo(b.cost);
            return k != 0 ? k : a.uid.CompareTo(b.uid);
        }

        private static int CompareReactor(Candidate a, Candidate b)
        {
            int k = a.cost.CompareTo(b.cost);
            if (k != 0) return k;
            k = (a.magnet ? 0 : 1).CompareTo(b.magnet ? 0 : 1);   // magnet tie-break
            return k != 0 ? k : a.level.CompareTo(b.level);
        }

        private static bool TryBuyDrive(GameState gs, AccretionShip ship)
        {
            List<Candidate> list = DriveCandidates(ship);
            // Drives are sorted by level, not by cost, so an unaffordable drive cannot end the
            // loop. Every drive is tried in turn, which spreads levels over the lowest drives
            // first.
            list.Sort(CompareDrive);
            foreach (Candidate c in list)
                if (c.cost <= gs.Money && PartLevels.Buy(gs, c.part)) return true;
            return false;
        }

        private static bool TryBuyReactor(GameState gs, AccretionShip ship)
        {
            List<Candidate> list = ReactorCandidates(gs, ship);
            list.Sort(CompareReactor);
            foreach (Candidate c in list)
            {
                // Sorted by cost ascending, so the first unaffordable entry means the rest are
                // too.
                if (c.cost > gs.Money) break;
                if (PartLevels.BuyReactorUpgrade(gs, c.magnet)) return true;
            }
            return false;
        }

        internal static void UpdateButton(ShipyardAccretionScreen screen)
        {
            // The button is cosmetic, so any failure here is ignored.
            try
            {
                // Looks up the private "_hlp" host by field name and the button by the element
                // name "buy-all". If either is missing, nothing changes.
                VisualElement host = Traverse.Create(screen).Field("_hlp").GetValue<VisualElement>();
                var b = host?.Q<Button>("buy-all");
                if (b == null) return;
                bool can = CanBuyAnything();
                b.SetEnabled(can);
                // Dims to 0.45 opacity when nothing is buyable, alongside disabling the button.
                b.style.opacity = can ? 1f : 0.45f;
                if (can) b.RemoveFromClassList("pad-skip");
                else b.AddToClassList("pad-skip");   // unreachable from the pad while dim
            }
            catch { }
        }
    }

    // ------------------------------------------------------------------ shipyard shift-click max

    /// <summary>Shift+Click on supported shipyard buy controls buys as many levels as currently
    /// affordable. A shift-click with no legal upgrade is a no-op without feedback.</summary>
    internal static class ShipyardShiftBuy
    {
        internal static string Hint => Loc.T("tweaks.shipyard.shift_buy_max", "SHIFT+CLICK TO BUY MAX");

        /// <summary>New Input System only; Keyboard.current returns null when unavailable.</summary>
        internal static bool ShiftHeld
        {
            get
            {
                var kb = Keyboard.current;
                // Either shift key counts.
                return kb != null && (kb.leftShiftKey.isPressed || kb.rightShiftKey.isPressed);
            }
        }

        /// <summary>True when shift-click-to-max would level this part right now.</summary>
        internal static bool CanBuyMax(GameState gs, AccretionShip.PlacedPart part)
        {
            if (gs == null || part == null) return false;
            // A reactor-type part is handled as the ship's magnet and boost tracks, so the part's
            // own level is not used.
            if (part.type == "reactor") return CanBuyReactor(gs);
            return PartLevels.CanBuy(gs, part);
        }

        private static bool CanBuyReactor(GameState gs)
        {
            AccretionShip ship = gs?.Ship;
            if (ship == null) return false;
            return PartLevels.CanBuyReactorUpgrade(gs, true, ship.magnetLevel)
                || PartLevels.CanBuyReactorUpgrade(gs, false, ship.boostLevel);
        }

        /// <summary>Levels the part as many times as currently allowed.</summary>
        internal static bool BuyMax(GameState gs, AccretionShip.PlacedPart part)
        {
            if (gs == null || part == null) return false;
            if (part.type == "reactor") return BuyMaxReactor(gs);
            return BuyMaxPart(gs, part);
        }

        /// <summary>Normal parts: one PartLevels.Buy per level while buying is allowed;
        /// a guard bounds the loop.</summary>
        private static bool BuyMaxPart(GameState gs, AccretionShip.PlacedPart part)
        {
            bool any = false;
            const int guard = 18;
            // Stops after 18 levels, on the first refusal, or on the first failed Buy. Any of
            // these ends the click.
            for (int i = 0; i < guard && PartLevels.CanBuy(gs, part); i++)
            {
                if (!PartLevels.Buy(gs, part)) break;
                any = true;
            }
            return any;
        }

        /// <summary>Reactor: keeps buying the magnet or boost upgrade while either is allowed.
        /// When both are, the cheaper one goes first (magnet on a tie).</summary>
        private static bool BuyMaxReactor(GameState gs)
        {
            AccretionShip ship = gs?.Ship;
            if (ship == null) return false;
            bool any = false;
            // At most 12 reactor levels per click, counted across both tracks.
            const int guard = 12;
            for (int i = 0; i < guard; i++)
            {
                bool m = PartLevels.CanBuyReactorUpgrade(gs, true, ship.magnetLevel);
                bool b = PartLevels.CanBuyReactorUpgrade(gs, false, ship.boostLevel);
                if (!m && !b) break;
                bool pickMagnet;
                if (m && b)
                {
                    int costM = PartLevels.Cost("REACTOR", ship.magnetLevel);
                    int costB = PartLevels.Cost("REACTOR", ship.boostLevel);
                    // An equal cost picks magnet, the same tie-break that CompareReactor uses.
                    pickMagnet = costM <= costB;
                }
                else pickMagnet = m;
                if (!PartLevels.BuyReactorUpgrade(gs, pickMagnet)) break;
                any = true;
            }
            return any;
        }

        /// <summary>One chime (in play mode only) and one refresh for however many levels
        /// landed; also re-renders the open part card so its LEVEL button shows the new cost.</summary>
        internal static void Apply(ShipyardAccretionScreen screen, bool bought)
        {
            if (!bought) return;
            // Outside play mode the levels are still applied and refreshed, but no sound plays.
            if (Application.isPlaying) Sfx.Play("buy");
            screen.ProbeRefresh();
            // The private method is called by name, and a failure is ignored because the purchase
            // has already happened.
            try { Traverse.Create(screen).Method("RefreshPartCardForWallet").GetValue(); }
            catch { }
        }
    }
}
