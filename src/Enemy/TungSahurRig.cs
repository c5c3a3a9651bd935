/*
 * Animates the procedural model on each Tick by rotating and moving the pivots that the model
 * builder assigned to its public fields. Tick advances three one-shot timers started by PlayKnock,
 * PlaySwing and PlayFlinch. It then either plays the death topple or runs the walk cycle, which
 * drives the legs, body sway and bounce and the free arm, before posing the bat arm. Arm and lean
 * angles ease toward per-pose targets, while running knock and swing timers replace the bat angle
 * outright. Footsteps found in the walk cycle are latched until TryConsumeFootstep reads them.
 */
using UnityEngine;

namespace TungTungTungSahur.Enemy;

// The full body shown to players, animated procedurally from the AI's pose and movement speed.
// A knock slams the bat down from the raised position and then lifts it back up.
public sealed class TungSahurRig : MonoBehaviour
{
    private const float KnockSlamSeconds = 0.07f;
    private const float KnockRecoverSeconds = 0.43f;
    private const float SwingStrikeSeconds = 0.12f;
    private const float SwingRecoverSeconds = 0.25f;
    private const float FlinchSeconds = 0.3f;
    /// <summary>
    /// The knock starts and ends at this angle, which is also the Calling rest angle.
    /// </summary>
    private const float RaisedBatAngle = -160f;
    /// <summary>
    /// Bat pitch at the bottom of the knock, the default rest angle, and the body's flinch tilt at
    /// its start.
    /// </summary>
    private const float KnockImpactAngle = -15f;
    /// <summary>
    /// One cycle is 2π / 2.6 ≈ 2.42 m with two sine zero crossings, so a footstep comes about every
    /// 1.21 m.
    /// </summary>
    private const float WalkCycleRadiansPerMeter = 2.6f;
    private const float PoseBlendSharpness = 12f; // Exponential smoothing rate, per second
    private const float ChaseLeanDegrees = 12f;

    public Transform? modelRoot;
    public Transform? leftLegPivot;
    public Transform? rightLegPivot;
    public Transform? leftArmPivot;
    public Transform? batArmPivot;
    public float armSideSpreadDegrees = 12f; // Keep the wide gait from clipping into the torso.

    private float walkCyclePhase;
    /// <summary>
    /// Starting at float.MaxValue means nothing plays until triggered; adding a frame's delta
    /// rounds back to MaxValue, so the timers stay expired.
    /// </summary>
    private float secondsSinceKnockStarted = float.MaxValue;
    private float secondsSinceSwingStarted = float.MaxValue;
    private float secondsSinceFlinchStarted = float.MaxValue;
    private bool footstepPending;
    private float deathProgress;
    private float blendedBatArmAngle;
    private float blendedLeftArmAngle;
    private float blendedLeanAngle;

    /// <summary>
    /// Each Play method resets its timer, so calling it mid-animation restarts that animation from
    /// the beginning.
    /// </summary>
    public void PlayKnock() => secondsSinceKnockStarted = 0f;

    public void PlaySwing() => secondsSinceSwingStarted = 0f;

    public void PlayFlinch() => secondsSinceFlinchStarted = 0f;

    /// <summary>
    /// True for 0.37 s after PlaySwing: the strike plus the recovery.
    /// </summary>
    public bool IsSwinging => secondsSinceSwingStarted < SwingStrikeSeconds + SwingRecoverSeconds;

    // Returns whether a footstep happened since the last call and clears it.
    public bool TryConsumeFootstep()
    {
        // A latch: several steps between calls are reported as one.
        var pending = footstepPending;
        footstepPending = false;
        return pending;
    }

    internal void Tick(float horizontalSpeed, TungSahurPose pose, float deltaTime)
    {
        // Timers advance first, so an animation triggered before this Tick is sampled at elapsed
        // time deltaTime.
        secondsSinceKnockStarted += deltaTime;
        secondsSinceSwingStarted += deltaTime;
        secondsSinceFlinchStarted += deltaTime;

        // Poses switch abruptly on AI state changes: smooth the arm and lean angles so a
        // knock does not visibly snap the model's limbs between unrelated targets.
        var blendFactor = 1f - Mathf.Exp(-PoseBlendSharpness * deltaTime);

        // Dead skips the walk cycle, knocks and swings; the timers still advance and no new
        // footsteps are flagged.
        if (pose == TungSahurPose.Dead)
        {
            AnimateDeath(deltaTime, blendFactor);
            return;
        }

        var strideStrength = AdvanceWalkCycle(horizontalSpeed, deltaTime);
        AnimateLegs(strideStrength);
        AnimateBody(pose, strideStrength, blendFactor);
        AnimateLeftArm(pose, strideStrength, blendFactor);
        AnimateBatArm(pose, blendFactor);
    }

