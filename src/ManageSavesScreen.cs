/*
 * Lists one save-slot panel per slot id in the fixed list 0, 1, 2, taking panels from a pool and
 * parenting them under a shared container. RefreshSlots returns every current panel to the pool
 * and rebuilds the whole list. For each slot it reads metadata and a load error from the
 * SaveManager, then sets the panel up as an existing save or an empty slot, depending on whether
 * that slot's session file exists. Start requests from panels are forwarded through OnStartGame.
 * Remove requests first show a confirm dialog, then delete the save and rebuild the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.MainMenu)]
    public class ManageSavesScreen : MonoBehaviour
    {
        [SerializeField]
        private Pool _savedSlotPanelPool;
        [SerializeField]
        private GameObject _savedSlotPanelParent;
        [SerializeField]
        private ScrollRect _savedSlotsScrollRect;

        /// <summary>
        /// Panels currently taken from the pool, in the same order as _fakeSaveSlots.
        /// </summary>
        private readonly List<SavedSlotPanel> _savedSlotPanels = new();
        /// <summary>
        /// Slot ids in display order; with 0, 1, 2 a panel's list index equals its slot id.
        /// </summary>
        private readonly List<int> _fakeSaveSlots = new List<int> { 0, 1, 2 };
        /// <summary>
        /// The empty default handler lets Invoke run safely when nothing has subscribed.
        /// </summary>
        public event System.Action<int, bool> OnStartGame = (_, __) => { return; };
        [SerializeField] private CommonButton _backBtn;
        [Inject] private readonly SaveManager _saveManager;

        public void RefreshSlots()
        {
            // Freeing first keeps panels from piling up and stops a reused panel from getting its
            // handlers twice.
            FreeSavedSlotPanels();
            foreach (var slotId in _fakeSaveSlots)
            {
                // Metadata and error are read for every slot, even empty ones; CreateSaveSlotPanel
                // decides whether they are used.
                var metaData = _saveManager.LoadMetadata(slotId);
                var error = _saveManager.GetSlotError(slotId);
                CreateSaveSlotPanel(slotId, metaData, error);
            }
        }

        private void Awake()
        {
            _backBtn.OnClick += BackBtnOnClick;
        }

        private void OnEnable()
        {
            RefreshSlots();
            UI.Navigation.Select(_savedSlotPanels[0]);
        }

        private void BackBtnOnClick(CommonButton obj, int clickCount)
        {
            UI.Back();
        }

        private void CreateSaveSlotPanel(int slotId, SavedGameMetadata gameMetadata, ELoadResult slotError)
        {
            var panelObj = _savedSlotPanelPool.Take();
            var panel = panelObj.GetComponent<SavedSlotPanel>();
            // These subscriptions are undone in FreeSavedSlotPanels before the panel goes back to
            // the pool.
            panel.OnRemoveSlot += SlotOnRemoveSlot;
            panel.OnStartGame += SlotOnStartGame;
            // Passing false keeps the panel's local layout values instead of preserving its world
            // position.
            panel.transform.SetParent(_savedSlotPanelParent.transform, false);
            panel.SetSlotId(slotId);
            // The session file decides the mode, e.g. slot 1 checks "slot_1_session.dat".
            if (SingletonMonoBehaviour<FileManager>.Instance.IsFileExist(string.Format("slot_{0}_session.dat", slotId)))
            {
                panel.ConfigureForExistingSave(gameMetadata, slotError);
            }
            else
            {
                panel.ConfigureForEmptySlot();
            }

            _savedSlotPanels.Add(panel);
            // (0, 1) is the top of the scroll view, so each rebuild starts scrolled to the top.
            _savedSlotsScrollRect.normalizedPosition = Vector2.up;
        }

        private void FreeSavedSlotPanels()
        {
            foreach (var savedSlotPanel in _savedSlotPanels)
            {
                savedSlotPanel.OnRemoveSlot -= SlotOnRemoveSlot;
                savedSlotPanel.OnStartGame -= SlotOnStartGame;
                _savedSlotPanelPool.Put(savedSlotPanel.gameObject);
            }

            // The list is cleared after the loop, because changing it inside the foreach would
            // throw.
            _savedSlotPanels.Clear();
        }

        private void SlotOnStartGame(int gameSlot, bool newGame)
        {
            OnStartGame.Invoke(gameSlot, newGame);
        }

        private void SlotOnRemoveSlot(int gameSlot)
        {
            UI.Chain<ConfirmDialogWindow>()
                .Invoke(dialog => dialog.Configure(option =>
                        {
                            // Any option other than Yes leaves the save untouched.
                            if (option == ConfirmDialogWindow.Option.Yes)
                            {
                                _saveManager.RemoveSlotSave(gameSlot);
                                RefreshSlots();
                                // The list index equals the slot id, so this selects the rebuilt
                                // panel for the slot just cleared.
                                UI.Navigation.Select(_savedSlotPanels[gameSlot]);
                            }
                        },
                        "ui.dialog.slot_delete_desc")).Show();
        }
    }
}
