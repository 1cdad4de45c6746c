/*
 * Shows a stationary character on a map obstacle by building a Creature3dView from saved
 * CreatureData. The view is parented to the obstacle's renderer transform, and the renderer's own
 * sprite is hidden. The view is built once and destroyed with the component, and after a load it
 * is rebuilt so it matches the loaded data. Highlighting is forwarded to the view.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class NPC : MapObstacleComponent, IAfterLoad
    {
        [Save]
        protected CreatureData _creatureData;

        private Creature3dView _creature3dView;

        public override void Highlight(bool val)
        {
            if (_creature3dView != null)
            {
                _creature3dView.Highlight(val, true);
            }
        }

        public override void RefreshVisual()
        {
            // The view is built only when none exists yet and data is present; later calls just
            // keep the sprite hidden.
            if (_creature3dView == null && _creatureData != null) 
            {
                _creature3dView = SingletonMonoBehaviour<CreatureFactory>.Instance.CreateCreature3dView(_mapObstacle.Renderer.transform, _creatureData.ActorId, _creatureData.SkinIndex, _creatureData.HairType, 
                    _creatureData.HairColorHex);
                _creature3dView.ConfigureInventory(_creatureData.Inventory);
                _creature3dView.RefreshItemsRender();
                _creature3dView.UpdateDirection(_creatureData.LookDirection);
            }

            _mapObstacle.Renderer.enabled = false;
        }
        
        private void OnDestroy()
        {
            if (_creature3dView != null)
            {
                Destroy(_creature3dView.gameObject);
            }
        }
        
        public void OnAfterLoad()
        {
            Destroy(_creature3dView.gameObject);
            _creature3dView = null;
            RefreshVisual();
        }
    }
}
