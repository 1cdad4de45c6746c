using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
	/// <summary>
	/// Draws the camera image through the pixelization material into the pixelization map, which
	/// the outline pass reads to line its outlines up with the pixel grid.
	/// </summary>
	public class PixelizatorPixelizationPass : PixelizatorPass
	{
		public const string PROFILER_TAG = "PIXELIZATOR PIXELIZATION";

		public RTHandle _pixelizationMapHandle;

		private Material _pixelizationMat;

		public PixelizatorPixelizationPass(Shader pixelization)
		{
			_pixelizationMat = new Material(pixelization);
		}

		public override void Configure(CommandBuffer cmd, RenderTextureDescriptor cameraTextureDescriptor)
		{
			cameraTextureDescriptor.useMipMap = false;
			cameraTextureDescriptor.depthBufferBits = 0;
			cameraTextureDescriptor.colorFormat = RenderTextureFormat.ARGB32;
			RenderingUtils.ReAllocateIfNeeded(ref _pixelizationMapHandle, ref cameraTextureDescriptor, FilterMode.Point, TextureWrapMode.Clamp, name: "ProP_PixelizationMap");
		}

		public override void Execute(ScriptableRenderContext context, ref RenderingData renderingData)
		{
			if (renderingData.cameraData.cameraType == CameraType.Preview)
				return;

			var cmd = CommandBufferPool.Get(PROFILER_TAG);
			Prepare(cmd, ref renderingData);
			Blit(cmd, renderingData.cameraData.renderer.cameraColorTargetHandle, _pixelizationMapHandle, _pixelizationMat, 0);
			context.ExecuteCommandBuffer(cmd);
			CommandBufferPool.Release(cmd);
		}
	}
}
