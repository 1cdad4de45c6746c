using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
	/// <summary>
	/// Lens effect of the black hole in space mode. The space code sets the statics (whether the
	/// hole shows, its offset from the floating origin and its mass); the pass hands them to the
	/// black hole material and draws the camera image through it while the hole shows.
	/// </summary>
	public class BlackHolePass : ScriptableRenderPass
	{
		public const string PROFILER_TAG = "BLACK HOLE";

		public static bool ShowHole;
		public static Vector3 HoleOffset;
		public static float HoleMass;

		private readonly Material _blackHoleMat;
		private RTHandle _originalSceneHandle;

		public BlackHolePass(Shader blackHole)
		{
			_blackHoleMat = new Material(blackHole);
		}

		public override void Configure(CommandBuffer cmd, RenderTextureDescriptor cameraTextureDescriptor)
		{
			cameraTextureDescriptor.depthBufferBits = 0;
			RenderingUtils.ReAllocateIfNeeded(ref _originalSceneHandle, ref cameraTextureDescriptor, FilterMode.Bilinear, TextureWrapMode.Clamp, name: "BlackHole_OriginalScene");
		}

		public override void Execute(ScriptableRenderContext context, ref RenderingData renderingData)
		{
			if (!ShowHole || renderingData.cameraData.cameraType == CameraType.Preview)
				return;

			var cmd = CommandBufferPool.Get(PROFILER_TAG);
			var cameraTargetHandle = renderingData.cameraData.renderer.cameraColorTargetHandle;
			Blitter.BlitCameraTexture(cmd, cameraTargetHandle, _originalSceneHandle);
			cmd.SetGlobalVector("_HoleOffset", new Vector4(HoleOffset.x, HoleOffset.y, HoleOffset.z, 0));
			cmd.SetGlobalVector("_HoleMass", new Vector4(HoleMass, 0, 0, 0));
			Blit(cmd, _originalSceneHandle, cameraTargetHandle, _blackHoleMat, 0);
			context.ExecuteCommandBuffer(cmd);
			CommandBufferPool.Release(cmd);
		}
	}
}
