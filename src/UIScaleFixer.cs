/*
 * Sets the CanvasScaler on the same object according to the aspect ratio of
 * Screen.currentResolution. It does this at Start and again whenever Update sees that resolution
 * change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class UIScaleFixer : MonoBehaviour
	{
		private const float BAD_ASPECT_RATIO = 2.3f;
		private const float VERY_BAD_ASPECT_RATIO = 3f;

		private CanvasScaler _scaler;
		private Resolution _resolution;
		/// <summary>
		/// CellPosition is used as an integer pair holding the last resolution, so scaling runs
		/// only on a change.
		/// </summary>
		private CellPosition _lastScreenSize;

		private void Start()
		{
			_scaler = GetComponent<CanvasScaler>();
			_resolution = Screen.currentResolution;
			_lastScreenSize = new CellPosition(_resolution.width, _resolution.height);
			SetCanvasScaleForAspectRatio();
		}

		private void Update()
		{
			_resolution = Screen.currentResolution;
			if (_lastScreenSize.X != _resolution.width ||
			    _lastScreenSize.Y != _resolution.height)
			{
				SetCanvasScaleForAspectRatio();
				_lastScreenSize = new CellPosition(_resolution.width, _resolution.height);
			}
		}

		/// <summary>
		/// With 1920x1080 (1.78) the scaler scales with screen size and matches width. With
		/// 3440x1440 (about 2.39) it weighs width and height equally. With 5120x1440 (about 3.56)
		/// it switches to a constant pixel size at three times scale.
		/// </summary>
		private void SetCanvasScaleForAspectRatio()
		{
			float aspectRatio = (float)_resolution.width / _resolution.height;

			if (aspectRatio >= VERY_BAD_ASPECT_RATIO)
			{
				Debug.LogWarning(
					$"Aspect ratio was {aspectRatio} very bad and fixed. resolution: {_resolution}");
				_scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
				_scaler.scaleFactor = 3;
			}
			else if (aspectRatio >= BAD_ASPECT_RATIO)
			{
				Debug.LogWarning(
					$"Aspect ratio was {aspectRatio} bad and fixed. resolution: {_resolution}");
				_scaler.uiScaleMode =
					CanvasScaler.ScaleMode.ScaleWithScreenSize;
				_scaler.matchWidthOrHeight = 0.5f;
			}
			else
			{
				_scaler.uiScaleMode =
					CanvasScaler.ScaleMode.ScaleWithScreenSize;
				_scaler.matchWidthOrHeight = 0;
			}
		}
	}
}
