/*
 * Tests each documented job of the enemy through Round, checking registrations, prefab parts,
 * sounds played, state names and limb pitches. A Round is built from cfg lines, players are
 * positioned with Place, and time is advanced with Run or RunUntil. Timing checks bracket an event
 * between two Run calls. The summed durations give the window in which the code must act.
 */
using System.IO;
using System.Linq;
using LethalLib.Modules;
using TungTungTungSahur.Enemy;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using TungTungTungSahur.Example;
using Xunit;
using LevelTypes = LethalLib.Modules.Levels.LevelTypes;

namespace TungTungTungSahur.Tests;

/// <summary>One test for each job in JOBS.md, through the plug-in as BepInEx and the game join it.</summary>
public class JobTests
{
    [Fact]
    public void Load_RegistersTheEnemyWithLethalLibAndLogs()
    {
        Enemies.SpawnableEnemy? registration = null;
        string output = Round.ConsoleOutput(() => registration = Round.Load());

        Assert.Equal("Tung Tung Tung Sahur", registration!.enemy.enemyName);
        // Defaults are spawn weight 35 on every vanilla level type, the default spawn type and no
        // modded moon names.
        Assert.Equal((35, LevelTypes.All, Enemies.SpawnType.Default), (registration.rarity, registration.spawnLevels, registration.spawnType));
        Assert.Empty(registration.spawnLevelOverrides);
        Assert.Equal(Plugin.PluginName, registration.terminalNode.creatureName);
        Assert.Equal("tungsahur", registration.infoKeyword.word);
        Assert.Contains("[Info: Tung Tung Tung Sahur] Tung Tung Tung Sahur 1.0.0 loaded.", output);
    }

    [Fact]
    public void Settings_FileValuesReachTheirReadersAndTheFileListsEveryEntry()
    {
        // [Spawning] values must reach the LethalLib registration, and [Behaviour] values must
        // reach the spawned enemy's health and agent speed.
        var round = new Round("[Spawning]", "SpawnWeight = 7", "MaxCount = 5", "PowerLevel = 3.5",
            "[Behaviour]", "Health = 9", "RoamSpeed = 2");
        Enemies.SpawnableEnemy registration = Enemies.spawnableEnemies.Single();

        Assert.Equal((7, 5, 3.5f), (registration.rarity, registration.enemy.MaxCount, registration.enemy.PowerLevel));
        Assert.Equal((9, 2f), (round.AI.enemyHP, round.AI.agent.speed));
        string file = File.ReadAllText("BepInEx/config/TungTungTungSahur.cfg");
        Assert.Contains("[Spawning]", file);
        Assert.Contains("SpawnWeight = 7", file);
        Assert.Contains("[Behaviour]", file);
        // KnockCount is never given, so finding it proves the file is written with every entry,
        // using defaults for the rest.
        Assert.Contains("KnockCount = 3", file);
    }

    [Fact]
    public void Moons_VanillaNamesBecomeFlagsAndTheRestModdedNames()
    {
        // 85-Rend shows a numbered prefix is accepted. Secret Labs matches no vanilla moon, so it
        // is kept as a modded override name.
        Enemies.SpawnableEnemy registration = Round.Load("[Spawning]", "Moons = Titan, 85-Rend, Secret Labs");

        Assert.Equal(LevelTypes.TitanLevel | LevelTypes.RendLevel, registration.spawnLevels);
        Assert.Equal(["Secret Labs"], registration.spawnLevelOverrides);
    }

    [Fact]
    public void Sounds_LoadFromTheSoundsFolderBesideThePlugin()
    {
        EnemyType enemyType = Round.Load().enemy;

        AudioClip death = enemyType.deathSFX;
        // One channel at 22050 Hz with 2205 samples is a clip of 0.1 seconds.
        Assert.Equal(("Death", 1, 22050, 2205), (death.name, death.channels, death.frequency, death.samples));
        Assert.Equal(("Bonk", "Knock"), (enemyType.hitBodySFX.name, enemyType.stunSFX.name));
    }

    [Fact]
    public void Prefab_IsANetworkEnemyWithModelAIColliderAndScanNode()
    {
        GameObject prefab = Round.Load().enemy.enemyPrefab;

        Assert.Contains(prefab, NetworkPrefabs.networkPrefabs);
        Assert.NotNull(prefab.GetComponent<NetworkObject>());
        Assert.NotNull(prefab.GetComponent<NavMeshAgent>());
        Assert.Equal(LayerMask.NameToLayer("Enemies"), prefab.layer);
        MeshRenderer[] renderers = prefab.GetComponentsInChildren<MeshRenderer>();
        // Superset allows renderers beyond these five named parts, but every renderer must use
        // HDRP/Lit.
        Assert.Superset(new[] { "Log", "EyeWhite", "Thigh", "Arm", "Barrel" }.ToHashSet(), renderers.Select(renderer => renderer.gameObject.name).ToHashSet());
        Assert.All(renderers, renderer => Assert.Equal("HDRP/Lit", renderer.sharedMaterial.shader.name));
        var ai = prefab.GetComponent<TungSahurAI>();
        Assert.Equal("Eye", ai.eye.gameObject.name);
        Assert.NotSame(ai.creatureSFX, ai.creatureVoice);
        // Single fails if there is more than one collision detector, and its trigger capsule must
        // report to this same TungSahurAI.
        EnemyAICollisionDetect detector = prefab.GetComponentsInChildren<EnemyAICollisionDetect>().Single();
        Assert.Same(ai, detector.mainScript);
        Assert.True(detector.GetComponent<CapsuleCollider>().isTrigger);
        ScanNodeProperties scanNode = prefab.GetComponentsInChildren<ScanNodeProperties>().Single();
        Assert.Equal((LayerMask.NameToLayer("ScanNode"), "Tung Tung Tung Sahur"), (scanNode.gameObject.layer, scanNode.headerText));
    }

