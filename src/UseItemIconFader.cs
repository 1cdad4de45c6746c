/*
 * While enabled, loops the icon's alpha along the curve, with the curve's duration taken from its
 * last key. Enabling restarts the timer, and disabling restores full opacity.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class UseItemIconFader : MonoBehaviour
	{
		[SerializeField]
		private Image _icon;
		[SerializeField]
		private AnimationCurve _curve;

		private Timer _timer = new Timer();

		private void OnEnable()
		{
			_timer.Start();
		}

		private void Update()
		{
			Color c = _icon.color;
			var length = _curve.keys[_curve.length - 1].time;
			
			// Wraps the timer but keeps the excess. For example, with length 1.0 and time 1.05,
			// the timer restarts at 0.05, so the loop does not drift.
			if (_timer.Time > length)
			{
				var timeOverflow = _timer.Time - length;
				_timer.Start();
				_timer.AddTime(timeOverflow);
			}
			
			_icon.color = new Color(c.r, c.g, c.b, _curve.Evaluate(_timer.Time));
		}

		private void OnDisable()
		{
			Color c = _icon.color;
			_icon.color = new Color(c.r, c.g, c.b, 1f);
		}
	}
}
