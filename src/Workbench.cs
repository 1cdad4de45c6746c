/*
 * Opens the workbench window for `_workbenchId`. When `_singleUniqueReceipt` is set, the window is
 * limited to one saved receipt, drawn at random from the receipts that allow this workbench and
 * need no perks. Interaction works only when an ObstacleHealth is present and its destruction
 * stage is -1 or 0; otherwise an empty-attack UI sound plays. RandomizeSingleReceipt runs on
 * Initialize and again whenever the stored id no longer resolves to a receipt.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public class Workbench : MapObstacleComponent , IFreeInteractionObstacleTag
    {
        [SerializeField] private string _workbenchId;
        [SerializeField] private bool _singleUniqueReceipt;

        [Save] private string _singleUniqueReceiptId = string.Empty;
            
        private ObstacleHealth _obstacleHealth;
        
        /// <summary>
        /// Stage -1 and stage 0 both count as usable. Any later destruction stage, or a missing
        /// health component, disables the bench.
        /// </summary>
        public override bool IsInteractable =>
            _obstacleHealth != null &&
            (_obstacleHealth.GetCurrentDestructionStage() == -1 || _obstacleHealth.GetCurrentDestructionStage() == 0);

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _obstacleHealth = GetComponent<ObstacleHealth>();
            if(_singleUniqueReceipt)
                RandomizeSingleReceipt();
        }

        public override void DoInteraction()
        {
            if (IsInteractable)
            {
                if (_singleUniqueReceipt)
                {
                    var receipt = Data.WorkbenchReceipts.GetById(_singleUniqueReceiptId);
                    // A stored id that matches no receipt triggers a fresh draw before the window
                    // opens.
                    if (receipt == null)
                    {
                        RandomizeSingleReceipt();
                        receipt = Data.WorkbenchReceipts.GetById(_singleUniqueReceiptId);
                    }
                    UI.Chain<WorkbenchWindow>().Invoke(v=>{v.Configure(_workbenchId,receipt,_mapObstacle);}).Show().SetBackOnBackgroundClick();
                }
                else
                UI.Chain<WorkbenchWindow>().Invoke(v => { v.Configure(_workbenchId, _mapObstacle); }).Show()
                  .SetBackOnBackgroundClick();
            }
            else
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                     SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
        }

        void RandomizeSingleReceipt()
        {
            var variants = new List<WorkbenchReceiptRecord>();
            foreach (var r in Data.WorkbenchReceipts)
            {
                // Only receipts that list this workbench id and have zero required perks go into
                // the pool.
                if (r.AllowedWorkbenches.Contains(_workbenchId) && r.RequiredPerks.Count == 0)
                    variants.Add(r);
            }

            var rnd = variants.RandomElement();
            _singleUniqueReceiptId = rnd.Id;
        }
    }
}
