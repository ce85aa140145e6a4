// Does the mod loader's part: finds the [BepInPlugin] class in the mod's assembly, creates it, calls
// its Awake as the engine does, and its OnDestroy as the game ends.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;

const BindingFlags Hook = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
Type type = Assembly.Load("Tweaks").GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null);
object plugin = Activator.CreateInstance(type);
type.GetMethod("Awake", Hook).Invoke(plugin, null);
type.GetMethod("OnDestroy", Hook).Invoke(plugin, null);
