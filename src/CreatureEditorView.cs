/*
 * Builds an editor preview of a creature at a grid cell. It picks a random valid body type from
 * the mob class record and asks the creature factory for a 3D view parented to this transform. It
 * then gives the view a 4x4 inventory, faces it down and places it in world space through the map
 * renderer. That view is destroyed when this object is destroyed.
 */
using System.Linq;
using UnityEngine;

#nullable enable

namespace MELLAFEN
{
    public class CreatureEditorView : MonoBehaviour {
        [Inject(false)]
        private readonly MapRenderer _mapRenderer = null!;
        private Creature3dView? _creature3dView;
        /// <summary>
        /// Cell the creature stands on; DrawSystem matches monsters by it.
        /// </summary>
        public CellPosition pos;

        /// <summary>
        /// Every failed check logs and returns before pos or the view is set, so the object is left
        /// with no creature view.
        /// </summary>
        public void Initialize(MobClassRecord record, int x, int y)
        {
            if (record.BodyTypes == null)
            {
                Debug.LogError($"BodyTypes in record '{record.Id}' is null. Cannot initialize.");
                return;
            }

            // Filter out null or empty strings
            var validBodyTypeIds = record.BodyTypes.Where(id => !string.IsNullOrEmpty(id)).ToList();
            if (validBodyTypeIds.Count != record.BodyTypes.Count)
            {
                Debug.LogWarning($"Some BodyTypeIds in record '{record.Id}' were null or empty and have been skipped.");
            }

            if (validBodyTypeIds.Count == 0)
            {
                Debug.LogError($"No valid BodyTypeIds found for record '{record.Id}'. Cannot initialize.");
                return;
            }

            // Each call may pick a different body type when the record lists more than one.
            var bodyTypeId = validBodyTypeIds.RandomElement();
            var bodyTypeRecord = Data.BodyTypes.GetRecord(bodyTypeId);
            
            if (bodyTypeRecord == null)
            {
                Debug.LogError($"BodyType with ID '{bodyTypeId}' is null. Cannot initialize.");
                return;
            }
            
            pos = new CellPosition(x, y);
            _creature3dView = SingletonMonoBehaviour<CreatureFactory>.Instance.CreateCreature3dView(transform, bodyTypeRecord.ActorId);
            _creature3dView.ConfigureInventory(new Inventory(4, 4));
            _creature3dView.UpdateDirection(Direction.Down, false);
            transform.position = _mapRenderer.ConvertPosToWorld(new CellPosition(x, y),new Vector2(0, -0.07f));
            _creature3dView.LoadAssets();
        }

        private void OnDestroy()
        {
            if (_creature3dView != null)
            {
                Destroy(_creature3dView);
            }
        }
    }
}
