// Stand-in for the game's shipyard (ship, shop rules, accretion screen and its UI kit): just the members that src/ uses; not the real one.
using System;
using System.Collections.Generic;
using System.Linq;
using GraveyardOrbit.Audio;
using UnityEngine;
using UnityEngine.UIElements;

namespace GraveyardOrbit
{
    public sealed class AccretionShip
    {
        public sealed class PlacedPart
        {
            public int uid;
            /// <summary>"drive", "reactor", or a normal part's type.</summary>
            public string type;
            public int level = 1;
            /// <summary>Set for parts with a model of their own, which use its level table.</summary>
            public string modelId;
            /// <summary>Neighbours leave no room for the part to grow.</summary>
            public bool boxedIn;
        }

        public readonly List<PlacedPart> placed = new List<PlacedPart>();
        public int magnetLevel, boostLevel;
        /// <summary>The part being carried, if any.</summary>
        public PlacedPart pick;

        public static bool IsDrive(PlacedPart p) => p.type == "drive";

        /// <summary>One unit per level of each normal part.</summary>
        public int EnergyUsed => placed.Where(p => !IsDrive(p) && p.type != "reactor").Sum(p => p.level);

        /// <summary>Two, plus two per drive level and one per reactor level.</summary>
        public int EnergyCap => 2 + placed.Where(IsDrive).Sum(d => 2 * d.level) + magnetLevel + boostLevel;
    }

    /// <summary>The shared level ladders of parts without a model of their own.</summary>
    public static class PartTiers
    {
        public const int MaxLevel = 5;

        public static bool UsesLadder(AccretionShip.PlacedPart p) => p.modelId == null;

        public static bool IsLadderMaxed(AccretionShip.PlacedPart p) => p.level >= MaxLevel;

        public static int EnergyStepOfNext(AccretionShip.PlacedPart p) =>
            AccretionShip.IsDrive(p) || p.type == "reactor" ? 0 : 1;

        public static bool CanLevelUpIgnoringMoney(GameState gs, AccretionShip.PlacedPart p, out string reason)
        {
            reason = IsLadderMaxed(p) ? Loc.T("data.parts.level_max", "Max level")
                : p.boxedIn ? Loc.T("data.parts.level_no_fit", "Does not fit")
                : gs.Ship.EnergyUsed + EnergyStepOfNext(p) > gs.Ship.EnergyCap ? Loc.T("data.parts.level_no_energy", "Not enough energy")
                : null;
            return reason == null;
        }
    }

    /// <summary>The shop: what a level costs, and buying it.</summary>
    public static class PartLevels
    {
        /// <summary>Level tables of the models: model id to max level.</summary>
        public static readonly Dictionary<string, int> Models = new Dictionary<string, int>();

        public static bool HasLevels(string modelId) => modelId != null && Models.ContainsKey(modelId);

        public static bool IsMaxed(AccretionShip.PlacedPart p) => PartTiers.UsesLadder(p)
            ? PartTiers.IsLadderMaxed(p) : !HasLevels(p.modelId) || p.level >= Models[p.modelId];

        /// <summary>A level on a ladder costs its step times one more than the level it leaves.</summary>
        public static int Cost(string ladder, int level) =>
            (ladder == "REACTOR" ? 100 : ladder == "DRIVE" ? 80 : 50) * (level + 1);

        public static int CostOf(AccretionShip.PlacedPart p) =>
            Cost(PartTiers.UsesLadder(p) ? p.type.ToUpperInvariant() : p.modelId, p.level);

        public static bool CanBuy(GameState gs, AccretionShip.PlacedPart p) =>
            gs?.Ship != null && p != null && !IsMaxed(p) && gs.Money >= CostOf(p)
            && (!PartTiers.UsesLadder(p) || PartTiers.CanLevelUpIgnoringMoney(gs, p, out _));

        public static bool Buy(GameState gs, AccretionShip.PlacedPart p)
        {
            if (!CanBuy(gs, p)) return false;
            gs.Money -= CostOf(p);
            p.level++;
            return true;
        }

