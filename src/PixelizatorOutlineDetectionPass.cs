/*
 * Configure runs before Execute. It reallocates, when needed, two point-filtered, clamped ARGB32
 * buffers at the camera target's size and records their TexelSize. Execute publishes TexelSize as
 * the global _TexelSize. It then blits the camera colour target into the outline buffer with
 * material pass 0 and into the object buffer with pass 1.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
	/// <summary>
	/// Draws the camera image through the outline detection material into two buffers that the
	/// outline pass reads: the outline colours and the packed per-object outline data.
	/// </summary>
	public class PixelizatorOutlineDetectionPass : PixelizatorPass
	{
		public const string PROFILER_TAG = "PIXELIZATOR OUTLINE DETECTION";

		public RTHandle _OutlineBuffer;
		public RTHandle _OutlineObjectBuffer;

		private Material _outlineDetectionMat;

		/// <summary>
		/// (1 / width, 1 / height, width, height) of the outline buffers.
		/// </summary>
		public Vector4 TexelSize { get; private set; }

		public PixelizatorOutlineDetectionPass(Shader outlineDetection)
		{
			_outlineDetectionMat = new Material(outlineDetection);
		}

		public override void Configure(CommandBuffer cmd, RenderTextureDescriptor cameraTextureDescriptor)
		{
			// The descriptor is a local copy of the camera's, changed to a colour-only target
			// without mips, so both buffers keep the camera's width and height.
			cameraTextureDescriptor.useMipMap = false;
			cameraTextureDescriptor.depthBufferBits = 0;
			cameraTextureDescriptor.colorFormat = RenderTextureFormat.ARGB32;
			RenderingUtils.ReAllocateIfNeeded(ref _OutlineBuffer, ref cameraTextureDescriptor, FilterMode.Point, TextureWrapMode.Clamp, name: "ProP_OutlineBuffer");
			RenderingUtils.ReAllocateIfNeeded(ref _OutlineObjectBuffer, ref cameraTextureDescriptor, FilterMode.Point, TextureWrapMode.Clamp, name: "ProP_OutlineObjectBuffer");
			// For example, a 1920x1080 target gives (1/1920, 1/1080, 1920, 1080).
			TexelSize = new Vector4(
				1f / cameraTextureDescriptor.width,
				1f / cameraTextureDescriptor.height,
				cameraTextureDescriptor.width,
				cameraTextureDescriptor.height);
		}

		public override void Execute(ScriptableRenderContext context, ref RenderingData renderingData)
		{
			// Preview cameras are skipped, so for them the buffers keep their earlier contents.
			if (renderingData.cameraData.cameraType == CameraType.Preview)
				return;

			var cmd = CommandBufferPool.Get(PROFILER_TAG);
			Prepare(cmd, ref renderingData);
			var cameraTargetHandle = renderingData.cameraData.renderer.cameraColorTargetHandle;
			cmd.SetGlobalVector("_TexelSize", TexelSize);
			Blit(cmd, cameraTargetHandle, _OutlineBuffer, _outlineDetectionMat, 0);
			Blit(cmd, cameraTargetHandle, _OutlineObjectBuffer, _outlineDetectionMat, 1);
			context.ExecuteCommandBuffer(cmd);
			CommandBufferPool.Release(cmd);
		}
	}
}
