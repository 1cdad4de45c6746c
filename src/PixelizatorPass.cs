/*
 * Base for the pixelizator render passes. Prepare records a global vector holding the camera
 * target's width and height in x and y and the current RTHandle scale in z and w.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
	public abstract class PixelizatorPass : ScriptableRenderPass
	{
		public void Prepare(CommandBuffer buffer, ref RenderingData renderingData)
		{
			RTHandleProperties rtHandleProperties = RTHandles.rtHandleProperties;
			buffer.SetGlobalVector(
				"_ProPixelizer_RenderTargetInfo",  new Vector4(
					renderingData.cameraData.cameraTargetDescriptor.width,
					renderingData.cameraData.cameraTargetDescriptor.height,
					rtHandleProperties.rtHandleScale.x,
					rtHandleProperties.rtHandleScale.y));
		}
	}
}
