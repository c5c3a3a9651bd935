/*
 * Creates the enemy definition and builds its prefab entirely in code. CreateEnemyType fills an
 * EnemyType with spawn curves, config limits, stun and door multipliers and sounds, then calls
 * CreatePrefab. CreatePrefab checks the two required layers, creates a network prefab and gives it
 * a NavMeshAgent, the procedural model and the AI component, then adds two spatial audio sources,
 * a trigger hit capsule and a scan node. The type and the prefab reference each other: the
 * prefab's AI holds the type, and the type holds the prefab.
 */
using TungTungTungSahur.Audio;
using UnityEngine;
using UnityEngine.AI;

namespace TungTungTungSahur.Enemy;

// Assembles the complete Tung Tung Tung Sahur enemy: NavMeshAgent, audio, model, AI, trigger
// collider and scan node.
internal static class TungSahurPrefabFactory
{
    public const string EnemyName = "Tung Tung Tung Sahur";
    private const string PrefabName = "TungTungTungSahur";

    // Capsule 0.45 / height 2.2 with agent radius 0.45.
    private const float CollisionHeight = 2.2f;

    public static EnemyType CreateEnemyType(TungSahurConfig settings, TungSahurSounds sounds)
    {
        var enemyType = ScriptableObject.CreateInstance<EnemyType>();
        enemyType.name = PrefabName;
        enemyType.hideFlags = HideFlags.DontUnloadUnusedAsset;
        enemyType.enemyName = EnemyName;
        // Starts at 0.4 at time 0, rises to 1 at 0.5 and stays at 1 through 1.
        enemyType.probabilityCurve = new AnimationCurve(
            new Keyframe(0f, 0.4f),
            new Keyframe(0.5f, 1f),
            new Keyframe(1f, 1f));
        // A flat curve of 1 over 0 to 1, kept even though the falloff flag below is off.
        enemyType.numberSpawnedFalloff = AnimationCurve.Constant(0f, 1f, 1f);
        enemyType.useNumberSpawnedFalloff = false;

        // Copied from the config entries when the type is created.
        enemyType.MaxCount = settings.MaxCount.Value;
        enemyType.PowerLevel = settings.PowerLevel.Value;
        enemyType.isOutsideEnemy = false;
        enemyType.isDaytimeEnemy = false;

        enemyType.canDie = true;
        enemyType.canBeStunned = true;
        enemyType.canBeDestroyed = true;
        enemyType.destroyOnDeath = false;
        enemyType.stunTimeMultiplier = 1.5f;
        enemyType.doorSpeedMultiplier = 1.5f;

        enemyType.hitBodySFX = sounds.Bonk;
        enemyType.hitEnemyVoiceSFX = sounds.Knock;
        enemyType.stunSFX = sounds.Knock;
        enemyType.deathSFX = sounds.Death;

        // Built last; CreatePrefab stores this same EnemyType on the AI component.
        enemyType.enemyPrefab = CreatePrefab(enemyType, sounds);

        return enemyType;
    }

    private static GameObject CreatePrefab(EnemyType enemyType, TungSahurSounds sounds)
    {
        // Both layers are resolved before anything is created, so a missing layer throws without
        // leaving a half-built prefab.
        var enemiesLayer = RequireLayer("Enemies");
        var scanNodeLayer = RequireLayer("ScanNode");

        var prefab = LethalLib.Modules.NetworkPrefabs.CreateNetworkPrefab(PrefabName);
        prefab.layer = enemiesLayer;

        var navMeshAgent = prefab.AddComponent<NavMeshAgent>();
        navMeshAgent.radius = 0.45f;
        navMeshAgent.height = CollisionHeight;
        navMeshAgent.speed = 3.5f;
        // Acceleration 20 reaches the 3.5 top speed in 3.5 / 20 = 0.175 s, and 400°/s turns the
        // agent around in 0.45 s.
        navMeshAgent.acceleration = 20f;
        navMeshAgent.angularSpeed = 400f;
        navMeshAgent.stoppingDistance = 0f;
        // With stoppingDistance 0 and no auto-braking, the agent keeps full speed up to its
        // destination rather than slowing on approach.
        navMeshAgent.autoBraking = false;
        navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;

        var modelBuilder = new TungSahurModelBuilder(modelLayer: enemiesLayer);
        // The model parts go on the Enemies layer; the eye pivot comes back from Build for the AI
        // and the voice source.
        modelBuilder.Build(prefab, out var eye);

        var enemyAI = prefab.AddComponent<TungSahurAI>();
        enemyAI.enemyType = enemyType;
        enemyAI.eye = eye;

        // Two spatialized sources: the entity moves but its 3D voice comes from the head.
        enemyAI.creatureSFX = CreateSpatialAudioSource(owner: prefab, maxDistance: 40f);
        // The voice carries to 55 units, further than the 40 of body sounds.
        enemyAI.creatureVoice = CreateSpatialAudioSource(owner: eye.gameObject, maxDistance: 55f);

        enemyAI.dieSFX = sounds.Death;
        enemyAI.enemyHP = 4;
        enemyAI.AIIntervalTime = 0.2f;
        enemyAI.updatePositionThreshold = 0.3f;
        enemyAI.syncMovementSpeed = 0.22f;
        enemyAI.exitVentAnimationTime = 1f;
        enemyAI.currentSearch = new AISearchRoutine();

        // The array order fixes each state's index: 0 Roaming, 1 Calling, 2 Chasing.
        enemyAI.enemyBehaviourStates =
        [
            new EnemyBehaviourState { name = "Roaming" },
            new EnemyBehaviourState { name = "Calling" },
            new EnemyBehaviourState { name = "Chasing" }
        ];
        enemyAI.currentBehaviourState = enemyAI.enemyBehaviourStates[0];

        CreateCollisionDetector(prefab, enemyAI, enemiesLayer);
        CreateScanNode(prefab, scanNodeLayer);

        return prefab;
    }

