using System.Linq;
using GameNetcodeStuff;
using TungTungTungSahur.Audio;
using UnityEngine;
using UnityEngine.Audio;

namespace TungTungTungSahur.Enemy;

/// <summary>
/// The Tung Tung Tung Sahur's behaviour: roam, call out a few knocks when a
/// player is spotted, then chase and strike them with a club.
/// </summary>
/// <remarks>
/// Gameplay decisions (target selection, state changes, movement) are made only
/// on the owner. The current behaviour state is synced by vanilla EnemyAI, and
/// every client's visuals and sounds react to changes of
/// currentBehaviourStateIndex in Update.
/// </remarks>
public sealed class TungSahurAI : EnemyAI
{
    /// <summary>
    /// Cast to and from the synced currentBehaviourStateIndex, so the member order is part of what
    /// all clients agree on.
    /// </summary>
    private enum BehaviourState
    {
        Roaming,
        Calling,
        Chasing
    }

    /// <summary>
    /// Spotting needs the narrower cone; once a player is targeted, the wider chase cone keeps them
    /// in sight.
    /// </summary>
    private const float SpotViewAngle = 55f;
    private const float ChaseViewAngle = 80f;
    private const int ProximityAwarenessRange = 4;

    /// <summary>A player this close while it is knocking is chased right away.</summary>
    private const float TooCloseDuringCallingDistance = 2.5f;

    /// <summary>Grace period after losing a target before it can call out again, to stop flip-flopping.</summary>
    private const float SecondsBeforeCallingAgain = 4f;

    /// <summary>How quickly the next swing can land once one has connected.</summary>
    private const float SecondsBetweenBonks = 1.2f;

    /// <summary>Plays the swing animation as soon as a player is within this distance.</summary>
    private const float SwingTriggerDistance = 1.9f;

    private const float ChaseAcceleration = 4f;
    private const float CallingTurnSpeedDegrees = 360f;
    private const float FootstepVolume = 0.45f;
    private const float KnockVolume = 1f;

    /// <summary>Multiplier for the push a bat hit gives the player.</summary>
    private const float BonkLaunchSpeed = 12f;

    /// <summary>
    /// Shared by all instances and set once from Plugin.Awake; the Sounds getter throws until then.
    /// </summary>
    private static TungSahurSounds? loadedSounds;
    private static TungSahurSounds Sounds =>
        loadedSounds ?? throw new System.InvalidOperationException(
            $"{Plugin.PluginName} sounds were used before the plugin loaded them.");

    internal static void UseSounds(TungSahurSounds sounds)
    {
        loadedSounds = sounds;
    }

    private readonly AISearchRoutine roamingSearch = new AISearchRoutine();
    private TungSahurRig rig = null!;

    // Local copies of config values so Update() does not reach through the static property every frame.
    private float roamSpeed;
    private float chaseSpeed;
    private float secondsBetweenKnocks;
    private int knockCount;
    private int sightRange;
    private float secondsToLoseTarget;
    private int hitDamage;

    private int knocksPlayedThisCall;
    private float secondsUntilNextKnock;
    /// <summary>
    /// -1 matches no state, so the first Update always treats the current state as new, and an
    /// instance first seen mid-call starts its knocks from zero.
    /// </summary>
    private int lastLocallyObservedState = -1;
    private Vector3 previousFramePosition;
    private float smoothedHorizontalSpeed;

    // Owner-only decision state.
    private float callingStartedTime;
    private float lastTimeTargetSeen;
    private float callingAllowedAfterTime;
    /// <summary>
    /// Starts at MaxValue so the first contact is never held back by the swing cooldown.
    /// </summary>
    private float secondsSinceLocalBonk = float.MaxValue;

    private BehaviourState CurrentState => (BehaviourState)currentBehaviourStateIndex;

    /// <summary>
    /// Leaves time after the last knock: with the defaults the knocks land at 0.35, 1.15 and 1.95 s
    /// while the call lasts 2.8 s. The owner times the call with Time.time while each client counts
    /// its own knock timer from its own state change.
    /// </summary>
    private float CallingDurationSeconds => knockCount * secondsBetweenKnocks + 0.4f;

