/*
 * Draws a health bar as segments of a runtime mask texture over an animated DNA sprite, and writes
 * the health value as text. On its first call Refresh builds a copied material and a mask texture.
 * After that it turns each change in health percent into a whole number of segments and whitens
 * (good) or blackens (disabled) segments picked at random. The two index lists split the segments
 * between them, and every move takes an index from one list to the other. Update cycles the green
 * sprite and the red background texture at _frameRate, and hovering shows a localized tooltip when
 * _showTooltip is set.
 */
using System;
using System.Collections.Generic;
using MELLAFEN;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace MELLAFEN {
	
	public class PlayerHealthBar : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

		[SerializeField] private TextMeshProUGUI _healthText = default;
		[SerializeField] private Image _imageTarget = default;
		[SerializeField] private Image _selectedBorder;
		
		[SerializeField] private int _segmentSize;
		[SerializeField] private int _spaceSize;
		[SerializeField] private int _maxSegementsCount;

		[SerializeField] private Material _maskMaterialPrefab = default;
		[SerializeField] Sprite[] _redDnaSprites = default;
		[SerializeField] Sprite[] _greenDnaSprites = default;

		[SerializeField] private int _frameRate;
		[SerializeField] private bool _fullHealthFormat;
		[SerializeField] private bool _showTooltip;

		/// <summary>
		/// Starts at -1 so that the first Refresh sees a changed maximum for any non-negative
		/// MaxValue and rebuilds the segment lists.
		/// </summary>
		private int _prevMaxHealth = -1;
		private Material _maskMaterial;
		private Texture2D _maskTexture;
		private readonly List<int> _goodSegments = new List<int>();
		private readonly List<int> _disabledSegments = new List<int>();
		private int _maskWidth;
		private int _maskHeight;
		private Color[] _colors;
		private float _prevHealthPercent;
		/// <summary>
		/// Fraction of the bar one segment stands for, 1 / _maxSegementsCount; for example 0.05
		/// with 20 segments.
		/// </summary>
		private float SegmentsPerPercent;
		private int _bgTexProperty = Shader.PropertyToID("_BgTex");
		private int _currentFrame;
		private float _timeSinceLastFrame;
		private float FrameDuration => 1 / (float) _frameRate;
		private bool _initialized;

		public void Refresh(HealthInfo health) {
			if (_initialized == false) {
				_initialized = true;
				Initialize();
			}
			if (_fullHealthFormat) {
				_healthText.text = $"<color=#81B57A>{health.Value}</color>/{health.MaxValue} hp";
			} else {
				_healthText.text = health.Value.ToString();
			}
			//build disabled/good segments
			if (_prevMaxHealth != health.MaxValue) {
				// A new maximum resets the bar. Every segment, indices 0 through
				// _maxSegementsCount inclusive, turns black and disabled, and the tracked percent
				// drops to 0 so the steps below refill from empty.
				SegmentsPerPercent = 1f/ _maxSegementsCount;
				
				_prevMaxHealth = health.MaxValue;
				_goodSegments.Clear();
				_disabledSegments.Clear();
				for (int i = 0; i <= _maxSegementsCount; i++) {
					FillSegment(i, Color.black);
					_disabledSegments.Add(i);
				}
				_prevHealthPercent = 0;
			}
			
			// Full health skips the step math and fills every remaining disabled segment at once.
			if (health.IsFull) {
				//fast version
				while (_disabledSegments.Count > 0) {
					AddGoodSegment();
				}
				_prevHealthPercent = health.Percent;
				return;
			}
			//do nothing
			if (Mathf.Abs(_prevHealthPercent - health.Percent) < Mathf.Epsilon) {
				return;
			}
			//slow version
			var delta = health.Percent - _prevHealthPercent;
			// Counts the whole segments the change covers and carries the remainder over. With
			// 0.05 per segment, going from 0.5 to 0.62 gives delta 0.12, count 2 and rest 0.02, so
			// _prevHealthPercent becomes 0.60, and a later rise to 0.65 adds the third segment.
			var count = Mathf.FloorToInt(Mathf.Abs(delta) / SegmentsPerPercent);
			// A change smaller than one segment returns without touching _prevHealthPercent, so
			// small changes add up across calls.
			if (count == 0) {
				return;
			}
			var rest = Mathf.Sign(delta) * (Mathf.Abs(delta) - SegmentsPerPercent * count);
			_prevHealthPercent = health.Percent - rest;
			// Each step moves one randomly chosen segment, so the bar fills and empties in
			// scattered positions instead of from one end.
			for (; count > 0; count--) {
				if (delta > 0) {
					AddGoodSegment();
				} else {
					AddDisabledSegment();
				}
			}
			
			//Небольшой фикс - если здоровье полное, то заливаем полностью, иначе может
			//остаться пустой серый сегмент.
			if (health.Value == health.MaxValue) {
				while (_disabledSegments.Count > 0) {
					AddGoodSegment();
				}
			}
		}

		/// <summary>
		/// Copies the material so this bar's mask does not affect other users of the prefab. Then
		/// creates a point-filtered mask texture the size of the target sprite's texture.
		/// </summary>
		private void Initialize() {
			_maskMaterial = new Material(_maskMaterialPrefab);
			_maskWidth = _imageTarget.sprite.texture.width;
			_maskHeight = _imageTarget.sprite.texture.height;
			_maskTexture = new Texture2D(_maskWidth, _maskHeight, TextureFormat.ARGB32, false) {
					filterMode = FilterMode.Point
				};
			
			// Scratch pixel buffer for one segment: _segmentSize pixels wide by the full mask
			// height.
			_colors = new Color[_segmentSize * _maskHeight];
			
			_maskMaterial.SetTexture("_MaskTex", _maskTexture);
			_maskMaterial.SetTexture(_bgTexProperty, _redDnaSprites[0].texture);
			
			_imageTarget.material = _maskMaterial;
			
			//add all
			for (int i = 0; i <= _maxSegementsCount; i++) {
				// Every segment starts white and good; the first Refresh then resets them all,
				// because _prevMaxHealth is still -1.
				FillSegment(i, Color.white);
				_goodSegments.Add(i);
			}
		}

		/// <summary>
		/// The material and the texture are created at runtime in Initialize, so they are destroyed
		/// along with the component.
		/// </summary>
		private void OnDestroy() {
			Destroy(_maskMaterial);
			Destroy(_maskTexture);
		}

		private void Update() {
			// Subtracts one frame duration per step so leftover time carries over, and advances at
			// most one frame per Update. With _frameRate 0 the duration is infinite and the
			// animation never advances.
			_timeSinceLastFrame += Time.deltaTime;

			if (_timeSinceLastFrame >= FrameDuration) {
				_timeSinceLastFrame -= FrameDuration;

				_currentFrame++;
				// The red array is read with the same index, so it needs at least as many frames
				// as the green one.
				if (_currentFrame == _greenDnaSprites.Length) {
					_currentFrame = 0;
				}

				_imageTarget.sprite = _greenDnaSprites[_currentFrame];
				_maskMaterial.SetTexture(_bgTexProperty, _redDnaSprites[_currentFrame].texture);
			}
		}

		private void AddGoodSegment() {
			if (_disabledSegments.Count == 0) {
				return;
			}
			// Random pick among the disabled segments; the method does nothing once every segment
			// is good.
			var index = Random.Range(0, _disabledSegments.Count);
			_goodSegments.Add(_disabledSegments[index]);
			FillSegment(_disabledSegments[index], Color.white);
			_disabledSegments.RemoveAt(index);
		}
		
		private void AddDisabledSegment() {
			if (_goodSegments.Count == 0) {
				return;
			}
			var index = Random.Range(0, _goodSegments.Count);
			_disabledSegments.Add(_goodSegments[index]);
			FillSegment(_goodSegments[index], Color.black);
			_goodSegments.RemoveAt(index);
		}
       
		private void FillSegment(int segmentIndex, Color color) {
			// Indices above _maxSegementsCount are ignored, and nothing is drawn before Initialize
			// allocates _colors.
			if (segmentIndex > _maxSegementsCount) {
				return;
			}

			if (_colors == null) {
				return;
			}
			
			for (int i = 0; i < _colors.Length; i++) {
				_colors[i] = color;
			}
			// Segments sit left to right with a gap between them; with _segmentSize 10 and
			// _spaceSize 2, segment 3 starts at x = 36. Apply uploads the texture once for each
			// painted segment.
			var offset = segmentIndex * _segmentSize + segmentIndex * _spaceSize;
			_maskTexture.SetPixels(offset, 0, _segmentSize, _maskHeight, _colors);
			_maskTexture.Apply();
		}
		
		public void OnPointerEnter(PointerEventData eventData) {
			if (_showTooltip == false) {
				return;
			}
			SingletonMonoBehaviour<TooltipFactory>.Instance.ShowSimpleTextTooltip(Localization.Get("tooltip.Health"));
			_selectedBorder.gameObject.SetActive(true);
		}

		public void OnPointerExit(PointerEventData eventData) {
			if (_showTooltip == false) {
				return;
			}
			// The null check lets exit run during teardown, such as from OnDisable, even when the
			// tooltip singleton is not available.
			if (SingletonMonoBehaviour<TooltipFactory>.Instance != null) {
				SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
			}
			_selectedBorder.gameObject.SetActive(false);
			
		}
		
		
		private void OnDisable() {
			OnPointerExit(null);
		}
	}
}
