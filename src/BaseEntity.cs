/*
 * Base for turn-taking map entities with a saved cell position. The map, turn and creature
 * services arrive by injection, and Kill detaches an entity from both the map and the turn order.
 */
namespace MELLAFEN
{
public abstract class BaseEntity : Turnable, IAfterLoad, IWrapTypeOnSave
{
    [Save]
    public CellPosition Position { get; set; }

    [Inject(false)]
    protected MapEntities _mapEntities;

    [Inject(false)]
    protected TurnController _turnController;

    [Inject(false)]
    protected Creatures _creatures;

    public virtual void OnAfterLoad()
    {
        _turnController.AddContender(this);
        // If the player is acting now, the entity goes right after the current turn; otherwise it
        // is inserted one slot ahead.
        if (_turnController.CurrentProcessable == _creatures.Player)
        {
            _turnController.InsertAfterCurrent(this);
        }
        else
        {
            _turnController.InsertNext(this, 1);
        }
    }

    public void EndTurn()
    {
        IsProcessing = false;
    }

    public void Kill()
    {
        _mapEntities.KillEntity(this);
        _turnController.RemoveContender(this);
        IsProcessing = false;
        FreeResources();
    }

    public virtual void FreeResources()
    {
    }

    public virtual void UpdateVisibility()
    {
    }
}
}
