// Stand-in for Unity's post-processing stack (UnityEngine.Rendering.PostProcessing): settings, parameters and the
// custom-effect base classes as value holders; nothing is rendered.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent
    {
        BeforeTransparent = 0,
        BeforeStack = 1,
        AfterStack = 2
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;
        public readonly bool allowInSceneView;

        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
            this.renderer = renderer;
            this.eventType = eventType;
            this.menuItem = menuItem;
            this.allowInSceneView = allowInSceneView;
        }
    }

    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public ParameterOverride() { }
        public ParameterOverride(T value) => this.value = value;
        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float>
    {
    }

    [Serializable]
    public sealed class TextureParameter : ParameterOverride<Texture>
    {
    }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
    }

    public sealed class PropertySheet
    {
        public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();
    }

    public sealed class PropertySheetFactory
    {
        /// <summary>
        /// Each call makes a fresh sheet, so properties set on an earlier sheet are not kept; the
        /// real factory caches one sheet per shader.
        /// </summary>
        public PropertySheet Get(Shader shader) => new PropertySheet();
    }

    public sealed class PostProcessRenderContext
    {
        public Camera camera { get; set; }
        public CommandBuffer command { get; set; } = new CommandBuffer();
        public RenderTargetIdentifier source { get; set; }
        public RenderTargetIdentifier destination { get; set; }
        public PropertySheetFactory propertySheets { get; internal set; } = new PropertySheetFactory();
    }

    public abstract class PostProcessEffectRenderer
    {
        public virtual void Init() { }
        public virtual DepthTextureMode GetCameraFlags() => DepthTextureMode.None;
        public virtual void Release() { }
        public abstract void Render(PostProcessRenderContext context);
    }

    public abstract class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }
    }

    public static class RuntimeUtilities
    {
        /// <summary>
        /// Records nothing, unlike the real extension, which blits source to destination with the
        /// sheet's material and pass.
        /// </summary>
        public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination,
            PropertySheet propertySheet, int pass, bool clear = false, Rect? viewport = null) { }
    }
}
