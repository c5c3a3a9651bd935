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
using TungTungTungSahur.Example;
using UnityEngine;
using UnityEngine.Audio;

// 1. BepInEx loads the plug-in: a GameObject with the plug-in added, in the game's folder.
try
{
    // AddComponent runs the plug-in's Awake before it returns and passes its exceptions through
    // unwrapped, so a failure while loading reaches the catch below with the plug-in's own
    // message.
    new GameObject("BepInEx_Manager").AddComponent<Plugin>();
}
catch (Exception error)
{
    new ManualLogSource("BepInEx").LogError($"{Plugin.PluginName} failed to load: {error.Message}");
    // A failed load ends the program with exit code 1, and a finished round returns 0.
    return 1;
}

// Single throws unless exactly one enemy was registered, and this line is outside the try, so such
// an error is not reported as a load failure.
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
// The EnemyType and the prefab's components all enter Object.Live, so a search of loaded objects
// by type finds this enemy and the AudioSource routed to EnemySFX.
ScriptableObject.CreateInstance<EnemyType>().enemyPrefab = gameEnemyPrefab;

PlayerControllerB playerOne = Host.CreatePlayer("Player one", new Vector3(0f, 0f, -40f));
PlayerControllerB playerTwo = Host.CreatePlayer("Player two", new Vector3(-40f, 0f, 0f));
PlayerControllerB[] players = [playerOne, playerTwo];

// The registered prefab itself is used as the spawned enemy, and no copy is made.
GameObject enemy = enemyType.enemyPrefab;
var ai = enemy.GetComponent<TungSahurAI>();
var rig = enemy.GetComponent<TungSahurRig>();
// 3. The host runs the frames as the engine does, and each frame's events are reported.
var host = new Host(ai, players);

int footsteps = 0;
string state = ai.currentBehaviourState.name;
bool swinging = false;
int enemyHealth = ai.enemyHP;
// For each audio source, heard holds how many of its played clips Report has already handled.
var heard = new Dictionary<AudioSource, int> { [ai.creatureSFX] = 0, [ai.creatureVoice] = 0 };
Dictionary<PlayerControllerB, int> playerHealth = players.ToDictionary(player => player, player => player.health);
host.AfterFrame = Report;
Print($"{enemyType.enemyName} spawns in state {state}; its sounds go to '{ai.creatureSFX.outputAudioMixerGroup?.name}' " +
      $"and '{ai.creatureVoice.outputAudioMixerGroup?.name}'");

// 4. The scripted round.
host.Run(6f);
playerOne.transform.position = enemy.transform.position + enemy.transform.forward * 10f;
Print("Player one walks into its view, 10 ahead");
host.RunUntil(() => playerOne.isPlayerDead, 40f);
host.Run(1f);

playerTwo.transform.position = enemy.transform.position - enemy.transform.forward * 8f;
// The stubs' EnemyAI.Update counts this down by deltaTime / stunTimeMultiplier each frame, so with
// a multiplier of 2 a timer of 1 runs out after 2 seconds.
ai.stunNormalizedTimer = 1f;
ai.stunnedByPlayer = playerTwo;
Print("Player two stuns it from 8 behind");
Vector3 stunnedAt = enemy.transform.position;
host.Run(1f);
Print($"1 s into the stun it has moved {Vector3.Distance(stunnedAt, enemy.transform.position):F2}");
host.RunUntil(() => ai.stunNormalizedTimer <= 0f, 10f);
// At 200 units the player is past the default range of 60 in the stubs'
// CheckLineOfSightForPosition.
playerTwo.transform.position = enemy.transform.position - enemy.transform.forward * 200f;
Print("Player two steps out of its sight");
host.RunUntil(() => state == "Roaming", 70f);

playerTwo.transform.position = enemy.transform.position + enemy.transform.forward * 1.5f;
// Each pass deals one hit and then runs a quarter second, so the exchange can end after any hit,
// with either one dead.
while (!ai.isEnemyDead && !playerTwo.isPlayerDead)
{
    Print("Player two hits it with a shovel");
    ai.HitEnemy(1, playerTwo, playHitSFX: true);
    host.Run(0.25f);
}

host.Run(1f);
Print($"Its body lies tilted {Host.Pitch(rig.modelRoot!):F0} degrees");
return 0;

void Report()
{
    foreach (var (source, label) in new[] { (ai.creatureSFX, "body"), (ai.creatureVoice, "voice") })
    {
        // Skip drops the clips handled on earlier calls, so each clip is reported once; footsteps
        // are only counted, and Print sums them up.
        foreach (AudioClip clip in source.playedClips.Skip(heard[source]))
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

    // A state change is detected by comparing names, so a switch to another state with the same
    // name is not reported.
    if (ai.currentBehaviourState.name != state)
    {
        state = ai.currentBehaviourState.name;
        Print($"state {state}" + (ai.targetPlayer != null ? $", targeting {ai.targetPlayer.gameObject.name}" : ""));
    }

    // This prints only on the frame a swing begins, not on every frame of it.
    if (rig.IsSwinging && !swinging)
    {
        Print("swings its bat");
    }

    swinging = rig.IsSwinging;
    // Only players whose health changed since the last call are printed, and their stored health
    // is updated so that each change prints once.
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
    // Pending footsteps are flushed first, so they carry the time of the next printed line, not
    // the time they played.
    if (footsteps > 0)
    {
        Console.WriteLine($"{Time.time,7:F2}s  body plays Footstep x{footsteps} since the last line");
        footsteps = 0;
    }

    Console.WriteLine($"{Time.time,7:F2}s  {line}");
}