        public static bool CanBuyReactorUpgrade(GameState gs, bool magnet, int level) =>
            gs?.Ship != null && level < PartTiers.MaxLevel && gs.Money >= Cost("REACTOR", level);

        public static bool BuyReactorUpgrade(GameState gs, bool magnet)
        {
            AccretionShip ship = gs?.Ship;
            if (ship == null) return false;
            int level = magnet ? ship.magnetLevel : ship.boostLevel;
            if (!CanBuyReactorUpgrade(gs, magnet, level)) return false;
            gs.Money -= Cost("REACTOR", level);
            if (magnet) ship.magnetLevel++; else ship.boostLevel++;
            return true;
        }
    }
}

namespace GraveyardOrbit.UI
{
    public static class UpgradeCards
    {
        public sealed class CardModel
        {
            public string kind;
            public int uid;
            public string modelId;
        }

        /// <summary>A "part" card for each placed part that can still level; the reactor has its own keys.</summary>
        public static List<CardModel> BuildCards() =>
            (GameState.I?.Ship?.placed ?? new List<AccretionShip.PlacedPart>())
            .Where(p => p.type != "reactor" && !PartLevels.IsMaxed(p))
            .Select(p => new CardModel { kind = "part", uid = p.uid, modelId = p.modelId }).ToList();
    }

    public static class TipCardKit
    {
        public sealed class Row
        {
            public readonly VisualElement root = new VisualElement();
            public readonly Label title = new Label(), sub = new Label();

            public Row()
            {
                root.Add(title);
                root.Add(sub);
            }
        }

        public sealed class Card
        {
            public readonly VisualElement root = new VisualElement();
            public readonly Row[] rows;

            public Card(int rowCount)
            {
                rows = new Row[rowCount];
                for (int i = 0; i < rowCount; i++) root.Add((rows[i] = new Row()).root);
            }
        }
    }

    public static class MetaUi
    {
        public enum Face { Jost }

        public static readonly Color Orange = Hex(0xF28C28), OrangeLt = Hex(0xFFB15C), Ink = Hex(0xEDE6DA);

        public static Color Hex(int rgb) =>
            new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f);

        public static Color Fade(Color c, float alpha) => new Color(c.r, c.g, c.b, c.a * alpha);

