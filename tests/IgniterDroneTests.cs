/*
 * Checks three rule sets against a fresh GameState for each test. The first is drone prices, where
 * money is halved from the stock price with a $1 floor and repair is $100. The second is the
 * refinery igniter, which levels to 3 with a higher rock rate and level price each time, and whose
 * card state and sim trigger times follow that level. The third is scrapping a drone from the bay
 * screen, which refunds one batch of shards per distinct spec colour and saves once.
 */
using GraveyardOrbit;
using GraveyardOrbit.UI;
using Xunit;
using C = GraveyardOrbit.ColourRules.Colour;
using Kind = GraveyardOrbit.UI.RefineryScreen.CardKind;

public sealed class IgniterDroneTests : GameTest
{
    [Fact]
    public void DroneMoneyPricesAreHalvedAndRepairIsAHundred()
    {
        DronePrice buy = DroneEconomy.BuyPriceAt(1);                  // stock $25
        Assert.Equal((13, 5), (buy.Money, buy.Green));                 // 12.5 rounds away from zero
        DronePrice level = DroneEconomy.LevelPriceAt(3);              // stock $135, 30 green, 3 blue shards
        Assert.Equal((68, 30, "blue", 3), (level.Money, level.Green, level.ShardKey, level.Shards));
        Assert.Equal(1, DroneEconomy.BuyPriceAt(0).Money);            // a free drone costs $1
        DronePrice repair = DroneEconomy.RepairPriceAt(40);
        Assert.Equal((100, 40), (repair.Money, repair.Green));
    }

    [Fact]
    public void IgniterLevelsToThreeAtLevelledRatesAndPrices()
    {
        var line = new RefineryLine();
        var igniter = new Machine { kind = MachineKind.Refinery };
        line.Machines.Add(igniter);
        var sim = new RefinerySim(line);
        var screen = new RefineryScreen(sim) { Selected = igniter };
        Game.Money = 250;

        // Money is 250 against a cost of 200, so the level card is affordable.
        RefineryScreen.CardState st = screen.State(Kind.Level);
        Assert.Equal((200, false, true, "LEVEL 1 / 3"), (st.cost, st.maxed, st.affordable, st.progress));
        Assert.Equal("Triggers faster: 4.5 rocks / s.", st.desc);

        line.LevelUp(igniter);
        // After the first level-up the price rises to 350, which the 250 held no longer covers, so
        // the card turns unaffordable.
        Assert.Equal((2, 4.5f, true, 350), (igniter.level, line.RateOf(igniter), screen.Levels(igniter), screen.LevelPrice(igniter)));
        st = screen.State(Kind.Level);
        Assert.Equal((350, false, false, "LEVEL 2 / 3"), (st.cost, st.maxed, st.affordable, st.progress));
        Assert.Equal("Triggers faster: 6 rocks / s.", st.desc);
        sim.Tick(0.1f);
        // The igniter fires on this tick, so its next trigger is the clock plus one interval: 0.1
        // + 1/4.5 ≈ 0.322.
        Assert.Equal(0.1f + 1f / 4.5f, sim.StatOf(igniter).ready, 4);
        Assert.Equal("4.5 ROCKS / S · IGNITED 1 THIS HAUL", screen.Numbers(igniter));

        line.LevelUp(igniter);
        line.LevelUp(igniter);                                        // capped at 3
        Game.Money = 1000;
        st = screen.State(Kind.Level);
        // A maxed card reads unaffordable even with $1000, so maxed takes precedence over the
        // money check.
        Assert.Equal((3, 6f, true, false, "LEVEL 3 / 3"), (igniter.level, line.RateOf(igniter), st.maxed, st.affordable, st.progress));
        sim.Tick(1f);
        // At level 3 the interval shrinks to 1/6 s, measured from the clock after this tick.
        Assert.Equal(sim.Clock + 1f / 6f, sim.StatOf(igniter).ready, 4);
    }

    /// <summary>
    /// Each drone gets a "cargo" spec left at the default colour, then one "miner" per colour
    /// given. It is added to GameState.I.Drones so that Scrap and the bay screen can find it; in
    /// the scrap tests the cargo spec adds no refund.
    /// </summary>
    private static DroneData Drone(params C[] colours)
    {
        var d = new DroneData();
        d.Specs.Add(new DroneSpec { name = "cargo" });
        foreach (C c in colours) d.Specs.Add(new DroneSpec { name = "miner", colour = c });
        GameState.I.Drones.Add(d);
        return d;
    }

    [Fact]
    public void ScrappingADroneRefundsEachSpecColourOnce()
    {
        // Red, Blue, Red gives two distinct colours. Each refunds DroneCatalog.ColourShards (3,
        // set by GameTest) once, so red is not doubled.
        var bay = new DroneBayScreen { Selected = Drone(C.Red, C.Blue, C.Red) };
        Assert.True(bay.PressScrap());
        Assert.Equal("Drone scrapped · +3 red shards · +3 blue shards", bay.Status.text);
        Assert.Equal((3, 3, 1), (Game.Shards["red"], Game.Shards["blue"], Game.Saves));
    }

    [Fact]
    public void FailedOrUnpaidScrapsRefundNothingAndOneShardIsSingular()
    {
        DroneData drone = Drone(C.Green);
        var bay = new DroneBayScreen { Selected = drone };
        // Scrapping directly removes the drone, so the bay's press afterwards finds nothing and
        // neither refunds nor saves again.
        Assert.True(DroneEconomy.Scrap(drone));
        Assert.False(bay.PressScrap());                               // already gone
        Assert.Equal("Nothing to scrap", bay.Status.text);
        Assert.Equal((3, 1), (Game.Shards["green"], Game.Saves));

        // With zero shards per colour the scrap still succeeds and saves, but the message has no
        // suffix and no shard key is created.
        DroneCatalog.ColourShards = 0;
        bay.Selected = Drone(C.Red);
        Assert.True(bay.PressScrap());
        Assert.Equal("Drone scrapped", bay.Status.text);
        Assert.Equal(1, Game.Saves);
        Assert.False(Game.Shards.ContainsKey("red"));

        // A count of one uses the singular "shard".
        DroneCatalog.ColourShards = 1;
        bay.Selected = Drone(C.Red);
        bay.PressScrap();
        Assert.Equal("Drone scrapped · +1 red shard", bay.Status.text);
    }
}
