using UnityEngine;

/// <summary>
/// default(CameraView) gives Position2 as Vector3.zero and Time as 0.
/// </summary>
internal struct CameraView
{
    public Vector3 Position2;
    public float Time;
}
