using System;
using System.Collections.Generic;
using PlantsGame.Saving;

namespace PlantsGame.Achievements
{
    /// <summary>
    /// Counted gameplay facts that achievements compare against. Persisted stats are stored by
    /// their number, so the values must not change.
    /// </summary>
    public enum Stat
    {
        PlantOrBlockCount = 0,
        PlantsInCurrentLevel = 1,
        BuildHeight = 2,
        InOverworld = 3,
        OpenedCatalog = 4,
        PlantsGrownTotal = 5,
        NumberOfCompletedLevels = 6,
        NumUnlockedSeeds = 7
    }

    /// <summary>
    /// Current value of every Stat. The lifetime counts are kept in GlobalProgress, the others only
    /// while the game runs. Every Set, even to the same value, raises StatChanged, so achievements
    /// are checked again.
    /// </summary>
    public static class Stats
    {
        private static readonly HashSet<Stat> Persisted = new HashSet<Stat>
        {
            Stat.OpenedCatalog, Stat.PlantsGrownTotal, Stat.NumberOfCompletedLevels, Stat.NumUnlockedSeeds
        };

        private static readonly Dictionary<Stat, float> Session = new Dictionary<Stat, float>();

        public static event Action<Stat> StatChanged;

        public static float Get(Stat stat)
        {
            float value;
            if (Persisted.Contains(stat))
                return GlobalProgress.Stats.TryGetValue((int)stat, out value) ? value : 0f;
            return Session.TryGetValue(stat, out value) ? value : 0f;
        }

        public static void Set(Stat stat, int value) => SetValue(stat, value);

        public static void Set(Stat stat, bool value) => SetValue(stat, value ? 1f : 0f);

        public static void Increment(Stat stat) => SetValue(stat, Get(stat) + 1f);

        public static void Decrement(Stat stat) => SetValue(stat, Get(stat) - 1f);

        private static void SetValue(Stat stat, float value)
        {
            if (Persisted.Contains(stat))
                GlobalProgress.SaveStats(new Dictionary<int, float>(GlobalProgress.Stats) { [(int)stat] = value });
            else
                Session[stat] = value;
            StatChanged?.Invoke(stat);
        }
    }

    /// <summary>
    /// What one side of an achievement requirement reads.
    /// </summary>
    public enum AchievementRequirementValueType
    {
        Number,
        TotalLevelsInGame,
        LastLevel,
        SandboxLevel,
        ObjectCount,
        True,
        Stat
    }

    public enum ComparisonOperator
    {
        Equal,
        GreaterOrEqual,
        NotEqual
    }
}
