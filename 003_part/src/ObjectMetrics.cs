using UnityEngine;

/// <summary>
/// Value type, so assigning or passing it copies X and Y; edits to a copy don't reach the original.
/// </summary>
internal struct ObjectMetrics
{
    public float X;
    public float Y;
}
