/*
 * Adds a full-screen fog effect to the post-processing stack, drawn before transparent objects.
 * FullScreenFog holds the tunable settings; FullScreenFogRenderer finds the shader once in Init,
 * requests a depth texture, and on each Render builds a clip-to-world matrix and publishes it, the
 * two colour textures and the packed settings as global shader properties before blitting pass 0
 * from source to destination.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using Object = UnityEngine.Object;

namespace PlantsGame.Rendering
{
    [Serializable]
    [PostProcess(typeof(FullScreenFogRenderer), PostProcessEvent.BeforeTransparent, "Ixbelor/Full Screen Fog", true)]
    public sealed class FullScreenFog : PostProcessEffectSettings
    {
        /// <summary>
        /// FogRange and CloudFadeDepth travel to the shader packed as the x and y of _FogSettings.
        /// </summary>
        public FloatParameter FogRange = new FloatParameter { value = 0.5f };
        public FloatParameter CloudFadeDepth = new FloatParameter { value = 1.0f };
        public TextureParameter FogColors = new TextureParameter();
        public TextureParameter SkyColors = new TextureParameter();
    }
    
    public sealed class FullScreenFogRenderer : PostProcessEffectRenderer<FullScreenFog>
    {
        /// <summary>
        /// Property ids are hashed once per type so Render does no string lookups each frame.
        /// </summary>
        private static readonly int ClipToWorldId = Shader.PropertyToID("_ClipToWorld");
        
        private static readonly int FogColorsId = Shader.PropertyToID("_FogColors");
        private static readonly int SkyColorsId = Shader.PropertyToID("_SkyColors");
        private static readonly int FogSettingsId = Shader.PropertyToID("_FogSettings");

        private const string ShaderPath = "Ixbelor/FX/Full Screen Fog";
        private Shader _shader;
        
        /// <summary>
        /// The shader is looked up by path once here; Render reuses it for the property sheet.
        /// </summary>
        public override void Init()
        {
            base.Init();
            _shader = Shader.Find(ShaderPath);
        }

        /// <summary>
        /// Asks the camera to produce a depth texture while this effect is active.
        /// </summary>
        public override DepthTextureMode GetCameraFlags()
        {
            return DepthTextureMode.Depth;
        }

        public override void Render(PostProcessRenderContext context)
        {
            Camera camera = context.camera;
            // Converts to the platform's GPU projection conventions; false means not rendering
            // into a render texture.
            Matrix4x4 matrix = GL.GetGPUProjectionMatrix(camera.projectionMatrix, false);
            
            // Clearing the z translation and the w-from-z term and setting w to 1 leaves an affine
            // matrix, so its inverse maps clip space to world without a perspective divide.
            matrix[2, 3] = 0.0f; matrix[3, 3] = 1.0f;
            matrix[3, 2] = 0.0f;
            // Because the TRS factor is on the right, its z offset of minus matrix[2,2] is applied
            // to a point before the inverse view-projection.
            Matrix4x4 matrixInv = Matrix4x4.Inverse(matrix * camera.worldToCameraMatrix) * Matrix4x4.TRS(new Vector3(0.0f, 0.0f, -matrix[2, 2]), Quaternion.identity, Vector3.one);
            
            // Set globally, so every shader, not only this sheet's, can read _ClipToWorld.
            Shader.SetGlobalMatrix(ClipToWorldId, matrixInv);
            
            // Write to shader
            PropertySheet sheet = context.propertySheets.Get(_shader);

            // Textures and settings are set globally too; the sheet only supplies the shader for
            // the blit.
            Shader.SetGlobalTexture(FogColorsId, settings.FogColors);
            Shader.SetGlobalTexture(SkyColorsId, settings.SkyColors);
            // With default values this pushes (0.5, 1, 0, 0).
            Shader.SetGlobalVector(FogSettingsId, new Vector4(settings.FogRange, settings.CloudFadeDepth, 0, 0));
            
            // Render the fog
            context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
        }
    }
}