    [Fact]
    public void AudioRouting_FollowsTheGameEnemiesMixerGroup()
    {
        // A minimal game enemy whose creatureSFX has its own mixer group, set as the prefab of a
        // new EnemyType.
        var gameEnemyPrefab = new GameObject("GameEnemy");
        EnemyAI gameEnemy = gameEnemyPrefab.AddComponent<EnemyAI>();
        gameEnemy.creatureSFX = gameEnemyPrefab.AddComponent<AudioSource>();
        gameEnemy.creatureSFX.outputAudioMixerGroup = new AudioMixerGroup();
        EnemyType gameEnemyType = ScriptableObject.CreateInstance<EnemyType>();
        gameEnemyType.enemyPrefab = gameEnemyPrefab;
        try
        {
            // The Round is built after the game enemy exists, so loading can pick up its group.
            var round = new Round();

            Assert.Same(gameEnemy.creatureSFX.outputAudioMixerGroup, round.AI.creatureSFX.outputAudioMixerGroup);
            Assert.Same(gameEnemy.creatureSFX.outputAudioMixerGroup, round.AI.creatureVoice.outputAudioMixerGroup);
        }
        finally
        {
            // The EnemyType is destroyed even when an assertion fails, because RuleTests expects
            // no mixer group when no game enemy exists.
            Object.DestroyImmediate(gameEnemyType);
        }
    }

    [Fact]
    public void Roaming_WandersRestartsItsSearchAndWaitsBeforeCalling()
    {
        // At RoamSpeed 0.5 the enemy still roams at 3.9 seconds but calls by 4.3, so the wait
        // before a call ends in that window.
        var round = new Round("[Behaviour]", "RoamSpeed = 0.5");
        round.Place(round.One, 10f, 90f);
        round.Run(3.9f);
        Assert.Equal("Roaming", round.State);
        round.Run(0.4f);
        Assert.Equal("Calling", round.State);

        round = new Round();
        // After 25 seconds it must still cover over 2 units in the next second while Roaming, so a
        // finished search is restarted rather than left standing.
        round.Run(25f);
        Vector3 before = round.Enemy.position;
        round.Run(1f);
        Assert.True(Vector3.Distance(before, round.Enemy.position) > 2f, "the search was not restarted");
        Assert.Equal("Roaming", round.State);
    }

    [Fact]
    public void Calling_TargetsTheClosestStopsTurnsVoicesKnocksThenChases()
    {
        // Knock.wav's bytes serve as CallVoice.wav inside WithSound, so there is a call voice to
        // count.
        byte[] voice = File.ReadAllBytes(Path.Combine(Round.SoundsFolder, "Knock.wav"));
        Round.WithSound("CallVoice.wav", voice, () =>
        {
            var round = new Round("[Behaviour]", "KnockCount = 2");
            round.Run(4.2f);
            round.Place(round.One, 12f);
            // Two at 8 is closer than One at 12, so Two must become the target even though One was
            // placed first.
            round.Place(round.Two, 8f, 40f);
            round.RunUntil(() => round.State == "Calling", 1f);

            Assert.Same(round.Two, round.AI.targetPlayer);
            Vector3 calledAt = round.Enemy.position;
            // For 1.9 seconds of the call the enemy stays put, faces Two within 1 degree, plays
            // the voice once and plays both knocks.
            round.Run(1.9f);
            Assert.Equal(calledAt, round.Enemy.position);
            Assert.True(Vector3.Angle(round.Enemy.forward, round.Two.transform.position - round.Enemy.position) < 1f);
            Assert.Equal((1, 2), (round.Played("CallVoice"), round.Played("Knock")));
            // The two-knock call therefore ends between 1.9 and 2.2 seconds after Calling begins.
            round.Run(0.3f);
            Assert.Equal("Chasing", round.State);
        });
    }

