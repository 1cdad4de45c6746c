/*
 * Instantiates the editor's creature, item and obstacle view prefabs. Each new instance goes
 * through the injected state's Resolve before its Initialize is called. The Kill methods destroy a
 * view's game object. DrawSystem and EditorObstacles reach this through its singleton Instance.
 */
using UnityEngine;
using UnityEngine.Assertions;

#nullable enable

namespace MELLAFEN
{
    public class EditorViewsFactory : SingletonMonoBehaviour<EditorViewsFactory>
    {
        [SerializeField]
        private CreatureEditorView _creatureEditorViewPrefab = null!;
        [SerializeField]
        private ItemEditorView _itemEditorViewPrefab = null!;
        [SerializeField]
        private ObstacleEditorView _obstacleEditorViewPrefab = null!;
        [InjectState]
        private readonly State _state = null!;

        public CreatureEditorView Create(MobClassRecord record, CellPosition position)
        {
            var creatureEditorView = Instantiate(_creatureEditorViewPrefab);
            // Resolve comes first because the creature view's Initialize uses its injected map
            // renderer.
            _state.Resolve(creatureEditorView);
            creatureEditorView.Initialize(record, position.X, position.Y);
            return creatureEditorView;
        }

        public ItemEditorView Create(string itemId, CellPosition position)
        {
            var itemEditorView = Instantiate(_itemEditorViewPrefab);
            _state.Resolve(itemEditorView);
            itemEditorView.Initialize(itemId, position.X, position.Y);
            return itemEditorView;
        }
        
        public ObstacleEditorView CreateObstacle(string objName, CellPosition pos, CellPosition offset)
        {
            // The obstacle prefab is looked up by name and handed to a new view made from one
            // shared editor prefab for every obstacle type.
            var mapObstacle = SingletonMonoBehaviour<MapObstacleFactory>.Instance.GetObstaclePrefab(objName);
            var obstacleEditorView = Instantiate(_obstacleEditorViewPrefab);
            _state.Resolve(obstacleEditorView);
            obstacleEditorView.Initialize(mapObstacle, pos, offset);
            return obstacleEditorView;
        }
        
        public void Kill(CreatureEditorView creature)
        {
            // Destroying the game object rather than the component removes the whole view.
            Destroy(creature.gameObject);
        }
        public void Kill(ItemEditorView item)
        {
            Destroy(item.gameObject);
        }
        
        public void Kill(ObstacleEditorView obstacle)
        {
            Destroy(obstacle.gameObject);
        }
    }
}
