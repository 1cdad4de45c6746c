/*
 * Shows a short-lived message about why an action is blocked, with the text and icon chosen by
 * LimitType. Initialize fills the content and starts the lifetime timer. Update then keeps the
 * tooltip near the pointer and deactivates its GameObject once the timer passes the lifetime.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class LimitsTooltip : BaseTooltip
	{
		public bool RecalculatePositionOnUpdate { get; set; } = true;

		public void Initialize(float lifetime, LimitsTooltip.LimitType limitType)
		{
			// A value with no case keeps whatever text and sprite the tooltip already had.
			switch (limitType)
			{
			case LimitsTooltip.LimitType.NoInventory:
				this._text.text = Localization.Get("ui.label.noinventorywhilerun");
				this._icon.sprite = this._runLimitSprite;
				break;
			case LimitsTooltip.LimitType.RunNoObstacles:
				this._text.text = Localization.Get("ui.label.noobstacleswhilerun");
				this._icon.sprite = this._runLimitSprite;
				break;
			case LimitsTooltip.LimitType.MutatedToBaron:
				this._text.text = Localization.Get("ui.label.limitwhilebaron");
				this._icon.sprite = this._baronLimitSprite;
				break;
			case LimitsTooltip.LimitType.TutorialNotAllowed:
				this._text.text = Localization.Get("ui.label.limittutorial");
				this._icon.sprite = this._genericLimitSprite;
				break;
			case LimitsTooltip.LimitType.ChangedMercenary:
				this._text.text = Localization.Get("ui.label.limitwhilemercenary");
				this._icon.sprite = this._genericLimitSprite;
				break;
			}
			Localization.ActualizeFontAndSize(this._text, TextContext.None);
			this._timer.Start();
			this._lifetime = lifetime;
			// Pointer position at the moment Initialize ran, reused by Update.
			this._mousePos = Input.mousePosition;
		}

		protected override void Update()
		{
			base.Update();
			if (this.RecalculatePositionOnUpdate)
			{
				this.RecalculatePosition(Input.mousePosition);
			}
			// The check is strictly greater: with a lifetime of 2, the tooltip hides on the first
			// frame the timer reads above 2 seconds. It stays inactive until something reactivates
			// it and calls Initialize, which starts the timer again.
			if (this._timer.Time > this._lifetime)
			{
				base.gameObject.SetActive(false);
			}
			if (this.RecalculatePositionOnUpdate)
			{
				this.RecalculatePosition(this._mousePos);
			}
		}

		[SerializeField]
		private TextMeshProUGUI _text;

		[SerializeField]
		private Image _icon;

		[SerializeField]
		private Sprite _runLimitSprite;

		[SerializeField]
		private Sprite _baronLimitSprite;

		[SerializeField]
		private Sprite _genericLimitSprite;

		private Timer _timer = new Timer();

		private float _lifetime;

		private Vector2 _mousePos;

		public enum LimitType
		{
			NoInventory,
			RunNoObstacles,
			MutatedToBaron,
			TutorialNotAllowed,
			ChangedMercenary
		}
	}
}
