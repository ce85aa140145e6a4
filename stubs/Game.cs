// Stand-in for the game's shared state, text and sound: just the members that src/ uses; not the real one.
using System.Collections.Generic;
using System.Globalization;

namespace GraveyardOrbit
{
    public sealed class GameState
    {
        public static GameState I;

        public int Money;
        public AccretionShip Ship;
        public readonly List<DroneData> Drones = new List<DroneData>();
        /// <summary>Colour shards owned, by colour key.</summary>
        public readonly Dictionary<string, int> Shards = new Dictionary<string, int>();
        public int Saves;

        /// <summary>Counts the save; there is no save file.</summary>
        public void Save(bool immediate) => Saves++;
    }

    /// <summary>Text lookup: only the default (English) table.</summary>
    public static class Loc
    {
        public static string T(string key, string def) => def;

        public static string F(string key, string def, params (string Name, object Value)[] args)
        {
            foreach ((string name, object value) in args)
                def = def.Replace("{" + name + "}", System.Convert.ToString(value, CultureInfo.InvariantCulture));
            return def;
        }
    }

    public static class ColourRules
    {
        public enum Colour : byte { Blank = 0, Red = 1, Yellow = 2, Green = 3, Blue = 4, Violet = 5 }
    }
}

namespace GraveyardOrbit.Audio
{
    /// <summary>No sound device: records the ids played.</summary>
    public static class Sfx
    {
        public static readonly List<string> Played = new List<string>();

        public static void Play(string id) => Played.Add(id);
    }
}