        /// <summary>A label; there is no font rendering here, so face, size, colour and spacing are not kept.</summary>
        public static Label Text(string text, Face face, float size, Color colour, float spacing) => new Label(text);
    }

    /// <summary>The notched slab drawn behind a control.</summary>
    public sealed class SlabFrame : VisualElement
    {
        public float Notch, Stroke;
        public Color StrokeColor, FillColor, TintColor;

        public void Behind(VisualElement e) => e.Insert(0, this);
    }

    /// <summary>Gamepad navigation over registered controls.</summary>
    public static class PadNav
    {
        private static readonly Dictionary<VisualElement, Action> Presses = new Dictionary<VisualElement, Action>();

        public static bool Active;
        public static string ExitWord = "BACK";

        public static void Register(VisualElement e, Action press, Action focus, Action blur, Action left, Action right,
                                    Action up, Action down, Action back, Func<string[]> hints) => Presses[e] = press;

        /// <summary>The pad's confirm button on a control; controls marked pad-skip are not reachable.</summary>
        public static void Press(VisualElement e)
        {
            if (!e.ClassListContains("pad-skip") && Presses.TryGetValue(e, out Action press)) press();
        }
    }

    public sealed class ShipyardAccretionScreen
    {
        private sealed class Down
        {
            public string kind;
            public bool shift;
            public int uid;
        }

        private readonly Panel _panel = new Panel();
        private VisualElement _hlp, _hlpHead, _hlpScroll;
        private TipCardKit.Card _card;
#pragma warning disable CS0414 // read by name through reflection
        private bool _selecting = false;
        private object _drag = null;
        private int _cardUid = -1;
        private string _cardShopId = null;
#pragma warning restore CS0414
        private Down _down;

        public readonly List<int> Selection = new List<int>();
        public int Refreshes;

        public VisualElement root => _panel.visualTree;

        public ShipyardAccretionScreen()
        {
            BuildCard();
            BuildHelperUi();
        }

        public void BuildHelperUi()
        {
            _hlp = new VisualElement { name = "helper" };
            _hlpHead = new Label("UPGRADES");
            _hlpScroll = new VisualElement();
            _hlp.Add(_hlpHead);
            _hlp.Add(_hlpScroll);
            root.Add(_hlp);
            RenderHelper();
        }

        /// <summary>The upgrade keys: one per part card, and magnet and boost for the reactor.</summary>
        public void RenderHelper()
        {
            _hlpScroll.Clear();
            foreach (UpgradeCards.CardModel c in UpgradeCards.BuildCards())
                AddKey("up-" + c.uid, () => BuyUpgrade(new List<int> { c.uid }));
            AddKey("up-magnet", () => BuyCoreUpgrade(true));
            AddKey("up-boost", () => BuyCoreUpgrade(false));
        }

        private void AddKey(string name, Action buy)
        {
            var b = new Button { name = name };
            b.clicked += buy;
            _hlpScroll.Add(b);
        }

        public void ProbeRefresh()
        {
            Refreshes++;
            RenderHelper();
        }

        public void BuildCard()
        {
            _card = new TipCardKit.Card(2);
            _card.root.style.display = DisplayStyle.None;
            root.Add(_card.root);
        }

        public void ShowPartCard(AccretionShip.PlacedPart p)
        {
            _cardUid = p.uid;
            _cardShopId = null;
            _card.rows[0].title.text = "LEVEL " + p.level;
            _card.rows[0].sub.text = PartLevels.IsMaxed(p) ? "MAXED" : "$" + PartLevels.CostOf(p);
            _card.rows[1].title.text = p.type.ToUpperInvariant();
            _card.root.style.display = DisplayStyle.Flex;
        }

        public void HideCard()
        {
            _card.root.style.display = DisplayStyle.None;
            _cardUid = -1;
        }

        private static AccretionShip.PlacedPart PartOf(int? uid) => GameState.I?.Ship?.placed.Find(x => x.uid == uid);

        private void RefreshPartCardForWallet()
        {
            AccretionShip.PlacedPart p = PartOf(_cardUid);
            if (p != null) ShowPartCard(p);
        }

        /// <summary>A press and release on the grid: kind "ship" is a placed part.</summary>
        public void Click(string kind, int uid, bool shift)
        {
            _down = new Down { kind = kind, uid = uid, shift = shift };
            ClickAction();
            _down = null;
        }

        /// <summary>Selects the pressed ship part and shows its card.</summary>
        public void ClickAction()
        {
            AccretionShip.PlacedPart p = PartOf(_down?.uid);
            if (_down?.kind != "ship" || p == null) return;
            SelectPartsForUpgrades(new[] { p.uid });
            ShowPartCard(p);
        }

        public void ClearSelection() => Selection.Clear();

        public void SelectPartsForUpgrades(IEnumerable<int> uids)
        {
            Selection.Clear();
            Selection.AddRange(uids);
        }

        /// <summary>One level for each part.</summary>
        public void BuyUpgrade(List<int> uids)
        {
            bool any = false;
            foreach (int uid in uids)
            {
                AccretionShip.PlacedPart p = PartOf(uid);
                if (p != null && PartLevels.Buy(GameState.I, p)) any = true;
            }
            if (any) Bought();
        }

        public void BuyCoreUpgrade(bool magnet)
        {
            if (PartLevels.BuyReactorUpgrade(GameState.I, magnet)) Bought();
        }

        private void Bought()
        {
            Sfx.Play("buy");
            ProbeRefresh();
        }
    }
}
