using System;

namespace PlantsGame.Saving
{
    /// <summary>
    /// A DateTime that JsonUtility can write, kept as its ticks.
    /// </summary>
    [Serializable]
    public struct SerializableDateTime
    {
        public long ticks;

        public static implicit operator DateTime(SerializableDateTime value) => new DateTime(value.ticks);

        public static implicit operator SerializableDateTime(DateTime value) =>
            new SerializableDateTime { ticks = value.Ticks };
    }
}
