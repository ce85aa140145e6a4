/*
 * Loads the Tweaks plug-in once for every test, finding its single BepInPlugin type, creating it
 * and calling its Awake by reflection, then calling OnDestroy when the fixture is disposed. The
 * fixture is shared through the "game" collection, and parallel runs are off because every test
 * writes the static GameState.I, Keyboard.current and other statics. GameTest resets those before
 * each test. LoadTests checks that Awake patches all 28 Harmony targets under the plug-in's GUID,
 * that OnDestroy removes them, and that a second Awake re-patches them and logs seven lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using GraveyardOrbit;
using GraveyardOrbit.Audio;
using GraveyardOrbit.Tweaks;
using GraveyardOrbit.UI;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plug-in loaded once for all tests, as the example loads it.</summary>
public sealed class Loaded : IDisposable
{
    /// <summary>
    /// NonPublic is included so that hooks declared private can still be invoked.
    /// </summary>
    private const BindingFlags Hook = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    public static readonly Assembly Mod = Assembly.Load("Tweaks");
    /// <summary>
    /// Single throws unless exactly one type in the assembly carries BepInPlugin.
    /// </summary>
    private readonly Type _type = Mod.GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null);
    private readonly object _plugin;

    public Loaded()
    {
        _plugin = Activator.CreateInstance(_type);
        Call("Awake");
    }

    public void Call(string hook) => _type.GetMethod(hook, Hook).Invoke(_plugin, null);

    public void Dispose() => Call("OnDestroy");
}

[CollectionDefinition("game")]
public sealed class GameCollection : ICollectionFixture<Loaded> { }

/// <summary>Each test starts on a fresh game with no keyboard.</summary>
[Collection("game")]
public abstract class GameTest
{
    /// <summary>
    /// The field initializer runs before the constructor body, so game code reading GameState.I
    /// sees this same new instance.
    /// </summary>
    protected readonly GameState Game = GameState.I = new GameState();

    protected GameTest()
    {
        Keyboard.current = null;
        PadNav.Active = false;
        Application.isPlaying = true;
        DroneCatalog.ColourShards = 3;
        Sfx.Played.Clear();
    }
}

public sealed class LoadTests : GameTest
{
    private readonly Loaded _loaded;

    public LoadTests(Loaded loaded) => _loaded = loaded;

    /// <summary>
    /// For each HarmonyPatch attribute this resolves the target method and yields "patched" when
    /// the plug-in's GUID is among its patch owners. Otherwise it yields the method's name, so a
    /// failed assertion shows which target is unpatched.
    /// </summary>
    private static string[] OwnersOfEveryTarget() => Loaded.Mod.GetTypes()
        .SelectMany(t => t.GetCustomAttributes<HarmonyPatch>())
        .Select(a => AccessTools.Method(a.info.declaringType, a.info.methodName))
        .Select(m => Harmony.GetPatchInfo(m)?.Owners.Contains(TweaksPlugin.PluginGuid) == true ? "patched" : m.Name)
        .ToArray();

    [Fact]
    public void AwakePatchesEveryTargetAndOnDestroyRemovesThem()
    {
        string[] owners = OwnersOfEveryTarget();
        Assert.Equal(28, owners.Length);
        Assert.All(owners, o => Assert.Equal("patched", o));

        // Awake runs again at the end of this test, so the fixture's later OnDestroy still has
        // patches to remove.
        _loaded.Call("OnDestroy");
        Assert.DoesNotContain("patched", OwnersOfEveryTarget());

        // The stub logger writes to Console, so swapping Console.Out captures what the second
        // Awake logs. The finally block restores the console even if Awake throws.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { _loaded.Call("Awake"); }
        finally { Console.SetOut(console); }
        Assert.All(OwnersOfEveryTarget(), o => Assert.Equal("patched", o));
        Assert.Contains("Tweaks loaded:", log.ToString());
        Assert.DoesNotContain("Tweaks patch failure", log.ToString());
        // Counts only non-empty lines of the captured log.
        Assert.Equal(7, log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
    }
}
