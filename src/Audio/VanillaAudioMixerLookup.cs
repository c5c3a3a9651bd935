using TungTungTungSahur.Enemy;
using UnityEngine;
using UnityEngine.Audio;

namespace TungTungTungSahur.Audio;

/// <summary>
/// Finds the mixer group the game's own enemies play through, so this enemy follows the game's
/// sound-effects volume like they do.
/// </summary>
internal static class VanillaAudioMixerLookup
{
    /// <summary>
    /// The group of the first loaded enemy type, other than this plug-in's own, whose prefab's
    /// creatureSFX has one; null when no such enemy is loaded.
    /// </summary>
    public static AudioMixerGroup? FindEnemySfxMixerGroup()
    {
        foreach (EnemyType enemyType in Resources.FindObjectsOfTypeAll<EnemyType>())
        {
            if (enemyType.enemyPrefab == null)
            {
                continue;
            }

            EnemyAI enemyAI = enemyType.enemyPrefab.GetComponent<EnemyAI>();
            if (enemyAI == null || enemyAI is TungSahurAI || enemyAI.creatureSFX == null)
            {
                continue;
            }

            AudioMixerGroup mixerGroup = enemyAI.creatureSFX.outputAudioMixerGroup;
            if (mixerGroup != null)
            {
                return mixerGroup;
            }
        }

        return null;
    }
}
