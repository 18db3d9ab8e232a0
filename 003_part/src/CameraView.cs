using UnityEngine;

/// <summary>
/// default(CameraView) gives Position as Vector3.zero and Timestamp as 0.
/// </summary>
internal struct CameraView
{
    public Vector3 Position;
    public float Timestamp;
}
