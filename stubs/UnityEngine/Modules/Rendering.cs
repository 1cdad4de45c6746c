// Stand-in for the engine's render pipeline and its passes: settings and commands are kept, nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
    }

    /// <summary>A render target handle; released handles lose their texture.</summary>
    public class RTHandle
    {
        public RTHandle(RenderTexture rt)
        {
            this.rt = rt;
        }

        public RenderTexture rt { get; private set; }

        public void Release()
        {
            rt?.Release();
            rt = null;
        }
    }

    public struct RTHandleProperties
    {
        public Vector4 rtHandleScale;
    }

    public static class RTHandles
    {
        /// <summary>
        /// The scale is always one here, whereas Unity reports the ratio of the viewport to the
        /// allocated handle size.
        /// </summary>
        public static RTHandleProperties rtHandleProperties => new RTHandleProperties { rtHandleScale = new Vector4(1f, 1f, 1f, 1f) };
    }

    /// <summary>Keeps the global values queued on it; a context that executes it sets them as shader globals.</summary>
    public class CommandBuffer
    {
        internal readonly List<Action> _commands = new List<Action>();

        public string name { get; set; }

        public void SetGlobalTexture(string name, RTHandle value)
        {
            _commands.Add(() => Shader.SetGlobalTexture(Shader.PropertyToID(name), value?.rt));
        }

        public void SetGlobalVector(string name, Vector4 value)
        {
            _commands.Add(() => Shader.SetGlobalVector(Shader.PropertyToID(name), value));
        }

        internal void Clear() => _commands.Clear();
    }

    public static class CommandBufferPool
    {
        /// <summary>
        /// Each call makes a new buffer, and Release only empties it, whereas Unity reuses buffers
        /// from a pool.
        /// </summary>
        public static CommandBuffer Get(string name) => new CommandBuffer { name = name };

        public static void Release(CommandBuffer buffer) => buffer.Clear();
    }

    public struct ScriptableRenderContext
    {
        public void ExecuteCommandBuffer(CommandBuffer commandBuffer)
        {
            // The queued commands run at once here; Unity only schedules them and runs them when
            // the context is submitted.
            foreach (Action command in commandBuffer._commands)
                command();
        }
    }

    public static class Blitter
    {
        public static void BlitCameraTexture(CommandBuffer cmd, RTHandle source, RTHandle destination)
        {
            cmd._commands.Add(() => CopyHandle(source, destination));
        }

        internal static void CopyHandle(RTHandle source, RTHandle destination)
        {
            if (source?.rt != null && destination?.rt != null)
                Graphics.Blit(source.rt, destination.rt, null);
        }
    }

    public class VolumeParameter<T>
    {
        public T value { get; set; }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(Type type, out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
            {
                if (c != null && c.GetType() == type)
                {
                    component = (T)c;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }

    public class Volume : Behaviour
    {
        public float weight { get; set; } = 1f;
        public VolumeProfile profile { get; set; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ColorAdjustments : VolumeComponent
    {
        public VolumeParameter<float> postExposure = new VolumeParameter<float>();
    }

    public class ChromaticAberration : VolumeComponent
    {
    }

    public class LiftGammaGain : VolumeComponent
    {
        public VolumeParameter<Vector4> gamma = new VolumeParameter<Vector4>();
    }

    public class ScriptableRenderer
    {
        public RTHandle cameraColorTargetHandle { get; set; }
    }

    public struct CameraData
    {
        public ScriptableRenderer renderer;
        public CameraType cameraType;
        public RenderTextureDescriptor cameraTargetDescriptor;
    }

    public struct RenderingData
    {
        public CameraData cameraData;
    }

    public abstract class ScriptableRenderPass
    {
        public RTHandle colorAttachmentHandle { get; private set; }

        public virtual void OnCameraSetup(CommandBuffer cmd, ref RenderingData renderingData)
        {
        }

        public virtual void Configure(CommandBuffer cmd, RenderTextureDescriptor cameraTextureDescriptor)
        {
        }

        public abstract void Execute(ScriptableRenderContext context, ref RenderingData renderingData);

        public virtual void OnCameraCleanup(CommandBuffer cmd)
        {
        }

        public virtual void FrameCleanup(CommandBuffer cmd)
        {
        }

        public void ConfigureTarget(RTHandle colorAttachment) => colorAttachmentHandle = colorAttachment;

        /// <summary>Queues a copy of source into destination; the material's shader is not run.</summary>
        public void Blit(CommandBuffer cmd, RTHandle source, RTHandle destination, Material material, int passIndex)
        {
            cmd._commands.Add(() => Blitter.CopyHandle(source, destination));
        }
    }

    public static class RenderingUtils
    {
        /// <summary>Gives the handle a texture of the descriptor's size unless it has one already; true when it made one.</summary>
        public static bool ReAllocateIfNeeded(ref RTHandle handle, ref RenderTextureDescriptor descriptor, FilterMode filterMode, TextureWrapMode wrapMode, string name = "")
        {
            // Only width and height are compared, so a change of format, depth, filter or wrap
            // keeps the old texture, unlike Unity, which also reallocates when those differ.
            if (handle?.rt != null && handle.rt.width == descriptor.width && handle.rt.height == descriptor.height)
                return false;
            handle?.Release();
            var rt = new RenderTexture(descriptor.width, descriptor.height, descriptor.depthBufferBits, descriptor.colorFormat)
            {
                filterMode = filterMode,
                wrapMode = wrapMode,
                name = name
            };
            handle = new RTHandle(rt);
            return true;
        }
    }
}
