/*
 * Serializable value that refers to a level by its id string. Equality and hashing use only the
 * id. LevelInfo is looked up lazily through the chapter config and cached. A failed lookup marks
 * the pointer invalid, so later reads return null without searching again.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame.Levels
{
    /// <summary>
    /// Monobehaviors can reference this struct to point at a level
    /// </summary>
    [Serializable]
    public struct LevelPointer : IEquatable<LevelPointer>
    {
        [SerializeField] private string _levelId;
        
        /// <summary>
        /// Has no SerializeField attribute, so Unity does not serialize it and the cache starts
        /// empty after deserialization.
        /// </summary>
        private LevelInfo _levelInfo;
        
        public string LevelId => _levelId;
        
        /// <summary>
        /// Both null and empty ids count as no level.
        /// </summary>
        public bool HasValue => !string.IsNullOrEmpty(_levelId);

        public LevelPointer(string levelId)
        {
            _levelId = levelId;
            _levelInfo = null;
            Invalid = false;
        }

        public bool Equals(LevelPointer other)
        {
            return _levelId == other._levelId;
        }

        public override bool Equals(object obj)
        {
            return obj is LevelPointer other && Equals(other);
        }

        public override int GetHashCode()
        {
            if (!HasValue)
            {
                // Pointers with no id all hash to 0, consistent with null and empty ids.
                return 0;
            }
            
            return (LevelId != null ? LevelId.GetHashCode() : 0);
        }
        
        public LevelInfo LevelInfo
        {
            get
            {
                if (Invalid || !HasValue)
                {
                    return null;
                }

                if (_levelInfo != null)
                {
                    return _levelInfo;
                }
                
                if (Configs.Chapters.TryFindLevelInfo(_levelId, out _levelInfo))
                {
                    return _levelInfo;
                }
                
                Invalid = true;
                return null;
            }
        }

        private bool Invalid { get; set; }

        public override string ToString()
        {
            if (!HasValue)
            {
                return "[None]";
            }

            // Shows [None] for an empty pointer and [Invalid] when the id matches no level.
            return LevelInfo?.InternalName ?? "[Invalid]";
        }
    }
}