    public override void Awake()
    {
        base.Awake();

        // Reset the hide flags of the whole tree to the runtime default.
        foreach (var transform in GetComponentsInChildren<Transform>(includeInactive: true))
        {
            transform.gameObject.hideFlags = HideFlags.None;
        }
    }

    public override void Start()
    {
        base.Start();

        rig = GetComponent<TungSahurRig>()
              ?? throw new System.InvalidOperationException(
                  $"{nameof(TungSahurAI)} requires a {nameof(TungSahurRig)} on the same GameObject.");

        // Config is copied once here, so edits made mid-game only reach enemies spawned
        // afterwards.
        ApplyConfig(Plugin.Settings);
        ApplyGameAudioMixer();
        previousFramePosition = transform.position;

        agent.speed = roamSpeed;

        // Only the owner picks the first state and starts the wander search; other clients follow
        // the synced state.
        if (IsOwner)
        {
            BeginRoaming();
        }
    }

    private void ApplyConfig(TungSahurConfig settings)
    {
        enemyHP = settings.Health.Value;
        roamSpeed = settings.RoamSpeed.Value;
        chaseSpeed = settings.ChaseSpeed.Value;
        secondsBetweenKnocks = settings.SecondsBetweenKnocks.Value;
        knockCount = settings.KnockCount.Value;
        sightRange = settings.SightRange.Value;
        secondsToLoseTarget = settings.SecondsToLoseTarget.Value;
        hitDamage = settings.HitDamage.Value;
    }

    private void ApplyGameAudioMixer()
    {
        AudioMixerGroup? mixer = VanillaAudioMixerLookup.FindEnemySfxMixerGroup();
        if (mixer == null)
        {
            // Without a group the audio sources keep the routing the prefab was built with.
            return;
        }

        creatureSFX.outputAudioMixerGroup = mixer;
        creatureVoice.outputAudioMixerGroup = mixer;
    }

    public override void Update()
    {
        base.Update();

        // Taken from transform movement, which every client sees, because only the owner steers
        // the agent here. It runs before the death check so the stored position never goes stale.
        float currentSpeed = MeasureHorizontalSpeed();

        // A dead body still ticks the rig so the death pose plays; none of the behaviour below
        // runs.
        if (isEnemyDead)
        {
            rig.Tick(0f, TungSahurPose.Dead, Time.deltaTime);
            return;
        }

        ReactToStateChangesLocally();
        UpdateLocalKnocking();
        UpdateLocalSwing();
        PlayFootstepIfDue();

        secondsSinceLocalBonk += Time.deltaTime;
        rig.Tick(currentSpeed, ChoosePose(), Time.deltaTime);

        if (IsOwner)
        {
            UpdateOwnerMovement();
        }
    }

    private float MeasureHorizontalSpeed()
    {
        Vector3 delta = transform.position - previousFramePosition;
        previousFramePosition = transform.position;
        delta.y = 0f;

        // A zero-length frame, as while paused, gives speed 0 instead of dividing by zero. The
        // smoothing below has a 0.1 s time constant at any frame rate: at 60 fps each frame moves
        // 1 − e^(−10/60) ≈ 15% of the way.
        float instantaneousSpeed = Time.deltaTime > 0f ? delta.magnitude / Time.deltaTime : 0f;

        // Low-pass filter to smooth out frame-to-frame jitter.
        smoothedHorizontalSpeed = Mathf.Lerp(
            smoothedHorizontalSpeed, instantaneousSpeed, 1f - Mathf.Exp(-10f * Time.deltaTime));

        return smoothedHorizontalSpeed;
    }

    private TungSahurPose ChoosePose()
    {
        // Stun overrides the pose of every behaviour state.
        if (stunNormalizedTimer > 0f)
        {
            return TungSahurPose.Stunned;
        }

        return CurrentState switch
        {
            BehaviourState.Calling => TungSahurPose.Calling,
            BehaviourState.Chasing => TungSahurPose.Chasing,
            _ => TungSahurPose.Wandering
        };
    }

