/*
 * Shows a mercenary's 3D model in the UI by rendering it with a dedicated camera into a
 * RenderTexture the size of the game resolution, displayed by a RawImage sized to the canvas.
 * Initialize builds the model under the render anchor and moves it onto the 3dViewUI layer. Awake
 * creates the texture and subscribes to resolution changes, which resize it. OnDestroy frees the
 * texture and unsubscribes. The camera is turned off with the model destroyed in OnDisable, and
 * turned on again by Update each frame while active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class CreatureUIIcon : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Transform _renderAnchor;
        [SerializeField] private RawImage _rawImage;
        [SerializeField] private Camera _renderCamera;
        [SerializeField] private PixelizatorCameraAttachment _pixelizator;
        [SerializeField] private ManualPixelSizeUpdater _manualPixelSizeUpdater;
      
        private Creature3dView _creature3dView;
        private RenderTexture _renderTexture;
        
        public void Initialize(Mercenary mercenary){
            // Destroys any earlier model, so repeated calls never leave two models under the
            // anchor.
            ReleaseCreatureView();
            _creature3dView = SingletonMonoBehaviour<CreatureFactory>.Instance.CreateCreature3dView(_renderAnchor, mercenary.CreatureData.ActorId, mercenary.CreatureData.SkinIndex, mercenary.CreatureData.HairType, mercenary.CreatureData.HairColorHex, false, true);
            _creature3dView.ConfigureInventory(mercenary.CreatureData.Inventory);
            _creature3dView.RefreshItemsRender(false);
            _creature3dView.HideShadow();
            _creature3dView.UpdateDirection(Direction.LeftDown, false);
            
            _creature3dView.transform.parent = null;
            _creature3dView.transform.localScale = Vector3.one;
            // Scale is set to one while unparented; reparenting through transform.parent keeps
            // world scale, so the model ends at world scale one whatever the anchor's scale.
            _creature3dView.transform.parent = _renderAnchor;

            var layer = LayerMask.NameToLayer("3dViewUI");
            // Applies the layer to the whole hierarchy, children included.
            UnityHelper.SetLayerRecursively(_creature3dView.gameObject, layer);

            _creature3dView.LoadAssets();

            _manualPixelSizeUpdater?.Initialize(_pixelizator, _creature3dView);
        }

        private void Awake(){
            SingletonMonoBehaviour<GameSettings>.Instance.OnResolutionChanged += OnResolutionChanged;
            RecreateRenderTexture();
            ResizeRawImage();
        }

        private void OnDestroy()
        {
            if (_renderTexture != null) {
                Destroy(_renderTexture);
                _renderTexture = null;
            }

            // The settings singleton can already be gone during teardown.
            if (SingletonMonoBehaviour<GameSettings>.Instance != null) {
                SingletonMonoBehaviour<GameSettings>.Instance.OnResolutionChanged -= OnResolutionChanged;
            }
        }
        
        private void OnDisable()
        {
            ReleaseCreatureView();
            _renderCamera.enabled = false;
        }

        private void Update()
        {
            _renderCamera.enabled = true;
        }

        private void ReleaseCreatureView()
        {
            if (_creature3dView != null) {
                Destroy(_creature3dView.gameObject);
                _creature3dView = null;
            }
        }

        private void OnResolutionChanged()
        {
            RecreateRenderTexture();
            ResizeRawImage();
        }

        private void ResizeRawImage()
        {
            var canvasRect = UI.Canvas.transform as RectTransform;
            _rawImage.rectTransform.sizeDelta = canvasRect.sizeDelta;
        }

        private void RecreateRenderTexture()
        {
            var resolution = SingletonMonoBehaviour<GameSettings>.Instance.Resolution;
            // The texture is created on the first call; later calls reallocate only when the size
            // differs, releasing first because a created RenderTexture's size cannot change.
            if (_renderTexture == null)
            {
                _renderTexture = new RenderTexture(resolution.width, resolution.height, 16, RenderTextureFormat.ARGB32) {
                    useMipMap = false,
                    autoGenerateMips = false,
                    filterMode = FilterMode.Point
                };
                _renderTexture.Create();
            }
            else if (_renderTexture.width != resolution.width || _renderTexture.height != resolution.height)
            {
                _renderTexture.Release();
                _renderTexture.width = resolution.width;
                _renderTexture.height = resolution.height;
                _renderTexture.Create();
            }
            
            // The camera and the image are rebound on every call, so both always point at the
            // current texture.
            _renderCamera.targetTexture = _renderTexture;
            _rawImage.texture = _renderTexture;
        }
    }
}
