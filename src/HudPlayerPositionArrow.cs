/*
 * Points a screen-edge arrow toward the player creature when it is off camera, and keeps the
 * mercenary name label in step with the player's profile. UpdatePos does all the work from the
 * Creatures and GameCamera passed in, hiding the arrow and caption when there is no player or the
 * player is inside the view.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class HudPlayerPositionArrow : MonoBehaviour
    {
        [SerializeField] private Image _arrow;
        [SerializeField] private LocalizableLabel _mercName;
        [SerializeField] private TextMeshProUGUI _caption;
        private bool _changedLabel;
        private string _mercProfileId;

        public void UpdatePos(Creatures creatures, GameCamera gameCam)
        {
            if (creatures.Player == null)
            {
                _arrow.enabled = false;
                _caption.enabled = false;
                _changedLabel = false;
                return;
            }
            // The label is rewritten only when the profile id changes, or after a call with no
            // player, which cleared _changedLabel.
            if (_mercProfileId != creatures.Player.Mercenary.ProfileId)
            {
                _changedLabel = false;
            }
            
            if (!_changedLabel)
            {
                _changedLabel = true;
                // Mutated or changed mercenaries use the monster name key and others use the spec
                // key, both built from the profile id.
                _mercName.ChangeLabel(creatures.Player.MutatedQuasimorph || creatures.Player.ChangedMercenary
                    ? $"monster.{creatures.Player.Mercenary.ProfileId}.name"
                    : $"spec.{creatures.Player.Mercenary.ProfileId}.name");
                _mercProfileId = creatures.Player.Mercenary.ProfileId;
            }
            
            var dollPos = creatures.Player.transform.position;
            var dollInScreenCoords = gameCam.Camera.WorldToViewportPoint(dollPos);
            
            // Viewport coordinates run from 0 to 1 across the visible area. The bounds are strict,
            // so a player exactly on an edge counts as off screen.
            if (dollInScreenCoords.x > 0f && dollInScreenCoords.x < 1f &&
                dollInScreenCoords.y > 0f && dollInScreenCoords.y < 1f)
            {
                _arrow.enabled = false;
                _caption.enabled = false;
                return;
            }
            
            _arrow.enabled = true;
            var camPos = gameCam.transform.position;
            var camPlaneCoords = new Vector2(dollPos.x, dollPos.y) - new Vector2(camPos.x, camPos.y);
            var norm = camPlaneCoords.normalized;
            // LookRotation with forward as the view axis turns the arrow's up direction toward the
            // player.
            _arrow.transform.rotation = Quaternion.LookRotation(Vector3.forward, dollPos - camPos);
            norm = new Vector3(norm.x, norm.y);
            // The unit direction is scaled onto an ellipse: a player straight right of the camera
            // puts the arrow at (180, 0), and straight up at (0, 130). The caption sits on a
            // circle of radius 100.
            _arrow.rectTransform.anchoredPosition = new Vector2(norm.x * 180f, norm.y * 130f);
            _caption.enabled = true;
            _caption.rectTransform.anchoredPosition = new Vector2(norm.x * 100f, norm.y * 100f);
        }
    }
}
