// Stand-in for Lethal Company's own types (the game's assembly): the fields the plug-in sets and
// reads, and plain versions of the EnemyAI routines it calls, with no network, navmesh or walls.
using System;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public class EnemyAI : NetworkBehaviour
{
    /// <summary>The points a search walks through, around where it began.</summary>
    private static readonly Vector3[] searchOffsets =
        [new Vector3(6f, 0f, 0f), new Vector3(0f, 0f, 6f), new Vector3(-6f, 0f, 0f), new Vector3(0f, 0f, -6f)];

    public EnemyType enemyType;
    public Transform eye;
    public AudioSource creatureSFX;
    public AudioSource creatureVoice;
    public AudioClip dieSFX;
    public int enemyHP = 3;
    public float AIIntervalTime = 0.2f;
    public float updatePositionThreshold;
    public float syncMovementSpeed;
    public float exitVentAnimationTime;
    public AISearchRoutine currentSearch = new AISearchRoutine();
    public EnemyBehaviourState[] enemyBehaviourStates;
    public EnemyBehaviourState currentBehaviourState;
    public int currentBehaviourStateIndex;
    public NavMeshAgent agent;
    public PlayerControllerB targetPlayer;
    public PlayerControllerB stunnedByPlayer;
    public float stunNormalizedTimer;
    public bool isEnemyDead;
    public bool movingTowardsTargetPlayer;
    public bool moveTowardsDestination = true;
    public Vector3 destination;

    private float secondsUntilAIInterval;

    public virtual void Awake() { }

    public virtual void Start() => agent = GetComponent<NavMeshAgent>();

    /// <summary>Counts the stun down and, on the owner of a living enemy, runs DoAIInterval every AIIntervalTime.</summary>
    public virtual void Update()
    {
        stunNormalizedTimer = Mathf.Max(0f, stunNormalizedTimer - Time.deltaTime / enemyType.stunTimeMultiplier);
        if (isEnemyDead || !IsOwner)
        {
            return;
        }

        secondsUntilAIInterval -= Time.deltaTime;
        if (secondsUntilAIInterval <= 0f)
        {
            secondsUntilAIInterval = AIIntervalTime;
            DoAIInterval();
        }
    }

    /// <summary>Moves the search on to its next point once the last is reached, then sends the agent on.</summary>
    public virtual void DoAIInterval()
    {
        if (currentSearch.inProgress && Vector3.Distance(transform.position, destination) < 0.5f)
        {
            if (currentSearch.nextPoint == searchOffsets.Length)
            {
                currentSearch.inProgress = false;
            }
            else
            {
                destination = currentSearch.center + searchOffsets[currentSearch.nextPoint++];
            }
        }

        if (movingTowardsTargetPlayer && targetPlayer != null)
        {
            destination = targetPlayer.transform.position;
        }

        if (moveTowardsDestination)
        {
            agent.SetDestination(destination);
        }
    }

    public void StartSearch(Vector3 startOfSearch, AISearchRoutine newSearch = null)
    {
        currentSearch = newSearch ?? new AISearchRoutine();
        currentSearch.inProgress = true;
        currentSearch.center = startOfSearch;
        currentSearch.nextPoint = 1;
        destination = startOfSearch + searchOffsets[0];
    }

    public void StopSearch(AISearchRoutine search) => search.inProgress = false;

    /// <summary>
    /// This stub only sets the index and the state; the game also sends the change to the other
    /// clients and plays the new state's clips.
    /// </summary>
    public void SwitchToBehaviourState(int stateIndex)
    {
        currentBehaviourStateIndex = stateIndex;
        currentBehaviourState = enemyBehaviourStates[stateIndex];
    }

    /// <summary>The three flags concern the ship and the facility, which the stand-in has not.</summary>
    public bool PlayerIsTargetable(PlayerControllerB playerScript, bool cannotBeInShip = false, bool overrideInsideCheck = false, bool checkInside = false) =>
        playerScript.isPlayerControlled && !playerScript.isPlayerDead;

    /// <summary>No walls: sight is range and the angle from the eye's forward, or being within proximityAwareness.</summary>
    public bool CheckLineOfSightForPosition(Vector3 objectPosition, float width = 45f, int range = 60, float proximityAwareness = -1f)
    {
        float distance = Vector3.Distance(eye.position, objectPosition);
        return distance < proximityAwareness
               || (distance < range && Vector3.Angle(eye.forward, objectPosition - eye.position) < width);
    }

    public void SetMovingTowardsTargetPlayer(PlayerControllerB playerScript)
    {
        targetPlayer = playerScript;
        movingTowardsTargetPlayer = true;
    }

    public PlayerControllerB MeetsStandardPlayerCollisionConditions(Collider other, bool inKillAnimation = false)
    {
        PlayerControllerB player = other.gameObject.GetComponent<PlayerControllerB>();
        return isEnemyDead || inKillAnimation || player == null || !PlayerIsTargetable(player) ? null : player;
    }

    public virtual void OnCollideWithPlayer(Collider other) { }

    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        if (playHitSFX && enemyType.hitBodySFX != null)
        {
            creatureSFX.PlayOneShot(enemyType.hitBodySFX);
        }
    }

    public void KillEnemyOnOwnerClient() => KillEnemy(enemyType.destroyOnDeath);

    public virtual void KillEnemy(bool destroy = false)
    {
        isEnemyDead = true;
        agent.ResetPath();
        creatureVoice.PlayOneShot(dieSFX);
        if (destroy)
        {
            DestroyImmediate(gameObject);
        }
    }
}

