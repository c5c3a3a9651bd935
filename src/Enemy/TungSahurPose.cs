namespace TungTungTungSahur.Enemy;

/// <summary>
/// The body pose the rig animates: one per behaviour state, plus the stun and death poses that
/// override them.
/// </summary>
internal enum TungSahurPose
{
    Wandering,
    Calling,
    Chasing,
    Stunned,
    Dead
}
