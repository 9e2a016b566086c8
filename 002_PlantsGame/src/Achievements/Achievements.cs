/*
 * Defines achievements as assets built from requirements, each of which compares two values with
 * ==, != or >=. CheckRequirements evaluates every requirement, caching each result, and returns
 * true only when all of them hold. Otherwise, for achievements that allow partial progress, it
 * reports the first requirement's progress once every other requirement is met. Each requirement
 * lists the stats its values read, so the manager knows when to recheck it. A value resolves to a
 * constant, a stat, an object count in the current level, 1, or a static level value filled on
 * startup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixbelor.Utils;
using Plugins.Semver;
using PlantsGame.Levels;
using PlantsGame.Localization;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Serialization;

namespace PlantsGame.Achievements
{
    [CreateAssetMenu(menuName = "Ixbelor/Achievement", fileName = "Achievement")]
    public class Achievement : ScriptableObject
    {
        [SerializeField] private LocalizedString _name;
        [SerializeField] private LocalizedString _description;
        [SerializeField] private string _xboxLiveId;
        [SerializeField] private string _steamId;
        [SerializeField, Tooltip("The first requirement MUST represent the percentage. The percentage is only set if all OTHER requirements are satisfied.")]
        [FormerlySerializedAs("_hasCompletionPercentage")] private bool _canHavePartialProgress;
        [SerializeField] private List<AchievementRequirement> _requirements;

        public string XboxLiveId => _xboxLiveId;
        public string SteamId => _steamId;
        public IEnumerable<AchievementRequirement> Requirements => _requirements;
        /// <summary>
        /// Set by the manager on completion; CheckRequirements never reads it.
        /// </summary>
        public bool Completed { get; set; }
        /// <summary>
        /// Highest partial progress reported so far; it only rises, so an equal or lower reading is
        /// not sent to the profile again.
        /// </summary>
        public float AmountCompleted { get; private set; }

        public IEnumerable<Stat> DependentStats()
        {
            foreach (var requirement in _requirements)
            {
                foreach (var dependentStat in requirement.DependentStats())
                {
                    yield return dependentStat;
                }
            }
        }

        public bool CheckRequirements()
        {
            // An achievement with no requirements never completes.
            if (_requirements == null || _requirements.Count == 0) return false;

            // Count runs CheckSatisfied on every requirement without stopping early, so each
            // Satisfied flag is fresh for GetPartialProgressAmount.
            if (_requirements.Count(r => r.CheckSatisfied()) == _requirements.Count) return true;

            // Example: a first requirement of stat 7 >= 10, with all others met, gives current 7
            // and total 10; it is saved only if 7 exceeds AmountCompleted.
            if (GetPartialProgressAmount(out var current, out var total) && current > AmountCompleted)
            {
                AmountCompleted = current;
                Main.PlayerProfile?.SetAchievementPartialProgress(this, current, total);
            }

            return false;
        }

        /// <summary>
        /// Reads the cached Satisfied flags, so CheckSatisfied must already have run on every
        /// requirement, as CheckRequirements' Count call does.
        /// </summary>
        private bool GetPartialProgressAmount(out float current, out float total)
        {
            current = 0;
            total = 1;
            if (_canHavePartialProgress)
            {
                var firstRequirement = _requirements[0];

                // Progress is reported only while the first requirement is still unmet and every
                // later one is met.
                if (!firstRequirement.Satisfied)
                {
                    for (int i = 1; i < _requirements.Count; i++)
                    {
                        var requirement = _requirements[i];
                        if (!requirement.Satisfied)
                        {
                            return false;
                        }
                    }
                    // Only for >= is the left value taken as current and the right as total; ==
                    // and != report nothing.
                    if (firstRequirement.Comparison == ComparisonOperator.GreaterOrEqual)
                    {
                        current = firstRequirement.Left.Get();
                        total = firstRequirement.Right.Get();
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// One comparison between two values; the comparison defaults to &gt;=.
    /// </summary>
    [Serializable]
    public class AchievementRequirement
    {
        [SerializeField] private AchievementRequirementValue _left;
        [SerializeField] private ComparisonOperator _comparison = ComparisonOperator.GreaterOrEqual;
        [SerializeField] private AchievementRequirementValue _right;
        /// <summary>
        /// Pairs each of the three operators CheckSatisfied handles with its symbol for the
        /// inspector dropdown.
        /// </summary>
        private ValueDropdownList<ComparisonOperator> _comparisonDropdown = new ValueDropdownList<ComparisonOperator>()
        {
            { "==", ComparisonOperator.Equal },
            { ">=", ComparisonOperator.GreaterOrEqual },
            { "!=", ComparisonOperator.NotEqual },
        };

        public bool Satisfied { get; private set; }
        public AchievementRequirementValue Left => _left;
        public ComparisonOperator Comparison => _comparison;
        public AchievementRequirementValue Right => _right;

        /// <summary>
        /// Object-count values depend on PlantOrBlockCount. Number, True and level values yield
        /// nothing, so a requirement comparing only those is never queued by a stat change.
        /// </summary>
        public IEnumerable<Stat> DependentStats()
        {
            if (_left.Type == AchievementRequirementValueType.Stat)
            {
                yield return _left.Stat;
            }
            else if (_left.Type == AchievementRequirementValueType.ObjectCount)
            {
                yield return Stat.PlantOrBlockCount;
            }

            if (_right.Type == AchievementRequirementValueType.Stat)
            {
                yield return _right.Stat;
            }
            else if (_right.Type == AchievementRequirementValueType.ObjectCount)
            {
                yield return Stat.PlantOrBlockCount;
            }
        }

        /// <summary>
        /// Checks if the requirement is currently satisfied. This methods returns the result, but caches it in this.Satisfied.
        /// </summary>
        public bool CheckSatisfied()
        {
            var first = _left.Get();
            var second = _right.Get();
            // Equal and NotEqual use Mathf.Approximately so that float rounding does not break an
            // equality; any other operator throws.
            return Satisfied = _comparison switch
            {
                ComparisonOperator.Equal => Mathf.Approximately(first, second),
                ComparisonOperator.NotEqual => !Mathf.Approximately(first, second),
                ComparisonOperator.GreaterOrEqual => first >= second,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }

    [Serializable]
    public class AchievementRequirementValue
    {
        [SerializeField] private AchievementRequirementValueType _type;
        [SerializeField] private float _numberValue;
        [SerializeField] private Stat _stat;
        [SerializeField] private uint _objectId;
        /// <summary>
        /// Filled by AchievementManager.Awake; these read 0 until then.
        /// </summary>
        public static int TotalLevelsInGame;
        public static int LastLevel;
        public static int SandboxLevel;

        private bool IsNumber => _type == AchievementRequirementValueType.Number;
        private bool IsObjectCount => _type == AchievementRequirementValueType.ObjectCount;
        private bool IsStat => _type == AchievementRequirementValueType.Stat;
        private bool IsPlaying => Application.isPlaying;
        public AchievementRequirementValueType Type => _type;
        public Stat Stat => _stat;

        /// <summary>
        /// Outside play mode this returns 0 instead of reading stats or the current level.
        /// </summary>
        public float Current
        {
            get
            {
                if (!Application.isPlaying) return 0;
                return Get();
            }
        }

        /// <summary>
        /// Every branch yields a float: ObjectCount asks Main.Game about the current level, True is
        /// the constant 1, and Stat reads the live stat value.
        /// </summary>
        public float Get() => _type switch
        {
            AchievementRequirementValueType.Number => _numberValue,
            AchievementRequirementValueType.TotalLevelsInGame => TotalLevelsInGame,
            AchievementRequirementValueType.LastLevel => LastLevel,
            AchievementRequirementValueType.SandboxLevel => SandboxLevel,
            AchievementRequirementValueType.ObjectCount => Main.Game.GetCurrentLevelObjectCount(_objectId),
            AchievementRequirementValueType.True => 1,
            AchievementRequirementValueType.Stat => Stats.Get(_stat),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
