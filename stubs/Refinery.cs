// Stand-in for the game's refinery (machines, line, sim, screen, drawing): just the members that src/ uses; not the real one.
using System;
using System.Collections.Generic;
using System.Linq;
using GraveyardOrbit.UI;
using UnityEngine;
using UnityEngine.UIElements;

namespace GraveyardOrbit
{
    /// <summary>Refinery is the igniter; SorterCutter sits at the start of a lane.</summary>
    public enum MachineKind { Refinery, SorterCutter }

    public sealed class Machine
    {
        public MachineKind kind;
        public ColourRules.Colour colour;
        public byte lucky;
        public int level = 1;
        public int lane;
    }

    public sealed class RefineryLine
    {
        public sealed class BoardView
        {
            public float Scale = 1f;
        }

        /// <summary>The board the line is drawn on; null before it is laid out.</summary>
        public static BoardView Board;

        public readonly List<Machine> Machines = new List<Machine>();
        public readonly HashSet<ColourRules.Colour> SeenColours = new HashSet<ColourRules.Colour>();

        public Machine SorterOn(int lane) => Machines.Find(m => m.kind == MachineKind.SorterCutter && m.lane == lane);

        /// <summary>Whether a rock of colour c goes down the lane: its sorter has that colour.</summary>
        public bool SortedTo(int lane, ColourRules.Colour c) => SorterOn(lane)?.colour == c;

        /// <summary>A swatch click: the sorter takes the colour, or drops it when it has it already.</summary>
        public void SetSorterColour(Machine m, ColourRules.Colour c) =>
            m.colour = m.colour == c ? ColourRules.Colour.Blank : c;

        /// <summary>An igniter has two levels.</summary>
        public void LevelUp(Machine m)
        {
            if (m.kind == MachineKind.Refinery && m.level < 2) m.level++;
        }

        /// <summary>Rocks per second an igniter fires.</summary>
        public float RateOf(Machine m) => m.kind == MachineKind.Refinery ? 3f : 0f;
    }

    public sealed class RefinerySim
    {
        public sealed class MachineStat
        {
            public Machine m;
            public float lastFire = -1f, ready;
            public int visitHits;
        }

        private List<MachineStat> _stats = new List<MachineStat>();

        public RefineryLine Line { get; }
        public float Clock { get; private set; }
        public IReadOnlyList<MachineStat> Machines => _stats;
        public Action OnEconomyChanged;

        public RefinerySim(RefineryLine line)
        {
            Line = line;
            Rebuild();
        }

        public MachineStat StatOf(Machine m) => _stats.Find(s => s.m == m);

        /// <summary>One stat per machine of the line, keeping the stats of machines already there.</summary>
        public void Rebuild() => _stats = Line.Machines.Select(m => StatOf(m) ?? new MachineStat { m = m }).ToList();

        /// <summary>Advances the clock; each igniter whose ready time has come ignites a rock and is
        /// ready again a third of a second later.</summary>
        public void Tick(float dt)
        {
            Clock += dt;
            foreach (MachineStat s in _stats)
                if (s.m.kind == MachineKind.Refinery && s.ready <= Clock)
                {
                    s.lastFire = Clock;
                    s.visitHits++;
                    s.ready = Clock + 1f / 3f;
                }
        }

        /// <summary>The dial: the sorter takes the next colour of the palette.</summary>
        public void CycleSorterColour(Machine s)
        {
            IReadOnlyList<ColourRules.Colour> all = RefineryPalette.Substrates;
            int i = all.ToList().IndexOf(s.colour);
            s.colour = all[(i + 1) % all.Count];
            SaveState(); Rebuild(); OnEconomyChanged?.Invoke();
        }

        public void SaveState() => GameState.I?.Save(false);
    }
}

namespace GraveyardOrbit.UI
{
    public sealed class RefineryScreen
    {
        public enum CardKind { Refinery, SorterCutter, Level, Dial }

        public struct CardState
        {
            public int cost;
            public bool maxed, affordable;
            public string progress, desc;
        }

        private readonly RefinerySim _sim;

        public Machine Selected;
        public VisualElement Popover { get; private set; }

        public RefineryScreen(RefinerySim sim) => _sim = sim;

        /// <summary>Whether the machine has a level left to buy.</summary>
        public bool Levels(Machine m) => m != null && m.kind == MachineKind.Refinery && m.level < 2;

        public int LevelPrice(Machine m) => 150 * m.level;

        public string Numbers(Machine m) => m.kind != MachineKind.Refinery ? ""
            : Loc.F("station.refinery.num_rate", "{rate} ROCKS / S", ("rate", _sim.Line.RateOf(m).ToString("0.#")));

        public string PartDesc(CardKind kind) =>
            kind == CardKind.SorterCutter ? "Sits at the start of a lane and sends one colour down it."
            : kind == CardKind.Refinery ? "Ignites the rocks that pass it." : "";

