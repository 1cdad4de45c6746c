// Stands in for the engine's Canvas, CanvasGroup and CanvasRenderer (UnityEngine) and CanvasScaler and GraphicRaycaster (UnityEngine.UI). Nothing is drawn; the raycaster hits what the host put under the pointer.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;

        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _interactable = true;

        public float alpha
        {
            get => _alpha;
            set => _alpha = System.Math.Clamp(value, 0f, 1f);
        }

        public bool interactable
        {
            get => _interactable;
            set => _interactable = value;
        }
    }

    public sealed class CanvasRenderer : Component
    {
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        [SerializeField] private ScaleMode _uiScaleMode;
        [SerializeField] private float _scaleFactor = 1f;
        [SerializeField] private float _matchWidthOrHeight;

        public ScaleMode uiScaleMode
        {
            get => _uiScaleMode;
            set => _uiScaleMode = value;
        }

        // With a constant pixel size the canvas takes the scaler's factor as it is.
        public float scaleFactor
        {
            get => _scaleFactor;
            set
            {
                _scaleFactor = value;
                Canvas canvas = GetComponent<Canvas>();
                if (canvas != null && _uiScaleMode == ScaleMode.ConstantPixelSize)
                {
                    canvas.scaleFactor = value;
                }
            }
        }

        public float matchWidthOrHeight
        {
            get => _matchWidthOrHeight;
            set => _matchWidthOrHeight = value;
        }
    }

    public class GraphicRaycaster : UIBehaviour
    {
        // The object the host put under the pointer is the topmost hit, when it lies under this raycaster's canvas.
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            GameObject hovered = HostInput.Hovered;
            if (hovered == null || !hovered.activeInHierarchy || !isActiveAndEnabled)
            {
                return;
            }
            for (Transform t = hovered.transform; t != null; t = t.parent)
            {
                if (t == transform)
                {
                    resultAppendList.Add(new RaycastResult { gameObject = hovered, screenPosition = eventData.position });
                    return;
                }
            }
        }
    }
}
