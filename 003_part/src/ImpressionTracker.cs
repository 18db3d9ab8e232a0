/*
 * Tracks whether an object with a Collider or Collider2D is seen on screen and tapped, and raises
 * ImpressionDetected and Clicked. SetLabel checks for a collider, chooses the 2D or 3D ray paths
 * and may start CheckForImpression polling every 0.1 s. Polling stops when the object becomes
 * invisible, is destroyed or MarkImpressionDone is called. Update keeps a smoothed frame rate and
 * turns a press and release into a click when both rays reach this object unobstructed.
 * ComputeVisibility casts the same rays over a grid of screen points to measure how much of the
 * object is unobstructed and how much of the screen it covers.
 */
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

[DisallowMultipleComponent]
[AddComponentMenu("")]
[HideInInspector]
internal sealed class ImpressionTracker : MonoBehaviour
{
	/// <summary>
	/// Seconds between impression polls; Update also uses it as the weight for smoothing frame
	/// time.
	/// </summary>
	private const float CheckInterval = 0.1f;

	/// <summary>
	/// Pixel spacing of the visibility sampling grid on both axes.
	/// </summary>
	private const int SampleStep = 5;

	private float framesPerSecond;

	private float smoothedDeltaTime;

	/// <summary>
	/// Once MarkImpressionDone sets this, OnBecameVisible no longer restarts polling and
	/// CheckForImpression raises nothing.
	/// </summary>
	private bool impressionDone;

	/// <summary>
	/// Holds the press position and its time in milliseconds until the matching release.
	/// </summary>
	private CameraView pressView;

	private string label;

	private bool uses2DCollider;

	/// <summary>
	/// True only from an unobstructed press on this object until the next release.
	/// </summary>
	private bool pressed;

	internal event EventHandler<EventArgs> ImpressionDetected;

	internal event EventHandler<TwoValueEventArgs> Clicked;

	internal float FramesPerSecond => framesPerSecond;

	internal string Label => label;

	public void Start()
	{
		smoothedDeltaTime = 0f;
		impressionDone = false;
	}

	public void SetLabel(string label)
	{
		// Reaching the throw means neither collider exists. A Collider2D alone switches sampling
		// and tap tests to the 2D paths; a 3D Collider always takes the 3D paths.
		if (GetComponent<Collider>() == null)
		{
			if (GetComponent<Collider2D>() == null)
			{
				throw new InvalidOperationException("An object with an AutoImpression script attached should have a Collider or a Collider2D.");
			}
			uses2DCollider = true;
		}
		this.label = label;
		// Without a renderer there is no visibility callback, so polling starts at once; with one,
		// it starts now only if already visible and otherwise waits for OnBecameVisible.
		Renderer renderer = GetComponent<Renderer>();
		if (renderer == null)
		{
			InvokeRepeating("CheckForImpression", 0f, CheckInterval);
		}
		else if (renderer.isVisible)
		{
			InvokeRepeating("CheckForImpression", 0f, CheckInterval);
		}
	}

	public void Update()
	{
		// Moves a tenth of the way toward the latest frame time. From 0, a 0.02 s frame gives
		// 0.002 and a reading of 500 fps, which then settles toward 50.
		smoothedDeltaTime += (Time.deltaTime - smoothedDeltaTime) * CheckInterval;
		framesPerSecond = 1f / smoothedDeltaTime;
		if (Input.GetMouseButtonDown(0))
		{
			RayOutcome downOutcome = (uses2DCollider ? CastPointerRay(Input.mousePosition) : CastPhysicsRay(Input.mousePosition));
			if (downOutcome == RayOutcome.UnobstructedHit)
			{
				pressed = true;
				CameraView view = default(CameraView);
				view.Position = Input.mousePosition;
				// Time.time is in seconds, so this stores milliseconds.
				view.Timestamp = Time.time * 1000f;
				pressView = view;
			}
		}
		if (Input.GetMouseButtonUp(0))
		{
			RayOutcome upOutcome = (uses2DCollider ? CastPointerRay(Input.mousePosition) : CastPhysicsRay(Input.mousePosition));
			// The release must also hit this object unobstructed; every release clears the pending
			// press either way.
			if (pressed && upOutcome == RayOutcome.UnobstructedHit)
			{
				CameraView releaseView = default(CameraView);
				releaseView.Position = Input.mousePosition;
				releaseView.Timestamp = Time.time * 1000f;
				RaiseClicked(pressView, releaseView);
			}
			pressed = false;
		}
	}

	public void OnDestroy()
	{
		CancelInvoke();
	}

	public void OnBecameVisible()
	{
		if (!impressionDone)
		{
			InvokeRepeating("CheckForImpression", 0f, CheckInterval);
		}
	}

	public void OnBecameInvisible()
	{
		// Cancels every pending invoke on this component, so polling resumes only through
		// OnBecameVisible.
		CancelInvoke();
	}

	public void MarkImpressionDone()
	{
		CancelInvoke();
		impressionDone = true;
	}

