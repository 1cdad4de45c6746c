/*
 * Asset holding four sets of fire tiles, animated and static in small and large sizes. It supplies
 * random tiles for drawing and maps a drawn tile back to a fire type and a static flag by
 * comparing tile references against the arrays.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    [RegisterInState]
    [CreateAssetMenu(fileName = "New fire keeper", menuName = "Data/Firekeeper")]
    public class FireKeeper : ScriptableObject
    {
        [SerializeField] private AnimatedTile[] _smallFire;
        [SerializeField] private AnimatedTile[] _largeFire;
        [SerializeField] private AnimatedTile[] _staticSmallFire;
        [SerializeField] private AnimatedTile[] _staticLargeFire;

        /// <summary>
        /// Each getter needs a non-empty array, because Random.Range(0, 0) returns 0 and indexing
        /// an empty array throws.
        /// </summary>
        public AnimatedTile GetRandomLargeFire()
        {
            return _largeFire[Random.Range(0, _largeFire.Length)];
        }
        
        public AnimatedTile GetRandomSmallFire()
        {
            return _smallFire[Random.Range(0, _smallFire.Length)];
        }
        public AnimatedTile GetRandomStaticLargeFire()
        {
            return _staticLargeFire[Random.Range(0, _staticLargeFire.Length)];
        }
        public AnimatedTile GetRandomStaticSmallFire()
        {
            return _staticSmallFire[Random.Range(0, _staticSmallFire.Length)];
        }
        /// <summary>
        /// Large tiles are checked first, so a tile listed in both sizes counts as StrongFire; null
        /// or unknown tiles give None.
        /// </summary>
        public EFireType GetEFireType(TileBase tile)
        {
            if (IsLargeFile(tile))
            {
                return EFireType.StrongFire;
            }
            
            if (IsSmallFile(tile))
            {
                return EFireType.WeakFire;
            }
            
            return EFireType.None;
        }
        
        /// <summary>
        /// Only the two static arrays count, so animated tiles return false.
        /// </summary>
        public bool IsFireStatic(TileBase tile)
        {
            for (int i = 0; i < _staticSmallFire.Length; i++)
            {
                if (tile == _staticSmallFire[i])
                {
                    return true;
                }
            }
            for (int i = 0; i < _staticLargeFire.Length; i++)
            {
                if (tile == _staticLargeFire[i])
                {
                    return true;
                }
            }
            return false;
        }
        public bool IsLargeFile(TileBase tile)
        {
            for (int i = 0; i < _largeFire.Length; i++)
            {
                if (tile == _largeFire[i])
                {
                    return true;
                }
            }
            for (int i = 0; i < _staticLargeFire.Length; i++)
            {
                if (tile == _staticLargeFire[i])
                {
                    return true;
                }
            }
            return false;
        }
        
        public bool IsSmallFile(TileBase tile)
        {
            for (int i = 0; i < _smallFire.Length; i++)
            {
                if (tile == _smallFire[i])
                {
                    return true;
                }
            }
            for (int i = 0; i < _staticSmallFire.Length; i++)
            {
                if (tile == _staticSmallFire[i])
                {
                    return true;
                }
            }
            return false;
        }
    }
}
