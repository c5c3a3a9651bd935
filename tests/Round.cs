using System;
using System.IO;
using System.Linq;
using GameNetcodeStuff;
using LethalLib.Modules;
using TungTungTungSahur.Enemy;
using TungTungTungSahur.Example;
using UnityEngine;
using Xunit;

// Time, the registration list and StartOfRound.Instance are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TungTungTungSahur.Tests;

/// <summary>
/// Loads the plug-in as BepInEx does, over a settings file the test writes, then spawns the
/// registered enemy beside two far-off players and plays frames through the example's host.
/// </summary>
internal sealed class Round
{
    public static string SoundsFolder => Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location)!, "Sounds");

    public readonly TungSahurAI AI;
    public readonly TungSahurRig Rig;
    public readonly PlayerControllerB One = Host.CreatePlayer("One", new Vector3(0f, 0f, -40f));
    public readonly PlayerControllerB Two = Host.CreatePlayer("Two", new Vector3(-40f, 0f, 0f));
    private readonly Host host;

    public Round(params string[] settings)
    {
        GameObject enemy = Load(settings).enemy.enemyPrefab;
        AI = enemy.GetComponent<TungSahurAI>();
        Rig = enemy.GetComponent<TungSahurRig>();
        host = new Host(AI, One, Two);
    }

    public Transform Enemy => AI.transform;
    public string State => AI.currentBehaviourState.name;

    /// <summary>Loads the plug-in in a new folder whose settings file holds these lines.</summary>
    public static Enemies.SpawnableEnemy Load(params string[] settings)
    {
        Enemies.spawnableEnemies.Clear();
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllLines("BepInEx/config/TungTungTungSahur.cfg", settings);
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        return Enemies.spawnableEnemies.Single();
    }

    /// <summary>Runs the action with a file of the Sounds folder replaced, or removed when content is null.</summary>
    public static void WithSound(string fileName, byte[]? content, Action action)
    {
        string path = Path.Combine(SoundsFolder, fileName);
        byte[]? original = File.Exists(path) ? File.ReadAllBytes(path) : null;
        try
        {
            if (content == null)
            {
                File.Delete(path);
            }
            else
            {
                File.WriteAllBytes(path, content);
            }

            action();
        }
        finally
        {
            if (original == null)
            {
                File.Delete(path);
            }
            else
            {
                File.WriteAllBytes(path, original);
            }
        }
    }

    public static string ConsoleOutput(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }

        return output.ToString();
    }

    public int Played(string clipName) =>
        AI.creatureSFX.playedClips.Concat(AI.creatureVoice.playedClips).Count(clip => clip.name == clipName);

    /// <summary>Puts the player this far from the enemy, this many degrees to the right of its facing.</summary>
    public void Place(PlayerControllerB player, float distance, float degrees = 0f) =>
        player.transform.position = Enemy.position + Quaternion.Euler(0f, degrees, 0f) * Enemy.forward * distance;

    /// <summary>Waits out the 4 s before the first call, then puts player One in view until the call starts.</summary>
    public void Call(float distance = 8f)
    {
        Run(4.2f);
        Place(One, distance);
        RunUntil(() => State == "Calling", 1f);
    }

    /// <summary>Puts player One right in front of it after the wait, which it chases at once.</summary>
    public void Chase()
    {
        Call(2f);
        RunUntil(() => State == "Chasing", 1f);
    }

    public void Run(float seconds) => host.Run(seconds);

    public void RunUntil(Func<bool> done, float seconds) => host.RunUntil(done, seconds);
}