    /// <summary>
    /// Every client reacts to the synced state index: the owner does it here, and
    /// remote clients get the same behaviour because this script exists on them too.
    /// </summary>
    private void ReactToStateChangesLocally()
    {
        // Runs once per transition, so the voice cue and knock reset fire once rather than every
        // frame.
        if (currentBehaviourStateIndex == lastLocallyObservedState)
        {
            return;
        }

        lastLocallyObservedState = currentBehaviourStateIndex;

        switch (CurrentState)
        {
            case BehaviourState.Calling:
                knocksPlayedThisCall = 0;
                // Short breath before the first knock so the wind-up reads as a signal, not a glitch.
                secondsUntilNextKnock = 0.35f;
                if (Sounds.CallVoice != null)
                {
                    PlayVoice(Sounds.CallVoice);
                }
                break;
            case BehaviourState.Chasing:
                PlayVoice(Sounds.ChaseCall);
                break;
        }
    }

    private void UpdateLocalKnocking()
    {
        // Stops after knockCount knocks; a stun pauses the countdown instead of restarting it.
        if (CurrentState != BehaviourState.Calling || knocksPlayedThisCall >= knockCount || stunNormalizedTimer > 0f)
        {
            return;
        }

        secondsUntilNextKnock -= Time.deltaTime;
        if (secondsUntilNextKnock > 0f)
        {
            return;
        }

        secondsUntilNextKnock = secondsBetweenKnocks;
        knocksPlayedThisCall++;

        rig.PlayKnock();
        PlaySfx(Sounds.Knock, KnockVolume);
    }

    private void UpdateLocalSwing()
    {
        // The real hit comes from OnCollideWithPlayer; this only plays the swing animation.
        if (CurrentState != BehaviourState.Chasing || rig.IsSwinging || stunNormalizedTimer > 0f)
        {
            return;
        }

        // The controlled and alive checks skip empty player slots and dead players.
        foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
        {
            if (player.isPlayerControlled && !player.isPlayerDead &&
                Vector3.Distance(player.transform.position, transform.position) < SwingTriggerDistance)
            {
                rig.PlaySwing();
                return;
            }
        }
    }

    private void PlayFootstepIfDue()
    {
        // Runs on every client; the rig decides when a step lands.
        if (rig.TryConsumeFootstep())
        {
            creatureSFX.PlayOneShot(Sounds.Footstep, FootstepVolume);
        }
    }

    private void UpdateOwnerMovement()
    {
        // DoAIInterval makes no decisions while stunned, so this is where a stun by a player
        // starts a chase.
        if (stunNormalizedTimer > 0f)
        {
            agent.speed = 0f;
            if (stunnedByPlayer != null && CurrentState != BehaviourState.Chasing &&
                PlayerIsTargetable(stunnedByPlayer, false, false, true))
            {
                BeginChasing(stunnedByPlayer);
            }
            return;
        }

        switch (CurrentState)
        {
            case BehaviourState.Roaming:
                agent.speed = roamSpeed;
                break;
            case BehaviourState.Calling:
                agent.speed = 0f;
                TurnTowardsTarget();
                break;
            case BehaviourState.Chasing:
                // Max with roamSpeed lifts a chase that starts from a standstill, such as after
                // calling, straight to roam speed; from there it gains 4 units per second.
                agent.speed = Mathf.MoveTowards(
                    Mathf.Max(agent.speed, roamSpeed), chaseSpeed, ChaseAcceleration * Time.deltaTime);
                break;
        }
    }

    private void TurnTowardsTarget()
    {
        if (targetPlayer == null)
        {
            return;
        }

        Vector3 towardsTarget = targetPlayer.transform.position - transform.position;
        towardsTarget.y = 0f;
        // LookRotation needs a non-zero direction, which a target standing on the same spot would
        // not give.
        if (towardsTarget.sqrMagnitude < 0.001f)
        {
            return;
        }

        // At 360 degrees per second a half turn takes 0.5 s.
        transform.rotation = Quaternion.RotateTowards(
            transform.rotation,
            Quaternion.LookRotation(towardsTarget),
            CallingTurnSpeedDegrees * Time.deltaTime);
    }

