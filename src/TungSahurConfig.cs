/*
 * Binds twelve tunable values to the BepInEx config file under two sections, Spawning and
 * Behaviour. Bind returns the value already saved in the file when one exists, and the default
 * otherwise, so the section and key strings identify each setting. Renaming either one leaves
 * saved values behind. Plugin reads SpawnWeight and Moons at load, while the enemy AI copies its
 * behaviour values into fields when each instance starts.
 */
using BepInEx.Configuration;

namespace TungTungTungSahur;

/// <summary>
/// All tunable values, bound once and read everywhere through the public members.
/// </summary>
internal sealed class TungSahurConfig
{
    private const string SpawningSection = "Spawning";
    private const string BehaviourSection = "Behaviour";

    public ConfigEntry<int> SpawnWeight { get; }
    public ConfigEntry<string> Moons { get; }
    public ConfigEntry<int> MaxCount { get; }
    public ConfigEntry<float> PowerLevel { get; }
    public ConfigEntry<int> Health { get; }
    public ConfigEntry<int> HitDamage { get; }
    public ConfigEntry<float> RoamSpeed { get; }
    public ConfigEntry<float> ChaseSpeed { get; }
    public ConfigEntry<int> KnockCount { get; }
    public ConfigEntry<float> SecondsBetweenKnocks { get; }
    public ConfigEntry<int> SightRange { get; }
    public ConfigEntry<float> SecondsToLoseTarget { get; }

    public TungSahurConfig(ConfigFile configFile)
    {
        // The acceptable range makes BepInEx clamp a saved value into 0 to 1000.
        SpawnWeight = configFile.Bind(
            SpawningSection,
            "SpawnWeight",
            35,
            new ConfigDescription(
                "Spawn weight on each selected moon. Vanilla interior enemies range roughly from 1 to 100.",
                new AcceptableValueRange<int>(0, 1000)));

        // This setting has no range check. It is parsed by MoonSelection, which matches each
        // comma-separated entry on its letters alone, so "22-Experimentation" still finds
        // Experimentation.
        Moons = configFile.Bind(
            SpawningSection,
            "Moons",
            "All",
            "Where it spawns. 'All', 'Vanilla', 'Modded', or a comma separated list of moon names " +
            "(e.g. 'Experimentation, Titan, Rend'). Unknown names are treated as modded moon names.");

        MaxCount = configFile.Bind(
            SpawningSection,
            "MaxCount",
            2,
            new ConfigDescription(
                "Maximum amount alive at the same time.",
                new AcceptableValueRange<int>(1, 20)));

        PowerLevel = configFile.Bind(
            SpawningSection,
            "PowerLevel",
            2f,
            new ConfigDescription(
                "How much of the moon's interior power budget one spawn uses.",
                new AcceptableValueRange<float>(0f, 10f)));

        // This becomes the enemy's hit points, and each hit subtracts its force. With the default
        // of 4, four hits of force 1 bring it to 0 and the owner kills it.
        Health = configFile.Bind(
            BehaviourSection,
            "Health",
            4,
            new ConfigDescription(
                "Shovel hits needed to kill it.",
                new AcceptableValueRange<int>(1, 100)));

        // Each bonk deals this much damage, at most once every 1.2 seconds, so the default of 50
        // takes a player from 100 health to 0 in two hits.
        HitDamage = configFile.Bind(
            BehaviourSection,
            "HitDamage",
            50,
            new ConfigDescription(
                "Damage of one bat hit. Players have 100 health.",
                new AcceptableValueRange<int>(1, 100)));

        RoamSpeed = configFile.Bind(
            BehaviourSection,
            "RoamSpeed",
            3.5f,
            new ConfigDescription(
                "Walking speed while wandering the facility.",
                new AcceptableValueRange<float>(0.5f, 20f)));

        // When a chase begins, speed ramps from RoamSpeed toward this value at 4 units per second.
        // With the defaults, going from 3.5 to 8.5 takes 1.25 seconds.
        ChaseSpeed = configFile.Bind(
            BehaviourSection,
            "ChaseSpeed",
            8.5f,
            new ConfigDescription(
                "Top speed while chasing a player.",
                new AcceptableValueRange<float>(1f, 30f)));

        KnockCount = configFile.Bind(
            BehaviourSection,
            "KnockCount",
            3,
            new ConfigDescription(
                "How many 'tung' knocks it calls out before chasing a player who is still in sight.",
                new AcceptableValueRange<int>(1, 12)));

        // Together with KnockCount, this sets how long calling lasts: KnockCount times this value
        // plus 0.4 seconds. The defaults give 3 × 0.8 + 0.4 = 2.8 seconds.
        SecondsBetweenKnocks = configFile.Bind(
            BehaviourSection,
            "SecondsBetweenKnocks",
            0.8f,
            new ConfigDescription(
                "Time between each knock while calling.",
                new AcceptableValueRange<float>(0.2f, 3f)));

        // The same range is used both for spotting a player while roaming and for keeping sight of
        // them during a chase.
        SightRange = configFile.Bind(
            BehaviourSection,
            "SightRange",
            22,
            new ConfigDescription(
                "How far away it can spot players.",
                new AcceptableValueRange<int>(5, 80)));

        // This window is checked on each AI interval and counted from the last time the target was
        // seen.
        SecondsToLoseTarget = configFile.Bind(
            BehaviourSection,
            "SecondsToLoseTarget",
            6f,
            new ConfigDescription(
                "How long a chased player must stay out of sight before it gives up.",
                new AcceptableValueRange<float>(1f, 60f)));
    }
}