	internal ObjectMetrics ComputeVisibility()
	{
		ObjectMetrics result = default(ObjectMetrics);
		Camera camera = ScreenMath.FindCamera();
		result.ScreenAreaFraction = 0f;
		result.VisibleFraction = 0f;
		if (gameObject == null)
		{
			return result;
		}
		if (gameObject.GetComponent<Collider>() == null && gameObject.GetComponent<Collider2D>() == null)
		{
			return result;
		}
		// uses2DCollider decides which collider's world bounds are projected to the screen.
		Bounds bounds = (uses2DCollider ? gameObject.GetComponent<Collider2D>().bounds : gameObject.GetComponent<Collider>().bounds);
		Vector3 screenMin = ScreenMath.GetScreenMin(gameObject, camera, bounds);
		Vector3 screenMax = ScreenMath.GetScreenMax(gameObject, camera, bounds);
		// Clamps the projected rectangle to the screen, so only its on-screen part is sampled and
		// measured.
		float minX = Math.Max(0f, screenMin.x);
		float minY = Math.Max(0f, screenMin.y);
		float maxX = Math.Min(Screen.width, screenMax.x);
		float maxY = Math.Min(Screen.height, screenMax.y);
		// For example, a clamped rectangle 23 px wide gives 4 columns; if the rectangle is under 5
		// px on either axis, no sampling happens and VisibleFraction stays 0.
		int columns = (int)((maxX - minX) / SampleStep);
		int rows = (int)((maxY - minY) / SampleStep);
		if (columns > 0 && rows > 0)
		{
			result.VisibleFraction = (uses2DCollider ? SampleVisibility2D(minX, maxX, minY, maxY, SampleStep, SampleStep) : SampleVisibility3D(minX, maxX, minY, maxY, SampleStep, SampleStep));
		}
		float area = 0f;
		float width = maxX - minX;
		// When the rectangle lies fully off screen, clamping can make width or height negative,
		// and area then stays 0.
		if (width >= 0f)
		{
			float height = maxY - minY;
			if (!(height < 0f))
			{
				area = width * height;
			}
		}
		// For example, a 200 by 100 px area on a 1000 by 1000 screen gives 0.02.
		result.ScreenAreaFraction = area / (Screen.width * Screen.height);
		return result;
	}

	public RayOutcome CastPointerRay(Vector3 screenPoint)
	{
		Ray ray = ScreenMath.FindCamera().ScreenPointToRay(screenPoint);
		RaycastHit2D rayIntersection = Physics2D.GetRayIntersection(ray);
		// Only the first 2D intersection counts as a direct hit. It is obstructed if a 3D collider
		// lies on the ray at the same distance or nearer.
		if (rayIntersection.collider != null && rayIntersection.collider == GetComponent<Collider2D>())
		{
			RaycastHit hitInfo;
			bool obstructed = Physics.Raycast(ray, out hitInfo, float.PositiveInfinity) && rayIntersection.distance >= hitInfo.distance;
			if (obstructed)
			{
				return RayOutcome.ObstructedHit;
			}
			return RayOutcome.UnobstructedHit;
		}
		// This collider is on the ray but is not the first 2D hit, so something covers it.
		RaycastHit2D[] rayIntersectionAll = Physics2D.GetRayIntersectionAll(ray);
		for (int i = 0; i < rayIntersectionAll.Length; i++)
		{
			if (rayIntersectionAll[i].collider == GetComponent<Collider2D>())
			{
				return RayOutcome.ObstructedHit;
			}
		}
		// With no 2D hit on this object, UI graphics under a parent GraphicRaycaster are tested
		// instead.
		return CastUiRay(screenPoint);
	}

	private RayOutcome CastUiRay(Vector3 screenPoint)
	{
		GraphicRaycaster raycaster = GetComponentInParent<GraphicRaycaster>();
		EventSystem eventSystem = EventSystem.current;
		if (raycaster == null)
		{
			return RayOutcome.Miss;
		}
		if (eventSystem == null)
		{
			return RayOutcome.Miss;
		}
		PointerEventData pointerEventData = new PointerEventData(eventSystem);
		pointerEventData.position = screenPoint;
		List<RaycastResult> results = new List<RaycastResult>();
		raycaster.Raycast(pointerEventData, results);
		// Starts below any real depth, so the first result always becomes the candidate.
		int topDepth = int.MinValue;
		GameObject topObject = null;
		bool found = false;
		foreach (RaycastResult item in results)
		{
			// The highest depth, drawn last, wins and becomes the candidate top element. The object
			// is unobstructed only if it is present and also that candidate.
			if (item.depth > topDepth)
			{
				topDepth = item.depth;
				topObject = item.gameObject;
			}
			if (item.gameObject == base.gameObject)
			{
				found = true;
			}
		}
		if (found)
		{
			if (topObject == base.gameObject)
			{
				return RayOutcome.UnobstructedHit;
			}
			return RayOutcome.ObstructedHit;
		}
		return RayOutcome.Miss;
	}

