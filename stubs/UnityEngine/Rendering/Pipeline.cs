// Stand-in for Unity's UnityEngine.Rendering and UnityEngine.Rendering.Universal namespaces: the enums and value types
// the game names, a splash screen that is finished at once, and a command buffer that records nothing.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    public static class SplashScreen
    {
        /// <summary>True: there is no splash screen to wait for.</summary>
        public static bool isFinished => true;
        public static void Begin() { }
        public static void Draw() { }
    }

    public struct RenderTargetIdentifier
    {
        private readonly Texture _texture;

        public RenderTargetIdentifier(Texture tex) => _texture = tex;
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
    }

    public class CommandBuffer
    {
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>Only so that the namespace exists (the game imports it and uses nothing from it).</summary>
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
    }
}