    // Returns a 0-1.3 stride strength so idling enemies stand still. Detects stride flips and
    // flags a footstep.
    private float AdvanceWalkCycle(float horizontalSpeed, float deltaTime)
    {
        // A footstep is a sign change of the sine between frames, once per half cycle.
        var previousPhase = Mathf.Sin(walkCyclePhase);
        walkCyclePhase += horizontalSpeed * WalkCycleRadiansPerMeter * deltaTime;
        var currentPhase = Mathf.Sin(walkCyclePhase);

        if (horizontalSpeed > 0.4f && Mathf.Sign(previousPhase) != Mathf.Sign(currentPhase))
        {
            footstepPending = true;
        }

        // Normalised to the agent's 3.5 speed: 3.5 gives 1, 1.75 gives 0.5, and 4.55 or more caps
        // at 1.3.
        return Mathf.Clamp(horizontalSpeed / 3.5f, 0f, 1.3f);
    }

    // The two thighs swing in opposite directions.
    private void AnimateLegs(float strideStrength)
    {
        // 35° of thigh swing at full stride, up to 45.5° at the 1.3 cap.
        var legSwing = Mathf.Sin(walkCyclePhase) * 35f * strideStrength;
        leftLegPivot!.localRotation = Quaternion.Euler(legSwing, 0f, 0f);
        rightLegPivot!.localRotation = Quaternion.Euler(-legSwing, 0f, 0f);
    }

    private void AnimateBody(TungSahurPose pose, float strideStrength, float blendFactor)
    {
        var targetLeanAngle = pose == TungSahurPose.Chasing ? ChaseLeanDegrees : 0f;
        blendedLeanAngle = Mathf.Lerp(blendedLeanAngle, targetLeanAngle, blendFactor);

        // The flinch starts at −15° and shrinks linearly to 0 over 0.3 s; at 0.15 s it is −7.5°.
        var knockedBackDegrees = secondsSinceFlinchStarted < FlinchSeconds
            ? KnockImpactAngle * (1f - secondsSinceFlinchStarted / FlinchSeconds)
            : 0f;

        // Sway in the direction of the step.
        var shiftDegrees = Mathf.Sin(walkCyclePhase) * 3f * strideStrength;
        if (pose == TungSahurPose.Stunned)
        {
            // A fast ±4° shake driven by game time, independent of movement.
            shiftDegrees += Mathf.Sin(Time.time * 40f) * 4f;
        }

        // The whole log bobs up on every step.
        var bodyBounceY = Mathf.Abs(Mathf.Sin(walkCyclePhase)) * 0.06f * strideStrength;

        modelRoot!.localPosition = new Vector3(0f, bodyBounceY, 0f);
        modelRoot.localRotation = Quaternion.Euler(blendedLeanAngle + knockedBackDegrees, 0f, shiftDegrees);
    }

    // The free arm counter-swings the legs while walking and takes a fixed angle in other poses.
    private void AnimateLeftArm(TungSahurPose pose, float strideStrength, float blendFactor)
    {
        // Chasing swings ±45° around −20° at any speed; the default pose swings against the left
        // leg's angle, scaled by stride.
        var leftArmAngle = pose switch
        {
            TungSahurPose.Calling => -75f,
            TungSahurPose.Chasing => Mathf.Sin(walkCyclePhase) * 45f - 20f,
            TungSahurPose.Stunned => -20f,
            _ => -Mathf.Sin(walkCyclePhase) * 25f * strideStrength
        };

        blendedLeftArmAngle = Mathf.Lerp(blendedLeftArmAngle, leftArmAngle, blendFactor);

        leftArmPivot!.localRotation = Quaternion.Euler(
            blendedLeftArmAngle, 0f, -armSideSpreadDegrees);
    }