        /// <summary>The card of the selected machine.</summary>
        public CardState State(CardKind kind)
        {
            var st = new CardState();
            Machine m = Selected;
            if (m == null) return st;
            if (kind == CardKind.Level)
            {
                st.cost = LevelPrice(m);
                st.maxed = !Levels(m);
                st.affordable = !st.maxed && (GameState.I?.Money ?? 0) >= st.cost;
                st.progress = "LEVEL " + m.level + " / 2";
                st.desc = st.maxed ? "" : "Triggers faster.";
            }
            else if (kind == CardKind.Dial)
            {
                st.progress = m.colour == ColourRules.Colour.Blank ? "NO COLOR" : RefineryPalette.Name(m.colour);
                st.desc = "Click a colour to send it down this lane.";
            }
            return st;
        }

        /// <summary>The sorter's popover: a description and one swatch per colour.</summary>
        public void OpenSocket(Machine m)
        {
            Popover = new VisualElement { name = "popover" };
            var desc = new Label("Pick the colour this lane takes.");
            desc.AddToClassList("rl-opt__desc");
            Popover.Add(desc);
            foreach (ColourRules.Colour c in RefineryPalette.Substrates)
            {
                var b = new Button { name = "pop-dial-" + c, text = RefineryPalette.Name(c) };
                b.clicked += () => _sim.Line.SetSorterColour(m, c);
                Popover.Add(b);
            }
        }
    }

    public static class RefineryPalette
    {
        public static readonly IReadOnlyList<ColourRules.Colour> Substrates = new[]
        {
            ColourRules.Colour.Red, ColourRules.Colour.Yellow, ColourRules.Colour.Green,
            ColourRules.Colour.Blue, ColourRules.Colour.Violet,
        };

        public static readonly Color Sorter = new Color(0.6f, 0.62f, 0.66f);

        public static string Name(ColourRules.Colour c) => c.ToString().ToUpperInvariant();

        public static Color Of(ColourRules.Colour c)
        {
            switch (c)
            {
                case ColourRules.Colour.Red: return new Color(0.9f, 0.25f, 0.2f);
                case ColourRules.Colour.Yellow: return new Color(0.95f, 0.8f, 0.2f);
                case ColourRules.Colour.Green: return new Color(0.3f, 0.8f, 0.35f);
                case ColourRules.Colour.Blue: return new Color(0.25f, 0.45f, 0.95f);
                case ColourRules.Colour.Violet: return new Color(0.6f, 0.3f, 0.85f);
                default: return Sorter;
            }
        }

        /// <summary>The text on a machine's face.</summary>
        public static string LabelOf(Machine m) => m.kind != MachineKind.SorterCutter ? "IGNITER"
            : (m.colour == ColourRules.Colour.Blank ? Loc.T("station.refinery.color_any", "ANY") : Name(m.colour)) + "\nSORTER";
    }

    public static class RefineryLineElement
    {
        /// <summary>The machine's octagon filled in its colour, framed, with its glyph.</summary>
        public static void DrawMachine(Painter2D p, Machine m, Vector2 c, bool ghost)
        {
            float sz = 124f * (RefineryLine.Board != null ? RefineryLine.Board.Scale : 1f), notch = sz * 0.09f;
            Color fill = RefineryPalette.Of(m.colour);
            p.fillColor = new Color(fill.r, fill.g, fill.b, ghost ? 0.5f : 1f);
            Octagon(p, c, sz, notch);
            p.Fill();
            p.strokeColor = Color.white;
            p.lineWidth = 2f;
            Octagon(p, c, sz, notch);
            p.Stroke();
            Glyph(p, m.kind, c, sz / 78f, m.level, Color.white, 0f, 0f);
        }

        /// <summary>Begins a closed path around a square of the size with its corners cut by notch.</summary>
        public static void Octagon(Painter2D p, Vector2 c, float size, float notch)
        {
            float h = size * 0.5f;
            p.BeginPath();
            p.MoveTo(new Vector2(c.x - h + notch, c.y - h));
            p.LineTo(new Vector2(c.x + h - notch, c.y - h));
            p.LineTo(new Vector2(c.x + h, c.y - h + notch));
            p.LineTo(new Vector2(c.x + h, c.y + h - notch));
            p.LineTo(new Vector2(c.x + h - notch, c.y + h));
            p.LineTo(new Vector2(c.x - h + notch, c.y + h));
            p.LineTo(new Vector2(c.x - h, c.y + h - notch));
            p.LineTo(new Vector2(c.x - h, c.y - h + notch));
            p.ClosePath();
        }

        /// <summary>One upright bar per level, offset by (dx, dy).</summary>
        public static void Glyph(Painter2D p, MachineKind kind, Vector2 c, float scale, int level, Color colour, float dx, float dy)
        {
            p.strokeColor = colour;
            for (int i = 0; i < level; i++)
            {
                float x = c.x + dx + (i - (level - 1) * 0.5f) * 8f * scale;
                p.BeginPath();
                p.MoveTo(new Vector2(x, c.y + dy - 10f * scale));
                p.LineTo(new Vector2(x, c.y + dy + 10f * scale));
                p.Stroke();
            }
        }
    }
}
