/*
 * Shows one panel for each mercenary whose state is Training, plus an empty-slot panel while there
 * are fewer panels than the training center's operator limit. The panels are rebuilt from a pool
 * every time the window is enabled. A panel's Canceled event opens a confirm dialog, and only a
 * Yes answer passes the remembered mercenary on through CancelTraining. Clicking the empty slot
 * raises SelectNewMercenaryForTraining, so both actions are left to the subscribers of this
 * window's events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	[UIView(GameLoopGroup.Space, false, false)]
	public class MagnumTrainingMercenariesWindow : MonoBehaviour
	{
		[Inject] private readonly SpaceTime _spaceTime;
		[Inject] private readonly MagnumProgression _magnumSpaceship;
		[Inject] private readonly Mercenaries _mercenaries;

		[SerializeField] private CommonButton _backButton;
		[SerializeField] private RectTransform _panelsRoot;
		[SerializeField] private Pool _panelsPool;
		[SerializeField] private ScrollRect _scrollRect;
		[SerializeField] private MagnumEmptyProjectPanel _emptyProjectPanel;

		/// <summary>
		/// Holds the mercenary between a panel's cancel request and the dialog's answer; a second
		/// request made before the answer replaces it.
		/// </summary>
		private Mercenary _mercToCancel;

		private readonly List<MagnumTrainedMercPanel> _panels = new List<MagnumTrainedMercPanel>();

		/// <summary>
		/// Both events start with empty handlers, so raising them needs no null check.
		/// </summary>
		public event Action<Mercenary> CancelTraining = a => { };
		public event Action SelectNewMercenaryForTraining = () => { };

		private void Awake()
		{
			_backButton.OnClick += BackButtonOnClick;
			_emptyProjectPanel.ActionSlotClicked += EmptySlotPanelOnActionSlotClicked;
		}

		private void OnEnable()
		{
			// Returns the panels from the previous showing to the pool first, so reopening the
			// window does not duplicate them.
			FreePanels();

			_scrollRect.normalizedPosition = Vector2.up;

			int unlockedSlots = _magnumSpaceship.TrainingCenterOperatorsLimit;

			foreach (var mercenary in _mercenaries.Values)
			{
				if (mercenary.State == MercenaryState.Training)
				{
					AddPanel().Initialize(_spaceTime, mercenary);
				}
			}

			_emptyProjectPanel.transform.SetAsLastSibling();
			// For example, with a limit of 3 and 2 mercenaries in training the empty slot shows;
			// with 3 in training it is hidden.
			_emptyProjectPanel.gameObject.SetActive(_panels.Count < unlockedSlots);

			// Navigation starts on the first training panel. The empty slot is registered only
			// when it is the sole element shown.
			if (_panels.Count > 0)
			{
				foreach (var panel in _panels)
				{
					UI.Navigation.RegisterElement(panel);
				}
				UI.Navigation.Select(_panels[0]);
			}
			else if (_emptyProjectPanel.gameObject.activeSelf)
			{
				UI.Navigation.RegisterElement(_emptyProjectPanel);
				UI.Navigation.Select(_emptyProjectPanel);
			}
		}

		private void BackButtonOnClick(CommonButton arg1, int arg2)
		{
			UI.Back();
		}

		private void EmptySlotPanelOnActionSlotClicked()
		{
			SelectNewMercenaryForTraining();
		}

		private void FreePanels()
		{
			foreach (var panel in _panels)
			{
				// Unsubscribing before pooling keeps a reused panel from calling this handler
				// twice.
				panel.Canceled -= MercenaryTrainingCanceled;
				_panelsPool.Put(panel.gameObject);
			}

			_panels.Clear();
		}

		private MagnumTrainedMercPanel AddPanel()
		{
			var panel = _panelsPool.Take().GetComponent<MagnumTrainedMercPanel>();
			panel.transform.SetParent(_panelsRoot, false);
			panel.transform.SetAsLastSibling();
			panel.Canceled += MercenaryTrainingCanceled;

			_panels.Add(panel);

			return panel;
		}

		private void MercenaryTrainingCanceled(Mercenary obj)
		{
			_mercToCancel = obj;

			UI.Chain<ConfirmDialogWindow>()
				.Invoke(v => { v.Configure(ConfirmCancelTrainingDialog, "ui.dialog.confirm_canceltraining"); })
				.Show();
		}

		private void ConfirmCancelTrainingDialog(ConfirmDialogWindow.Option obj)
		{
			if (obj == ConfirmDialogWindow.Option.Yes)
			{
				CancelTraining(_mercToCancel);
			}
		}
	}
}
