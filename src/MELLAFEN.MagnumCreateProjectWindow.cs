/*
 * Runs the window where the player sets up a development project. Configure loads or creates the
 * project for a develop id, clears its pending modifications and reads the station bonuses for the
 * project type. It then activates the one layout block of that type and sets the caption. Update
 * sums the active layout's positive and negative modification counts each frame, and when that sum
 * changes RefreshModificationsCount rebuilds the pooled price panels and sets the start button's
 * state and label. The start button sends the changed parameter values through ProjectCreated.
 * Update dereferences _activeLayout, so Configure has to run before the window's first Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace MELLAFEN;

[UIView(GameLoopGroup.Space, false, false)]
public class MagnumCreateProjectWindow : MonoBehaviour {
	/// <summary>
	/// Arguments are the project, a map from parameter id to chosen value, and the positive and
	/// negative modification counts. The empty delegate lets the event be raised without a null
	/// check.
	/// </summary>
	public event Action<MagnumProject, Dictionary<string, string>, int, int> ProjectCreated = delegate
	{
	};

	public event Action<string> OnReCloneRequested = delegate
	{
	};

	[SerializeField]
	private TextMeshProUGUI _caption;

	[SerializeField]
	private TextMeshProUGUI _modificationsCount;

	[SerializeField]
	private List<MagnumProjectLayoutBlock> _layouts;

	[SerializeField]
	private Image _pricesBackground;

	[SerializeField]
	private CommonButton _backButton;

	[SerializeField]
	private CommonButton _startDevelopmentButton;

	[SerializeField]
	private RectTransform _pricesRoot;

	[SerializeField]
	private Pool _pricesPool;

	[SerializeField]
	private Sprite _pricesNormalBgSprite;

	[SerializeField]
	private Sprite _pricesRedBgSprite;

	[SerializeField]
	[SubInject]
	private MagnumProjectSelectAbilityWindow _selectAbilityWindow;

	private readonly List<MagnumProjectPricePanel> _pricePanels = new List<MagnumProjectPricePanel>();

	[Inject(false)]
	private readonly MagnumProgression _magnumSpaceship;

	[Inject(false)]
	private readonly MagnumProjects _magnumProjects;

	[Inject(false)]
	private readonly Mercenaries _mercenaries;

	[Inject(false)]
	private readonly MagnumCargo _magnumCargo;

	private MagnumProject _project;

	private MagnumProjectLayoutBlock _activeLayout;

	/// <summary>
	/// -1 until Configure seeds it with the layout's current sum, so Update refreshes only when the
	/// sum changes.
	/// </summary>
	private int _prevModsCount = -1;

	/// <summary>
	/// Fraction of the project's ModifyLevelLimit added as a bonus in SetModsCountText; stays 0
	/// unless the project type is an armor piece or a weapon.
	/// </summary>
	private float _levelLimitPercent;

	/// <summary>
	/// -1 turns off the total-modifications check; only MercenaryClass projects set a limit.
	/// </summary>
	private int _modsLimit = -1;

	public void Configure(MagnumProjectType projectType, string developId)
	{
		// An existing project record for the id is reused; otherwise a new one is created and
		// registered.
		_project = _magnumProjects.Get(developId);
		if (_project == null)
		{
			_project = new MagnumProject(projectType, developId);
			MagnumDevelopmentSystem.InjectProjectRecord(_project);
		}
		// Pending selections from an earlier opening of the window are dropped before the layout
		// is initialized.
		_project.UpcomingModifications.Clear();
		_project.UpcomingModificationsCount = 0;
		int additionalGrade = 0;
		// Held at 1 and passed to the layout unchanged.
		float qualityBoost = 1f;
		_levelLimitPercent = 0f;
		_modsLimit = -1;
		switch (projectType)
		{
		case MagnumProjectType.Armor:
		case MagnumProjectType.Helmet:
		case MagnumProjectType.Boots:
		case MagnumProjectType.Leggings:
			additionalGrade = (int)_magnumSpaceship.ArmorStationAdditGradeUpgraded;
			_levelLimitPercent = _magnumSpaceship.ArmorStationMaxLevelLimit;
			break;
		case MagnumProjectType.RangeWeapon:
		case MagnumProjectType.MeleeWeapon:
			additionalGrade = (int)_magnumSpaceship.WeaponStationAdditGradeUpgrade;
			_levelLimitPercent = _magnumSpaceship.WeaponStationMaxLevelLimit;
			break;
		case MagnumProjectType.MercenaryClass:
			_modsLimit = (int)_magnumSpaceship.MemoryDefragPerksUpgradeLimit;
			break;
		}
		foreach (MagnumProjectLayoutBlock layout in _layouts)
		{
			// Every layout is unsubscribed first, so only the active one forwards re-clone
			// requests and reopening never stacks a second handler on it.
			layout.OnReCloneRequested -= HandleReCloneRequested;
			if (layout.ProjectType == projectType)
			{
				_activeLayout = layout;
				_activeLayout.Initialize(_project, _mercenaries, additionalGrade, _levelLimitPercent, qualityBoost);
				_activeLayout.OnReCloneRequested += HandleReCloneRequested;
			}
			layout.gameObject.SetActive(layout.ProjectType == projectType);
		}
		string format = Localization.Get("ui.magnum.project.develope");
		switch (projectType)
		{
		case MagnumProjectType.Armor:
		case MagnumProjectType.Boots:
		case MagnumProjectType.Helmet:
		case MagnumProjectType.Leggings:
		case MagnumProjectType.MeleeWeapon:
		case MagnumProjectType.RangeWeapon:
		{
			// The localization key prefix follows the type: item, spec or class. Types not listed
			// here leave the caption as it was.
			string itemName = Localization.Get("item." + _project.DevelopId + ".name");
			ConfigureCaption(FormatHelper.SafeFormat(format, FormatHelper.WrapInColor(itemName, Colors.White)));
			break;
		}
		case MagnumProjectType.Mercenary:
		{
			string specName = Localization.Get("spec." + _project.DevelopId + ".name");
			ConfigureCaption(FormatHelper.SafeFormat(format, FormatHelper.WrapInColor(specName, Colors.White)));
			break;
		}
		case MagnumProjectType.MercenaryClass:
		{
			string className = Localization.Get("class." + _project.DevelopId + ".name");
			ConfigureCaption(FormatHelper.SafeFormat(format, FormatHelper.WrapInColor(className, Colors.White)));
			break;
		}
		}
		// Seeding the last-seen sum here keeps the first Update from refreshing a second time.
		_prevModsCount = _activeLayout.PositiveModificationsCount + _activeLayout.NegativeModificationsCount;
		RefreshModificationsCount(_prevModsCount);
	}

	private void Awake()
	{
		_backButton.OnClick += BackButtonOnClick;
		_startDevelopmentButton.OnClick += StartDevelopmentButtonOnClick;
	}

	private void OnDisable()
	{
		_selectAbilityWindow.IgnoreIds.Clear();
		_selectAbilityWindow.Hide();
	}

	private void Update()
	{
		// Polled every frame; the refresh runs only when the sum differs from the last one seen.
		int modsCount = _activeLayout.PositiveModificationsCount + _activeLayout.NegativeModificationsCount;
		if (modsCount != _prevModsCount)
		{
			_prevModsCount = modsCount;
			RefreshModificationsCount(modsCount);
		}
	}

	private void ConfigureCaption(string content)
	{
		_caption.text = FormatHelper.ColorFirstLetter(content, Colors.White);
		Localization.ActualizeFontAndSize(_caption, TextContext.WindowCaption);
	}

	private void FreePricePanels()
	{
		foreach (MagnumProjectPricePanel pricePanel in _pricePanels)
		{
			// Panels go back to the pool and the list is cleared, so AddPricePanel starts from
			// empty.
			_pricesPool.Put(pricePanel.gameObject, false);
		}
		_pricePanels.Clear();
	}

	private MagnumProjectPricePanel AddPricePanel()
	{
		GameObject gameObject = _pricesPool.Take();
		MagnumProjectPricePanel component = gameObject.GetComponent<MagnumProjectPricePanel>();
		// Keeps the panel's local layout under _pricesRoot; SetAsLastSibling keeps panels in the
		// order the prices are enumerated.
		component.transform.SetParent(_pricesRoot, worldPositionStays: false);
		component.transform.SetAsLastSibling();
		_pricePanels.Add(component);
		return component;
	}

	/// <summary>
	/// modsCount is the layout's positive plus negative count. The checks run in order: nothing
	/// selected, then over the limit, then affordability.
	/// </summary>
	private void RefreshModificationsCount(int modsCount)
	{
		_project.UpcomingModificationsCount = modsCount;
		FreePricePanels();
		// Already applied plus pending: with 3 applied and 2 pending the total is 5, and a
		// _modsLimit of 4 sends it to the limit branch.
		int totalModsCount = _project.ModificationsCount + modsCount;
		int positiveModificationsCount = _activeLayout.PositiveModificationsCount;
		int negativeModificationsCount = _activeLayout.NegativeModificationsCount;
		// The sum alone is not enough, since a negative count can cancel a positive one; all three
		// must be zero.
		if (modsCount == 0 && positiveModificationsCount == 0 && negativeModificationsCount == 0)
		{
			_startDevelopmentButton.SetInteractable(value: false);
			SetModsCountText(totalModsCount, Colors.Green);
			_startDevelopmentButton.ChangeLabel("ui.magnum.project.no_mods_selected");
			_pricesBackground.sprite = _pricesNormalBgSprite;
			return;
		}
		if (_modsLimit != -1 && totalModsCount > _modsLimit)
		{
			_startDevelopmentButton.SetInteractable(value: false);
			SetModsCountText(totalModsCount, Colors.LightRed);
			_startDevelopmentButton.ChangeLabel("ui.magnum.project.mods_limit_reached");
			_pricesBackground.sprite = _pricesRedBgSprite;
			return;
		}
		// The price range starts at the applied count plus the negative count and spans the
		// positive count. With 3 applied, negative -1 and positive 2, prices cover 2 to 4.
		int upcomingModificationsCount = _project.ModificationsCount + negativeModificationsCount;
		Dictionary<string, int> prices = MagnumDevelopmentSystem.GetPrices(_magnumSpaceship, _project, upcomingModificationsCount, upcomingModificationsCount + positiveModificationsCount);
		bool allAffordable = true;
		foreach (KeyValuePair<string, int> price in prices)
		{
			MagnumProjectPricePanel magnumProjectPricePanel = AddPricePanel();
			// Each price key is an item id, counted across mercenaries and cargo. Every panel is
			// still shown, but a single shortfall disables the start button.
			int availableCount = ItemInteractionSystem.Count(_mercenaries, _magnumCargo, price.Key);
			bool isAffordable = price.Value <= availableCount;
			if (!isAffordable)
			{
				allAffordable = false;
			}
			magnumProjectPricePanel.Initialize(price.Key, price.Value, isAffordable);
		}
		if (allAffordable)
		{
			_startDevelopmentButton.SetInteractable(value: true);
			int developmentTime = 0;
			// Time adds two spans from the same start: removals up to start minus the negative
			// count (2 to 3 in the example), and additions up to start plus the positive count (2
			// to 4).
			if (negativeModificationsCount < 0)
			{
				developmentTime += MagnumDevelopmentSystem.GetDevelopmentTime(_magnumSpaceship, _project, upcomingModificationsCount, upcomingModificationsCount - negativeModificationsCount);
			}
			if (positiveModificationsCount > 0)
			{
				developmentTime += MagnumDevelopmentSystem.GetDevelopmentTime(_magnumSpaceship, _project, upcomingModificationsCount, upcomingModificationsCount + positiveModificationsCount);
			}
			_startDevelopmentButton.CaptionLabel.SetRawText(Localization.Get("ui.label.start_development") + " - " + FormatHelper.ToLocalizedDaysAndHours(developmentTime));
			_pricesBackground.sprite = _pricesNormalBgSprite;
		}
		else
		{
			_startDevelopmentButton.SetInteractable(value: false);
			_startDevelopmentButton.ChangeLabel("ui.magnum.project.insufficient_resources");
			_pricesBackground.sprite = _pricesRedBgSprite;
		}
		// Yellow whenever prices were evaluated, affordable or not; red is used only for the limit
		// and green only for an empty selection.
		SetModsCountText(totalModsCount, Colors.Yellow);
	}

	private void SetModsCountText(int modsCount, Color color)
	{
		// The shown limit is ModifyLevelLimit plus its rounded percentage: 10 with a 0.3
		// percent-value gives 3, so "n/13".
		int bonusLimit = Mathf.RoundToInt(_project.ModifyLevelLimit * _levelLimitPercent);
		int limit = _project.ModifyLevelLimit + bonusLimit;
		// A computed limit of -1 shows the bare count.
		_modificationsCount.text = ((limit == -1) ? modsCount.ToString() : $"{modsCount}/{limit}");
		_modificationsCount.color = color;
		Localization.ActualizeFontAndSize(_modificationsCount, TextContext.None);
	}

	private void BackButtonOnClick(CommonButton arg1, int arg2)
	{
		UI.Back();
	}

	private void StartDevelopmentButtonOnClick(CommonButton obj, int clickCount)
	{
		// Counts are read from the layout at click time, not from the cached sum.
		int positiveModificationsCount = _activeLayout.PositiveModificationsCount;
		int negativeModificationsCount = _activeLayout.NegativeModificationsCount;
		_project.UpcomingModificationsCount = positiveModificationsCount + negativeModificationsCount;
		Dictionary<string, string> modifications = new Dictionary<string, string>();
		foreach (MagnumProjectParameterPanel parameterPanel in _activeLayout.ParameterPanels)
		{
			// Only parameters the player changed are sent; keys are parameter ids, and
			// Dictionary.Add throws on a repeated id.
			if (parameterPanel.ModificationsCount != 0)
			{
				modifications.Add(parameterPanel.ProjectParameter.Id, parameterPanel.GetCurrentValue());
			}
		}
		this.ProjectCreated(_project, modifications, positiveModificationsCount, negativeModificationsCount);
	}

	private void HandleReCloneRequested(string profileId)
	{
		this.OnReCloneRequested(profileId);
	}
}
