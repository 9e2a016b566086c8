using UnityEngine;

namespace PlantsGame.PlayerOptions
{
    /// <summary>
    /// A number option; Min and Max give the range a slider offers.
    /// </summary>
    [CreateAssetMenu(menuName = "Ixbelor/Player Options/Float", fileName = "Float")]
    public class OptionFloat : OptionValue<float>
    {
        [SerializeField] private float _min;
        [SerializeField] private float _max = 1f;

        public float Min => _min;
        public float Max => _max;

        protected override float Load()
        {
            return Prefs.GetFloat(PrefsKey, Value);
        }

        protected override void Store(float value)
        {
            Prefs.SetFloat(PrefsKey, value);
        }
    }
}
