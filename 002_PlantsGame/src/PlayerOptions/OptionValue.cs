using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace PlantsGame.PlayerOptions
{
    /// <summary>
    ///     Non-generic base class. Purges all generic serialization problems.
    /// </summary>
    public abstract class OptionValue : ScriptableObject
    {
        [SerializeField] private bool _persist = true;
        [SerializeField] private LocalizedString _description;

        public string Name => name;
        public bool Persist => _persist;

        public LocalizedString Description => _description;

        public abstract void LoadValue();

        public abstract void CallValueChanged();
    }

    /// <summary>
    ///     A per-platform, persistent preference value of variable type.
    ///     Must be inherited from for specific values types.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class OptionValue<T> : OptionValue
    {
        /// <summary>
        /// Asset data serialized under the field name "_value" still loads into the default.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("_value")]
        private T _defaultValue;

        /// <summary>
        /// Runtime value only. It is not serialized, so play-mode changes never alter the asset.
        /// </summary>
        private T _value;

        public event Action<T> ValueChanged;

        public T DefaultValue
        {
            get => _defaultValue;
            set => _defaultValue = value;
        }

        protected string PrefsKey => Name;

        /// <summary>
        ///     The T value of this preference.
        /// </summary>
        public virtual T Value
        {
            get => _value;
            set
            {
                // ValueChanged fires only on a real change, but persisted values are stored on
                // every set.
                var changed = !Equals(_value, value);

                if (changed)
                {
                    _value = value;
                    ValueChanged?.Invoke(_value);
                }

                // Stored whether it changed or not.
                if (Application.isPlaying && Persist) Store(_value);
            }
        }


        /// <summary>
        /// Prefs.Initialize must have completed first, because Prefs throws on access before
        /// loading.
        /// </summary>
        public override void LoadValue()
        {
            _value = _defaultValue;
            if (Persist) _value = Load();
            else _value = _defaultValue;
        }

        protected abstract T Load();
        protected abstract void Store(T value);

        public override void CallValueChanged()
        {
            // Options with Persist off never re-announce their value here.
            if (Persist) ValueChanged?.Invoke(_value);
        }

        public void ForceStoreCurrentValue()
        {
            // Writes even when Persist is false or outside play mode.
            Store(Value);
        }

        protected virtual void Clear()
        {
            // Removes only the stored entry. The in-memory value keeps its current state.
            Prefs.DeleteKey(PrefsKey);
        }
    }
}