    [Fact]
    public void Chasing_CallsRunsUpToChaseSpeedSwingsAndGivesUpOutOfSight()
    {
        // One knock 0.2 seconds apart keeps the call short, and HitDamage 1 keeps the player alive
        // through the swings.
        var round = new Round("[Behaviour]", "ChaseSpeed = 10", "SecondsToLoseTarget = 2", "KnockCount = 1",
            "SecondsBetweenKnocks = 0.2", "HitDamage = 1");
        round.Call(15f);
        round.RunUntil(() => round.State == "Chasing", 1f);
        Assert.Equal(1, round.Played("ChaseCall"));

        round.RunUntil(() => round.Rig.IsSwinging, 4f);
        // The swing must start while the player is 0.85 to 1.9 units away.
        Assert.InRange(Vector3.Distance(round.One.transform.position, round.Enemy.position), 0.85f, 1.9f);
        round.Run(1f);
        Assert.Equal(10f, round.AI.agent.speed);

        // 100 units behind, the player is out of sight. With SecondsToLoseTarget 2 the chase holds
        // at 1.8 seconds and has ended by 2.4.
        round.One.transform.position = round.Enemy.position - round.Enemy.forward * 100f;
        round.Run(1.8f);
        Assert.Equal("Chasing", round.State);
        round.Run(0.6f);
        Assert.Equal("Roaming", round.State);
    }

    [Fact]
    public void Bonk_DamagesPushesAndFrightensAtMostOncePer1Point2Seconds()
    {
        var round = new Round("[Behaviour]", "HitDamage = 30");
        round.Chase();
        round.RunUntil(() => round.One.health < 100, 1f);

        // 30 damage takes health from 100 to 70, sets fear to 1 and plays Bonk once.
        Assert.Equal((70, 1f, 1), (round.One.health, round.One.fearLevel, round.Played("Bonk")));
        Assert.True(round.One.lastDamageForce.magnitude > 1f);
        // No second bonk within 1.1 seconds of the first, but one by 1.3: 70 - 30 = 40.
        round.Run(1.1f);
        Assert.Equal(70, round.One.health);
        round.Run(0.2f);
        Assert.Equal(40, round.One.health);
    }

    [Fact]
    public void HitAndDeath_FlinchesTurnsOnTheHitterThenDiesAndTopples()
    {
        var round = new Round("[Behaviour]", "Health = 3");
        round.Chase();

        // Health 3 minus 1 leaves 2. The enemy keeps chasing but retargets the hitter, Two.
        round.AI.HitEnemy(1, round.Two);
        Assert.Equal((2, "Chasing"), (round.AI.enemyHP, round.State));
        Assert.Same(round.Two, round.AI.targetPlayer);
        // The remaining 2 points kill it. It plays Death once, stays in memory and lies at -90
        // degrees pitch.
        round.AI.HitEnemy(2, round.Two);
        round.Run(1f);

        Assert.True(round.AI.isEnemyDead);
        Assert.Equal(1, round.Played("Death"));
        Assert.Contains(round.AI, Resources.FindObjectsOfTypeAll<TungSahurAI>());
        Assert.Equal(-90f, Host.Pitch(round.Rig.modelRoot!), 1f);
    }

    [Fact]
    public void Stun_FreezesItInTheStunnedPoseAndTheStunnerIsChased()
    {
        var round = new Round();
        round.Run(1f);
        // Setting the timer and stunner directly stuns it with Two recorded as the stunner.
        round.AI.stunNormalizedTimer = 1f;
        round.AI.stunnedByPlayer = round.Two;
        Vector3 stunnedAt = round.Enemy.position;
        round.Run(1f);

        Assert.Equal(stunnedAt, round.Enemy.position);
        Assert.Equal(-40f, Host.Pitch(round.Rig.batArmPivot!), 1f);
        Assert.Equal(-20f, Host.Pitch(round.Rig.leftArmPivot!), 1f);
        Assert.Equal("Chasing", round.State);
        Assert.Same(round.Two, round.AI.targetPlayer);
    }

    [Fact]
    public void BodyAnimation_WalksWithFootstepsRaisesTheBatToCallKnocksAndFlinches()
    {
        var round = new Round();
        round.Run(2f);
        // Two seconds of walking should give 3 to 8 footsteps, tied to the stride.
        Assert.InRange(round.Played("Footstep"), 3, 8);
        Assert.NotEqual(0f, Host.Pitch(round.Rig.leftLegPivot!), 1f);

        round.Call();
        round.Run(0.3f);
        // Within 0.3 seconds the bat is raised past -150 degrees. 0.04 seconds after the first
        // knock sound it is above -60, so the slam matches the sound.
        Assert.True(Host.Pitch(round.Rig.batArmPivot!) < -150f, "the bat is not raised for the call");
        round.RunUntil(() => round.Played("Knock") == 1, 1f);
        round.Run(0.04f);
        Assert.True(Host.Pitch(round.Rig.batArmPivot!) > -60f, "the knock did not slam the bat down");

        round.AI.HitEnemy(1);
        round.Run(0.02f);
        // A 1-point hit pitches the model root to -12 to -15 degrees within 0.02 seconds.
        Assert.InRange(Host.Pitch(round.Rig.modelRoot!), -15f, -12f);
    }
}
