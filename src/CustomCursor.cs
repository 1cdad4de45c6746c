/*
 * Swaps the hardware cursor image for each interaction mode. Every Make method except MakeHands
 * leaves hands mode; hands mode alternates two sprites every half second from Update. Update also
 * tracks Cursor.visible, resetting to the normal sprite when it turns visible and forcing a
 * transparent one when it is hidden.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class CustomCursor : MonoBehaviour
    {
        public Sprite normalSprite;
        public Sprite aimSprite;
        public Sprite takeItem1Sprite;
        public Sprite takeItem2Sprite;
        public Sprite openDoorSprite;
        public Sprite searchSprite;
        public Sprite repairSprite;
        public Sprite healSprite;
        public Sprite amputationSprite;
        public Sprite transparentSprite;
        
        private bool _showHands1;
        private bool _handsMode;
        private bool _prevCursorVisibilityState;
        private Timer _handsTimer = new Timer();

        public void MakeAim()
        {
            _handsMode = false;
            // The aim sprite uses a 12,12 hotspot, while every other sprite clicks at its top-left
            // corner.
            SetCursor(aimSprite.texture, new Vector2(12f, 12f), CursorMode.Auto);
        }

        public void MakeDoorSprite()
        {
            _handsMode = false;
            SetCursor(openDoorSprite.texture, Vector2.zero, CursorMode.Auto);
        }

        public void MakeNormal()
        {
            _handsMode = false;
            SetCursor(normalSprite.texture, Vector2.zero, CursorMode.Auto);
        }

        public void MakeStaticHand()
        {
            _handsMode = false;
            SetCursor(takeItem1Sprite.texture, Vector2.zero, CursorMode.Auto);
        }

        public void MakeSearch()
        {
            _handsMode = false;
            SetCursor(searchSprite.texture, Vector2.zero, CursorMode.Auto);
        }

        public void MakeHands()
        {
            // Only entering hands mode sets the first frame and starts the timer, so repeated
            // calls don't restart the animation.
            if (!_handsMode)
            {
                _handsTimer.Start();
                SetCursor(takeItem1Sprite.texture, Vector2.zero, CursorMode.Auto);
            }

            _handsMode = true;
        }

        public void MakeRepair()
        {
            _handsMode = false;
            SetCursor(repairSprite.texture, Vector2.zero, CursorMode.Auto);
        }

        public void MakeHeal()
        {
            _handsMode = false;
            SetCursor(healSprite.texture, Vector2.zero, CursorMode.Auto);
        }

        public void MakeAmputation()
        {
            _handsMode = false;
            SetCursor(amputationSprite.texture, Vector2.zero, CursorMode.Auto);
        }

        private void OnEnable()
        {
            MakeNormal();
        }

        private void Update()
        {
            // _prevCursorVisibilityState holds last frame's visibility, so this branch runs only
            // on a change.
            if (_prevCursorVisibilityState != Cursor.visible)
            {
                if (Cursor.visible)
                {
                    MakeNormal();
                }
                else
                {
                    // force is required because SetCursor otherwise skips changes while the cursor
                    // is hidden.
                    SetCursor(transparentSprite.texture, Vector2.zero, CursorMode.Auto, true);
                }
            }
            
            _prevCursorVisibilityState = Cursor.visible;
            
            // The timer restarts on each switch, giving one frame change every 0.5 seconds.
            if (_handsMode && _handsTimer.Time >= 0.5f)
            {
                _showHands1 = !_showHands1;
                _handsTimer.Start();
                var sprite = _showHands1 ? takeItem1Sprite : takeItem2Sprite;
                SetCursor(sprite.texture, Vector2.zero, CursorMode.Auto);
            }
        }

        private void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode, bool force = false)
        {
            try
            {
                // Changes requested while the cursor is hidden are dropped, unless forced.
                if (Cursor.visible || force)
                {
                    Cursor.SetCursor(texture, hotspot, cursorMode);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }
}
