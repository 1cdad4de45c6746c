/*
 * Holds the map's entities in a saved list plus a per-cell lookup that is not saved and is rebuilt
 * from the list in OnAfterLoad. Add and KillEntity update both, while both Get overloads scan the
 * list.
 */
using System.Collections.Generic;

namespace MELLAFEN;

[RegisterInState]
public class MapEntities : IWrapTypeOnSave, IAfterLoad
{
    [Save] public List<BaseEntity> Values = new();
    /// <summary>
    /// Index from cell to the entities standing there; only Add and OnAfterLoad fill it, so an
    /// entity put into Values any other way is missing from it.
    /// </summary>
    private Dictionary<CellPosition, List<BaseEntity>> _cellToEntities = new Dictionary<CellPosition, List<BaseEntity>>();

    public void Add(BaseEntity entity)
    {
        Values.Add(entity);
        AddToCellToEntities(entity);
    }

    private void AddToCellToEntities(BaseEntity entity)
    {
        if (!_cellToEntities.ContainsKey(entity.Position))
        {
            _cellToEntities[entity.Position] = new List<BaseEntity>();
        }
        _cellToEntities[entity.Position].Add(entity);
    }

    /// <summary>
    /// Appends to the caller's list without clearing it; a cell with no entry adds nothing.
    /// </summary>
    public void GetAllAt(CellPosition position, List<BaseEntity> baseEntities)
    {
        if (!_cellToEntities.TryGetValue(position, out var list))
            return;
        foreach (var be in list)
        {
            baseEntities.Add(be);
        }
    }

    /// <summary>
    /// Linear scan that returns the first entity at (x, y), or null.
    /// </summary>
    public BaseEntity Get(int x, int y)
    {
        foreach (var entity in Values)
        {
            if (entity.Position.X == x && entity.Position.Y == y)
            {
                return entity;
            }
        }

        return null;
    }

    /// <summary>
    /// Same scan but passes over entities that are not T, so a mine sharing a cell with another
    /// entity is still found.
    /// </summary>
    public T Get<T>(int x, int y) where T : BaseEntity
    {
        foreach (var entity in Values)
        {
            if (entity.Position.X == x && entity.Position.Y == y && entity is T)
            {
                return entity as T;
            }
        }

        return null;
    }

    public void KillEntity(BaseEntity entity)
    {
        Values.Remove(entity);
        _cellToEntities[entity.Position].Remove(entity);
    }

    /// <summary>
    /// The index is empty after loading, so each saved entity is indexed at its saved position.
    /// </summary>
    public void OnAfterLoad()
    {
        foreach (var entity in Values)
        {
            AddToCellToEntities(entity);
        }
    }
}
