/*
 * Unit tests for the asset pipeline types, run on hand-built objects instead of a game run. They
 * check how a prefab database view picks and preprocesses its entries, and how mesh variants pick
 * a mesh and split names into base and suffix. They also check that directions are single-bit
 * flags and that property migration copies a range unchanged.
 */
using System.Linq;
using Ixbelor.AssetPipeline;
using Ixbelor.Utils;
using UnityEngine;
using Xunit;

namespace PlantsGame.Tests
{
    public class IxbelorTests
    {
        /// <summary>
        /// Test component that counts its Preprocess calls, so the view test can tell whether each
        /// entry was preprocessed.
        /// </summary>
        public class PreprocessedPart : MonoBehaviour, IDatabaseRuntimePreprocessor
        {
            public int Preprocessed;
            public uint DatabaseId { get; set; }
            public void Preprocess() => Preprocessed++;
        }

        [Fact]
        public void DatabaseViewIndexesTheEntriesThatCarryItsComponent()
        {
            var first = new GameObject("First").AddComponent<PreprocessedPart>();
            var replaced = new GameObject("Replaced").AddComponent<PreprocessedPart>();
            var later = new GameObject("Later").AddComponent<PreprocessedPart>();
            var database = ScriptableObject.CreateInstance<PrefabDatabase>();
            database.Entries.Add(new DatabaseEntry { Id = 1, Value = first.gameObject });
            database.Entries.Add(new DatabaseEntry { Id = 2, Value = replaced.gameObject });
            // Id 2 appears twice, id 3 has no such component and id 4 holds the database itself
            // rather than a game object.
            database.Entries.Add(new DatabaseEntry { Id = 2, Value = later.gameObject });
            database.Entries.Add(new DatabaseEntry { Id = 3, Value = new GameObject("No part") });
            database.Entries.Add(new DatabaseEntry { Id = 4, Value = database });

            var view = new PrefabDatabaseView<PreprocessedPart>(database);

            // Only ids 1 and 2 count, and the later entry for id 2 replaces the first. Even so,
            // each of the three parts was preprocessed once.
            Assert.Equal(2, view.Count);
            Assert.True(view.TryGet(1, out var found));
            Assert.Same(first, found);
            Assert.True(view.TryGet(2, out found));
            Assert.Same(later, found);
            Assert.False(view.TryGet(3, out _));
            Assert.Equal(new[] { 1, 1, 1 }, new[] { first, replaced, later }.Select(p => p.Preprocessed));
            Assert.Equal(2, view.GetAll().Count());
        }

        [Fact]
        public void MeshVariantsWrapAndNameTheirSuffixes()
        {
            var variants = new MeshVariants();
            Assert.Null(variants.Get(0));
            Assert.False(variants.HasVariants);
            variants.Meshes.AddRange(new[] { new Mesh { name = "Rock" }, new Mesh { name = "Rock_001" }, new Mesh { name = "Rock_002" } });
            Assert.True(variants.HasVariants);
            // Indices wrap around the three meshes: 4 mod 3 is 1, which gives Rock_001.
            Assert.Same(variants.Meshes[1], variants.Get(4));
            // Disabling the variants reports none, even though the meshes remain.
            variants.Enabled = false;
            Assert.False(variants.HasVariants);

            // Only the last suffix is split off, so Rock_001_002 keeps Rock_001 as its base.
            Assert.Equal("Rock_001", MeshVariants.GetBasename("Rock_001_002", out var suffix));
            Assert.Equal("_002", suffix);
            Assert.Equal("Rock", MeshVariants.GetBasename("Rock"));
            // The text goes in before the .003 suffix.
            Assert.Equal("Rock_LOD.003", MeshVariants.InsertAfterBasename("Rock.003", "_LOD"));
            Assert.Equal("Base", MeshVariants.GetVariantDisplayName("Rock"));
            Assert.Equal(".003", MeshVariants.GetVariantDisplayName("Rock.003"));
            var pattern = MeshVariants.GetNameVariantsPattern("Rock");
            // The pattern accepts a three-digit underscore suffix, but not a two-digit one or
            // other added letters.
            Assert.Matches(pattern, "Rock_002");
            Assert.DoesNotMatch(pattern, "Rock_02");
            Assert.DoesNotMatch(pattern, "Rocks");
        }

        [Fact]
        public void DirectionsCombineAsFlagsAndRangesCopyUnchecked()
        {
            var directions = System.Enum.GetValues(typeof(CardinalDirection)).Cast<int>().ToList();
            // Each direction value is a single bit, and together they cover the six lowest bits,
            // 63.
            Assert.All(directions, d => Assert.True(d > 0 && (d & (d - 1)) == 0));
            Assert.Equal(63, directions.Aggregate(0, (all, d) => all | d));

            var target = new RangeHolder();
            // Min 5 above Max 2 is copied as it is, neither swapped nor clamped.
            MigrationAssistant.MigrateProperties(new RangeHolder { Range = new IntRange { Min = 5, Max = 2 } }, target);
            Assert.Equal(5, target.Range.Min);
            Assert.Equal(2, target.Range.Max);
        }

        public class RangeHolder
        {
            public IntRange Range;
        }
    }
}
