/*
 * Overlay listing the abilities the player can pick for one project parameter. Show returns the
 * old panels to the pool, sets the caption by parameter type and fills new panels. Talent
 * parameters list the talents of unlocked mercenaries, and perk slots list perks of unlocked
 * classes that are not in IgnoreIds. Weapon traits get only a caption. Clicking a panel reports
 * its id to the listener and hides the window.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace MELLAFEN;

public class MagnumProjectSelectAbilityWindow : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI _caption;

	[SerializeField]
	private CommonButton _closeButton;

	[SerializeField]
	private RectTransform _abilityPanelsRoot;

	[SerializeField]
	private ScrollRect _scrollRect;

	[SerializeField]
	private Pool _abilityPanelsPool;

	private readonly List<MagnumProjectAbilityPanel> _panels = new List<MagnumProjectAbilityPanel>();

	/// <summary>
	/// Ids already listed during the current Show, so an ability shared by several records appears
	/// once.
	/// </summary>
	private readonly List<string> _usedPerkIds = new List<string>();

	[Inject(false)]
	private readonly Mercenaries _mercenaries;

	private ISelectAbilityListener _listener;

	/// <summary>
	/// Filled by callers; it filters only perk lists, not talents, and MagnumCreateProjectWindow
	/// clears it when disabled.
	/// </summary>
	public List<string> IgnoreIds { get; } = new List<string>();

	public void Show(MagnumProjectParameter parameter, ISelectAbilityListener listener, bool showOriginalAbility = false)
	{
		FreePanels();
		_listener = listener;
		switch (parameter.ParameterType)
		{
		case MagnumProjectParameterType.MeleeWeaponTrait:
		case MagnumProjectParameterType.RangeWeaponTrait:
			ConfigureCaption("ui.label.weapon_trait");
			break;
		case MagnumProjectParameterType.Talent:
			ConfigureCaption("perk.type_Talent");
			_usedPerkIds.Clear();
			foreach (MercenaryProfileRecord record in Data.MercenaryProfiles.Records)
			{
				// Only unlocked mercenary profiles contribute, each talent id once.
				if (_mercenaries.UnlockedMercenaries.Contains(record.Id) && !_usedPerkIds.Contains(record.TalentPerkId))
				{
					AddPanel().Initialize(record.TalentPerkId);
					_usedPerkIds.Add(record.TalentPerkId);
				}
			}
			break;
		case MagnumProjectParameterType.Perk0:
		case MagnumProjectParameterType.Perk1:
		case MagnumProjectParameterType.Perk2:
		case MagnumProjectParameterType.Perk3:
		case MagnumProjectParameterType.Perk4:
		case MagnumProjectParameterType.Perk5:
			ConfigureCaption("ui.label.perk");
			_usedPerkIds.Clear();
			foreach (MercenaryClassRecord classRecord in Data.MercenaryClasses.Records)
			{
				if (!_mercenaries.UnlockedClasses.Contains(classRecord.Id))
				{
					continue;
				}
				foreach (string perkId in classRecord.PerkIds)
				{
					// With showOriginalAbility set, the listener's original ability skips both the
					// ignore list and the duplicate check.
					if ((!IgnoreIds.Contains(perkId) && !_usedPerkIds.Contains(perkId)) || (showOriginalAbility && perkId == listener.OriginalAbility))
					{
						AddPanel().Initialize(perkId);
						_usedPerkIds.Add(perkId);
					}
				}
			}
			break;
		}
		// Each Show starts scrolled to the top.
		_scrollRect.normalizedPosition = Vector2.up;
		base.gameObject.SetActive(value: true);
	}

	public void Hide()
	{
		if (base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(value: false);
		}
	}

	private void Awake()
	{
		_closeButton.OnClick += CloseButtonOnClick;
	}

	private void CloseButtonOnClick(CommonButton arg1, int arg2)
	{
		Hide();
	}

	private void ConfigureCaption(string captionTag)
	{
		_caption.text = FormatHelper.ColorFirstLetter(Localization.Get(captionTag), Colors.White);
		Localization.ActualizeFontAndSize(_caption, TextContext.WindowCaption);
	}

	private void FreePanels()
	{
		foreach (MagnumProjectAbilityPanel panel in _panels)
		{
			panel.Clicked -= AbilityPanelOnClicked;
			// The handler is removed before pooling so a reused panel never calls it twice.
			_abilityPanelsPool.Put(panel.gameObject, false);
		}
		_panels.Clear();
	}

	private void AbilityPanelOnClicked(string obj)
	{
		_listener.AbilitySelected(obj);
		Hide();
	}

	private MagnumProjectAbilityPanel AddPanel()
	{
		MagnumProjectAbilityPanel component = _abilityPanelsPool.Take().GetComponent<MagnumProjectAbilityPanel>();
		component.Clicked += AbilityPanelOnClicked;
		component.transform.SetParent(_abilityPanelsRoot, worldPositionStays: false);
		// Each new panel goes before the earlier ones, so the displayed order is the reverse of
		// the order added.
		component.transform.SetAsFirstSibling();
		_panels.Add(component);
		return component;
	}
}
