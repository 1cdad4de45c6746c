/*
 * Sprite-based decoy that copies an obstacle's SpriteRenderer transform and sorting order, picks
 * the sprite for the stored visual state, and saves its transform as one pipe-separated string.
 */
using SimpleJSON;
using UnityEngine;

namespace MELLAFEN;

public class SpriteDecoy : RenderDecoy
{

    [SerializeField]
    private SpriteRenderer _spriteRenderer;
    
    public SpriteRenderer Renderer => _spriteRenderer;

    /// <summary>
    /// The "normal" state uses the obstacle's DefaultSprite, falling back to whatever its renderer
    /// currently shows. Any other state goes to the obstacle's IObstacleSpriteState components in
    /// order, and the first that accepts sets the sprite; if none accepts, a warning is logged and
    /// the normal-state sprite is used.
    /// </summary>
    public override void UpdateVisuals(MapObstacle mapObstacle, bool onRestore = false)
    {
        if (VisualState == "normal")
        {
            if (mapObstacle.DefaultSprite == null)
            {
                _spriteRenderer.sprite = mapObstacle.Renderer.sprite;
            }
            else
            {
                _spriteRenderer.sprite = mapObstacle.DefaultSprite;
            }
            return;
        }
        var visualStates = mapObstacle.GetComponents<IObstacleSpriteState>();
        foreach (var visualState in visualStates)
        {
            bool result = visualState.TrySetSpriteRenderer(VisualState, _spriteRenderer);
            if (result)
            {
                return;
            }
        }
        Debug.LogWarning("Couldn't set correct switch state: " + VisualState);
        if (mapObstacle.DefaultSprite == null)
        {
            _spriteRenderer.sprite = mapObstacle.Renderer.sprite;
        }
        else
        {
            _spriteRenderer.sprite = mapObstacle.DefaultSprite;
        }
    }

    /// <summary>
    /// Copies world position, rotation, local scale and sorting order from the obstacle's renderer.
    /// </summary>
    protected override void CopyPosition(MapObstacle obstacle)
    {
        var observed = obstacle.Renderer;
        _spriteRenderer.transform.position = observed.transform.position;
        _spriteRenderer.transform.rotation = observed.transform.rotation;
        _spriteRenderer.transform.localScale = observed.transform.localScale;
        _spriteRenderer.sortingOrder = observed.sortingOrder;
        OccupiedCells = new(obstacle.OccupiedCells);
    }

    protected override void OnLoad(JSONNode node)
    {
        LoadPosition(node);
    }

    protected override JSONNode OnSave()
    {
        return SavePosition();
    }

    /// <summary>
    /// Format is position|euler angles|scale|sorting order, e.g. "1.5 2 0|0 0 90|1 1 1|4"; rotation
    /// is stored as Euler angles.
    /// </summary>
    private JSONNode SavePosition()
    {
        string v1 = Vector3ToString(_spriteRenderer.transform.position);
        string v2 = Vector3ToString(_spriteRenderer.transform.eulerAngles);
        string v3 = Vector3ToString(_spriteRenderer.transform.localScale);
        string v4 = _spriteRenderer.sortingOrder.ToString();
        return new JSONString($"{v1}|{v2}|{v3}|{v4}");
    }

    /// <summary>
    /// Needs all four parts in the order SavePosition writes them; a missing part runs past the
    /// array.
    /// </summary>
    private void LoadPosition(JSONNode node)
    {
        string[] array = node.Value.Split('|');
        int currentPos = 0;
        Vector3 v1 = LoadVector3(array[currentPos++]);
        Vector3 v2 = LoadVector3(array[currentPos++]);
        Vector3 v3 = LoadVector3(array[currentPos++]);
        int v4 = int.Parse(array[currentPos++]);
        _spriteRenderer.transform.position = v1;
        _spriteRenderer.transform.eulerAngles = v2;
        _spriteRenderer.transform.localScale = v3;
        _spriteRenderer.sortingOrder = v4;
    }
}
