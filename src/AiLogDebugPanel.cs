/*
 * Shows the AI turn log as text in the alternate debug label, rebuilt every frame. Awake caches
 * the turn logger, map renderer and creature registry from the dungeon game mode. Update then
 * takes either the logged turn infos for the monster under the cursor or all of them, keeps only
 * the newest five, and lets each info append itself into one reused StringBuilder.
 */
using System.Text;
using TMPro;
using UnityEngine;
using System.Linq;

namespace MELLAFEN
{
    public class AiLogDebugPanel : MonoBehaviour
    {
        public enum Mode
        {
            Cursor,
            All
        }

        /// <summary>
        /// Cap on how many turn infos are shown; older ones are skipped from the front, so with 12
        /// entries the first 7 are dropped.
        /// </summary>
        private const int MAX_LOGGING_LENGTH = 5;
        
        private StringBuilder _stringBuilder = new StringBuilder();
        
        public Mode CurrentMode;
        
        private TurnDebugLogger _logger;
        private MapRenderer _mapRenderer;
        private Creatures _creatures;
        
        private void Awake()
        {
            _logger = DungeonGameMode.Instance.Get<TurnDebugLogger>();
            _mapRenderer = DungeonGameMode.Instance.Get<MapRenderer>();
            _creatures = DungeonGameMode.Instance.Get<Creatures>();
        }

        private void Update()
        {
            // Without a dungeon game mode the cached services are stale, so the panel removes
            // itself instead of reading them.
            if (DungeonGameMode.Instance == null)
            {
                Destroy(gameObject);
                return;
            }
            
            _stringBuilder.Clear();

            if (CurrentMode == Mode.Cursor)
            {
                var cellPosition = _mapRenderer.GetCellUnderCursor();
                var monster = _creatures.GetMonster(cellPosition.X, cellPosition.Y);
                
                if (monster == null)
                {
                    UI.Staff.AltDebugText.text = ""; 
                    return;
                }
                
                // Matching is by reference, so only infos holding this exact monster instance
                // count. The query is lazy and is enumerated twice, once for Count and once for
                // Skip.
                var allInfos = _logger.TurnInfos.Where(info => ReferenceEquals(info.Monster, monster));
                var allInfoCount=  allInfos.Count();
                
                var skipN = Mathf.Max(0, allInfoCount - MAX_LOGGING_LENGTH);
                foreach (var info in allInfos.Skip(skipN))
                {
                    info.AddInfo(_stringBuilder, Colors.LightRed, Colors.Yellow);
                }
            }
            else
            {
                var allInfoCount =  _logger.TurnInfos.Count;
                
                var skipN = Mathf.Max(0, allInfoCount - MAX_LOGGING_LENGTH);
                foreach (var info in _logger.TurnInfos.Skip(skipN))
                {
                    info.AddInfo(_stringBuilder, Colors.LightRed, Colors.Yellow);
                }
            }
            
            UI.Staff.AltDebugText.text = _stringBuilder.ToString();
        }
    }
}
