/*
 * Publishes pixelation, outline and status-effect settings as global shader properties for the
 * camera this component sits on. On Awake it builds a 16x16 lookup texture of outline colours
 * indexed by a byte id and fills ids 0 to 5. It then pushes every serialized colour, float, light
 * value and both textures as globals, and OnValidate pushes them again after inspector edits. Each
 * LateUpdate derives a pixel size from the canvas scale factor. It republishes that size only when
 * the size or the camera's orthographic size has changed, and shrinks it when zoomed out past a
 * threshold.
 */
using UnityEngine;
using Color = UnityEngine.Color;

namespace MELLAFEN
{
	[RequireComponent(typeof(Camera))]
	public class PixelizatorCameraAttachment : MonoBehaviour
	{
		/// <summary>
		/// Stays -1 until the first LateUpdate runs; after that it holds the unreduced size, 2 to
		/// 7, even when RefreshPixelSize publishes a smaller value.
		/// </summary>
		public int PixelSize => _pixelSize;
		
		[SerializeField] private Texture _lightingRampTexture;

		[Header("Visual states")]
		[SerializeField] private float _stunGrayscalePower;
		[SerializeField] private Color _burningColor;
		[SerializeField] private Color _frozenColor;
		[SerializeField] private Color _poisonedColor;
		[SerializeField] private float _poisonedFadeDurationColor;
		[SerializeField] private Color _phantomTintColor;
		[SerializeField] private float _phantomAlpha;
		[SerializeField] private float _phantomMinGlow;
		[SerializeField] private float _phantomGlowSpeed;
		[SerializeField] private Color _matrixTintColor;
		[SerializeField] private float _matrixAlpha;
		[SerializeField] private float _matrixMinGlow;

		[Header("World light")]
		[SerializeField] private Color _worldLightColor;
		[SerializeField] private float _worldLightIntensity;
		[SerializeField] private Vector3 _worldLightPosition;


		[Header("Scale settings")]
		[SerializeField] private float _orthoSizeThreshold;

		private static readonly int LIGHTING_RAMP_PROPERTY = Shader.PropertyToID("_Pixelizer_LightingRamp");
		private static readonly int OUTLINES_PROPERTY = Shader.PropertyToID("_Pixelizer_Outlines");
		private static readonly int PIXEL_SIZE_PROPERTY = Shader.PropertyToID("_Pixelizer_PixelSize");

		private static readonly int WORLD_LIGHT_COLOR_PROPERTY = Shader.PropertyToID("_Pixelizer_WorldLightColor");
		private static readonly int WORLD_LIGHT_INTENSITY_PROPERTY = Shader.PropertyToID("_Pixelizer_WorldLightIntensity");
		private static readonly int WORLD_LIGHT_POSITION_PROPERTY = Shader.PropertyToID("_Pixelizer_WorldLightPosition");

		private static readonly int STUN_GRAYSCALE_POWER_PROPERTY = Shader.PropertyToID("Visual_Stun_GrayscalePower");
		private static readonly int BURNING_COLOR_PROPERTY = Shader.PropertyToID("Visual_Burning_Color");
		private static readonly int PHANTOM_TINT_COLOR_PROPERTY = Shader.PropertyToID("Visual_Phantom_TintColor");
		private static readonly int PHANTOM_ALPHA_PROPERTY = Shader.PropertyToID("Visual_Phantom_Alpha");
		private static readonly int PHANTOM_MIN_GLOW_PROPERTY = Shader.PropertyToID("Visual_Phantom_MinGlow");
		private static readonly int PHANTOM_GLOW_SPEED_PROPERTY = Shader.PropertyToID("Visual_Phantom_GlowSpeed");
		private static readonly int POISONED_COLOR_PROPERTY = Shader.PropertyToID("Visual_Poisoned_Color");
		private static readonly int POISONED_FADE_DURATION_PROPERTY = Shader.PropertyToID("Visual_Poisoned_FadeDuration");
		private static readonly int FROZEN_COLOR_PROPERTY = Shader.PropertyToID("Visual_Frozen_Color");
		private static readonly int MATRIX_TINT_COLOR_PROPERTY = Shader.PropertyToID("Visual_Matrix_TintColor");
		private static readonly int MATRIX_ALPHA_PROPERTY = Shader.PropertyToID("Visual_Matrix_Alpha");
		private static readonly int MATRIX_MIN_GLOW_PROPERTY = Shader.PropertyToID("Visual_Matrix_MinGlow");

		private Camera _camera;
		/// <summary>
		/// Both -1 sentinels make the first LateUpdate always refresh, because a derived pixel size
		/// is never -1.
		/// </summary>
		private float _prevOrthoSize = -1;
		private int _pixelSize = -1;
		private Texture2D _outlinesColorsTex;

		/// <summary>
		/// Maps an id to column id / 16 and row 15 - id % 16, so ids run down each column from the
		/// top and all 256 byte values fit. For example, id 3 lands at (0, 12) and id 17 at (1,
		/// 14). The texture must already exist, so CreateOutlinesTexture has to run first. Apply
		/// uploads the whole texture on every call.
		/// </summary>
		public void SetOutlinesColor(byte id, Color color)
		{
			var data = _outlinesColorsTex.GetPixelData<Color32>(0);

			int x = id / 16;
			int y = 15 - id % 16;
			TextureHelper.SetColor(ref data, _outlinesColorsTex, x, y,  color);

			_outlinesColorsTex.Apply();
		}

