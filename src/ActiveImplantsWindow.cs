/*
 * Shows one pooled ActiveImplantPanel per implant key in the player's ImplantActivesMap while the
 * window is enabled, and returns those panels to the pool when it is disabled. Each opening
 * therefore rebuilds the list from current data. Hotkeys are passed on to DungeonHudScreen, and
 * the close button closes the window through UI.Back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	[UIView(GameLoopGroup.Dungeon, false, false)]
	public class ActiveImplantsWindow : MonoBehaviour, IProcessable
	{
		[SerializeField] private CommonButton _closeButton;
		[SerializeField] private ScrollRect _scrollRect;
		[SerializeField] private Transform _panelsParent;
		[SerializeField] private Pool _panelsPool;

		[Inject(false)] private readonly Creatures _creatures;
		[Inject(false)] private readonly RaidMetadata _raidMetadata;

		/// <summary>
		/// Holds the panels taken from the pool so FreePanels can return exactly those; it is
		/// cleared afterwards so a later disable does not return them a second time.
		/// </summary>
		private List<ActiveImplantPanel> _panels = new();

		public void Process(out bool interruptProcessing)
		{
			interruptProcessing = false;
			UI.Get<DungeonHudScreen>().ProcessScreensHotkeyMap(ref interruptProcessing);
		}

		private void Awake()
		{
			_closeButton.OnClick += CloseButtonOnClick;
		}

		private void OnEnable()
		{
			RefreshImplants();
		}

		private void OnDisable()
		{
			FreePanels();
		}

		private void RefreshImplants()
		{
			// Panels are added in the map's key order with worldPositionStays false, so each one
			// takes the parent's layout.
			foreach (var activeImplant in _creatures.Player.CreatureData.ImplantActivesMap.Keys)
			{
				var implantRecord = Data.Items.GetSimpleRecord<ImplantRecord>(activeImplant);
				var panel = _panelsPool.Take().GetComponent<ActiveImplantPanel>();
				panel.Initialize(_creatures.Player, implantRecord, _raidMetadata);
				panel.transform.SetParent(_panelsParent, false);
				_panels.Add(panel);
			}
		}

		private void FreePanels()
		{
			foreach (var panel in _panels)
			{
				_panelsPool.Put(panel.gameObject, true);
			}

			_panels.Clear();
		}

		private void CloseButtonOnClick(CommonButton arg1, int arg2)
		{
			UI.Back();
		}
	}
}
