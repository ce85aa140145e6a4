/*
 * Drives the shipyard screen's purchase paths against a ship built by Open. These paths are the
 * buy-all button in the helper panel, shift-click buy-max on a part or the reactor, the part card
 * that stays open under shift so a shift-clicked row buys max, and the plain one-level clicks when
 * shift is up. Shift comes from Keyboard.current, which GameTest clears, so each test starts with
 * shift released. Purchases are checked through part levels, the reactor's magnet and boost
 * levels, the money left, the single "buy" sound per batch, and the screen's refresh count.
 */
using GraveyardOrbit;
using GraveyardOrbit.Audio;
using GraveyardOrbit.UI;
using HarmonyLib;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;

public sealed class ShipyardTests : GameTest
{
    /// <summary>Hull level 1 ($100), cargo level 2 ($150), a drive and the reactor; energy 3 of 2 + 2 per drive level.</summary>
    private AccretionShip.PlacedPart Hull, Cargo, Drive, Reactor;

    /// <summary>
    /// Money and ship are set before the screen is built, so it renders from this state. The part
    /// references are kept in fields so assertions read the levels the screen changed in place.
    /// </summary>
    private ShipyardAccretionScreen Open(int money, int driveLevel)
    {
        Game.Money = money;
        Game.Ship = new AccretionShip();
        Game.Ship.placed.AddRange(new[]
        {
            Hull = new AccretionShip.PlacedPart { uid = 1, type = "hull", level = 1 },
            Cargo = new AccretionShip.PlacedPart { uid = 2, type = "cargo", level = 2 },
            Drive = new AccretionShip.PlacedPart { uid = 3, type = "drive", level = driveLevel },
            Reactor = new AccretionShip.PlacedPart { uid = 4, type = "reactor" },
        });
        return new ShipyardAccretionScreen();
    }

    /// <summary>
    /// Installs a fresh keyboard and holds left shift; the screen reads shift from
    /// Keyboard.current.
    /// </summary>
    private static void HoldShift() => (Keyboard.current = new Keyboard()).leftShiftKey.isPressed = true;

    [Fact]
    public void BuyAllButtonBuysEverythingAffordable()
    {
        ShipyardAccretionScreen screen = Open(1000, 1);
        Button button = screen.root.Q<Button>("buy-all");
        VisualElement helper = screen.root.Q<VisualElement>("helper");
        // The buy-all button's container is the helper panel's first child, above the "UPGRADES"
        // header label.
        Assert.Same(button.parent, helper.Children[0]);
        Assert.Equal("UPGRADES", ((Label)helper.Children[1]).text);
        Assert.True(button.enabledSelf);

        button.SendEvent(new ClickEvent());
        // Hull 1->2, then hull blocked on energy: drive 1->2, hull 2->3, cargo 2->3; blocked again:
        // drive 2->3, hull 3->4; the $200 left buys nothing more.
        Assert.Equal((4, 3, 3, 0), (Hull.level, Cargo.level, Drive.level, Game.Money));
        // One sound and one refresh for the whole batch, not one per level bought.
        Assert.Equal(new[] { "buy" }, Sfx.Played);
        Assert.Equal(1, screen.Refreshes);
        Assert.False(button.enabledSelf);
        // With nothing affordable left the button is disabled and dimmed to 0.45 opacity.
        Assert.Equal(0.45f, button.style.opacity);

        Game.Money = 100;
        // Re-rendering the helper re-checks affordability, so $100 re-enables the button.
        screen.RenderHelper();
        Assert.True(button.enabledSelf);
        PadNav.Press(button);                                  // the reactor's magnet, $100
        Assert.Equal((1, 0, 0), (Game.Ship.magnetLevel, Game.Ship.boostLevel, Game.Money));
        Assert.Equal(2, screen.Refreshes);
    }

    [Fact]
    public void BuyAllTakesTheCheapestFirstAndDimsWhenNothingIsLeft()
    {
        ShipyardAccretionScreen screen = Open(120, 1);
        Button button = screen.root.Q<Button>("buy-all");
        button.SendEvent(new ClickEvent());
        // Cheapest first is the hull's $100, leaving $20, which is too little for the $150 cargo
        // level.
        Assert.Equal((2, 2, 20), (Hull.level, Cargo.level, Game.Money));
        Assert.False(button.enabledSelf);
        // The dimmed button is also marked pad-skip. Pressing or clicking it while disabled buys
        // nothing and plays no sound, since the stub Button ignores clicks when disabled.
        Assert.True(button.ClassListContains("pad-skip"));
        PadNav.Press(button);
        button.SendEvent(new ClickEvent());
        Assert.Single(Sfx.Played);
    }

