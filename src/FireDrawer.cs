/*
 * Keeps the map renderer's fire tiles in step with the visible fire list from Visibilities, frame
 * by frame. _renderedFiresPositions tracks cells that carry a fire tile. Each Update first redraws
 * or queues for clearing the tiles whose fire changed or vanished, then draws tiles for newly
 * visible fires, then advances fades and erases expired tiles. Cells the player currently sees get
 * animated tiles from FireKeeper, and other cells get static ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace MELLAFEN
{
    [RegisterInState]
    public class FireDrawer
    {
        [Inject(false)]
        private readonly MapGrid _mapGrid;

        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        [Inject(false)]
        private readonly FireKeeper _fireKeeper;
        [Inject(false)]
        private readonly Visibilities _visibilities;
        /// <summary>
        /// Cells whose tile is fading out, each with its remaining and total fade time.
        /// </summary>
        private readonly List<CellToClear> _cellsToClear = new List<CellToClear>();
        /// <summary>
        /// An entry leaves this set only when RemoveFires erases its tile.
        /// </summary>
        private HashSet<CellPosition> _renderedFiresPositions = new HashSet<CellPosition>();

        /// <summary>
        /// Seeds the set from tiles already on the map so they are managed like drawn fires; both
        /// loops include MaxWidth and MaxHeight.
        /// </summary>
        public void Initialize()
        {
            for (int i = 0; i <= _mapGrid.MaxWidth; i++)
            {
                for (int j = 0; j <= _mapGrid.MaxHeight; j++)
                {
                    var fire = _mapRenderer.GetFireTile(i, j);
                    if (fire != null)
                    {
                        _renderedFiresPositions.Add(new CellPosition(i, j));
                    }
                }
            }
        }
        
        /// <summary>
        /// ChangeObsoleteFire runs first so CreateNewFires only draws cells not yet tracked, and
        /// RemoveFires in the same call erases static tiles queued with zero fade time.
        /// </summary>
        public void Update(float deltaTime)
        {
            ChangeObsoleteFire();
            CreateNewFires();
            RemoveFires(deltaTime);
        }

        private void RemoveFires(float deltaTime)
        {
            for (var i = _cellsToClear.Count - 1; i >= 0; i--)
            {
                var cellToClear = _cellsToClear[i];
                cellToClear.Decrease(deltaTime);
                // The decreased timer is stored back into the list before it is checked.
                _cellsToClear[i] = cellToClear;
                if (cellToClear.timeToClear <= 0.0f)
                {
                    _mapRenderer.DrawFire(cellToClear.position.X, cellToClear.position.Y,null);
                    _cellsToClear.RemoveAt(i);
                    _renderedFiresPositions.Remove(cellToClear.position);
                }
                else
                {
                    // The fade ratio runs from 1 down to 0, for example 0.225 s left of 0.45 gives
                    // 0.5.
                    _mapRenderer.DrawFireFade(cellToClear.position.X ,cellToClear.position.Y, cellToClear.timeToClear / cellToClear.duration);
                }
            }
        }

        /// <summary>
        /// A fire whose ShowAt lies ahead is drawn at fade 0 and not tracked, so it is retried
        /// every frame until ShowAt passes.
        /// </summary>
        private void CreateNewFires()
        {
            foreach (var fire in _visibilities.FireInfos)
            {
                var fID = fire;
                var renderPosition = new CellPosition(fID.pos.X, fID.pos.Y);
                var hasRenders = _renderedFiresPositions.Contains(renderPosition); 
                if(hasRenders) continue;
                
                if (fID.ShowAt > Time.time)
                {
                    _mapRenderer.DrawFireFade(fID.pos.X, fID.pos.Y, 0);
                    continue;
                }
                SetNewFire(fID.pos, fID.type);
                _renderedFiresPositions.Add(renderPosition);
            }
        }

        private void ChangeObsoleteFire()
        {
            foreach (var tilePosition in _renderedFiresPositions)
            {
                var renderPos = tilePosition;
                var t = _mapRenderer.GetFireTile(renderPos.X, renderPos.Y);
                var eType = _fireKeeper.GetEFireType(t);
                // A missing tile, or one FireKeeper does not know, is logged and stays in the set.
                if(t == null)
                {
                    Debug.LogError($"obsolete fire render pos!");
                    continue;
                }
                if(eType == EFireType.None)
                {
                    Debug.LogError($"obsolete fire render pos! renderType == None");
                    continue;
                }

                var fire = GetFireInfo(renderPos);
                // Unseen cells should show a static tile, and a mismatch in type or in static
                // state triggers a redraw below.
                var shouldBeStatic = !_mapGrid.GetCell(fire.pos).isSeen;
                var isDrawnStatic = _fireKeeper.IsFireStatic(t);
                if (fire.type == EFireType.None)
                {
                    // Static tiles vanish at once, while animated tiles fade over 0.45s. A cell
                    // is queued only once while its fade is still pending.
                    if (IsQueuedToClear(tilePosition)) continue;
                    var timeToClear = isDrawnStatic ? 0 : 0.45f;
                    _cellsToClear.Add(new CellToClear()
                    {
                        timeToClear = timeToClear,
                        position = tilePosition,
                        duration = 0.45f,
                    });
                    continue;
                }
                //restore fire needed            
                if (fire.type != eType || isDrawnStatic != shouldBeStatic)
                {
                    SetNewFire(fire.pos, fire.type);
                    continue;
                }
            }
        }

        /// <summary>
        /// Picks a random tile of the matching variant on each call, so a redraw may change the
        /// tile; None draws nothing.
        /// </summary>
        private void SetNewFire(CellPosition renderPos, EFireType eFireType)
        {
            if (_mapGrid.GetCell(renderPos).isSeen)
            {
                switch (eFireType)
                {
                    case EFireType.None:
                        break;
                    case EFireType.StrongFire:
                        _mapRenderer.DrawFire(renderPos.X, renderPos.Y, _fireKeeper.GetRandomLargeFire());
                        break;
                    case EFireType.WeakFire:
                        _mapRenderer.DrawFire(renderPos.X, renderPos.Y, _fireKeeper.GetRandomSmallFire());
                        break;
                }

                return;
            }

            switch (eFireType)
            {
                case EFireType.None:
                    break;
                case EFireType.StrongFire:
                    _mapRenderer.DrawFire(renderPos.X, renderPos.Y, _fireKeeper.GetRandomStaticLargeFire());
                    break;
                case EFireType.WeakFire:
                    _mapRenderer.DrawFire(renderPos.X, renderPos.Y, _fireKeeper.GetRandomStaticSmallFire());
                    break;
            }
        }

        private bool IsQueuedToClear(CellPosition position)
        {
            foreach (var cellToClear in _cellsToClear)
            {
                if (cellToClear.position.Equals(position))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Falls back to CellFireInfo.Empty(), whose type ChangeObsoleteFire compares with None to
        /// decide whether the tile is cleared.
        /// </summary>
        private CellFireInfo GetFireInfo(CellPosition cellPosition)
        {
            foreach (var fire in _visibilities.FireInfos)
            {
                var fireCellPosition = fire.pos;
                if (fireCellPosition.Equals(cellPosition))
                {
                    return fire;
                }
            }

            return CellFireInfo.Empty();
        }
    }
}
