/*
 * Builds and hands out shared material variants so renderers reuse the same instances instead of
 * creating their own. Awake copies the inspector references into static members, makes a no-glow
 * copy of the seed material, and builds two seven-step series of plant materials with rising
 * emission. The static methods then swap renderer materials for prop-button, placement-preview,
 * original or highlight variants. On-demand variants live in static dictionaries keyed by their
 * source material and are cleared on quit. The static methods rely on Awake having run, because
 * the series, PropButtonMaterial and BlockPlacePreviewShader are set there.
 */
using UnityEngine;
using PlantsGame.Blocks;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace PlantsGame {
    /// <summary>
    /// Singleton that stores a reusable series of materials. For now, it stores materials used for highlighting.
    /// </summary>
    public class MaterialCache : MonoBehaviour {
        /// <summary>
        /// Seven steps give emission factors of 0, 1/6, 2/6 and so on up to 1.
        /// </summary>
        private const int PlantHighlightMaterialSteps = 7;
        private static Material[] _plantHighlightOpaqueMaterialSeries;
        private static Material[] _plantHighlightFoliageMaterialSeries;
        /// <summary>
        /// Keyed by the source material, so each source gets exactly one preview copy here and one
        /// prop-button copy in the next cache, however many renderers use it.
        /// </summary>
        private static readonly Dictionary<Material, Material> BlockPlacePreviewMaterialCache = new();
        private static readonly Dictionary<Material, Material> PropButtonMaterialCache = new();
        private static readonly int                            BaseMap                   = Shader.PropertyToID("_BaseMap");
        
        #region Inspector

        [SerializeField] private Material _propButtonMaterial;
        [SerializeField] private Shader _blockPlacePreviewShader;

        [SerializeField] private Material _plantOpaqueMaterial;
        [SerializeField] private Material _plantFoliageMaterial;
        [SerializeField] private Material _seedGlowMaterial;
        public static Material SeedGlowMaterial;
        public static Material SeedNoGlowMaterial;

        [CanBeNull] public static Material PropButtonMaterial { get; private set; }
        public static Shader BlockPlacePreviewShader { get; private set; }

        #endregion

        #region Unity events

        private void Awake() {
            PropButtonMaterial = _propButtonMaterial;
            BlockPlacePreviewShader = _blockPlacePreviewShader;
            SeedGlowMaterial = _seedGlowMaterial;
            // A separate copy is used because changing the glow color on the shared asset would
            // change every renderer that uses it.
            SeedNoGlowMaterial = Instantiate(_seedGlowMaterial);
            SeedNoGlowMaterial.SetColor(GlowColor, Color.black);

            GeneratePlantHighlightMaterials();
        }

        private void GeneratePlantHighlightMaterials() {
            _plantHighlightOpaqueMaterialSeries = new Material[PlantHighlightMaterialSteps];
            _plantHighlightFoliageMaterialSeries = new Material[PlantHighlightMaterialSteps];

            for (int i = 0; i < PlantHighlightMaterialSteps; i++) {
                Material opaqueMat;
                Material foliageMat;
                // Step 0 reuses the unmodified source materials. Each higher step i gets its own
                // copy with emission set to i/6 of the configured highlight color, so step 3 uses
                // 0.5 times that color.
                if (i > 0) {
                    // The 1f forces float division. With integer division, i/6 would be 0 for
                    // every step below 6.
                    float emissionFactor = (i / (PlantHighlightMaterialSteps - 1f));
                    opaqueMat = Instantiate(_plantOpaqueMaterial);
                    opaqueMat.SetColor(EmissionColor, emissionFactor * Configs.Game.PlantEnergyGainHighlightColor);
                    // The emission color only shows once the _EMISSION keyword is enabled on the
                    // material.
                    opaqueMat.EnableKeyword("_EMISSION");
                    opaqueMat.name = $"{_plantOpaqueMaterial.name} Em:{emissionFactor:0.00}";
                    foliageMat = Instantiate(_plantFoliageMaterial);
                    foliageMat.SetColor(EmissionColor, emissionFactor * Configs.Game.PlantEnergyGainHighlightColor);
                    foliageMat.EnableKeyword("_EMISSION");
                    foliageMat.name = $"{_plantFoliageMaterial.name} Em:{emissionFactor:0.00}";
                }
                else {
                    opaqueMat = _plantOpaqueMaterial;
                    foliageMat = _plantFoliageMaterial;
                }

                _plantHighlightOpaqueMaterialSeries[i] = opaqueMat;
                _plantHighlightFoliageMaterialSeries[i] = foliageMat;
            }
            _plantOpaqueMaterial.DisableKeyword("_EMISSION_ON");
        }

        /// <summary>
        /// The static dictionaries outlive this component, so they are emptied here when the
        /// application quits.
        /// </summary>
        private void OnApplicationQuit() {
            BlockPlacePreviewMaterialCache.Clear();
            PropButtonMaterialCache.Clear();
        }

        #endregion

        #region Material Modifier Shortcuts

        /// <summary>
        /// Replaces each entry of the passed array in place with its prop-button variant, which is
        /// a copy of PropButtonMaterial carrying the source's _BaseMap texture. The change reaches
        /// a renderer only when the caller assigns the array to it.
        /// </summary>
        public static void ChangeToPropButtonMaterials(Material[] materials) {
            for (var i = 0; i < materials.Length; i++) {
                Material materialToScan = materials[i];
                // Generate prop button materials
                if (!PropButtonMaterialCache.TryGetValue(materialToScan, out Material newMaterial)) {
                    newMaterial = Instantiate(PropButtonMaterial);
                    newMaterial.name = materialToScan.name + " PROP BUTTON";
                    newMaterial.SetTexture(BaseMap, materialToScan.GetTexture(BaseMap));
                    PropButtonMaterialCache.Add(materialToScan, newMaterial);
                }

                materials[i] = newMaterial;
            }
        }

        /// <summary>
        /// Preview variants are copies of the template's runtime materials with only the shader
        /// swapped, so textures and other properties carry over. The renderer needs at least as
        /// many slots as there are runtime materials. Shadows are turned off here and turned back
        /// on by SetOriginalMaterials.
        /// </summary>
        public static void SetPlacePreviewMaterials(MeshRenderer target, BlockTemplate template) {
            Material[] materials = target.sharedMaterials;
            target.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            Material[] runtimeMaterials = template.GetRuntimeInstanceMaterials();
            for (var i = 0; i < runtimeMaterials.Length; i++) {
                Material sharedMat = runtimeMaterials[i];

                // Generate preview materials
                if (!BlockPlacePreviewMaterialCache.TryGetValue(sharedMat, out Material newMat)) {
                    newMat = Instantiate(sharedMat);
                    newMat.name = sharedMat.name + " PREVIEW";
                    newMat.shader = BlockPlacePreviewShader;
                    BlockPlacePreviewMaterialCache.Add(sharedMat, newMat);
                }

                materials[i] = newMat;
            }

            // sharedMaterials returns a copy, so the edited array has to be assigned back for the
            // change to apply.
            target.sharedMaterials = materials;
        }

        public static void SetOriginalMaterials(MeshRenderer target, BlockTemplate template) {
            target.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            target.sharedMaterials = template.GetRuntimeInstanceMaterials();
        }

        /// <summary>
        /// For each material slot, picks the series step nearest to highlightStrength on a 0 to 1
        /// scale. A slot uses the foliage series when its shader matches the foliage material's
        /// shader, and the opaque series otherwise.
        /// </summary>
        public static void SetPlantHighlightMaterials(float highlightStrength, Renderer renderer) {
            renderer.GetSharedMaterials(SharedMaterialsListCache);
            int numMaterials = SharedMaterialsListCache.Count;
            // Multi-material renderers reuse one cached array per slot count, so repeated calls
            // stop allocating once the cache has grown. For example, a three-slot renderer uses
            // MaterialsArrayCache[2], an array of length 3.
            if (numMaterials > 1 /* Is multi material */) {
                if (numMaterials > MaterialsArrayCache.Count) {
                    // Grow array size to hold more materials
                    for (int i = MaterialsArrayCache.Count; i < numMaterials; i++) {
                        MaterialsArrayCache.Add(new Material[i + 1]);
                    }
                }

                // Get proper array size
                Material[] materials = MaterialsArrayCache[numMaterials - 1];
                for (var i = 0; i < SharedMaterialsListCache.Count; i++) {
                    Material mat = SharedMaterialsListCache[i];
                    // Replace with new materials with set highlight color
                    if (mat.shader == _plantHighlightFoliageMaterialSeries[0].shader) {
                        mat = GetMaterialForHighlightStrength(highlightStrength, _plantHighlightFoliageMaterialSeries);
                    }
                    else {
                        mat = GetMaterialForHighlightStrength(highlightStrength, _plantHighlightOpaqueMaterialSeries);
                    }

                    materials[i] = mat;
                }

                renderer.materials = materials;
            }
            else {
                // Set single material
                if (renderer.sharedMaterial.shader == _plantHighlightFoliageMaterialSeries[0].shader) {
                    renderer.material = GetMaterialForHighlightStrength(highlightStrength, _plantHighlightFoliageMaterialSeries);
                }
                else {
                    renderer.material = GetMaterialForHighlightStrength(highlightStrength, _plantHighlightOpaqueMaterialSeries);
                }
            }
        }

        /// <summary>
        /// Maps a strength in the 0 to 1 range to the nearest of the seven steps: 0.4 × 6 = 2.4
        /// rounds to step 2. Values outside the range are clamped to step 0 or step 6.
        /// </summary>
        static Material GetMaterialForHighlightStrength(float highlightStrength, Material[] materialSeries) {
            highlightStrength *= PlantHighlightMaterialSteps - 1f;
            int highlightIndex = Mathf.RoundToInt(highlightStrength);
            highlightIndex = Mathf.Clamp(highlightIndex, 0, PlantHighlightMaterialSteps - 1);

            return materialSeries[highlightIndex];
        }
        /// <summary>
        /// Scratch storage reused by each SetPlantHighlightMaterials call so that it does not
        /// allocate a new list or array every time.
        /// </summary>
        private static readonly List<Material[]> MaterialsArrayCache = new();
        private static readonly List<Material> SharedMaterialsListCache = new();
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
        private static readonly int GlowColor = Shader.PropertyToID("_GlowColor");

        #endregion
    }
}