	private float SampleVisibility2D(float minX, float maxX, float minY, float maxY, int stepX, int stepY)
	{
		float x = minX;
		float y = minY;
		float hits = 0f;
		float samples = 0f;
		while (x <= maxX)
		{
			while (y <= maxY)
			{
				RayOutcome outcome = CastPointerRay(new Vector3(x, y, 0f));
				// Misses are left out of the denominator, so the result is hits over samples that
				// reached the object. If every sample misses, 0/0 gives NaN.
				if (outcome != RayOutcome.Miss)
				{
					hits += ((outcome != RayOutcome.UnobstructedHit) ? 0 : 1);
					samples++;
				}
				y += stepY;
			}
			// Resets the row for the next column; the 3D version does this at the top of its outer
			// loop.
			y = minY;
			x += stepX;
		}
		return hits / samples;
	}

	public RayOutcome CastPhysicsRay(Vector3 screenPoint)
	{
		Ray ray = ScreenMath.FindCamera().ScreenPointToRay(screenPoint);
		RaycastHit hitInfo;
		if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity) && hitInfo.collider == GetComponent<Collider>())
		{
			RaycastHit2D rayIntersection = Physics2D.GetRayIntersection(ray);
			// A 2D collider at the same distance or nearer covers the 3D hit.
			bool obstructed = rayIntersection.collider != null && rayIntersection.distance <= hitInfo.distance;
			if (obstructed)
			{
				return RayOutcome.ObstructedHit;
			}
			return RayOutcome.UnobstructedHit;
		}
		// The scene ray struck something else first, yet this collider still lies on the ray, so
		// it is behind something.
		if (base.gameObject.GetComponent<Collider>().Raycast(ray, out hitInfo, float.PositiveInfinity))
		{
			return RayOutcome.ObstructedHit;
		}
		return CastUiRay(screenPoint);
	}

	private float SampleVisibility3D(float minX, float maxX, float minY, float maxY, int stepX, int stepY)
	{
		float hits = 0f;
		float samples = 0f;
		float x = minX;
		while (x <= maxX)
		{
			float y = minY;
			while (y <= maxY)
			{
				RayOutcome outcome = CastPhysicsRay(new Vector3(x, y, 0f));
				if (outcome != RayOutcome.Miss)
				{
					// Obstructed hits count in samples but add nothing to hits.
					hits += ((outcome == RayOutcome.UnobstructedHit) ? 1 : 0);
					samples += 1f;
				}
				y += stepY;
			}
			x += stepX;
		}
		return hits / samples;
	}

	private bool RectOverlapsScreen()
	{
		RectTransform rectTransform = GetComponent<RectTransform>();
		Rect screenRect = new Rect(0f, 0f, Screen.width, Screen.height);
		Vector2 scaledSize = Vector2.Scale(rectTransform.rect.size, rectTransform.lossyScale);
		// Builds the element rectangle from position plus anchoredPosition, with the vertical
		// origin flipped to the top of the screen.
		float left = rectTransform.position.x + rectTransform.anchoredPosition.x;
		float top = Screen.height - rectTransform.position.y - rectTransform.anchoredPosition.y;
		Rect elementRect = new Rect(left, top, scaledSize.x, scaledSize.y);
		return screenRect.Overlaps(elementRect);
	}

	private bool IsOnScreen()
	{
		Camera camera = ScreenMath.FindCamera();
		Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(camera);
		Bounds bounds = (uses2DCollider ? GetComponent<Collider2D>().bounds : GetComponent<Collider>().bounds);
		Vector3 screenMin = ScreenMath.GetScreenMin(base.gameObject, camera, bounds);
		Vector3 screenMax = ScreenMath.GetScreenMax(base.gameObject, camera, bounds);
		float visibleWidth = Math.Min(Screen.width, screenMax.x) - Math.Max(0f, screenMin.x);
		float visibleHeight = Math.Min(Screen.height, screenMax.y) - Math.Max(0f, screenMin.y);
		// The clamped projection must span more than 1% of the screen on each axis, for example
		// over 19.2 px on a 1920 px wide screen.
		if (!(visibleWidth > 0.01f * Screen.width))
		{
			return false;
		}
		if (visibleHeight <= 0.01f * Screen.height)
		{
			return false;
		}
		// UI elements are checked by rectangle overlap; other objects are tested against the
		// camera frustum planes.
		if (ScreenMath.IsUiElement(base.gameObject))
		{
			return RectOverlapsScreen();
		}
		return GeometryUtility.TestPlanesAABB(frustumPlanes, bounds);
	}

	private void CheckForImpression()
	{
		if (!impressionDone && IsOnScreen())
		{
			ImpressionDetected(this, EventArgs.Empty);
		}
	}

	private void RaiseClicked(CameraView press, CameraView release)
	{
		TwoValueEventArgs e = new TwoValueEventArgs();
		// The press goes into SecondValue and the release into FirstValue.
		e.SecondValue = press;
		e.FirstValue = release;
		Clicked(this, e);
	}
}
