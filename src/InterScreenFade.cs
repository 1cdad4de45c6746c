/*
 * Drives a full-screen Image used as a fade between screens. The coroutines change its alpha once
 * per frame after WaitForEndOfFrame. They follow either a configured AnimationCurve, whose last
 * key time sets the duration, or a linear ramp over a given duration. ShowBlackFade and
 * HideBlackFade switch it instantly.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN;

[RequireComponent(typeof(Image))]
public class InterScreenFade : MonoBehaviour
{
	[SerializeField]
	private Image _fade;

	[SerializeField]
	private AnimationCurve _fadeIn;

	[SerializeField]
	private AnimationCurve _fadeOut;

	public bool FadeEnabled => _fade.enabled;

	public void ShowBlackFade()
	{
		_fade.enabled = true;
		_fade.raycastTarget = true;
		_fade.color = Color.black;
	}

	public void HideBlackFade()
	{
		_fade.enabled = false;
		_fade.raycastTarget = true;
		_fade.color = Color.black;
	}

	public IEnumerator ProcessFadeIn()
	{
		_fade.enabled = true;
		_fade.raycastTarget = true;
		_fade.color = Color.clear;
		// Curve length is the time of its last key, so the curve needs at least one key.
		float duration = _fadeIn.keys[_fadeIn.length - 1].time;
		float time = 0f;
		while (time < duration)
		{
			yield return new WaitForEndOfFrame();
			_fade.color = new Color(0f, 0f, 0f, _fadeIn.Evaluate(time));
			time += Time.deltaTime;
		}
		_fade.color = Color.black;
	}

	public IEnumerator ProcessFadeIn(float duration)
	{
		_fade.enabled = true;
		_fade.raycastTarget = true;
		_fade.color = Color.clear;
		float time = 0f;
		while (time < duration)
		{
			yield return new WaitForEndOfFrame();
			// Linear ramp: with duration 2 and time 0.5 the alpha is 0.25. A duration of zero or
			// less skips the loop and jumps straight to opaque.
			float packedA = time / duration;
			_fade.color = new Color(0f, 0f, 0f, packedA);
			time += Time.deltaTime;
		}
		_fade.color = Color.black;
		// Ends fully opaque but no longer blocks raycasts.
		_fade.raycastTarget = false;
	}

	public IEnumerator ProcessFadeIn(float duration, Color color)
	{
		_fade.enabled = true;
		_fade.raycastTarget = true;
		_fade.color = Color.clear;
		float time = 0f;
		while (time < duration)
		{
			yield return new WaitForEndOfFrame();
			float packedA = time / duration;
			_fade.color = new Color(color.r, color.g, color.b, packedA);
			time += Time.deltaTime;
		}
		_fade.color = color;
		_fade.raycastTarget = false;
	}

	public IEnumerator ProcessFadeOut(float mult = 1f, float delay = 0f, bool startAtCurrentColor = false)
	{
		_fade.enabled = true;
		_fade.raycastTarget = false;
		Color fromColor = new Color(0f, 0f, 0f, 1f);
		if (startAtCurrentColor)
		{
			fromColor = _fade.color;
		}
		// Starts opaque even when the current colour is taken; only its RGB is kept.
		_fade.color = new Color(fromColor.r, fromColor.g, fromColor.b, 1f);
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		float duration = _fadeOut.keys[_fadeOut.length - 1].time;
		float time = 0f;
		while (time < duration)
		{
			yield return new WaitForEndOfFrame();
			_fade.color = new Color(fromColor.r, fromColor.g, fromColor.b, _fadeOut.Evaluate(time));
			// mult scales playback speed: with 2, a 1-second curve finishes in about half a second
			// of real time.
			time += Time.deltaTime * mult;
		}
		// The image is disabled at the end, so FadeEnabled reports false afterwards.
		_fade.enabled = false;
	}
}
