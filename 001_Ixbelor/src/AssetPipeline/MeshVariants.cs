/*
 * Holds a list of alternative meshes and static helpers that split mesh names into a basename and
 * a variant suffix. Get chooses a mesh by wrapping the variant index around the list. The name
 * helpers all share one suffix pattern, so basenames, display names and insertion points agree
 * with one another.
 */
namespace Ixbelor.AssetPipeline
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using UnityEngine;

    [System.Serializable]
    public class MeshVariants
    {
        /// <summary>
        /// Matches one separator, either an underscore or a dot, followed by exactly three digits,
        /// such as "_001" or ".002"; callers add the anchors.
        /// </summary>
        private const string VariantSuffixRegex = "([_.]\\d\\d\\d)";
        public bool Enabled = true;
        public List<Mesh> Meshes = new();

        public bool HasVariants
        {
            get { return Enabled && Meshes.Count > 1; }
        }

        public Mesh Get(int variant)
        {
            if (Meshes.Count == 0)
            {
                return null;
            }else
            {
                // The modulo wraps the index: with 3 meshes, variant 4 selects Meshes[1].
                return Meshes[variant % Meshes.Count];
            }
        }

        public static Regex GetNameVariantsPattern(string basename)
        {
            // Matches the escaped basename on its own or followed by one suffix: "Rock" and
            // "Rock_003" match, but "Rock_03" does not.
            return new Regex(@"^" + Regex.Escape(basename) + VariantSuffixRegex + @"?$");
        }

        public static string GetBasename(string meshName)
        {
            return GetBasename(meshName, out _);
        }

        public static string GetBasename(string meshName, out string variantSuffix)
        {
            var regex = new Regex(VariantSuffixRegex + "$");
            var match = regex.Match(meshName);

            if (match.Success)
            {
                variantSuffix = match.Groups[0].Value;
                // Cuts the name at the suffix: "Tree.012" gives "Tree" with suffix ".012". Only
                // the final suffix is removed, so "A_001_002" gives "A_001".
                return meshName.Remove(match.Groups[0].Index);
            }

            variantSuffix = "";
            return meshName;
        }

        public static string InsertAfterBasename(string meshName, string toInsert)
        {
            var basename = GetBasename(meshName, out var suffix);
            // Keeps the variant suffix at the end: inserting "LOD" into "Rock_003" gives
            // "RockLOD_003".
            return basename + toInsert + suffix;
        }

        public static string GetVariantDisplayName(string meshName)
        {
            var regex = new Regex(VariantSuffixRegex + "$");
            var match = regex.Match(meshName);

            if (match.Success)
            {
                return match.Groups[0].Value;
            }

            // A name without a trailing suffix is shown as the base variant.
            return "Base";
        }
    }
}
