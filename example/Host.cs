using System;
using System.Linq;
using GameNetcodeStuff;
using TungTungTungSahur.Enemy;
using UnityEngine;

namespace TungTungTungSahur.Example;

/// <summary>
/// The engine's and the game's part of a round: the players, StartOfRound, and frames as the
/// engine runs them.
/// </summary>
public sealed class Host
{
    public const float FrameSeconds = 0.02f;

    /// <summary>The enemy's trigger capsule (0.45) plus a player's (0.4).</summary>
    private const float TouchDistance = 0.85f;

    private readonly TungSahurAI ai;
    private readonly EnemyAICollisionDetect detector;
    private readonly PlayerControllerB[] players;
    private int frame;

    /// <summary>Starts the spawned enemy, at time 0, in a round with these players.</summary>
    public Host(TungSahurAI ai, params PlayerControllerB[] players)
    {
        this.ai = ai;
        this.players = players;
        detector = ai.GetComponentsInChildren<EnemyAICollisionDetect>().Single();
        new GameObject("StartOfRound").AddComponent<StartOfRound>().allPlayerScripts = players;
        Time.time = 0f;
        ai.Start();
    }

    /// <summary>Called after every frame, for the example to report what happened.</summary>
    public Action AfterFrame { get; set; } = () => { };

    public static PlayerControllerB CreatePlayer(string name, Vector3 position)
    {
        var playerObject = new GameObject(name);
        playerObject.transform.position = position;
        playerObject.AddComponent<CapsuleCollider>().radius = 0.4f;
        var player = playerObject.AddComponent<PlayerControllerB>();
        player.isPlayerControlled = true;
        var cameraObject = new GameObject("Camera");
        cameraObject.transform.SetParent(playerObject.transform, false);
        cameraObject.transform.localPosition = new Vector3(0f, 1.7f, 0f);
        player.gameplayCamera = cameraObject.AddComponent<Camera>();
        return player;
    }

    /// <summary>The X tilt in degrees of a transform's local rotation, read from where its up points.</summary>
    public static float Pitch(Transform transform)
    {
        Vector3 up = transform.localRotation * Vector3.up;
        return MathF.Atan2(up.z, up.y) * Mathf.Rad2Deg;
    }

    public void Run(float seconds) => RunUntil(() => false, seconds);

    /// <summary>
    /// Each frame: time, the enemy's Update, its agent, then its trigger for each living player
    /// it touches.
    /// </summary>
    public void RunUntil(Func<bool> done, float seconds)
    {
        for (float end = Time.time + seconds - FrameSeconds / 2; !done() && Time.time < end;)
        {
            Time.deltaTime = FrameSeconds;
            Time.time = ++frame * FrameSeconds;
            ai.Update();
            ai.agent.Step(FrameSeconds);
            foreach (PlayerControllerB player in players)
            {
                if (!player.isPlayerDead && Vector3.Distance(player.transform.position, ai.transform.position) < TouchDistance)
                {
                    detector.OnTriggerStay(player.GetComponent<CapsuleCollider>());
                }
            }

            StartOfRound.Instance.allPlayersDead = players.All(player => player.isPlayerDead);
            AfterFrame();
        }
    }
}