    public override void DoAIInterval()
    {
        base.DoAIInterval();

        if (isEnemyDead || StartOfRound.Instance.allPlayersDead || stunNormalizedTimer > 0f)
        {
            return;
        }

        switch (CurrentState)
        {
            case BehaviourState.Roaming:
                DoRoamingInterval();
                break;
            case BehaviourState.Calling:
                DoCallingInterval();
                break;
            case BehaviourState.Chasing:
                DoChasingInterval();
                break;
        }
    }

    private void DoRoamingInterval()
    {
        if (!roamingSearch.inProgress)
        {
            // Restart the wander search from the current position whenever it has finished.
            StartSearch(transform.position, roamingSearch);
        }

        // Blocks calling for 4 s after every return to roaming, including the one at spawn.
        if (Time.time < callingAllowedAfterTime)
        {
            return;
        }

        PlayerControllerB? spotted = FindClosestVisiblePlayer(SpotViewAngle);
        if (spotted != null)
        {
            BeginCalling(spotted);
        }
    }

    private void DoCallingInterval()
    {
        if (targetPlayer == null || !PlayerIsTargetable(targetPlayer, false, false, true))
        {
            BeginRoaming();
            return;
        }

        // A player who walks right up to it during the call is chased at once.
        if (Vector3.Distance(targetPlayer.transform.position, transform.position) < TooCloseDuringCallingDistance)
        {
            BeginChasing(targetPlayer);
            return;
        }

        // Until the call ends only closeness matters; sight is checked once at the end, so a
        // player may step out of view and come back mid-call.
        if (Time.time - callingStartedTime < CallingDurationSeconds)
        {
            return;
        }

        // The wider chase cone decides here, so the player need not still be inside the spotting
        // cone.
        if (CanSeePlayer(targetPlayer, ChaseViewAngle))
        {
            BeginChasing(targetPlayer);
        }
        else
        {
            BeginRoaming();
        }
    }

    private void DoChasingInterval()
    {
        if (targetPlayer == null || !PlayerIsTargetable(targetPlayer, false, false, true))
        {
            BeginRoaming();
            return;
        }

        // Any sighting refreshes the timer; the chase ends only after secondsToLoseTarget without
        // one, 6 s by default.
        if (CanSeePlayer(targetPlayer, ChaseViewAngle))
        {
            lastTimeTargetSeen = Time.time;
        }
        else if (Time.time - lastTimeTargetSeen > secondsToLoseTarget)
        {
            BeginRoaming();
            return;
        }

        SetMovingTowardsTargetPlayer(targetPlayer);
    }

    private void BeginRoaming()
    {
        targetPlayer = null;
        movingTowardsTargetPlayer = false;
        moveTowardsDestination = true;
        callingAllowedAfterTime = Time.time + SecondsBeforeCallingAgain;

        agent.speed = roamSpeed;
        StartSearch(transform.position, roamingSearch);
        SwitchToBehaviourState((int)BehaviourState.Roaming);
    }

    private void BeginCalling(PlayerControllerB player)
    {
        targetPlayer = player;
        StopSearch(roamingSearch);
        movingTowardsTargetPlayer = false;
        moveTowardsDestination = false;
        // Unity's ResetPath is only valid on an agent placed on a NavMesh.
        if (agent.isOnNavMesh)
        {
            agent.ResetPath();
        }

        callingStartedTime = Time.time;

        // Every client starts its own knocking when it sees this state change.
        SwitchToBehaviourState((int)BehaviourState.Calling);
    }

    private void BeginChasing(PlayerControllerB player)
    {
        StopSearch(roamingSearch);
        moveTowardsDestination = true;
        // The sight timer restarts here, so a chase begun from a hit or a stun out of view still
        // gets the full time before giving up.
        lastTimeTargetSeen = Time.time;

        // The voice cue comes from the state change on every client, so it is not called here: one audible call, not two on top of each other.
        SetMovingTowardsTargetPlayer(player);
        SwitchToBehaviourState((int)BehaviourState.Chasing);
    }

