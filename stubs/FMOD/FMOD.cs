// Stand-in for FMOD for Unity (FMOD, FMOD.Studio, FMODUnity): a silent sound device that accepts every call and keeps what is read back.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_EVENT_NOTFOUND,
        ERR_INVALID_HANDLE
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
        ALLOW_FADEOUT = ALLOWFADEOUT
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING
    }

    /// <summary>A handle: copies share one state; default and released instances are invalid.</summary>
    public struct EventInstance
    {
        private sealed class State
        {
            public string Path;
            public bool Released;
            public PLAYBACK_STATE Playback = PLAYBACK_STATE.STOPPED;
            public float Volume = 1f;
            public ATTRIBUTES_3D Attributes;
            public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
        }

        private readonly State _state;

        internal EventInstance(string path)
        {
            _state = new State { Path = path };
        }

        public bool isValid() => _state != null && !_state.Released;

        private RESULT Do(Action<State> action)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            action(_state);
            return RESULT.OK;
        }

        public RESULT start() => Do(s => s.Playback = PLAYBACK_STATE.PLAYING);

        /// <summary>
        /// The mode is ignored and the event stops at once, where FMOD's ALLOWFADEOUT first passes
        /// through STOPPING.
        /// </summary>
        public RESULT stop(STOP_MODE mode) => Do(s => s.Playback = PLAYBACK_STATE.STOPPED);

        public RESULT release() => Do(s => s.Released = true);

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = isValid() ? _state.Playback : PLAYBACK_STATE.STOPPED;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) =>
            Do(s => s.Parameters[name] = value);

        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            // A parameter that was never set gives ERR_INVALID_HANDLE here, while FMOD returns the
            // default value of any parameter the event has.
            return isValid() && _state.Parameters.TryGetValue(name, out value) ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setVolume(float volume) => Do(s => s.Volume = volume);

        public RESULT getVolume(out float volume)
        {
            volume = isValid() ? _state.Volume : 0f;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT set3DAttributes(FMOD.ATTRIBUTES_3D attributes) => Do(s => s.Attributes = attributes);
    }

    public struct Bus
    {
        private sealed class State
        {
            public float Volume = 1f;
        }

        private static readonly Dictionary<string, State> Buses = new Dictionary<string, State>();
        private readonly State _state;

        internal Bus(string path)
        {
            if (!Buses.TryGetValue(path ?? "", out _state)) Buses[path ?? ""] = _state = new State();
        }

        public bool isValid() => _state != null;

        public FMOD.RESULT setVolume(float volume)
        {
            if (_state == null) return FMOD.RESULT.ERR_INVALID_HANDLE;
            _state.Volume = volume;
            return FMOD.RESULT.OK;
        }

        public FMOD.RESULT getVolume(out float volume)
        {
            volume = _state?.Volume ?? 0f;
            return _state == null ? FMOD.RESULT.ERR_INVALID_HANDLE : FMOD.RESULT.OK;
        }
    }
}

namespace FMODUnity
{
    using FMOD.Studio;

    /// <summary>Marks a string field as an FMOD event path ("event:/...").</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute
    {
    }

    public static class RuntimeManager
    {
        /// <summary>The paths of the one-shots played, for the tests to read.</summary>
        public static readonly List<string> OneShots = new List<string>();

        public static void PlayOneShot(string path, Vector3 position = default)
        {
            OneShots.Add(path);
        }

        /// <summary>
        /// Does nothing here and is not recorded in OneShots, unlike PlayOneShot.
        /// </summary>
        public static void PlayOneShotAttached(string path, GameObject gameObject)
        {
        }

        /// <summary>
        /// Every path gives a valid instance here, while FMOD for Unity throws for an unknown event
        /// path.
        /// </summary>
        public static EventInstance CreateInstance(string path)
        {
            return new EventInstance(path);
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
            // The position is set once; FMOD for Unity keeps the instance following the transform
            // every frame.
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
        }

        public static Bus GetBus(string path)
        {
            // Every path gives a bus here, one per path, while FMOD for Unity throws for an
            // unknown bus.
            return new Bus(path);
        }
    }

    public static class RuntimeUtils
    {
        public static FMOD.VECTOR ToFMODVector(this Vector3 vec)
        {
            return new FMOD.VECTOR { x = vec.x, y = vec.y, z = vec.z };
        }

        public static FMOD.ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
        {
            return new FMOD.ATTRIBUTES_3D
            {
                position = pos.ToFMODVector(),
                forward = Vector3.forward.ToFMODVector(),
                up = Vector3.up.ToFMODVector()
            };
        }
    }
}
