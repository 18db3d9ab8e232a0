using UnityEngine;

/// <summary>
/// Value type, so assigning or passing it copies VisibleFraction and ScreenAreaFraction; edits to
/// a copy don't reach the original.
/// </summary>
internal struct ObjectMetrics
{
    public float VisibleFraction;
    public float ScreenAreaFraction;
}