    private static AudioSource CreateSpatialAudioSource(GameObject owner, float maxDistance)
    {
        var audioSource = owner.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 1f; // Fully 3D.
        // No Doppler pitch shift as the enemy moves.
        audioSource.dopplerLevel = 0f;
        audioSource.rolloffMode = AudioRolloffMode.Linear;
        // Linear rolloff keeps full volume within 2 units and fades to silence at maxDistance.
        audioSource.minDistance = 2f;
        audioSource.maxDistance = maxDistance;
        return audioSource;
    }

    // The hit collider goes on a child object on the "Enemies" layer with tag "Enemy" that is
    // wired with a kinematic Rigidbody and an EnemyAICollisionDetect pointing at the AI.
    private static void CreateCollisionDetector(GameObject enemyRoot, EnemyAI enemyAI, int enemiesLayer)
    {
        var detectorObject = new GameObject("Collision") { layer = enemiesLayer, tag = "Enemy" };
        detectorObject.transform.SetParent(enemyRoot.transform, false);

        var capsule = detectorObject.AddComponent<CapsuleCollider>();
        capsule.isTrigger = true;
        // Centred at half the 2.2 height, so the capsule spans from the ground to the top of the
        // model.
        capsule.center = new Vector3(0f, 1.1f, 0f);
        capsule.height = CollisionHeight;
        capsule.radius = 0.45f;

        // Unity reports trigger contacts only when a Rigidbody is involved; being kinematic with
        // no gravity, it never moves the collider on its own.
        var rigidbody = detectorObject.AddComponent<Rigidbody>();
        rigidbody.isKinematic = true;
        rigidbody.useGravity = false;

        var detector = detectorObject.AddComponent<EnemyAICollisionDetect>();
        detector.mainScript = enemyAI;
    }

    // A child object on the "ScanNode" layer with a trigger box collider and the
    // ScanNodeProperties shown to players when they scan the enemy.
    private static void CreateScanNode(GameObject enemyRoot, int scanNodeLayer)
    {
        var scanNodeObject = new GameObject("ScanNode") { layer = scanNodeLayer };
        scanNodeObject.transform.SetParent(enemyRoot.transform, false);
        // At 1.4 the 1-unit trigger box sits in the middle of the log, which spans 0.55 to 2.15.
        scanNodeObject.transform.localPosition = new Vector3(0f, 1.4f, 0f);

        var boxCollider = scanNodeObject.AddComponent<BoxCollider>();
        boxCollider.isTrigger = true;
        boxCollider.size = Vector3.one;

        var scanNode = scanNodeObject.AddComponent<ScanNodeProperties>();
        scanNode.headerText = EnemyName;
        scanNode.subText = "Do not ignore the call.";
        scanNode.nodeType = 1; // Enemy.
        scanNode.minRange = 1;
        // Scannable only from 1 to 13 units away and with a clear line of sight.
        scanNode.maxRange = 13;
        scanNode.requiresLineOfSight = true;
        scanNode.creatureScanID = -1;
    }

    private static int RequireLayer(string layerName)
    {
        // NameToLayer returns −1 for an unknown name.
        var layerIndex = LayerMask.NameToLayer(layerName);
        if (layerIndex < 0)
        {
            throw new System.InvalidOperationException(
                $"Layer '{layerName}' does not exist; the game version is not supported.");
        }

        return layerIndex;
    }
}
