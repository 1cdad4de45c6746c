/*
 * Composites outlines onto the pixelated camera image as a late render pass. Configure allocates
 * intermediate textures and fetches the outline buffers from the detection pass and the
 * pixelization map from the pixelization pass, so those passes must have allocated them first.
 * Execute copies the camera colour target, binds that copy, the outline buffers and the map as
 * globals, then blits back to the camera target through shader pass 0 of the outline material.
 * Dispose releases the handles held here.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
	public class PixelizatorOutlinePass : PixelizatorPass
	{
		private PixelizatorOutlineDetectionPass _outlineDetectionPass;
		private PixelizatorPixelizationPass _pixelizationPass;

		private Material _afterPixelizationOutlineMat;

		private RTHandle _pixelizationMapHandle;
		private RTHandle _pixelatedSceneHandle;
		private RTHandle _pixelatedSceneDepthHandle;
		private RTHandle _originalSceneHandle;
		private RTHandle _cameraDepthAttachmentTempHandle;
		private RTHandle _cameraDepthTextureHandle;
		private RTHandle _outlineHandle;
		private RTHandle _outlineObjectHandle;

		public const string PROFILER_TAG = "PIXELIZATOR OUTLINE";

		public PixelizatorOutlinePass(
			PixelizatorOutlineDetectionPass outlineDetectionPass,
			PixelizatorPixelizationPass pixelizationPass,
			Shader afterPixelizationOutline)
		{
			_outlineDetectionPass = outlineDetectionPass;
			_pixelizationPass = pixelizationPass;

			_afterPixelizationOutlineMat = new Material(afterPixelizationOutline);
		}

		public override void OnCameraSetup(CommandBuffer cmd, ref RenderingData renderingData)
		{
			base.OnCameraSetup(cmd, ref renderingData);
			// Makes the camera's colour target the render target for this pass.
			base.ConfigureTarget(renderingData.cameraData.renderer.cameraColorTargetHandle);
		}

		public override void Configure(CommandBuffer cmd, RenderTextureDescriptor cameraTextureDescriptor)
		{
			// RenderTextureDescriptor is a struct, so these edits and the copies below change only
			// local values.
			cameraTextureDescriptor.useMipMap = false;

			RenderTextureDescriptor depthDescriptor = cameraTextureDescriptor;
			depthDescriptor.colorFormat = RenderTextureFormat.Depth;

			RenderTextureDescriptor colorDescriptor = cameraTextureDescriptor;
			colorDescriptor.colorFormat = RenderTextureFormat.ARGB32;
			colorDescriptor.graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SNorm;
			colorDescriptor.depthBufferBits = 0;

			// Allocated before depthBufferBits is zeroed, so this texture keeps the camera's depth
			// bits. ReAllocateIfNeeded only reallocates when the descriptor, filter or wrap mode
			// differ, for example after a camera resize.
			RenderingUtils.ReAllocateIfNeeded(ref _pixelatedSceneDepthHandle, ref cameraTextureDescriptor, FilterMode.Point, TextureWrapMode.Clamp, name: "ProP_PixelatedScene");

			cameraTextureDescriptor.depthBufferBits = 0;
			RenderingUtils.ReAllocateIfNeeded(ref _pixelatedSceneHandle, ref cameraTextureDescriptor, FilterMode.Point, TextureWrapMode.Clamp, name: "ProP_PixelatedScene");
			RenderingUtils.ReAllocateIfNeeded(ref _originalSceneHandle, ref cameraTextureDescriptor, FilterMode.Point, TextureWrapMode.Clamp, name: "ProP_OriginalScene");

			// Re-read every Configure because the owning passes may have reallocated these
			// buffers.
			_outlineHandle = _outlineDetectionPass._OutlineBuffer;
			_outlineObjectHandle = _outlineDetectionPass._OutlineObjectBuffer;

			_pixelizationMapHandle = _pixelizationPass._pixelizationMapHandle;
			RenderingUtils.ReAllocateIfNeeded(ref _cameraDepthAttachmentTempHandle, ref depthDescriptor, FilterMode.Point, TextureWrapMode.Clamp, name: "ProP_CameraDepthAttachmentTemp");
		}


		public override void Execute(ScriptableRenderContext context, ref RenderingData renderingData)
		{
			// Preview cameras, such as material previews, skip the outline work.
			if (renderingData.cameraData.cameraType == CameraType.Preview)
				return;

			var cmd = CommandBufferPool.Get(PROFILER_TAG);

			cmd.name = "Pixelizator Outline Pass";

			var cameraTargetHandle = renderingData.cameraData.renderer.cameraColorTargetHandle;

			// The shader reads the scene through _TargetTex while writing to the camera target.
			// The copy avoids reading and writing the same texture.
			Blitter.BlitCameraTexture(cmd, cameraTargetHandle, _originalSceneHandle);

			// These globals are recorded on the command buffer, so they take effect just before
			// the blit when the buffer executes.
			cmd.SetGlobalTexture("_MainTex", _outlineHandle);
			cmd.SetGlobalTexture("_PackedOutlineTex", _outlineObjectHandle);
			cmd.SetGlobalTexture("_PixelizationMap", _pixelizationMapHandle);
			cmd.SetGlobalTexture("_TargetTex", _originalSceneHandle);
			cmd.SetGlobalVector("_TexelSize", _outlineDetectionPass.TexelSize);
			Blit(cmd, _originalSceneHandle, cameraTargetHandle, _afterPixelizationOutlineMat, 0);

			context.ExecuteCommandBuffer(cmd);
			// The buffer goes back to the pool only after the context has queued it.
			CommandBufferPool.Release(cmd);
		}

		/// <summary>
		/// Also releases the pixelization map handle taken from the pixelization pass.
		/// </summary>
		public void Dispose()
		{
			_pixelatedSceneHandle?.Release();
			_pixelatedSceneDepthHandle?.Release();
			_originalSceneHandle?.Release();
			_cameraDepthAttachmentTempHandle?.Release();
			_pixelizationMapHandle?.Release();
		}

		/// <summary>
		/// The intermediate textures persist across frames and are freed only in Dispose.
		/// </summary>
		public override void OnCameraCleanup(CommandBuffer cmd) { }
		public override void FrameCleanup(CommandBuffer cmd) { }
	}
}
