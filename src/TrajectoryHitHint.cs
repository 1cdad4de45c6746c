/*
 * Places a hit-chance label over a map cell and keeps it there each frame. Initialize stores the
 * map renderer and cell and styles the label. LateUpdate converts the cell, with a fixed offset,
 * to a world point, then to screen space, then to local coordinates under UI.ScreenRoot.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class TrajectoryHitHint : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _hitChanceLabel;
        [SerializeField] private Image _background;
        [SerializeField] private Sprite _bgActiveSprite;
        [SerializeField] private Sprite _bgInactiveSprite;
        
        private MapRenderer _mapRenderer;
        private CellPosition _position;

        public void Initialize(MapRenderer mapRenderer, CellPosition position, int hitChance, bool activeBg)
        {
            _mapRenderer = mapRenderer;
            _position = position;
            _background.sprite = activeBg ? _bgActiveSprite : _bgInactiveSprite;
            // e.g. a hitChance of 75 is shown as "75%".
            _hitChanceLabel.text = $"{hitChance}%";
            _hitChanceLabel.color = activeBg ? Colors.LightRed : Colors.Red;
        }

        private void LateUpdate()
        {
            Vector3 worldPos = _mapRenderer.ConvertPosAndOffsetToWorld(_position, new CellPosition(14, 12));
            var viewportPoint = _mapRenderer.WorldToScreenPos(worldPos);
            RecalculatePosition(viewportPoint);
        }

        private void OnDisable()
        {
            // Initialize must run again before the hint is re-enabled, because LateUpdate reads
            // the renderer.
            _mapRenderer = null;
        }

        private void RecalculatePosition(Vector2 screenPosition)
        {
            var localPos = new Vector2(0, 0);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(UI.ScreenRoot, screenPosition, null, out localPos);
            transform.localPosition = localPos;
        }
    }
}
