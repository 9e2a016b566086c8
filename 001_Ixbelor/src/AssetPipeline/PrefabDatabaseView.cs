/*
 * Builds a lookup from entry Id to a component of type T, using only entries whose value is a
 * GameObject that carries that component. Preprocessing runs once for each accepted component,
 * during construction, so later changes to the database are not reflected in the view.
 */
namespace Ixbelor.AssetPipeline
{
    using System.Collections.Generic;
    using UnityEngine;

    public class PrefabDatabaseView<T> where T : Component
    {
        public int Count => _entries.Count;

        private readonly Dictionary<uint, T> _entries = new();

        public PrefabDatabaseView(PrefabDatabase wrapped)
        {
            foreach (var entry in wrapped.Entries)
            {
                // Entries whose value is not a GameObject, or that have no T component, are
                // skipped without error.
                if (entry.Value is GameObject gameObject && gameObject.TryGetComponent(out T component))
                {
                    if (component is IDatabaseRuntimePreprocessor databaseObject)
                    {
                        databaseObject.Preprocess();
                    }

                    // Assigning through the indexer means a duplicate Id keeps the later entry
                    // instead of throwing.
                    _entries[entry.Id] = component;
                }
            }
        }

        public bool TryGet(uint id, out T entry)
        {
            return _entries.TryGetValue(id, out entry);
        }

        public IEnumerable<T> GetAll()
        {
            return _entries.Values;
        }
    }
}
