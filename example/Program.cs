// The host's part, as BepInEx and the game would play it, over the stand-ins in stubs/: loads the
// plug-in in the current folder, sets up a round with two players and plays it frame by frame,
// printing each event as read off the objects.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using GameNetcodeStuff;
using LethalLib.Modules;
using TungTungTungSahur;
using TungTungTungSahur.Enemy;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;

const float FrameSeconds = 0.02f;
// The enemy's trigger capsule (0.45) plus a player's (0.4).
const float TouchDistance = 0.85f;

// 1. BepInEx loads the plug-in: a GameObject with the plug-in added, in the game's folder.
try
{
    new GameObject("BepInEx_Manager").AddComponent<Plugin>();
}
catch (Exception error)
{
    new ManualLogSource("BepInEx").LogError($"{Plugin.PluginName} failed to load: {error.Message}");
    return 1;
}

Enemies.SpawnableEnemy registration = Enemies.spawnableEnemies.Single();
EnemyType enemyType = registration.enemy;
Console.WriteLine(
    $"LethalLib received '{enemyType.enemyName}': spawn weight {registration.rarity}, vanilla moons " +
    $"{registration.spawnLevels}, modded moons [{string.Join(", ", registration.spawnLevelOverrides)}], " +
    $"{registration.spawnType} spawn, bestiary entry '{registration.terminalNode.creatureName}', keyword " +
    $"'{registration.infoKeyword.word}', MaxCount {enemyType.MaxCount}, PowerLevel {enemyType.PowerLevel}");

// 2. The round: one of the game's own enemies is loaded, two players are in, and the enemy spawns.
var gameEnemyPrefab = new GameObject("GameEnemy");
EnemyAI gameEnemy = gameEnemyPrefab.AddComponent<EnemyAI>();
gameEnemy.creatureSFX = gameEnemyPrefab.AddComponent<AudioSource>();
gameEnemy.creatureSFX.outputAudioMixerGroup = new AudioMixerGroup { name = "EnemySFX" };
ScriptableObject.CreateInstance<EnemyType>().enemyPrefab = gameEnemyPrefab;

PlayerControllerB playerOne = CreatePlayer("Player one", new Vector3(0f, 0f, -40f));
PlayerControllerB playerTwo = CreatePlayer("Player two", new Vector3(-40f, 0f, 0f));
PlayerControllerB[] players = [playerOne, playerTwo];
new GameObject("StartOfRound").AddComponent<StartOfRound>().allPlayerScripts = players;

GameObject enemy = enemyType.enemyPrefab;
var ai = enemy.GetComponent<TungSahurAI>();
var rig = enemy.GetComponent<TungSahurRig>();
var agent = enemy.GetComponent<NavMeshAgent>();
EnemyAICollisionDetect detector = enemy.GetComponentsInChildren<EnemyAICollisionDetect>().Single();
ai.Start();

int frame = 0;
int footsteps = 0;
string state = ai.currentBehaviourState.name;
bool swinging = false;
int enemyHealth = ai.enemyHP;
var heard = new Dictionary<AudioSource, int> { [ai.creatureSFX] = 0, [ai.creatureVoice] = 0 };
Dictionary<PlayerControllerB, int> playerHealth = players.ToDictionary(player => player, player => player.health);
Print($"{enemyType.enemyName} spawns in state {state}; its sounds go to '{ai.creatureSFX.outputAudioMixerGroup?.name}' " +
      $"and '{ai.creatureVoice.outputAudioMixerGroup?.name}'");

// 4. The scripted round.
Run(6f);
playerOne.transform.position = enemy.transform.position + enemy.transform.forward * 10f;
Print("Player one walks into its view, 10 ahead");
RunUntil(() => playerOne.isPlayerDead, 40f);
Run(1f);

playerTwo.transform.position = enemy.transform.position - enemy.transform.forward * 8f;
ai.stunNormalizedTimer = 1f;
ai.stunnedByPlayer = playerTwo;
Print("Player two stuns it from 8 behind");
Vector3 stunnedAt = enemy.transform.position;
Run(1f);
Print($"1 s into the stun it has moved {Vector3.Distance(stunnedAt, enemy.transform.position):F2}");
RunUntil(() => ai.stunNormalizedTimer <= 0f, 10f);
playerTwo.transform.position = enemy.transform.position - enemy.transform.forward * 200f;
Print("Player two steps out of its sight");
RunUntil(() => state == "Roaming", 70f);

playerTwo.transform.position = enemy.transform.position + enemy.transform.forward * 1.5f;
while (!ai.isEnemyDead && !playerTwo.isPlayerDead)
{
    Print("Player two hits it with a shovel");
    ai.HitEnemy(1, playerTwo, playHitSFX: true);
    Run(0.25f);
}

Run(1f);
Vector3 modelUp = rig.modelRoot!.localRotation * Vector3.up;
Print($"Its body lies tilted {Math.Atan2(modelUp.z, modelUp.y) * 180.0 / Math.PI:F0} degrees");
return 0;

PlayerControllerB CreatePlayer(string name, Vector3 position)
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

// 3. One frame as the engine runs it: time, the enemy's Update, its agent, then its trigger.
void Frame()
{
    frame++;
    Time.deltaTime = FrameSeconds;
    Time.time = frame * FrameSeconds;
    ai.Update();
    agent.Step(FrameSeconds);
    foreach (PlayerControllerB player in players)
    {
        if (!player.isPlayerDead && Vector3.Distance(player.transform.position, enemy.transform.position) < TouchDistance)
        {
            detector.OnTriggerStay(player.GetComponent<CapsuleCollider>());
        }
    }

    StartOfRound.Instance.allPlayersDead = players.All(player => player.isPlayerDead);
    Report();
}

void Run(float seconds) => RunUntil(() => false, seconds);

void RunUntil(Func<bool> done, float seconds)
{
    for (float end = Time.time + seconds; !done() && Time.time < end;)
    {
        Frame();
    }
}

void Report()
{
    foreach (var (source, label) in new[] { (ai.creatureSFX, "body"), (ai.creatureVoice, "voice") })
    {
        foreach (AudioClip clip in source.playedClips.Skip(heard[source]).ToList())
        {
            if (clip.name == "Footstep")
            {
                footsteps++;
            }
            else
            {
                Print($"{label} plays {clip.name}");
            }
        }

        heard[source] = source.playedClips.Count;
    }

    if (ai.currentBehaviourState.name != state)
    {
        state = ai.currentBehaviourState.name;
        Print($"state {state}" + (ai.targetPlayer != null ? $", targeting {ai.targetPlayer.gameObject.name}" : ""));
    }

    if (rig.IsSwinging && !swinging)
    {
        Print("swings its bat");
    }

    swinging = rig.IsSwinging;
    foreach (PlayerControllerB player in players.Where(player => player.health != playerHealth[player]))
    {
        playerHealth[player] = player.health;
        Print($"{player.gameObject.name} health {player.health}, pushed {player.lastDamageForce}, fear {player.fearLevel}" +
              (player.isPlayerDead ? $", dead of {player.causeOfDeath}" : ""));
    }

    if (ai.enemyHP != enemyHealth)
    {
        enemyHealth = ai.enemyHP;
        Print($"enemy health {enemyHealth}" + (ai.isEnemyDead ? ", it dies" : ""));
    }
}

void Print(string line)
{
    if (footsteps > 0)
    {
        Console.WriteLine($"{Time.time,7:F2}s  body plays Footstep x{footsteps} since the last line");
        footsteps = 0;
    }

    Console.WriteLine($"{Time.time,7:F2}s  {line}");
}
