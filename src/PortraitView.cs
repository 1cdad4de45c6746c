/*
 * Shows a portrait as two stacked render textures, a normal one and one that is always glitched,
 * and re-renders both every _glitchFrameDuration seconds. Masks over the two layers are sized by
 * height. At rest the top layer shows fully and the bottom not at all. At random intervals a sweep
 * grows the top mask from zero to full while the bottom mask shrinks with jitter. SetPortrait
 * supplies the source, OnEnable starts the looping coroutine, and OnDisable can release the
 * portrait.
 */
using System.Collections;
using MELLAFEN;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN {
	public class PortraitView : MonoBehaviour {

		[SerializeField] private float _topDownAnimDuration = 1f;
		[SerializeField] private float _bottomThreshold = 0.05f;
		[SerializeField] private float _delayMin = 1;
		[SerializeField] private float _delayMax = 6;
		[SerializeField] private float _glitchFrameDuration = 0.05f;
		[SerializeField] private float _normalGlitchRandomChance = 1;
		[SerializeField] private bool _releaseOnDisable = true;
		
		[SerializeField] private RawImage _portraitTopFilled = default;
		[SerializeField] private RawImage _portraitBottomFilled = default;
		[SerializeField] private RectTransform _topMask = default;
		[SerializeField] private RectTransform _bottomMask = default;
		[SerializeField] private UIPortraitRenderer _normalPortraitRenderer = default;
		[SerializeField] private UIPortraitRenderer _glitchedPortraitRenderer = default;

		private PortraitDescriptor _portrait;
		private int _currentFrame;
		private float _timeSinceLastFrame;
		
		/// <summary>
		/// A fill from 0 to 1 maps linearly to a mask height between 0 and the top image's height;
		/// for example, 0.5 on an image 200 high gives 100.
		/// </summary>
		private float TopMaskFillAmount {
			set {
				var sizeDelta = _topMask.sizeDelta;
				sizeDelta.y = Mathf.Lerp(0, _portraitTopFilled.rectTransform.sizeDelta.y, value);
				_topMask.sizeDelta = sizeDelta;
			}
		}

		private float BottomMaskFillAmount {
			set {
				var sizeDelta = _bottomMask.sizeDelta;
				sizeDelta.y = Mathf.Lerp(0, _portraitTopFilled.rectTransform.sizeDelta.y, value);
				_bottomMask.sizeDelta = sizeDelta;
			}
		}
		
		public void SetPortrait(PortraitDescriptor portrait) {
			if (portrait == null || portrait.NormalSprite == null) {
				return;
			}
			_portrait = portrait;
			
			// A chance of 1 always glitches the normal layer. A chance of 0 or below never does,
			// because the second test rules out Random.Range returning exactly 0.
			var normalGlitch = Random.Range(0f, 1f) <= _normalGlitchRandomChance && _normalGlitchRandomChance > 0;
			_portraitTopFilled.texture = _normalPortraitRenderer.Render(_portrait.NormalSprite.texture, normalGlitch);
			_portraitBottomFilled.texture = _glitchedPortraitRenderer.Render(_portrait.NormalSprite.texture, true);
		}
		
		/// <summary>
		/// Re-renders both layers on each glitch frame so the glitch keeps changing, and does
		/// nothing until a valid portrait is set.
		/// </summary>
		private void Update() {
			if (_portrait == null) {
				return;
			}
			_timeSinceLastFrame += Time.deltaTime;

			if (_timeSinceLastFrame >= _glitchFrameDuration) {
				_timeSinceLastFrame -= _glitchFrameDuration;
                
				var normalGlitch = Random.Range(0f, 1f) <= _normalGlitchRandomChance && _normalGlitchRandomChance > 0;
				_portraitTopFilled.texture = _normalPortraitRenderer.Render(_portrait.NormalSprite.texture, normalGlitch);
				_portraitBottomFilled.texture = _glitchedPortraitRenderer.Render(_portrait.NormalSprite.texture, true);
			}
		}

		private void OnEnable() {
			// Resets the masks to the resting state (top full, bottom empty) before starting the
			// distortion loop.
			TopMaskFillAmount = 1;
			BottomMaskFillAmount = 0;
			StartCoroutine(ProcessAnimation());
		}

		private void OnDisable() {
			if (_releaseOnDisable) {
				_portrait = null;
				_portraitTopFilled.texture = null;
				_portraitBottomFilled.texture = null;
			}
		}
		
		/// <summary>
		/// Runs without end: waits a random delay between _delayMin and _delayMax seconds, then
		/// runs one sweep to completion before waiting again.
		/// </summary>
		IEnumerator ProcessAnimation() {
			while (true) {
				yield return new WaitForSeconds(Random.Range(_delayMin, _delayMax));
				yield return StartCoroutine(ProcessTopDownDistortion());
			}
		}
		
		IEnumerator ProcessTopDownDistortion() {
			TopMaskFillAmount = 0;
			BottomMaskFillAmount = 1;
			float time = 0;
			// Each sweep lasts between 60% and 120% of _topDownAnimDuration.
			float duration = _topDownAnimDuration * Random.Range(0.6f, 1.2f);
			while (time < duration) {
				time += Time.deltaTime;
				yield return new WaitForEndOfFrame();
				TopMaskFillAmount = Mathf.Lerp(0, 1, time / duration);
                
				// The bottom fill falls as the top rises, minus _bottomThreshold scaled by a
				// random 0.5 to 1.5, so its edge flickers. Halfway through, with a threshold of
				// 0.05, it lands between 0.425 and 0.475. Near the end the value goes negative,
				// and Mathf.Lerp clamps that to a height of zero.
				BottomMaskFillAmount = Mathf.Lerp(1, 0, time / duration) - _bottomThreshold * Random.Range(0.5f, 1.5f);
			}
			// Restores the resting state, since the last loop step may stop short of 1 or leave
			// jitter on the bottom mask.
			TopMaskFillAmount = 1;
			BottomMaskFillAmount = 0;
		}
	}
}
