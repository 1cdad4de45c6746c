/*
 * Navigable button that summarises the installed user mods. On enable it picks a background sprite
 * depending on whether any mod is present. On hover or navigation selection it shows a tooltip
 * listing mod titles in green, or a localized "no mods" line. Select and Diselect forward to the
 * button's hover handlers and to this panel's own pointer handlers.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN;

public class InstalledModsPanel : Navigable, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	[SerializeField]
	private CommonButton _button;

	[SerializeField]
	private Sprite _normalBgSprite;

	[SerializeField]
	private Sprite _noModsBgSprite;

	[Inject]
	private readonly UserMods _userMods;

	/// <summary>
	/// Prevents showing the tooltip twice, and prevents hiding a tooltip this panel did not show.
	/// </summary>
	private bool _tooltipShowing;

	public override void Select()
	{
		_button.OnPointerEnter(null);
		OnPointerEnter(null);
	}

	public override void Diselect()
	{
		_button.OnPointerExit(null);
		OnPointerExit(null);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Sprite backgroundSprite = ((_userMods.Values.Count != 0) ? _normalBgSprite : _noModsBgSprite);
		_button.RefreshNormalBackground(backgroundSprite);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Hides a tooltip that is still open when the panel is disabled mid-hover.
		OnPointerExit(null);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (!_tooltipShowing)
		{
			_tooltipShowing = true;
			if (_userMods.Values.Count == 0)
			{
				string text = FormatHelper.WrapInColor(Localization.Get("ui.label.no_mods_installed"), Colors.AltGreen);
				SingletonMonoBehaviour<TooltipFactory>.Instance.ShowSimpleTextTooltip(text);
				return;
			}
			// One title per line, so two mods give two lines wrapped together in green.
			string text2 = FormatHelper.WrapInColor(string.Join(Environment.NewLine, _userMods.Values.Select((UserMod t) => t.Title)), Colors.Green);
			SingletonMonoBehaviour<TooltipFactory>.Instance.ShowSimpleTextTooltip(text2);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (_tooltipShowing)
		{
			_tooltipShowing = false;
			SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
		}
	}
}
