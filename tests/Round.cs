using System;
using System.IO;
using System.Linq;
using GameNetcodeStuff;
using LethalLib.Modules;
using TungTungTungSahur.Enemy;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// Time, the registration list and StartOfRound.Instance are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TungTungTungSahur.Tests;

/// <summary>
/// Loads the plug-in as BepInEx does, over a settings file the test writes, then spawns the
/// registered enemy beside two far-off players and plays frames as the example host does.
/// </summary>
internal sealed class Round
{
    private const float FrameSeconds = 0.02f;

    public static string SoundsFolder => Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location)!, "Sounds");

    public readonly TungSahurAI AI;
    public readonly TungSahurRig Rig;
    public readonly NavMeshAgent Agent;
    public readonly PlayerControllerB One = CreatePlayer("One", new Vector3(0f, 0f, -40f));
    public readonly PlayerControllerB Two = CreatePlayer("Two", new Vector3(-40f, 0f, 0f));
    private readonly EnemyAICollisionDetect detector;
    private int frame;

    public Round(params string[] settings)
    {
        GameObject enemy = Load(settings).enemy.enemyPrefab;
        AI = enemy.GetComponent<TungSahurAI>();
        Rig = enemy.GetComponent<TungSahurRig>();
        Agent = enemy.GetComponent<NavMeshAgent>();
        detector = enemy.GetComponentsInChildren<EnemyAICollisionDetect>().Single();
        new GameObject("StartOfRound").AddComponent<StartOfRound>().allPlayerScripts = [One, Two];
        Time.time = 0f;
        AI.Start();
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

    /// <summary>The X tilt in degrees of a transform's local rotation, read from where its up points.</summary>
    public static float Pitch(Transform transform)
    {
        Vector3 up = transform.localRotation * Vector3.up;
        return MathF.Atan2(up.z, up.y) * Mathf.Rad2Deg;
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

    public void Run(float seconds) => RunUntil(() => false, seconds);

    /// <summary>Frames as the engine runs them: time, the enemy's Update, its agent, then its trigger.</summary>
    public void RunUntil(Func<bool> done, float seconds)
    {
        for (float end = Time.time + seconds - FrameSeconds / 2; !done() && Time.time < end;)
        {
            Time.deltaTime = FrameSeconds;
            Time.time = ++frame * FrameSeconds;
            AI.Update();
            Agent.Step(FrameSeconds);
            foreach (PlayerControllerB player in new[] { One, Two })
            {
                if (!player.isPlayerDead && Vector3.Distance(player.transform.position, Enemy.position) < 0.85f)
                {
                    detector.OnTriggerStay(player.GetComponent<CapsuleCollider>());
                }
            }

            StartOfRound.Instance.allPlayersDead = One.isPlayerDead && Two.isPlayerDead;
        }
    }

    private static PlayerControllerB CreatePlayer(string name, Vector3 position)
    {
        var playerObject = new GameObject(name);
        playerObject.transform.position = position;
        playerObject.AddComponent<CapsuleCollider>();
        var player = playerObject.AddComponent<PlayerControllerB>();
        player.isPlayerControlled = true;
        var cameraObject = new GameObject("Camera");
        cameraObject.transform.SetParent(playerObject.transform, false);
        cameraObject.transform.localPosition = new Vector3(0f, 1.7f, 0f);
        player.gameplayCamera = cameraObject.AddComponent<Camera>();
        return player;
    }
}
