using SimpleJSON;
using UnityEngine;

namespace MELLAFEN
{
public class CorpseDecoy : RenderDecoy
{
    [SerializeField]
    private Creature3dView _view;

    /// <summary>
    /// View isn't active at start, so we can't apply this before activation
    /// </summary>
    [SerializeField]
    private Vector3 _creatureViewOffset = new Vector3( 0, -0.145f, 0.4f);

    /// <summary>
    /// Set after the first UpdateVisuals; it gates the one-time mesh offset and the last flag
    /// passed to ConfigureCreature3dView.
    /// </summary>
    private bool _wasInitialized;

    private CreatureData _creatureData;

    public override void UpdateVisuals(MapObstacle obstacle, bool onRestore = false)
    {
        if (!obstacle.TryGetComponent<CorpseStorage>(out var storage))
        {
            Debug.LogError("Wrong obstacle for corpseDecoy!");
            return;
        }

        if (!onRestore)
        {
            _creatureData = storage.CreatureData;
        }

        SingletonMonoBehaviour<CreatureFactory>.Instance.ConfigureCreature3dView(_view, transform, _creatureData.ActorId, 
            _creatureData.SkinIndex, _creatureData.HairType,_creatureData.HairColorHex, true, false, !_wasInitialized);

        if (!_wasInitialized)
        {
            //must be applied only once or it'll mess with itself
            _view.ApplyMeshRendererOffset(_creatureViewOffset);
        }
        
        _view.UpdateDirection(_creatureData.LookDirection);
        _view.ConfigureInventory(_creatureData.Inventory);
        _view.ConfigureForCorpse();
        
        _view.RefreshItemsRender(false);
        _view.LoadAssets();
        
        _wasInitialized = true;
    }

    /// <summary>
    /// Moves the decoy's view to the world position of the creature view held by the obstacle's
    /// corpse storage.
    /// </summary>
    protected override void CopyPosition(MapObstacle obstacle)
    {
        _view.transform.position = obstacle.CorpseStorage.Creature3DView.transform.position;
    }

    protected override void OnLoad(JSONNode node)
    {
        _creatureData = new CreatureData();
        LoadFromJSON.LoadJSON(_creatureData, node["View"]);
        LoadPosition(node["Position"]);
    }

    protected override JSONNode OnSave()
    {
        var node = new JSONObject();
        node["View"] = SaveToJSON.CreateNode(_creatureData);
        node["Position"] = SavePosition();
        return node;
    }

    private JSONNode SavePosition()
    {
        // The position is stored as the string made by SaveVector3, and LoadPosition reads it back
        // through node.Value with LoadVector3.
        var node = SaveVector3(_view.transform.position);
        return new JSONString(node);
    }

    private void LoadPosition(JSONNode node)
    {
        Vector3 position = LoadVector3(node.Value);
        _view.transform.position = position;
    }
}
}
