/*
 * Shows how much of the travel counter remains, as a percentage label and a scrolling bar. Refresh
 * reads the counter, writes the label and picks the bar's sprite and scroll speed by how far the
 * counter has fallen. OnEnable refreshes at once, and Update polls the counter every frame and
 * refreshes only when it has changed. Update also moves the bar sideways at a set interval and
 * wraps it back to the start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class SpacemodeBramfaturaCounterPanel : MonoBehaviour
	{
		[SerializeField] private Image _bar;
		[SerializeField] private TextMeshProUGUI _counter;
		[SerializeField] private Sprite _barLevel25Sprite;
		[SerializeField] private Sprite _barLevel50Sprite;
		[SerializeField] private Sprite _barLevel75Sprite;
		[SerializeField] private Sprite _barLevel100Sprite;
		[SerializeField] private float _barSpeedLevel25 = 5f;
		[SerializeField] private float _barSpeedLevel50 = 10f;
		[SerializeField] private float _barSpeedLevel75 = 15f;
		[SerializeField] private float _barSpeedLevel100 = 20f;
		[SerializeField] private float _barUpdateFrequency = 0.2f;
		
		[Inject] private readonly TravelMetadata _travelMetadata;
		
		private float _updateFrequencyLeft;
		private float _barSpeed;
		/// <summary>
		/// Holds the counter value last shown; Update compares against it so Refresh runs only on a
		/// change.
		/// </summary>
		private int _lastCachedValue = -1;
		


		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
		
		private void OnEnable()
		{
			Refresh();
			// Restarts the scroll timer so the bar first moves a full interval after the panel is
			// enabled.
			_updateFrequencyLeft = 0f;
		}

		private void Refresh()
		{
			float valueNormalized = Mathf.Clamp01((float)_travelMetadata.BramfaturaCounter / (float)_travelMetadata.BramfaturaCounterStartValue);
			// A small nonzero share such as 0.004 rounds to 0 percent, so 0.01 is shown instead
			// and a counter that is not empty never reads as zero.
			if (Mathf.RoundToInt(valueNormalized * 100f) == 0 && valueNormalized > 0f)
			{
				_counter.text = FormatHelper.To100Percent(0.01f);
			}
			else
			{
				_counter.text = FormatHelper.To100Percent(valueNormalized);
			}

			_lastCachedValue = _travelMetadata.BramfaturaCounter;

			// The tiers go by the used share: with 30 left of 120 the value is 0.25, inverted to
			// 0.75, which picks the 75 sprite and speed.
			valueNormalized = 1f - valueNormalized; //INVERT VALUE
			if (valueNormalized <= 0.25f)
			{
				_bar.sprite = _barLevel25Sprite;
				_barSpeed = _barSpeedLevel25;
			}
			else if (valueNormalized <= 0.5f)
			{
				_bar.sprite = _barLevel50Sprite;
				_barSpeed = _barSpeedLevel50;
			}
			else if (valueNormalized <= 0.75f)
			{
				_bar.sprite = _barLevel75Sprite;
				_barSpeed = _barSpeedLevel75;
			}
			else
			{
				_bar.sprite = _barLevel100Sprite;
				_barSpeed = _barSpeedLevel100;
			}
		}
		

		private void Update()
		{
			if (_travelMetadata.BramfaturaCounter != _lastCachedValue)
			{
				Refresh();
			}
			
			float deltaTime = Time.deltaTime;
			_updateFrequencyLeft += deltaTime;
			if (_updateFrequencyLeft < _barUpdateFrequency)
			{
				return;
			}

			_updateFrequencyLeft = 0f;
			//--- SCROLL BAR ---
			var pos = _bar.rectTransform.anchoredPosition;
			// The step uses only the current frame's delta times the tier speed.
			pos.x -= deltaTime * _barSpeed;
			// Wraps to 0 once the bar has moved past its width less 144; with a width of 400 that
			// is below -256.
			if (pos.x < -(_bar.rectTransform.sizeDelta.x - 144f))
			{
				pos.x = 0f;
			}

			_bar.rectTransform.anchoredPosition = pos;
		}
	}
}
