/*
 * A ScriptableObject asset, created from the Ixbelor menu, that stores a list of
 * material-to-shader pairs and an optional render pipeline asset with a SetPipeline switch.
 */
namespace Ixbelor.AssetPipeline
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Rendering;

    [Serializable, CreateAssetMenu(menuName = "Ixbelor/Material Shader Presets")]
    public class MaterialShaderPresets : ScriptableObject
    {
        public bool SetPipeline;
        public RenderPipelineAsset RenderPipeline;
        public List<Preset> Presets = new();

        /// <summary>
        /// Each preset pairs one material with the shader listed next to it.
        /// </summary>
        [Serializable]
        public class Preset
        {
            public Material Material;
            public Shader Shader;
        }
    }
}
