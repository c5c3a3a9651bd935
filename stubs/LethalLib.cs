// Small working replacement for LethalLib (LethalLib.Modules): it records what a plug-in registers,
// in lists that the host reads, where the real library hands it to the game's moons and terminal.
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class Levels
    {
        [Flags]
        public enum LevelTypes
        {
            None = 1 << 0,
            ExperimentationLevel = 1 << 1,
            AssuranceLevel = 1 << 2,
            VowLevel = 1 << 3,
            OffenseLevel = 1 << 4,
            MarchLevel = 1 << 5,
            AdamanceLevel = 1 << 6,
            RendLevel = 1 << 7,
            DineLevel = 1 << 8,
            TitanLevel = 1 << 9,
            ArtificeLevel = 1 << 10,
            EmbrionLevel = 1 << 11,
            Modded = 1 << 12,
            Vanilla = ExperimentationLevel | AssuranceLevel | VowLevel | OffenseLevel | MarchLevel | AdamanceLevel
                      | RendLevel | DineLevel | TitanLevel | ArtificeLevel | EmbrionLevel,
            All = Vanilla | Modded
        }
    }

    public static class Enemies
    {
        public enum SpawnType { Default, Daytime, Outside }

        public sealed class SpawnableEnemy
        {
            public EnemyType enemy;
            public int rarity;
            public Levels.LevelTypes spawnLevels;
            public SpawnType spawnType;
            public string[] spawnLevelOverrides;
            public TerminalNode terminalNode;
            public TerminalKeyword infoKeyword;
        }

        /// <summary>Every registration, oldest first.</summary>
        public static readonly List<SpawnableEnemy> spawnableEnemies = new List<SpawnableEnemy>();

        public static void RegisterEnemy(EnemyType enemy, int rarity, Levels.LevelTypes levelFlags, SpawnType spawnType,
            string[] spawnLevelOverrides = null, TerminalNode infoNode = null, TerminalKeyword infoKeyword = null) =>
            spawnableEnemies.Add(new SpawnableEnemy
            {
                enemy = enemy, rarity = rarity, spawnLevels = levelFlags, spawnType = spawnType,
                spawnLevelOverrides = spawnLevelOverrides, terminalNode = infoNode, infoKeyword = infoKeyword
            });
    }

    public static class NetworkPrefabs
    {
        public static readonly List<GameObject> networkPrefabs = new List<GameObject>();

        /// <summary>
        /// The prefab is only added to a list here, whereas LethalLib also registers it with Unity
        /// Netcode's NetworkManager so that clients can spawn it.
        /// </summary>
        public static GameObject CreateNetworkPrefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.AddComponent<NetworkObject>();
            networkPrefabs.Add(prefab);
            return prefab;
        }
    }

    public static class TerminalUtils
    {
        public static TerminalKeyword CreateTerminalKeyword(string word)
        {
            var keyword = ScriptableObject.CreateInstance<TerminalKeyword>();
            keyword.word = word;
            return keyword;
        }
    }
}
