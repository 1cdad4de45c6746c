/*
 * Lists one ItemProductionPanel per production line slot. OnEnable scrolls to the top, rebuilds
 * the panels, registers them with UI navigation, selects the first one and shows the production
 * tutorial message. A start request from a panel is re-raised as SelectItemToProduce. Cancel
 * requests are applied through ItemProductionSystem, re-raised, and followed by a full rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN;

[UIView(GameLoopGroup.Space, false, false)]
public class MagnumProductionWindow : MonoBehaviour
{
	public event System.Action<int> SelectItemToProduce = delegate
	{
	};

	public event System.Action<int> CancelProduction = delegate
	{
	};

	public event System.Action<int, ProduceOrder> CancelQueuedProduction = delegate
	{
	};

	[SerializeField]
	private CommonButton _backButton;

	[SerializeField]
	private RectTransform _panelsRoot;

	[SerializeField]
	private Pool _panelsPool;

	[SerializeField]
	private ScrollRect _scrollRect;

	private readonly List<ItemProductionPanel> _panels = new List<ItemProductionPanel>();

	[Inject(false)]
	private readonly SpaceTime _spaceTime;

	[Inject(false)]
	private readonly MagnumCargo _magnumCargo;

	[Inject(false)]
	private readonly MagnumProgression _magnumSpaceship;

	[Inject(false)]
	private readonly Missions _missions;

	[Inject(false)]
	private readonly RaidMetadata _raidMetadata;

	[Inject(false)]
	private readonly StoryTriggers _storyTriggers;

	private void Awake()
	{
		_backButton.OnClick += BackButtonOnClick;
	}

	private void OnEnable()
	{
		_scrollRect.normalizedPosition = Vector2.up;
		InitPanels();
		if (_panels.Count > 0)
		{
			foreach (ItemProductionPanel panel in _panels)
			{
				UI.Navigation.RegisterElement(panel);
			}
			UI.Navigation.Select(_panels[0]);
		}
		TutorialSystem.ShowTutorialMessage(_missions, _raidMetadata, _storyTriggers, "tutorial.item_production", null, "ui.triggerdialog.jane");
	}

	private void InitPanels()
	{
		foreach (ItemProductionPanel panel in _panels)
		{
			panel.OnStartProduction -= OnStartProduction;
			panel.OnCancelProduction -= OnCancelProduction;
			panel.OnCancelQueuedProduction -= OnCancelQueuedProduction;
			// The pool holds the panel's parent object, since panels are found with
			// GetComponentInChildren. Handlers are removed first so a reused panel never reports
			// twice.
			_panelsPool.Put(panel.transform.parent.gameObject, false);
		}
		_panels.Clear();
		int queueCount = (int)_magnumSpaceship.ProdlineQueueCount;
		for (int i = 0; i < _magnumSpaceship.ProdlineSlotsCount; i++)
		{
			ItemProductionPanel productionPanel = _panelsPool.Take().GetComponentInChildren<ItemProductionPanel>();
			int lineIndex = i;
			productionPanel.OnStartProduction += OnStartProduction;
			productionPanel.OnCancelProduction += OnCancelProduction;
			productionPanel.OnCancelQueuedProduction += OnCancelQueuedProduction;
			// Each line index gets an order list in the cargo's dictionary, and the panel receives
			// that same list, not a copy.
			if (!_magnumCargo.ItemProduceOrders.ContainsKey(lineIndex))
			{
				_magnumCargo.ItemProduceOrders.Add(lineIndex, new List<ProduceOrder>());
			}
			// Every panel gets the same queue length from progression and the current space time.
			productionPanel.Initialize(lineIndex, _magnumCargo.ItemProduceOrders[lineIndex], queueCount, _spaceTime.Time);
			productionPanel.transform.parent.SetParent(_panelsRoot, worldPositionStays: false);
			productionPanel.transform.parent.SetAsLastSibling();
			_panels.Add(productionPanel);
		}
	}

	private void BackButtonOnClick(CommonButton arg1, int arg2)
	{
		UI.Back();
	}

	private void OnStartProduction(int lineIndex)
	{
		this.SelectItemToProduce(lineIndex);
	}

	private void OnCancelProduction(int lineIndex)
	{
		ItemProductionSystem.CancelProduction(_magnumCargo, _spaceTime, lineIndex);
		this.CancelProduction(lineIndex);
		// Rebuilt so panels show the orders left after the cancel.
		InitPanels();
	}

	private void OnCancelQueuedProduction(int lineIndex, ProduceOrder order)
	{
		ItemProductionSystem.CancelProduction(_magnumCargo, _spaceTime, lineIndex, order);
		this.CancelQueuedProduction(lineIndex, order);
		InitPanels();
	}
}
