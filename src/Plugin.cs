/*
 * Sets the plugin up once at load, in an order that matters. It binds the config, loads the sounds
 * from a Sounds folder beside the plugin file and hands them to the enemy AI. It then builds the
 * enemy type, splits the Moons setting into vanilla flags and modded names, and registers the
 * enemy with LethalLib along with a bestiary entry and the "tungsahur" terminal keyword.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Logging;
using LethalLib.Modules;
using TungTungTungSahur.Audio;
using TungTungTungSahur.Enemy;
using UnityEngine;

namespace TungTungTungSahur;

/// <summary>
/// Registers the enemy and owns the shared config/log handles the rest of the
/// plugin reads through.
/// </summary>
[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInDependency("evaisa.lethallib")]
public sealed class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "TungTungTungSahur";
    public const string PluginName = "Tung Tung Tung Sahur";
    public const string PluginVersion = "1.0.0";

    internal static ManualLogSource Log { get; private set; } = null!;

    private static TungSahurConfig? settings;

    /// <summary>
    /// Throws rather than returning null: every reader constructs after
    /// <see cref="Awake"/> has run, so a null here is a bug rather than a state
    /// any caller could usefully handle.
    /// </summary>
    internal static TungSahurConfig Settings =>
        settings ?? throw new InvalidOperationException(
            $"{PluginName} config was used before the plugin loaded it.");

    private void Awake()
    {
        Log = Logger;
        // This must be assigned before anything reads Settings, which throws while the field is
        // still null; the factory call and moon parsing below depend on it.
        settings = new TungSahurConfig(Config);

        string pluginDirectory = Path.GetDirectoryName(Info.Location)
            ?? throw new InvalidOperationException(
                "Could not resolve the plugin directory from '" + Info.Location + "'.");

        var sounds = TungSahurSounds.Load(Path.Combine(pluginDirectory, "Sounds"), Logger);
        // Every enemy instance reads its clips through a static property that throws until this
        // runs, so the sounds must be handed over before any enemy can spawn.
        TungSahurAI.UseSounds(sounds);

        EnemyType enemyType = TungSahurPrefabFactory.CreateEnemyType(Settings, sounds);

        // Throws if Moons holds nothing but commas or spaces, which stops Awake before the enemy
        // is registered.
        MoonSelection moons = MoonSelection.Parse(Settings.Moons.Value);

        // Both moon parts go in one call: for example "Titan, MyMoon" passes the Titan flag plus
        // the name array ["MyMoon"].
        Enemies.RegisterEnemy(
            enemyType,
            Settings.SpawnWeight.Value,
            moons.VanillaLevelFlags,
            Enemies.SpawnType.Default,
            moons.CustomMoonNames,
            CreateBestiaryEntry(),
            TerminalUtils.CreateTerminalKeyword("tungsahur"));

        Logger.LogInfo(
            $"{PluginName} {PluginVersion} loaded. Spawn weight {Settings.SpawnWeight.Value} on " +
            $"'{Settings.Moons.Value}'. Tung tung tung...");
    }

    private static TerminalNode CreateBestiaryEntry()
    {
        var infoNode = ScriptableObject.CreateInstance<TerminalNode>();
        // This flag keeps Unity from unloading the node as an unused asset, since no scene object
        // references it.
        infoNode.hideFlags = HideFlags.DontUnloadUnusedAsset;
        infoNode.creatureName = PluginName;
        infoNode.clearPreviousText = true;
        infoNode.maxCharactersToType = 35;
        infoNode.displayText =
            "TUNG TUNG TUNG SAHUR\n\n" +
            "Sigurd's danger level: 70%\n\n" +
            "Scientific name: Lignum vocans\n\n" +
            "A tall, hollow log-like organism that carries a club of dense wood. It wanders interior corridors " +
            "and announces itself by striking the floor in a slow rhythm of knocks when it notices a crew member.\n\n" +
            "The knocking is a call. Crew members who are still in its sight when the knocking stops are chased down at " +
            "great speed and struck repeatedly. Breaking line of sight before the final knock appears to make it lose interest.\n\n" +
            "It is not durable. A few solid hits with a shovel will fell it.\n\n";

        return infoNode;
    }
}