public sealed class AISearchRoutine
{
    public bool inProgress;
    internal Vector3 center;
    internal int nextPoint;
}

public sealed class EnemyBehaviourState
{
    public string name;
}

public sealed class EnemyType : ScriptableObject
{
    public string enemyName;
    public GameObject enemyPrefab;
    public AnimationCurve probabilityCurve;
    public AnimationCurve numberSpawnedFalloff;
    public bool useNumberSpawnedFalloff;
    public int MaxCount = 1;
    public float PowerLevel = 1f;
    public bool isOutsideEnemy;
    public bool isDaytimeEnemy;
    public bool canDie = true;
    public bool canBeStunned = true;
    public bool canBeDestroyed;
    public bool destroyOnDeath = true;
    public float stunTimeMultiplier = 1f;
    public float doorSpeedMultiplier = 1f;
    public AudioClip hitBodySFX;
    public AudioClip hitEnemyVoiceSFX;
    public AudioClip stunSFX;
    public AudioClip deathSFX;
}

/// <summary>Hands a trigger touch to the enemy, as the physics engine's trigger does each frame.</summary>
public sealed class EnemyAICollisionDetect : MonoBehaviour
{
    public EnemyAI mainScript;

    /// <summary>
    /// Every collider is passed on here, unlike the game, which passes only colliders tagged Player
    /// to OnCollideWithPlayer.
    /// </summary>
    public void OnTriggerStay(Collider other) => mainScript.OnCollideWithPlayer(other);
}

public sealed class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
    public string subText;
    public int nodeType;
    public int minRange;
    public int maxRange;
    public bool requiresLineOfSight;
    public int creatureScanID;
}

public sealed class TerminalNode : ScriptableObject
{
    public string displayText;
    public string creatureName;
    public bool clearPreviousText;
    public int maxCharactersToType;
}

public sealed class TerminalKeyword : ScriptableObject
{
    public string word;
}

public sealed class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }

    public PlayerControllerB[] allPlayerScripts = Array.Empty<PlayerControllerB>();
    public bool allPlayersDead;

    private void Awake() => Instance = this;
}

public enum CauseOfDeath { Unknown, Bludgeoning }

public sealed class WalkieTalkie : MonoBehaviour
{
    /// <summary>The stand-in has no walkie-talkies, so nothing is relayed.</summary>
    public static void TransmitOneShotAudio(AudioSource audioSource, AudioClip clip, float vol = 1f) { }
}

namespace GameNetcodeStuff
{
    public sealed class PlayerControllerB : NetworkBehaviour
    {
        public bool isPlayerControlled;
        public bool isPlayerDead;
        public int health = 100;
        public Camera gameplayCamera;
        public CauseOfDeath causeOfDeath;
        public Vector3 lastDamageForce;
        public float fearLevel;

        public void DamagePlayer(int damageNumber, bool hasDamageSFX = true, bool callRPC = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, int deathAnimation = 0, bool fallDamage = false, Vector3 force = default)
        {
            if (isPlayerDead)
            {
                return;
            }

            // The stub only lowers health and sets the death fields; the game also runs its own
            // routine to kill the player.
            health = Math.Max(0, health - damageNumber);
            lastDamageForce = force;
            if (health == 0)
            {
                isPlayerDead = true;
                this.causeOfDeath = causeOfDeath;
            }
        }

        public void JumpToFearLevel(float targetFearLevel, bool buildUp = true) => fearLevel = targetFearLevel;
    }
}
