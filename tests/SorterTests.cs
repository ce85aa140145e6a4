/*
 * Exercises a SorterCutter that holds a primary colour in Machine.colour plus an optional
 * secondary. SetSorterColour adds, promotes, removes and clears them. SortedTo reports which
 * colours a lane routes, and the palette label, the dial card and its popover, and the machine
 * drawing show one or both colours. CycleSorterColour steps the primary through the line's seen
 * colours, saving and raising OnEconomyChanged only when it changes something.
 */
using System.Collections.Generic;
using System.Linq;
using GraveyardOrbit;
using GraveyardOrbit.UI;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using C = GraveyardOrbit.ColourRules.Colour;

public sealed class SorterTests : GameTest
{
    /// <summary>
    /// xUnit builds a new test object for each test, so every test starts with a fresh line holding
    /// one sorter on lane 0.
    /// </summary>
    private readonly RefineryLine _line = new RefineryLine();
    private readonly Machine _sorter = new Machine { kind = MachineKind.SorterCutter, lane = 0 };

    public SorterTests() => _line.Machines.Add(_sorter);

    /// <summary>
    /// Draws the machine into the recording Painter2D and keeps only the fill colours, in drawing
    /// order.
    /// </summary>
    private static List<Color> Fills(Machine m)
    {
        var p = new Painter2D();
        RefineryLineElement.DrawMachine(p, m, new Vector2(100, 100), false);
        return p.drawn.Where(d => d.Filled).Select(d => d.Colour).ToList();
    }

    [Fact]
    public void SorterTakesTwoColoursRoutesAndShowsBoth()
    {
        _line.SetSorterColour(_sorter, C.Red);
        // The first colour becomes the primary; a different second colour becomes the secondary.
        _line.SetSorterColour(_sorter, C.Blue);

        Assert.Equal(C.Red, _sorter.colour);
        Assert.True(_line.SortedTo(0, C.Red));
        Assert.True(_line.SortedTo(0, C.Blue));
        Assert.False(_line.SortedTo(0, C.Green));
        Assert.Equal("RED+BLUE\nSORTER", RefineryPalette.LabelOf(_sorter));

        var screen = new RefineryScreen(new RefinerySim(_line)) { Selected = _sorter };
        Assert.StartsWith("Sits at the start of a lane and sends one or two colours", screen.PartDesc(RefineryScreen.CardKind.SorterCutter));
        RefineryScreen.CardState dial = screen.State(RefineryScreen.CardKind.Dial);
        Assert.Equal("RED + BLUE", dial.progress);
        Assert.StartsWith("Click a colour to select it; click it again to remove it.", dial.desc);
        screen.OpenSocket(_sorter);
        // The popover repeats the dial card's description text.
        Assert.Equal(dial.desc, screen.Popover.Q<Label>(null, "rl-opt__desc").text);
        // The secondary's option is marked with a trailing "+", and the primary's is plain.
        Assert.Equal("BLUE  +", screen.Popover.Q<Button>("pop-dial-Blue").text);
        Assert.Equal("RED", screen.Popover.Q<Button>("pop-dial-Red").text);

        List<Color> fills = Fills(_sorter);
        Assert.Equal(4, fills.Count);                     // stock fill, dark base, two halves
        // Two colours add an opaque, near-black base and then one half per colour, primary first.
        Assert.True(fills[1].r < 0.1f && fills[1].a > 0.9f);
        Assert.True(fills[2].r > fills[2].b);             // red half
        Assert.True(fills[3].b > fills[3].r);             // blue half
    }

    [Fact]
    public void SwatchClicksPromoteRemoveAndClear()
    {
        _line.SetSorterColour(_sorter, C.Red);
        _line.SetSorterColour(_sorter, C.Blue);
        _line.SetSorterColour(_sorter, C.Red);            // the primary again promotes the secondary
        Assert.Equal(C.Blue, _sorter.colour);
        Assert.False(_line.SortedTo(0, C.Red));
        Assert.Equal("BLUE\nSORTER", RefineryPalette.LabelOf(_sorter));
        // With one colour left, only the stock fill is drawn.
        Assert.Single(Fills(_sorter));                  // one colour: the stock drawing

        _line.SetSorterColour(_sorter, C.Green);
        _line.SetSorterColour(_sorter, C.Green);          // the secondary again removes it
        Assert.Equal(C.Blue, _sorter.colour);
        Assert.False(_line.SortedTo(0, C.Green));
        Assert.False(_line.SortedTo(0, C.Blank));          // an empty secondary never routes Blank

        _line.SetSorterColour(_sorter, C.Green);
        // Blank as the new primary clears the Green secondary as well.
        _line.SetSorterColour(_sorter, C.Blank);
        Assert.Equal(C.Blank, _sorter.colour);
        Assert.False(_line.SortedTo(0, C.Green));
    }

    [Fact]
    public void DialWalksSeenColoursAndDropsADuplicateSecondary()
    {
        var sim = new RefinerySim(_line);
        int raised = 0;
        sim.OnEconomyChanged = () => raised++;
        sim.CycleSorterColour(_sorter);                   // nothing seen: nothing changes
        // Cycling with no seen colours neither saves nor raises the economy callback.
        Assert.Equal((C.Blank, 0, 0), (_sorter.colour, Game.Saves, raised));

        _line.SeenColours.Add(C.Green);
        _line.SeenColours.Add(C.Red);
        sim.CycleSorterColour(_sorter);
        Assert.Equal(C.Red, _sorter.colour);
        _line.SetSorterColour(_sorter, C.Green);
        // Cycling onto the colour held as secondary makes it the primary and drops the secondary,
        // leaving one colour.
        sim.CycleSorterColour(_sorter);                   // lands on the secondary, which is dropped
        Assert.Equal(C.Green, _sorter.colour);
        Assert.Equal("GREEN\nSORTER", RefineryPalette.LabelOf(_sorter));
        sim.CycleSorterColour(_sorter);                   // wraps
        Assert.Equal(C.Red, _sorter.colour);
        // Three real changes, so three saves and three raises; the no-op cycle at the start
        // counted for neither.
        Assert.Equal((3, 3), (Game.Saves, raised));
    }
}
