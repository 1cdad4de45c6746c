/*
 * A selectable faction entry. Initialize shows the faction's name, power, reputation icon and
 * tinted small icon, and applies the light green or green look. Clicking the inner button raises
 * OnSelected and switches this panel to light green, while Unselect returns it to green. All
 * navigation calls, including the edge point lookup, are forwarded to that button.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class FactionPanel : Navigable
	{
		public string FactionId { get; private set; }

		public event Action<FactionPanel> OnSelected = (FactionPanel a) => { };

		[SerializeField]
		private Image _icon;

		[SerializeField]
		private CommonButton _button;

		[SerializeField]
		private TextMeshProUGUI _factionName;

		[SerializeField]
		private TextMeshProUGUI _powerAndReputation;

		[SerializeField]
		private FactionPanelVisualWrapper _visualWrapper;

		[SerializeField]
		private ReputationIcon _reputationIcon;

		private bool _subscribed;

		public override void Select()
		{
			_button.Select();
		}

		public override void Diselect()
		{
			_button.Diselect();
		}

		public override void EvaluateConfirm()
		{
			_button.EvaluateConfirm();
		}

		public override Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
		{
			return _button.GetPointOnRectEdge(rect, dir);
		}

		public void Initialize(Faction faction, bool subscribed, bool proxy, bool selectedFaction = false)
		{
			FactionId = faction.Id;
			// A leading asterisk marks a proxy faction.
			_factionName.text = (proxy ? "*" : string.Empty) + Localization.Get("faction." + faction.Id + ".name");
			// Kept so that later restyling through Unselect or SelectFaction reuses the same
			// subscribed state, which gives a yellow caption.
			_subscribed = subscribed;
			_powerAndReputation.text = $"{FormatHelper.WrapInColor(faction.Power.ToString(), Colors.White)}";
			_reputationIcon.Initialize(faction.PlayerReputation);
			// A missing small icon only logs a warning and hides the icon object, rather than
			// showing an empty image.
			if (faction.Record.Descriptor.SmallIcon == null)
			{
				Debug.LogWarning("Couldn't find small icon for faction " + faction.Id);
				_icon.gameObject.SetActive(value: false);
			}
			else
			{
				_icon.gameObject.SetActive(value: true);
				_icon.sprite = faction.Record.Descriptor.SmallIcon;
				UIHelper.SetNativeSizeX100(_icon);
				_icon.color = Colors.GetFactionColorByReputation(faction.PlayerReputation);
			}
			Localization.ActualizeFontAndSize(_factionName);
			Localization.ActualizeFontAndSize(_powerAndReputation, TextContext.SmallNumbers);
			if (selectedFaction)
			{
				_visualWrapper.MakeLightGreen(_subscribed);
			}
			else
			{
				_visualWrapper.MakeGreen(_subscribed);
			}
		}

		public void Unselect()
		{
			_visualWrapper.MakeGreen(_subscribed);
		}

		private void Awake()
		{
			// Subscribed once in Awake; SelectFaction raises OnSelected and then restyles.
			_button.OnClick += SelectFaction;
		}

		private void SelectFaction(CommonButton obj, int clickCount)
		{
			this.OnSelected(this);
			_visualWrapper.MakeLightGreen(_subscribed);
		}
	}
}
