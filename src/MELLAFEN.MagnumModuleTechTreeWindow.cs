/*
 * Shows the perk tree of one module and lets the player buy perks from it. Configure stores the
 * module id, sets the caption and calls RefreshGrid, which hides and repositions every tech panel,
 * returns arrows to the pool, then activates one panel per perk of that module and draws an arrow
 * from each of its parents. Clicking an upgradable panel opens a confirmation; on Yes the price
 * items are removed, a sound plays, the perk is added and the grid is rebuilt. Process hands the
 * back and slide keys to SpaceshipScreen.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN;

[UIView(GameLoopGroup.Space, false, false)]
public class MagnumModuleTechTreeWindow : MonoBehaviour, IProcessable
{
	[SerializeField]
	private CommonButton _closeButton;

	[SerializeField]
	private TextMeshProUGUI _caption;

	[SerializeField]
	private List<MagnumTechTreePanel> _techPanels;

	[SerializeField]
	private List<RectTransform> _gridCells;

	[SerializeField]
	private RectTransform _arrowsRoot;

	[SerializeField]
	private Pool _arrowsPool;

	private readonly List<MagnumTechTreeArrow> _arrows = new List<MagnumTechTreeArrow>();

	[Inject(false)]
	private readonly MagnumProgression _magnumSpaceship;

	[Inject(false)]
	private readonly MagnumCargo _magnumCargo;

	[Inject(false)]
	private readonly Mercenaries _mercenaries;

	private MagnumTechTreePanel _panelToUpgrade;

	private string _moduleId;

	public void Configure(string moduleId)
	{
		_moduleId = moduleId;
		_caption.text = FormatHelper.ColorFirstLetter(Localization.Get("ui.magnum.module." + moduleId + ".treecaption"), Colors.White);
		Localization.ActualizeFontAndSize(_caption, TextContext.IgnoreSize);
		RefreshGrid();
	}

	public void Process(out bool interruptProcessing)
	{
		interruptProcessing = false;
		InputController instance = SingletonMonoBehaviour<InputController>.Instance;
		if (instance.IsKeyDown("Back", "UI") || instance.IsKeyDown("SlideLeft", "UI") || instance.IsKeyDown("SlideRight", "UI"))
		{
			// SpaceshipScreen's own Process handles these keys and decides interruptProcessing.
			UI.Get<SpaceshipScreen>().Process(out interruptProcessing);
		}
	}

	private void Awake()
	{
		_closeButton.OnClick += CloseButtonOnClick;
		foreach (MagnumTechTreePanel techPanel in _techPanels)
		{
			techPanel.OnClick += TechPanelOnClick;
		}
	}

	private void RefreshGrid()
	{
		for (int i = 0; i < _techPanels.Count; i++)
		{
			_techPanels[i].gameObject.SetActive(value: false);
			// Each panel returns to its cell on every refresh; _gridCells needs at least as many
			// entries as _techPanels.
			_techPanels[i].transform.localPosition = _gridCells[i].localPosition;
		}
		FreeArrows();
		foreach (MagnumPerkRecord record in Data.MagnumPerks.Records)
		{
			if (!record.ModuleId.Equals(_moduleId))
			{
				continue;
			}
			// Row-major grid six columns wide: X 2, Y 1 gives index 8.
			int index = record.PositionInGraph.Y * 6 + record.PositionInGraph.X;
			MagnumTechTreePanel magnumTechTreePanel = _techPanels[index];
			bool isPurchased = _magnumSpaceship.IsPerkPurchased(record.Id);
			bool canUpgrade = false;
			bool canUpgradeWithSkills = false;
			if (!isPurchased)
			{
				// canUpgrade ignores skill requirements and canUpgradeWithSkills includes them;
				// both stay false once the perk is owned.
				canUpgrade = _magnumSpaceship.CanUpgradePerk(record.Id, skipSkillsCheck: true);
				canUpgradeWithSkills = _magnumSpaceship.CanUpgradePerk(record.Id, skipSkillsCheck: false);
			}
			foreach (string parent in record.Parents)
			{
				MagnumPerkRecord parentRecord = Data.MagnumPerks.GetRecord(parent);
				bool isParentPurchased = _magnumSpaceship.IsPerkPurchased(parent);
				bool canUpgradeParent = false;
				if (!isParentPurchased)
				{
					canUpgradeParent = _magnumSpaceship.CanUpgradePerk(parent, skipSkillsCheck: false);
				}
				// Red when the parent is neither owned nor upgradable, when the child is neither
				// owned nor upgradable, or when child and parent are both upgradable at once.
				bool isRed = (!isParentPurchased && !canUpgradeParent) || (!isPurchased && !canUpgrade) || (canUpgrade && canUpgradeParent);
				AddArrow(parentRecord, record, isRed);
			}
			magnumTechTreePanel.Initialize(record, isPurchased, canUpgrade, canUpgradeWithSkills);
			magnumTechTreePanel.gameObject.SetActive(value: true);
		}
	}

	private void FreeArrows()
	{
		foreach (MagnumTechTreeArrow arrow in _arrows)
		{
			_arrowsPool.Put(arrow.gameObject, false);
		}
		_arrows.Clear();
	}

	private void AddArrow(MagnumPerkRecord parentPerk, MagnumPerkRecord childPerk, bool isRed)
	{
		GameObject obj = _arrowsPool.Take();
		MagnumTechTreeArrow component = obj.GetComponent<MagnumTechTreeArrow>();
		component.transform.SetParent(_arrowsRoot, worldPositionStays: false);
		_arrows.Add(component);
		// Arrows sit at the top-left of the two cells, 40 units per cell plus a 20 offset: min X 1
		// and min Y 2 give (60, -100). Different rows make the arrow vertical.
		bool isVertical = parentPerk.PositionInGraph.Y != childPerk.PositionInGraph.Y;
		int minX = Mathf.Min(parentPerk.PositionInGraph.X, childPerk.PositionInGraph.X);
		int minY = Mathf.Min(parentPerk.PositionInGraph.Y, childPerk.PositionInGraph.Y);
		float x = 20f + minX * 40f;
		float y = -20f + minY * -40f;
		component.Initialize(new Vector2(x, y), isVertical, isRed);
	}

	private void CloseButtonOnClick(CommonButton arg1, int arg2)
	{
		UI.Hide<MagnumModuleTechTreeWindow>();
	}

	private void TechPanelOnClick(MagnumTechTreePanel obj)
	{
		// Stored for the confirmation callback. The dialog opens only if the perk passes the check
		// that skips skills.
		_panelToUpgrade = obj;
		if (_magnumSpaceship.CanUpgradePerk(obj.Record.Id, skipSkillsCheck: true))
		{
			UI.Chain<ConfirmMagnumUpgradeWindow>().Invoke(delegate(ConfirmMagnumUpgradeWindow v)
			{
				v.Configure(ConfirmUpgradePerkDialogOnOptionSelected, obj.Record);
			}).Show();
		}
	}

	private void ConfirmUpgradePerkDialogOnOptionSelected(ConfirmMagnumUpgradeWindow.Option obj)
	{
		if (obj != ConfirmMagnumUpgradeWindow.Option.Yes)
		{
			return;
		}
		// One item is removed per UpgradePrice entry, so a repeated id is removed once for each
		// time it appears.
		foreach (string item in _panelToUpgrade.Record.UpgradePrice)
		{
			ItemInteractionSystem.RemoveSpecificItem(_magnumCargo, _mercenaries, item, 1);
		}
		// Perks without a DepartmentId play the major-upgrade sound; all others play the minor
		// one.
		if (string.IsNullOrEmpty(_panelToUpgrade.Record.DepartmentId))
		{
			SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.MagnumMajorUpgrade);
		}
		else
		{
			SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.MagnumMinorUpgrade);
		}
		_magnumSpaceship.AddPerk(_panelToUpgrade.Record.Id, false);
		// Rebuilding updates panel states and arrow colours for the new perk.
		RefreshGrid();
	}
}
