/*
 * Checks the rules under the jobs: moon parsing, clamping of settings, which sound faults stop a
 * load and which only warn, and the edges of calling, bonking, hits and footsteps. Failing loads
 * also assert that Enemies.spawnableEnemies stays empty.
 */
using System;
using System.IO;
using LethalLib.Modules;
using TungTungTungSahur.Example;
using Xunit;
using LevelTypes = LethalLib.Modules.Levels.LevelTypes;

namespace TungTungTungSahur.Tests;

/// <summary>The rules, branches and error paths the jobs rest on.</summary>
public class RuleTests
{
    [Theory]
    [InlineData("Titan")]
    [InlineData("TitanLevel")]
    [InlineData("8-Titan")]
    public void Moons_EachSpellingOfAVanillaMoonIsItsFlag(string moons)
    {
        // Plain, Level-suffixed and numbered spellings give the same flag and no modded names.
        MoonSelection selection = MoonSelection.Parse(moons);

        Assert.Equal(LevelTypes.TitanLevel, selection.VanillaLevelFlags);
        Assert.Empty(selection.CustomMoonNames);
    }

    [Fact]
    public void Moons_AllIsEveryMoonAndUnknownNamesAreKeptAsWrittenEvenTwice()
    {
        Assert.Equal(LevelTypes.All, MoonSelection.Parse("All").VanillaLevelFlags);

        // Names are trimmed, and a repeated unknown name is kept twice.
        MoonSelection selection = MoonSelection.Parse(" Secret Labs ,Secret Labs");
        Assert.Equal(LevelTypes.None, selection.VanillaLevelFlags);
        Assert.Equal(["Secret Labs", "Secret Labs"], selection.CustomMoonNames);
    }

    [Theory]
    [InlineData("")]
    [InlineData(" , ,")]
    public void Moons_ABlankValueStopsTheLoadBeforeRegistration(string moons)
    {
        // Empty values or values of only separators throw before registration.
        Assert.Throws<ArgumentException>(() => Round.Load("[Spawning]", "Moons = " + moons));
        Assert.Empty(Enemies.spawnableEnemies);
    }

    [Fact]
    public void Settings_OutOfRangeValuesAreClamped()
    {
        var round = new Round("[Spawning]", "SpawnWeight = 5000", "PowerLevel = -3", "[Behaviour]", "Health = 0");
        Enemies.SpawnableEnemy registration = Enemies.spawnableEnemies[0];

        // 5000 is cut to 1000, -3 is raised to 0 and Health 0 is raised to 1.
        Assert.Equal((1000, 0f, 1), (registration.rarity, registration.enemy.PowerLevel, round.AI.enemyHP));
    }

    [Fact]
    public void Sounds_WithoutCallVoiceItWarnsAndTheCallHasNoVoice()
    {
        Round? round = null;
        string output = Round.ConsoleOutput(() => round = new Round());
        round!.Call();
        round.Run(2f);

        Assert.Contains("[Warning: Tung Tung Tung Sahur]", output);
        Assert.Contains("CallVoice.wav", output);
        Assert.Equal("Calling", round.State);
        // Missing CallVoice.wav only warns, and the call still runs silently.
        Assert.Empty(round.AI.creatureVoice.playedClips);
    }

    [Theory]
    [InlineData("Bonk.wav", "missing")]
    [InlineData("Footstep.wav", "text")]
    [InlineData("Death.wav", "8-bit")]
    public void Sounds_AMissingOrNonPcm16RequiredSoundStopsTheLoadNamingTheFile(string fileName, string content)
    {
        byte[] eightBit = File.ReadAllBytes(Path.Combine(Round.SoundsFolder, "Knock.wav"));
        // Offset 34 of a canonical WAV header is bits per sample, so this copy claims 8-bit PCM.
        eightBit[34] = 8;
        byte[]? replacement = content switch { "text" => "not a sound"u8.ToArray(), "8-bit" => eightBit, _ => null };

        Round.WithSound(fileName, replacement, () =>
        {
            // Any SystemException is accepted, but its message must name the file.
            Exception error = Assert.ThrowsAny<SystemException>(() => Round.Load());
            Assert.Contains(fileName, error.Message);
        });
        Assert.Empty(Enemies.spawnableEnemies);
    }

    [Fact]
    public void AudioRouting_WithoutTheGameEnemiesTheSourcesKeepThePrefabRouting()
    {
        var round = new Round();

        Assert.Null(round.AI.creatureSFX.outputAudioMixerGroup);
        Assert.Null(round.AI.creatureVoice.outputAudioMixerGroup);
    }

    [Fact]
    public void Calling_APlayerWithin2Point5IsChasedAtOnce()
    {
        var round = new Round();
        round.Call();
        // Two units is within 2.5, so the chase starts within 0.3 seconds.
        round.Place(round.One, 2f);
        round.Run(0.3f);

        Assert.Equal("Chasing", round.State);
    }

    [Fact]
    public void Calling_APlayerOutOfSightWhenTheCallEndsIsLetGo()
    {
        var round = new Round();
        round.Call();
        // A player 30 units behind is out of sight when the call ends, so the enemy roams with no
        // target.
        round.One.transform.position = round.Enemy.position - round.Enemy.forward * 30f;
        round.Run(3f);

        Assert.Equal("Roaming", round.State);
        Assert.Null(round.AI.targetPlayer);
    }

    [Fact]
    public void Bonk_NoneWhileNotChasing()
    {
        var round = new Round();
        round.Run(0.5f);
        round.One.transform.position = round.Enemy.position;
        round.Run(1f);

        Assert.Equal(("Roaming", 100), (round.State, round.One.health));
    }

    [Fact]
    public void Hits_AClientThatDoesNotOwnItOnlyFlinches()
    {
        var round = new Round();
        round.AI.IsOwner = false;
        round.AI.HitEnemy(5, round.Two);
        round.Run(0.02f);

        // enemyHP falls by 5 to -1, yet a non-owner neither dies nor changes state and only
        // flinches.
        Assert.Equal(-1, round.AI.enemyHP);
        Assert.False(round.AI.isEnemyDead);
        Assert.Equal("Roaming", round.State);
        Assert.InRange(Host.Pitch(round.Rig.modelRoot!), -15f, -12f);
    }

    [Fact]
    public void Body_NoFootstepsWhileStandingStill()
    {
        var round = new Round();
        round.Call();
        round.Run(0.5f);
        // Standing still through the call, the footstep count must not rise.
        int footsteps = round.Played("Footstep");
        round.Run(2f);

        Assert.Equal(footsteps, round.Played("Footstep"));
    }
}