		private void Awake()
		{
			_camera = GetComponent<Camera>();
			CreateOutlinesTexture();

			// Id 0 is transparent, so anything tagged 0 gets no visible outline.
			SetOutlinesColor(0, Color.clear);
			SetOutlinesColor(1, Colors.Outline.Ally);
			SetOutlinesColor(2, Colors.Outline.Enemy);
			SetOutlinesColor(3, Colors.Outline.ContainerWithLoot);
			SetOutlinesColor(4, Colors.Outline.ContainerLooted);
			SetOutlinesColor(5, Colors.Outline.ContainerEmpty);
			
			// Runs after CreateOutlinesTexture, so the outlines global points at the texture just
			// built.
			RefreshGlobalProperties();
		}
		
		private void LateUpdate()
		{
			float currentOrthoSize = _camera.orthographicSize;
			// The rounded scale is clamped to 2..6, and only an exact 6 is promoted to 7. For
			// example, a factor of 2.4 gives 2, 6 gives 7, and 8 clamps to 6.
			int scale = Mathf.RoundToInt(UI.Canvas.scaleFactor);
			int pixelSize = Mathf.RoundToInt(Mathf.Clamp(scale, 2, 6));
			if (scale == 6)
				pixelSize = 7;
			// Approximately tolerates tiny float drift in the orthographic size, so the global is
			// not rewritten every frame.
			if (pixelSize != _pixelSize || !Mathf.Approximately(_prevOrthoSize, currentOrthoSize))
			{
				_prevOrthoSize = currentOrthoSize;
				_pixelSize = pixelSize;
				RefreshPixelSize();
			}
			
		}
		
		private void RefreshPixelSize()
		{
			// When zoomed out, 7 becomes 5 and any other size drops by one with a floor of 2: 4
			// gives 3 and 2 stays 2. This only reruns when LateUpdate sees a change, so editing
			// the threshold alone takes effect on the next size or zoom change.
			if (_prevOrthoSize > _orthoSizeThreshold)
			{
				Shader.SetGlobalFloat(PIXEL_SIZE_PROPERTY, Mathf.Max(2, _pixelSize == 7 ? 5 : _pixelSize - 1));
			}
			else
			{
				Shader.SetGlobalFloat(PIXEL_SIZE_PROPERTY, (_pixelSize));
			}
		}

		private void RefreshGlobalProperties()
		{
			Shader.SetGlobalFloat(POISONED_FADE_DURATION_PROPERTY, _poisonedFadeDurationColor);
			Shader.SetGlobalColor(POISONED_COLOR_PROPERTY, _poisonedColor);
			Shader.SetGlobalFloat(STUN_GRAYSCALE_POWER_PROPERTY, _stunGrayscalePower);
			Shader.SetGlobalColor(BURNING_COLOR_PROPERTY, _burningColor);
			Shader.SetGlobalColor(FROZEN_COLOR_PROPERTY, _frozenColor);
			Shader.SetGlobalColor(PHANTOM_TINT_COLOR_PROPERTY, _phantomTintColor);
			Shader.SetGlobalFloat(PHANTOM_ALPHA_PROPERTY, _phantomAlpha);
			Shader.SetGlobalFloat(PHANTOM_MIN_GLOW_PROPERTY, _phantomMinGlow);
			Shader.SetGlobalFloat(PHANTOM_GLOW_SPEED_PROPERTY, _phantomGlowSpeed);
			Shader.SetGlobalColor(MATRIX_TINT_COLOR_PROPERTY, _matrixTintColor);
			Shader.SetGlobalFloat(MATRIX_ALPHA_PROPERTY, _matrixAlpha);
			Shader.SetGlobalFloat(MATRIX_MIN_GLOW_PROPERTY, _matrixMinGlow);

			Shader.SetGlobalColor(WORLD_LIGHT_COLOR_PROPERTY, _worldLightColor);
			Shader.SetGlobalFloat(WORLD_LIGHT_INTENSITY_PROPERTY, _worldLightIntensity);
			Shader.SetGlobalVector(WORLD_LIGHT_POSITION_PROPERTY, _worldLightPosition);

			Shader.SetGlobalTexture(LIGHTING_RAMP_PROPERTY, _lightingRampTexture);
			Shader.SetGlobalTexture(OUTLINES_PROPERTY, _outlinesColorsTex);
		}
		
		private void OnValidate()
		{
			RefreshGlobalProperties();
		}

		/// <summary>
		/// RGBA32 matches the Color32 view of the pixel data. Point filtering and no mipmaps keep a
		/// lookup from blending the colours of neighbouring ids.
		/// </summary>
		private void CreateOutlinesTexture()
		{
			_outlinesColorsTex = new Texture2D(16, 16, TextureFormat.RGBA32, false)
			{
				filterMode = FilterMode.Point
			};
			
			var data = _outlinesColorsTex.GetPixelData<Color32>(0);
			
			for (int x = 0; x < _outlinesColorsTex.width; x++)
			{
				for (int y = 0; y < _outlinesColorsTex.height; y++)
				{
					// Clears all 256 entries to transparent so unassigned ids draw no outline.
					TextureHelper.SetColor(ref data, _outlinesColorsTex, x, y, new Color32(0, 0 , 0, 0));
				}
			}

			_outlinesColorsTex.Apply();
		}

		private void OnDestroy()
		{
			// The texture is created at runtime rather than loaded as an asset, so it has to be
			// destroyed explicitly.
			Destroy(_outlinesColorsTex);
		}
	}
}
