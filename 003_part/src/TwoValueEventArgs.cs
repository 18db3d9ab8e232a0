/*
 * Event data carrying two CameraView values, both publicly settable after construction.
 */
using System;

internal class TwoValueEventArgs : EventArgs {
	public CameraView FirstValue { get; set; }
	public CameraView SecondValue { get; set; }
}