    private void AnimateBatArm(TungSahurPose pose, float blendFactor)
    {
        var restingBatAngle = pose switch
        {
            TungSahurPose.Calling => RaisedBatAngle,
            TungSahurPose.Chasing => -140f + Mathf.Sin(Time.time * 10f) * 10f, // Loose bat tap.
            TungSahurPose.Stunned => -40f,
            _ => KnockImpactAngle
        };

        // The blended angle keeps easing while a knock or swing overrides it, so the arm resumes
        // from an up-to-date rest pose.
        blendedBatArmAngle = Mathf.Lerp(blendedBatArmAngle, restingBatAngle, blendFactor);

        var batAngle = blendedBatArmAngle;
        // The swing is checked after the knock and wins when both are running.
        if (TryGetKnockAngle(out var knockAngle))
        {
            batAngle = knockAngle;
        }

        if (TryGetSwingAngle(restingBatAngle, out var swingAngle))
        {
            batAngle = swingAngle;
        }

        batArmPivot!.localRotation = Quaternion.Euler(batAngle, 0f, armSideSpreadDegrees);
    }

    private bool TryGetKnockAngle(out float knockAngle)
    {
        var elapsedSeconds = secondsSinceKnockStarted;
        if (elapsedSeconds < KnockSlamSeconds)
        {
            // Linear slam over 0.07 s: at 0.035 s the angle is halfway, (−160 + −15) / 2 = −87.5°.
            knockAngle = Mathf.Lerp(RaisedBatAngle, KnockImpactAngle, elapsedSeconds / KnockSlamSeconds);
            return true;
        }

        if (elapsedSeconds < KnockSlamSeconds + KnockRecoverSeconds)
        {
            // SmoothStep eases the lift back to −160° over 0.43 s, so the knock lasts 0.5 s in
            // all.
            var recoverProgress = Mathf.SmoothStep(
                0f, 1f, (elapsedSeconds - KnockSlamSeconds) / KnockRecoverSeconds);
            knockAngle = Mathf.Lerp(KnockImpactAngle, RaisedBatAngle, recoverProgress);
            return true;
        }

        knockAngle = 0f;
        return false;
    }

    private bool TryGetSwingAngle(float restingAngle, out float swingAngle)
    {
        var elapsedSeconds = secondsSinceSwingStarted;
        if (elapsedSeconds < SwingStrikeSeconds)
        {
            swingAngle = Mathf.Lerp(-170f, -20f, elapsedSeconds / SwingStrikeSeconds);
            return true;
        }

        if (elapsedSeconds < SwingStrikeSeconds + SwingRecoverSeconds)
        {
            // The recovery runs linearly toward the raw resting angle, not the blended one.
            swingAngle = Mathf.Lerp(
                -20f,
                restingAngle,
                (elapsedSeconds - SwingStrikeSeconds) / SwingRecoverSeconds);
            return true;
        }

        swingAngle = 0f;
        return false;
    }

    private void AnimateDeath(float deltaTime, float blendFactor)
    {
        // Progress fills over 0.6 s and clamps at 1, so later Dead ticks hold the fallen pose.
        deathProgress = Mathf.Min(1f, deathProgress + deltaTime / 0.6f);

        // Fast start, so the topple reads as a collapse rather than a slow bow.
        var easedProgress = 1f - (1f - deathProgress) * (1f - deathProgress);
        // Example: after 0.3 s progress is 0.5, which eases to 0.75 and gives −67.5° of pitch and
        // a 0.2625 lift.
        modelRoot!.localRotation = Quaternion.Euler(-90f * easedProgress, 0f, 0f);
        modelRoot.localPosition = new Vector3(0f, 0.35f * easedProgress, 0f);

        blendedBatArmAngle = Mathf.Lerp(blendedBatArmAngle, -10f, blendFactor);
        blendedLeftArmAngle = Mathf.Lerp(blendedLeftArmAngle, -10f, blendFactor);

        // Arms ease to −10° and splay three times the living spread, 36° with the default.
        batArmPivot!.localRotation = Quaternion.Euler(
            blendedBatArmAngle, 0f, armSideSpreadDegrees * 3f);
        leftArmPivot!.localRotation = Quaternion.Euler(
            blendedLeftArmAngle, 0f, -armSideSpreadDegrees * 3f);

        // The legs snap straight rather than easing.
        leftLegPivot!.localRotation = Quaternion.identity;
        rightLegPivot!.localRotation = Quaternion.identity;
    }
}
