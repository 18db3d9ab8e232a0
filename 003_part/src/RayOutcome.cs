/// <summary>
/// Three outcomes: a miss, an obstructed hit or an unobstructed hit.
/// </summary>
internal enum RayOutcome
{
    Miss,
    ObstructedHit,
    UnobstructedHit
}
