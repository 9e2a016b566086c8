using UnityEngine;

namespace PlantsGame.PlayerOptions
{
    /// <summary>
    /// An on/off option, stored in Prefs as 1 or 0.
    /// </summary>
    [CreateAssetMenu(menuName = "Ixbelor/Player Options/Bool", fileName = "Bool")]
    public class OptionBool : OptionValue<bool>
    {
        protected override bool Load()
        {
            // Value holds DefaultValue here, so a missing key loads the default.
            return Prefs.GetInt(PrefsKey, Value ? 1 : 0) != 0;
        }

        protected override void Store(bool value)
        {
            Prefs.SetInt(PrefsKey, value ? 1 : 0);
        }
    }
}
