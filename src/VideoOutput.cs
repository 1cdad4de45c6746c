/*
 * At Start, creates a 150x113 render texture that serves both as the video player's target and as
 * the raw image's texture. Play starts the video, and the texture is released on destroy.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class VideoOutput: MonoBehaviour
	{
		[SerializeField]
		private VideoPlayer _videoPlayer;
		[SerializeField]
		private RawImage _rawImage;

		private RenderTexture _targetTexture;

		private void Start()
		{
			_targetTexture = new RenderTexture(150, 113,0, RenderTextureFormat.Default);
			_videoPlayer.targetTexture = _targetTexture;
			_rawImage.texture = _targetTexture;
		}

		public void Play()
		{
			_videoPlayer.Play();
		}
		
		private void OnDestroy()
		{
			_targetTexture?.Release();
			_targetTexture = null;
		}
	}
}
