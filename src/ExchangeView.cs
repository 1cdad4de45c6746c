/*
 * Displays a point value, optionally followed by a colored signed delta. The text is rewritten
 * only when the mode, the value or the delta changes.
 */
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
	public class ExchangeView : MonoBehaviour
	{
		private enum Mode
		{
			OnlyPoints,
			PointsWithDelta
		}

		[SerializeField]
		private TextMeshProUGUI _text;

		[SerializeField]
		private Color _positiveDeltaColor;

		[SerializeField]
		private Color _negativeDeltaColor;

		private Mode _mode;

		/// <summary>
		/// Both start at int.MinValue, so the first call with an ordinary value differs from them
		/// and writes the text.
		/// </summary>
		private int _currentDelta = int.MinValue;

		private int _currentValue = int.MinValue;

		public void RefreshValue(int value)
		{
			if (_mode != 0 || _currentValue != value)
			{
				_mode = Mode.OnlyPoints;
				_currentValue = value;
				_text.text = value.ToString();
				Localization.ActualizeFontAndSize(_text);
			}
		}

		public void RefreshValue(int value, int delta)
		{
			// A zero delta falls back to plain mode, so "(+0)" never appears. With value 120,
			// delta 5 shows "120 (+5)" and delta -3 shows "120 (-3)".
			if (delta == 0)
			{
				RefreshValue(value);
			}
			else if (_mode != Mode.PointsWithDelta || _currentValue != value || _currentDelta != delta)
			{
				_mode = Mode.PointsWithDelta;
				_currentValue = value;
				_currentDelta = delta;
				Color color = ((delta >= 0) ? _positiveDeltaColor : _negativeDeltaColor);
				string str = FormatHelper.WrapInColor((delta >= 0) ? $"(+{delta})" : $"({delta})", color);
				_text.text = $"{_currentValue} {str}";
				Localization.ActualizeFontAndSize(_text);
			}
		}
	}
}
