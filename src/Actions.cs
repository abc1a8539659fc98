/*
 * Coroutine helpers that animate a Transform, a GameObject's alpha or a plain float over time.
 * Each one must be run with StartCoroutine and moves one step per frame by yielding a plain
 * YieldInstruction. When the target is reached, each calls its optional completion delegate or
 * callback once. Position and rotation tweens interpolate from the value captured when the
 * coroutine first runs, so other changes to the transform meanwhile are overwritten every frame.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public static class Actions 
{
	public delegate void CompleteDelegate();

	public static IEnumerator Rotate(this Transform transform, Vector3 eulerAngles, float time, Space relativeTo, CompleteDelegate complete = null)
	{
		Quaternion startQuaternion = transform.rotation;
		// With Space.Self the offset is multiplied on the right, so it turns about the object's
		// own axes; with World it is multiplied on the left, so it turns about world axes.
		Quaternion endQuaternion = relativeTo == Space.Self ? transform.rotation * Quaternion.Euler(eulerAngles) : Quaternion.Euler(eulerAngles) * transform.rotation;

		float timer = 0;
		// Quaternion.Lerp clamps its fraction at 1, so once timer passes time the rotation lands
		// on the end value and the loop exits.
		while(transform.rotation != endQuaternion)
		{
			transform.rotation = Quaternion.Lerp(startQuaternion, endQuaternion, timer / time);

			timer += Time.deltaTime;

			yield return new YieldInstruction();
		}

		if (complete != null)
		{
			complete();
		}
	}

	public static IEnumerator MoveLocal(this Transform transform, Vector3 position, float time, CompleteDelegate complete = null)
	{
		Vector3 startPosition = transform.localPosition;

		float timer = 0;
		while(timer <= time)
		{
			transform.localPosition = Vector3.Lerp(startPosition, position, timer / time);
			timer += Time.deltaTime;

			yield return new YieldInstruction();
		}
		// The last loop step uses a fraction just below 1, so the exact target is set after the
		// loop.
		transform.localPosition = position;

		if (complete != null)
		{
			complete();
		}
	}

	public static IEnumerator SmoothDamp(this Transform transform, Vector3 position, float time, CompleteDelegate complete = null)
	{
		Vector3 startPosition = transform.localPosition;
		Vector3 vel = new Vector3();
		// Here time is SmoothDamp's smoothing time, not a fixed duration; the loop runs until
		// every component is Mathf.Approximately equal, and then snaps to the target.
		while(!Misc.Approximately(position, transform.localPosition))
		{
			transform.localPosition = Vector3.SmoothDamp(transform.localPosition, position, ref vel, time);
			yield return new YieldInstruction();
		}
		transform.localPosition = position;

		if (complete != null)
		{
			complete();
		}
	}

	public static IEnumerator Move(this Transform transform, Vector3 position, float time, CompleteDelegate complete = null)
	{
		Vector3 startPosition = transform.position;

		float timer = 0;
		while(timer <= time)
		{
			transform.position = Vector3.Lerp(startPosition, position, timer / time);
			timer += Time.deltaTime;

			yield return new YieldInstruction();
		}
		transform.position = position;

		if (complete != null)
		{
			complete();
		}
	}

	public static IEnumerator SetAlpha(this GameObject gameObject, float fromAlpha, float toAlpha, float time, CompleteDelegate complete = null)
	{
		var timer = 0f;
		var alpha = fromAlpha;

		var renderers = gameObject.GetComponentsInChildren<Renderer>();
		var canvasRenderers = gameObject.GetComponentsInChildren<CanvasRenderer>();
		// Mathf.Lerp clamps, so alpha becomes exactly toAlpha once timer reaches time and the loop
		// stops; when fromAlpha equals toAlpha, nothing is changed.
		while(alpha != toAlpha)
		{
			alpha = Mathf.Lerp(fromAlpha, toAlpha, timer / time);
			foreach(var r in renderers)
			{
				// Reading r.material gives each renderer its own material instance, so the fade
				// leaves the shared material as it was.
				var color = r.material.color;
				color.a = alpha;
				r.material.color = color;
			}

		    foreach (var r in canvasRenderers)
		    {
		        r.SetAlpha(alpha);
		    }

			timer += Time.deltaTime;

			yield return new YieldInstruction();
		}

		if (complete != null)
		{
			complete();
		}
	}

	public static IEnumerator Lerp(float from, float to, float time, Action <float, bool> callback)
	{
		var val = from;
		var timer = 0f;
		while (!Mathf.Approximately(val, to))
		{
			// Uses unscaled time, so it keeps running while Time.timeScale is 0. The callback gets
			// false with each frame's value and finally true with exactly to; for example, 1 to
			// 1.4 over 0.4 s.
			val = Mathf.Lerp(from, to, timer / time);
			timer += Time.unscaledDeltaTime;
			callback(val, false);

			yield return new YieldInstruction();
		}
		callback(to, true);
	}
}
