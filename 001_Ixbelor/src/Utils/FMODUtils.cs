using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace Ixbelor.Utils
{
    public static class FMODUtils
    {
        /// <summary>
        /// Plays an event once at position with one parameter set, then releases it.
        /// </summary>
        public static void PlayOneShot(string eventPath, Vector3 position, string parameterName, float parameterValue)
        {
            if (!TryCreateInstance(eventPath, out var instance)) return;
            instance.setParameterByName(parameterName, parameterValue);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            instance.start();
            instance.release();
        }

        /// <summary>
        /// An empty path creates nothing, so optional sounds can be left unset.
        /// </summary>
        public static bool TryCreateInstance(string eventPath, out EventInstance instance)
        {
            instance = default;
            if (string.IsNullOrEmpty(eventPath)) return false;
            instance = RuntimeManager.CreateInstance(eventPath);
            return instance.isValid();
        }
    }
}
