// Stand-in for the game's drones and drone bay: just the members that src/ uses; not the real one.
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace GraveyardOrbit
{
    /// <summary>A price in money, green and (optionally) shards of one colour.</summary>
    public readonly struct DronePrice
    {
        public int Money { get; }
        public int Green { get; }
        public string ShardKey { get; }
        public int Shards { get; }

        public DronePrice(int money, int green, string shardKey, int shards)
        {
            Money = money; Green = green; ShardKey = shardKey; Shards = shards;
        }
    }

    public sealed class DroneSpec
    {
        public string name;
        /// <summary>The colour a miner colour spec mines; Blank for other specs.</summary>
        public ColourRules.Colour colour;
    }

    public sealed class DroneData
    {
        public readonly List<DroneSpec> Specs = new List<DroneSpec>();
    }

    public static class DroneCatalog
    {
        /// <summary>Shards of its colour that a colour spec costs.</summary>
        public static int ColourShards = 3;

        public static bool IsColourSpec(DroneSpec s) => s != null && s.colour != ColourRules.Colour.Blank;

        public static ColourRules.Colour SpecColour(DroneSpec s) => s.colour;
    }

    public static class ColourTokens
    {
        public static string KeyOfColour(ColourRules.Colour c) =>
            c == ColourRules.Colour.Blank ? null : c.ToString().ToLowerInvariant();

        /// <summary>Adds shards of the colour to the player's count.</summary>
        public static void Grant(string key, int n)
        {
            GameState gs = GameState.I;
            if (gs == null) return;
            gs.Shards.TryGetValue(key, out int have);
            gs.Shards[key] = have + n;
        }

        public static string Name(string key) => key + " shard";

        public static string NamePlural(string key) => key + " shards";
    }

    public static class DroneEconomy
    {
        /// <summary>The next drone, with <paramref name="owned"/> drones in the bay.</summary>
        public static DronePrice BuyPriceAt(int owned) => new DronePrice(25 * owned, 5 * owned, null, 0);

        /// <summary>Taking a drone to <paramref name="level"/>; from level 3 on it also takes blue shards.</summary>
        public static DronePrice LevelPriceAt(int level) =>
            new DronePrice(45 * level, 10 * level, level >= 3 ? "blue" : null, level >= 3 ? level : 0);

        public static DronePrice RepairPriceAt(int damage) => new DronePrice(2 * damage, damage, null, 0);

        /// <summary>Removes the drone from the bay; false when there is none or it is gone already.</summary>
        public static bool Scrap(DroneData d) => d != null && GameState.I != null && GameState.I.Drones.Remove(d);
    }
}

namespace GraveyardOrbit.UI
{
    public sealed class DroneBayScreen
    {
        private string _message;

        public DroneData Selected;
        public readonly Label Status = new Label();

        public bool PressScrap()
        {
            bool ok = DroneEconomy.Scrap(Selected);
            _message = ok ? "Drone scrapped" : "Nothing to scrap";
            if (ok) Selected = null;
            Refresh();
            return ok;
        }

        public void Refresh() => Status.text = _message;
    }
}
