/*
 * A selectable difficulty preset entry. A caller supplies the icons and the preset id, then
 * SetContent fills the localized caption and description. ToggleActivePreset restyles the entry,
 * and confirming or clicking it raises OnDifficultySwitch with the preset id.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class DifficultyPanel : Navigable
	{
		public string PresetId { get; private set; }

		/// <summary>
		/// Starts with an empty handler, so the event can be raised without a null check even when
		/// nothing has subscribed.
		/// </summary>
		public event Action<string> OnDifficultySwitch = a => { };

		[SerializeField]
		private Image _currentIcon;

		[SerializeField]
		private LocalizableLabel _captionLabel;

		[SerializeField]
		private LocalizableLabel _descLabel;

		[SerializeField]
		private TextMeshProUGUI _descTmp;

		[SerializeField]
		private TextMeshProUGUI _caption;

		[SerializeField]
		private Image _border;

		private Sprite _inactiveIcon;

		private Sprite _activeIcon;

		public override void Select()
		{
			_border.enabled = true;
		}

		public override void Diselect()
		{
			_border.enabled = false;
		}

		public override void EvaluateConfirm()
		{
			SwitchButtonClicked();
		}

		public void SetIcons(Sprite inactive, Sprite active)
		{
			_activeIcon = active;
			_inactiveIcon = inactive;
		}

		public void SetPresetId(string id)
		{
			PresetId = id;
		}

		/// <summary>
		/// The label keys are built from PresetId, so SetPresetId has to be called before this.
		/// </summary>
		public void SetContent()
		{
			_captionLabel.ChangeLabel("ui.difficulty." + PresetId + ".name");
			_descLabel.ChangeLabel("ui.difficulty." + PresetId + ".desc");
		}

		public void ToggleActivePreset(bool isActive)
		{
			_currentIcon.sprite = (isActive ? _activeIcon : _inactiveIcon);
			_caption.color = (isActive ? Colors.White : Colors.Green);
			_descTmp.color = (isActive ? Colors.Green : Colors.AltGreen);
		}

		public void SwitchButtonClicked()
		{
			OnDifficultySwitch(PresetId);
		}
	}
}