    [Fact]
    public void ShiftClickOnAShipPartOrTheReactorBuysMax()
    {
        ShipyardAccretionScreen screen = Open(500, 3);
        HoldShift();
        screen.Click("ship", Hull.uid, shift: true);            // $100 + $150 + $200, stops at money
        Assert.Equal((4, 50), (Hull.level, Game.Money));
        // Shift-click on a part keeps it selected after buying.
        Assert.Equal(new[] { Hull.uid }, screen.Selection);
        Assert.Equal(new[] { "buy" }, Sfx.Played);

        Game.Money = 350;
        screen.Click("ship", Reactor.uid, shift: true);         // magnet $100, boost $100; $200 is too dear
        Assert.Equal((1, 1, 150), (Game.Ship.magnetLevel, Game.Ship.boostLevel, Game.Money));
        // Buying from the reactor leaves nothing selected, and each shift-click batch adds one
        // refresh.
        Assert.Empty(screen.Selection);
        Assert.Equal(2, screen.Refreshes);
    }

    [Fact]
    public void PartCardHintsStaysOpenAndBuysMaxOnAShiftClickedRow()
    {
        ShipyardAccretionScreen screen = Open(1000, 3);
        // Reads the screen's private _card field through Harmony's Traverse.
        var card = Traverse.Create(screen).Field("_card").GetValue<TipCardKit.Card>();
        screen.ShowPartCard(Cargo);
        // The shift-click hint is shown only while gamepad navigation is off.
        Assert.Equal("$150 · SHIFT+CLICK TO BUY MAX", card.rows[0].sub.text);
        PadNav.Active = true;
        screen.ShowPartCard(Cargo);
        Assert.Equal("$150", card.rows[0].sub.text);
        PadNav.Active = false;

        // Card rows start unclickable and become clickable only once the card's scheduled work
        // runs.
        Assert.Equal(PickingMode.Ignore, card.rows[0].root.pickingMode);
        HoldShift();
        screen.HideCard();
        // With shift held, hiding leaves the card displayed so its rows can be clicked.
        Assert.Equal(DisplayStyle.Flex, card.root.style.display);
        card.root.schedule.Run();
        Assert.Equal(PickingMode.Position, card.rows[0].root.pickingMode);
        card.rows[0].root.SendEvent(new ClickEvent { shiftKey = true });
        // From level 2: $150 + $200 + $250 takes 1000 to 400 and reaches the level-5 cap, after
        // which the row reads MAXED.
        Assert.Equal((5, 400), (Cargo.level, Game.Money));      // $150 + $200 + $250, stops at the cap
        Assert.Equal("MAXED", card.rows[0].sub.text);
        Assert.Single(Sfx.Played);
    }

    [Fact]
    public void WithoutShiftTheStockOneLevelClicksRun()
    {
        ShipyardAccretionScreen screen = Open(1000, 3);
        screen.Click("ship", Hull.uid, shift: false);
        // Without shift a click on a ship part buys nothing.
        Assert.Equal((1, 1000), (Hull.level, Game.Money));
        screen.root.Q<Button>("up-1").SendEvent(new ClickEvent());
        screen.root.Q<Button>("up-magnet").SendEvent(new ClickEvent());
        // One level each: hull $100 and magnet $100 take 1000 to 800.
        Assert.Equal((2, 1, 800), (Hull.level, Game.Ship.magnetLevel, Game.Money));
        var card = Traverse.Create(screen).Field("_card").GetValue<TipCardKit.Card>();
        screen.HideCard();
        // Without shift, HideCard really hides the card.
        Assert.Equal(DisplayStyle.None, card.root.style.display);

        HoldShift();
        screen.root.Q<Button>("up-1").SendEvent(new ClickEvent());   // $150 + $200 + $250, up to the cap
        screen.root.Q<Button>("up-magnet").SendEvent(new ClickEvent());   // $200, then out of money
        // Shift turns the same buttons into buy-max: 800 − 150 − 200 − 250 = 200 for the hull,
        // then $200 for one magnet level leaves 0.
        Assert.Equal((5, 2, 0), (Hull.level, Game.Ship.magnetLevel, Game.Money));
    }
}