    /// <summary>
    /// Returns null when nobody is visible; at equal distance the player listed first wins.
    /// </summary>
    private PlayerControllerB? FindClosestVisiblePlayer(float viewAngle)
    {
        PlayerControllerB? closestFound = null;
        float closestDistance = float.MaxValue;

        foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
        {
            if (!CanSeePlayer(player, viewAngle))
            {
                continue;
            }

            float distance = Vector3.Distance(player.transform.position, transform.position);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestFound = player;
            }
        }

        return closestFound;
    }

    private bool CanSeePlayer(PlayerControllerB player, float viewAngle)
    {
        if (!PlayerIsTargetable(player, false, false, true))
        {
            return false;
        }

        // Checked against the player's camera, at eye height, not their feet.
        return CheckLineOfSightForPosition(
            player.gameplayCamera.transform.position,
            viewAngle,
            sightRange,
            ProximityAwarenessRange);
    }

    /// <summary>
    /// Checks the standard player collision rules and, while chasing, swings at
    /// the touching player, damaging them and pushing them away.
    /// </summary>
    public override void OnCollideWithPlayer(Collider other)
    {
        base.OnCollideWithPlayer(other);

        // The cooldown is counted separately on each client, from its own frames.
        if (CurrentState != BehaviourState.Chasing || secondsSinceLocalBonk < SecondsBetweenBonks)
        {
            return;
        }

        PlayerControllerB? player = MeetsStandardPlayerCollisionConditions(other, inKillAnimation: false);
        if (player == null)
        {
            return;
        }

        secondsSinceLocalBonk = 0f;
        rig.PlaySwing();
        PlaySfx(Sounds.Bonk, KnockVolume);

        // The up offset is added before scaling, so a level hit pushes about 12 × √1.16 ≈ 12.9
        // along a slightly raised direction.
        Vector3 launchDirection = (player.transform.position - transform.position).normalized + Vector3.up * 0.4f;
        player.DamagePlayer(
            hitDamage,
            hasDamageSFX: true,
            callRPC: true,
            CauseOfDeath.Bludgeoning,
            deathAnimation: 0,
            fallDamage: false,
            force: launchDirection * BonkLaunchSpeed);

        player.JumpToFearLevel(1f);
    }

    public override void HitEnemy(
        int force = 1,
        PlayerControllerB? playerWhoHit = null,
        bool playHitSFX = false,
        int hitID = -1)
    {
        base.HitEnemy(force, playerWhoHit, playHitSFX, hitID);
        if (isEnemyDead)
        {
            return;
        }

        // Each hit takes its force off the configured health.
        enemyHP -= force;

        rig.PlayFlinch();

        if (!IsOwner)
        {
            return;
        }

        // Only the owner decides the kill, from its own health count; other clients just lower
        // theirs and flinch.
        if (enemyHP <= 0)
        {
            KillEnemyOnOwnerClient();
            return;
        }

        // Being hit turns it on the hitter, even in the middle of chasing another player.
        if (playerWhoHit != null && PlayerIsTargetable(playerWhoHit, false, false, true))
        {
            BeginChasing(playerWhoHit);
        }
    }

    /// <summary>
    /// Unless the body is destroyed, stops the roaming search and drops the target.
    /// </summary>
    public override void KillEnemy(bool destroy = false)
    {
        base.KillEnemy(destroy);

        if (destroy)
        {
            return;
        }

        StopSearch(roamingSearch);
        targetPlayer = null;
        movingTowardsTargetPlayer = false;
    }

    private void PlaySfx(AudioClip clip, float volume)
    {
        creatureSFX.PlayOneShot(clip, volume);
        WalkieTalkie.TransmitOneShotAudio(creatureSFX, clip, volume);
    }

    private void PlayVoice(AudioClip clip)
    {
        creatureVoice.PlayOneShot(clip);
        WalkieTalkie.TransmitOneShotAudio(creatureVoice, clip, creatureVoice.volume);
    }
}
