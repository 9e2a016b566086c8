// Stand-in for Unity's Input System actions (UnityEngine.InputSystem): assets read from .inputactions JSON, maps, actions with phases, bindings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    /// <summary>
    /// Only a name and a binding group are kept here; Unity's InputControlScheme also carries
    /// device requirements, which this stub lacks.
    /// </summary>
    public struct InputControlScheme
    {
        public InputControlScheme(string name, string bindingGroup = null)
        {
            this.name = name;
            this.bindingGroup = bindingGroup ?? name;
        }

        public string name { get; }
        public string bindingGroup { get; }
    }

    [Serializable]
    public struct InputBinding
    {
        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1,
            DontOmitDevice = 2,
            DontIncludeInteractions = 4,
            IgnoreBindingOverrides = 8
        }

        [SerializeField] internal string m_Name;
        [SerializeField] internal string m_Id;
        [SerializeField] internal string m_Path;
        [SerializeField] internal string m_Interactions;
        [SerializeField] internal string m_Processors;
        [SerializeField] internal string m_Groups;
        [SerializeField] internal string m_Action;
        [SerializeField] internal bool m_IsComposite;
        [SerializeField] internal bool m_IsPartOfComposite;
        [NonSerialized] internal string m_OverridePath;

        public InputBinding(string path, string action = null, string groups = null)
            : this()
        {
            m_Path = path;
            m_Action = action;
            m_Groups = groups;
        }

        public string name => m_Name;
        public Guid id => Guid.TryParse(m_Id, out var guid) ? guid : Guid.Empty;
        public string path => m_Path;
        public string overridePath => m_OverridePath;
        public string effectivePath => m_OverridePath ?? m_Path;
        public string interactions => m_Interactions;
        public string processors => m_Processors;
        public string groups => m_Groups;
        public string action => m_Action;
        public bool isComposite => m_IsComposite;
        public bool isPartOfComposite => m_IsPartOfComposite;
        /// <summary>
        /// Only a path override counts here, because this stub keeps no interaction or processor
        /// overrides; in Unity, those overrides also make hasOverrides true.
        /// </summary>
        public bool hasOverrides => m_OverridePath != null;

        public static InputBinding MaskByGroup(string group) => new InputBinding { m_Groups = group };

        /// <summary>This is a mask: every field it sets must match the binding's (groups: any one shared).</summary>
        public bool Matches(InputBinding binding)
        {
            if (m_Path != null && !string.Equals(m_Path, binding.effectivePath, StringComparison.OrdinalIgnoreCase)) return false;
            if (m_Action != null && !string.Equals(m_Action, binding.action, StringComparison.OrdinalIgnoreCase)) return false;
            if (m_Id != null && id != binding.id) return false;
            if (m_Groups != null)
            {
                var theirs = (binding.groups ?? "").Split(';');
                if (!m_Groups.Split(';').Any(g => theirs.Contains(g, StringComparer.OrdinalIgnoreCase))) return false;
            }
            return true;
        }

        public override string ToString() => $"{action}:{effectivePath}";
    }

    [Serializable]
    public class InputAction
    {
        public struct CallbackContext
        {
            internal InputAction m_Action;
            internal InputActionPhase m_Phase;
            internal InputControl m_Control;
            internal IInputInteraction m_Interaction;

            public InputAction action => m_Action;
            public InputActionPhase phase => m_Phase;
            public InputControl control => m_Control;
            public IInputInteraction interaction => m_Interaction;
            public TValue ReadValue<TValue>() where TValue : struct => m_Action.ReadValue<TValue>();
        }

        [SerializeField] internal string m_Name;
        [SerializeField] internal InputActionType m_Type;
        [SerializeField] internal string m_ExpectedControlType;
        [SerializeField] internal string m_Id;
        [SerializeField] internal string m_Interactions;
        [SerializeField] internal InputBinding[] m_SingletonActionBindings;

        [NonSerialized] internal InputBinding[] m_Bindings;
        [NonSerialized] internal InputActionMap m_ActionMap;
        [NonSerialized] private InputActionPhase m_Phase = InputActionPhase.Waiting;
        [NonSerialized] private double m_StartTime;
        [NonSerialized] private bool m_Enabled;
        [NonSerialized] private bool m_Pressed;
        [NonSerialized] private Vector2 m_Value;
        [NonSerialized] private InputControl m_ActiveControl;
        [NonSerialized] private InputControl m_LastControl;
        [NonSerialized] private HoldInteraction m_Hold;
        [NonSerialized] private int m_PressedUpdate, m_ReleasedUpdate, m_PerformedUpdate;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction()
        {
        }

        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            m_Name = name;
            m_Type = type;
            m_Interactions = interactions;
            m_ExpectedControlType = expectedControlType;
            m_SingletonActionBindings = binding == null ? Array.Empty<InputBinding>() : new[] { new InputBinding(binding, name) };
        }

        public string name => m_Name;
        public Guid id => Guid.TryParse(m_Id, out var guid) ? guid : Guid.Empty;
        public string interactions => m_Interactions;
        public InputActionMap actionMap => m_ActionMap;
        public bool enabled => m_Enabled;
        public InputControl activeControl => m_Enabled ? m_ActiveControl : null;
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(Bindings);

        internal InputBinding[] Bindings => m_ActionMap != null ? m_Bindings : m_SingletonActionBindings ??= Array.Empty<InputBinding>();

        public TValue ReadValue<TValue>() where TValue : struct
        {
            // Vector2, float, double and bool are all read from one stored Vector2. Float and
            // double take its x, and bool returns the pressed state. Unity instead reads the bound
            // control's own value type and throws on a mismatch, for example when reading bool
            // from a button action.
            var value = m_Enabled ? m_Value : Vector2.zero;
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)value;
            if (typeof(TValue) == typeof(float)) return (TValue)(object)value.x;
            if (typeof(TValue) == typeof(double)) return (TValue)(object)(double)value.x;
            if (typeof(TValue) == typeof(bool)) return (TValue)(object)m_Pressed;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{this}'");
        }

        public bool IsPressed() => m_Enabled && m_Pressed;
        public bool WasPressedThisFrame() => m_Enabled && m_PressedUpdate == InputSystem.s_UpdateCount;
        public bool WasReleasedThisFrame() => m_Enabled && m_ReleasedUpdate == InputSystem.s_UpdateCount;
        public bool WasPerformedThisFrame() => m_Enabled && m_PerformedUpdate == InputSystem.s_UpdateCount;

        public void Enable()
        {
            InputSystem.EnsureInitialized();
            if (m_Enabled) return;
            m_Enabled = true;
            m_Phase = InputActionPhase.Waiting;
            InputSystem.s_Enabled.Add(this);
            // A button already held when the action is enabled does not press it (no initial state
            // check); a value action picks up its control's state at the next update.
            if (m_Type != InputActionType.Value)
            {
                FindActuation(out m_Value, out _, out float magnitude, out _);
                m_Pressed = magnitude >= InputSystem.settings.defaultButtonPressPoint;
            }
        }

        public void Disable()
        {
            if (!m_Enabled) return;
            if (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed)
                Fire(InputActionPhase.Canceled);
            ResetState();
            InputSystem.s_Enabled.Remove(this);
        }

        internal void ResetState()
        {
            m_Enabled = false;
            m_Pressed = false;
            m_Value = Vector2.zero;
            m_ActiveControl = null;
            m_Hold = null;
            m_Phase = InputActionPhase.Waiting;
        }

        public override string ToString() => m_ActionMap != null ? $"{m_ActionMap.name}/{m_Name}" : m_Name ?? "<Unnamed>";

        /// <summary>Compares the bound controls' state with the last one seen and fires the phase changes.</summary>
        internal void Evaluate()
        {
            if (!m_Enabled) return;
            FindActuation(out var value, out var control, out float magnitude, out int bindingIndex);
            var oldValue = m_Value;
            var oldControl = m_ActiveControl;
            m_Value = value;
            m_ActiveControl = magnitude > 0 ? control : null;
            if (magnitude > 0) m_LastControl = control;

            // Press and release both use the same press point, so there is no hysteresis. Unity
            // releases a button only when it drops below the press point times
            // buttonReleaseThreshold.
            bool pressed = magnitude >= InputSystem.settings.defaultButtonPressPoint;
            bool pressChanged = pressed != m_Pressed;
            m_Pressed = pressed;
            if (pressChanged)
            {
                if (pressed) m_PressedUpdate = InputSystem.s_UpdateCount;
                else m_ReleasedUpdate = InputSystem.s_UpdateCount;
            }

            bool active = m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed;
            switch (m_Type)
            {
                case InputActionType.Button:
                    if (pressChanged && pressed)
                    {
                        m_Hold = HoldOf(bindingIndex);
                        Fire(InputActionPhase.Started);
                        if (m_Hold == null) Fire(InputActionPhase.Performed);
                    }
                    else if (pressChanged && active)
                    {
                        Fire(InputActionPhase.Canceled);
                    }
                    break;
                case InputActionType.Value:
                    if (magnitude > 0)
                    {
                        if (!active)
                        {
                            Fire(InputActionPhase.Started);
                            Fire(InputActionPhase.Performed);
                        }
                        else if (value != oldValue)
                        {
                            Fire(InputActionPhase.Performed);
                        }
                    }
                    else if (active)
                    {
                        Fire(InputActionPhase.Canceled);
                    }
                    break;
                default:
                    if (value != oldValue || m_ActiveControl != oldControl) Fire(InputActionPhase.Performed);
                    break;
            }
        }

        internal void CheckHold()
        {
            if (m_Enabled && m_Phase == InputActionPhase.Started && m_Hold != null)
            {
                float duration = m_Hold.duration > 0 ? m_Hold.duration : InputSystem.settings.defaultHoldTime;
                if (InputSystem.s_Time - m_StartTime >= duration - 1e-6) Fire(InputActionPhase.Performed);
            }
        }

        private void Fire(InputActionPhase phase)
        {
            if (phase == InputActionPhase.Started) m_StartTime = InputSystem.s_Time;
            if (phase == InputActionPhase.Performed) m_PerformedUpdate = InputSystem.s_UpdateCount;
            m_Phase = phase == InputActionPhase.Canceled ? InputActionPhase.Waiting : phase;
            var context = new CallbackContext { m_Action = this, m_Phase = phase, m_Control = m_ActiveControl ?? m_LastControl, m_Interaction = m_Hold };
            var handler = phase == InputActionPhase.Started ? started : phase == InputActionPhase.Performed ? performed : canceled;
            handler?.Invoke(context);
            if (phase == InputActionPhase.Canceled) m_Hold = null;
        }

        /// <summary>The hold interaction on the binding, else on the action ("Hold" or "Hold(duration=1)").</summary>
        private HoldInteraction HoldOf(int bindingIndex)
        {
            string text = bindingIndex >= 0 && !string.IsNullOrEmpty(Bindings[bindingIndex].interactions) ? Bindings[bindingIndex].interactions : m_Interactions;
            // Only an interactions string that begins with Hold counts here, and only its duration
            // parameter is read. Tap, SlowTap, MultiTap, Press and any interaction listed after
            // another are ignored here, while Unity applies them all.
            if (string.IsNullOrEmpty(text) || !text.StartsWith("Hold", StringComparison.OrdinalIgnoreCase)) return null;
            var hold = new HoldInteraction();
            int open = text.IndexOf('(');
            if (open < 0) return hold;
            foreach (var pair in text.Substring(open + 1).TrimEnd(')').Split(','))
            {
                var kv = pair.Split('=');
                if (kv.Length != 2) continue;
                float number = float.Parse(kv[1].Trim(), CultureInfo.InvariantCulture);
                if (kv[0].Trim() == "duration") hold.duration = number;
            }
            return hold;
        }

        /// <summary>The strongest actuation among the bindings (composites as a whole).</summary>
        internal void FindActuation(out Vector2 value, out InputControl control, out float magnitude, out int bindingIndex)
        {
            // No binding processors, such as invert, scale or deadzones, are applied to the values
            // read here, so a binding's processors string has no effect; Unity runs those
            // processors.
            value = Vector2.zero;
            control = null;
            magnitude = 0;
            bindingIndex = -1;
            var bindings = Bindings;
            for (int i = 0; i < bindings.Length; i++)
            {
                if (bindings[i].isPartOfComposite) continue;
                Vector2 v;
                InputControl c;
                float m;
                if (bindings[i].isComposite) ReadComposite(bindings, i, out v, out c, out m);
                else ReadPath(bindings[i].effectivePath, out v, out c, out m);
                // On a tie the control already driving the action keeps it.
                if (c != null && (control == null || m > magnitude || m == magnitude && m > 0 && c == m_ActiveControl))
                {
                    value = v;
                    control = c;
                    magnitude = m;
                    bindingIndex = i;
                }
            }
        }

        private static void ReadPath(string path, out Vector2 value, out InputControl control, out float magnitude)
        {
            value = Vector2.zero;
            control = null;
            magnitude = 0;
            foreach (var c in InputSystem.FindControls(path))
            {
                float m = c.Magnitude;
                if (control == null || m > magnitude)
                {
                    value = c.Raw;
                    control = c;
                    magnitude = m;
                }
            }
        }

        private static void ReadComposite(InputBinding[] bindings, int index, out Vector2 value, out InputControl control, out float magnitude)
        {
            var parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            control = null;
            float strongest = -1;
            for (int i = index + 1; i < bindings.Length && bindings[i].isPartOfComposite; i++)
            {
                ReadPath(bindings[i].effectivePath, out var v, out var c, out float m);
                parts.TryGetValue(bindings[i].name, out float old);
                parts[bindings[i].name] = Math.Max(old, Math.Abs(v.x));
                if (c != null && m > strongest)
                {
                    strongest = m;
                    control = c;
                }
            }
            float Part(string part) => parts.TryGetValue(part, out float p) ? p : 0;
            string kind = bindings[index].path ?? "";
            if (kind.StartsWith("1DAxis", StringComparison.OrdinalIgnoreCase) || kind.StartsWith("Axis", StringComparison.OrdinalIgnoreCase))
            {
                value = new Vector2(Part("positive") - Part("negative"), 0);
                magnitude = Math.Abs(value.x);
            }
            else if (kind.IndexOf("Modifier", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // A ButtonWithTwoModifiers composite also reaches this branch. Its parts are named
                // modifier1 and modifier2, and none is named modifier, so it always reads zero
                // here; Unity requires both modifiers to be held.
                value = new Vector2(Part("modifier") >= 0.5f ? Part("button") : 0, 0);
                magnitude = value.x;
            }
            else
            {
                // The composite's mode parameter is not read: parts add up as analog values and
                // only a length above one is normalized. So right held at 0.8 gives (0.8, 0).
                // Unity's default mode treats each part as pressed or not and normalizes every
                // non-zero result, giving (1, 0).
                value = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                if (value.magnitude > 1) value = value.normalized;
                magnitude = value.magnitude;
            }
        }
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        internal InputActionAsset m_Asset;
        internal string m_Id;
        private readonly string m_Name;
        private bool m_Enabled;

        public InputActionMap(string name = null)
        {
            m_Name = name;
        }

        public string name => m_Name;
        public Guid id => Guid.TryParse(m_Id, out var guid) ? guid : Guid.Empty;
        public InputActionAsset asset => m_Asset;
        public bool enabled => m_Enabled;
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions.ToArray());

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var action = m_Actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)
                || Guid.TryParse(actionNameOrId, out var guid) && a.id == guid);
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{this}'");
            return action;
        }

        public void Enable()
        {
            m_Enabled = true;
            foreach (var action in m_Actions) action.Enable();
        }

        public void Disable()
        {
            m_Enabled = false;
            foreach (var action in m_Actions) action.Disable();
        }

        public override string ToString() => m_Asset != null ? $"{m_Asset.name}:{m_Name}" : m_Name;
    }

    /// <summary>Maps of actions read from JSON in the format of Unity's .inputactions files.</summary>
    public class InputActionAsset : ScriptableObject
    {
        [NonSerialized] internal readonly List<InputActionMap> m_Maps = new List<InputActionMap>();
        [NonSerialized] internal readonly List<InputControlScheme> m_Schemes = new List<InputControlScheme>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(m_Maps.ToArray());
        public ReadOnlyArray<InputControlScheme> controlSchemes => new ReadOnlyArray<InputControlScheme>(m_Schemes.ToArray());

        /// <summary>Hook for the Resources reader: an asset file holds the .inputactions JSON.</summary>
        public static object FromResourceJson(string json) => FromJson(json);

        public static InputActionAsset FromJson(string json)
        {
            var root = JObject.Parse(json);
            var asset = new InputActionAsset { name = (string)root["name"] ?? "InputActions" };
            foreach (var m in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)m["name"]) { m_Asset = asset, m_Id = (string)m["id"] };
                var bindings = (m["bindings"] ?? new JArray()).Select(b => new InputBinding
                {
                    m_Name = (string)b["name"] ?? "",
                    m_Id = (string)b["id"] ?? Guid.NewGuid().ToString(),
                    m_Path = (string)b["path"] ?? "",
                    m_Interactions = (string)b["interactions"] ?? "",
                    m_Processors = (string)b["processors"] ?? "",
                    m_Groups = (string)b["groups"] ?? "",
                    m_Action = (string)b["action"] ?? "",
                    m_IsComposite = (bool?)b["isComposite"] ?? false,
                    m_IsPartOfComposite = (bool?)b["isPartOfComposite"] ?? false
                }).ToList();
                foreach (var a in m["actions"] ?? new JArray())
                {
                    var action = new InputAction
                    {
                        m_Name = (string)a["name"],
                        m_Type = Enum.Parse<InputActionType>((string)a["type"] ?? "Value"),
                        m_Id = (string)a["id"] ?? Guid.NewGuid().ToString(),
                        m_ExpectedControlType = (string)a["expectedControlType"] ?? "",
                        m_Interactions = (string)a["interactions"] ?? "",
                        m_ActionMap = map
                    };
                    action.m_Bindings = bindings.Where(b => string.Equals(b.action, action.name, StringComparison.OrdinalIgnoreCase)).ToArray();
                    map.m_Actions.Add(action);
                }
                asset.m_Maps.Add(map);
            }
            foreach (var s in root["controlSchemes"] ?? new JArray())
                asset.m_Schemes.Add(new InputControlScheme((string)s["name"], (string)s["bindingGroup"]));
            // Unlike Unity's FromJson, each parsed asset is also added to InputSystem.s_Assets.
            InputSystem.s_Assets.Add(asset);
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var map = m_Maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase)
                || Guid.TryParse(nameOrId, out var guid) && m.id == guid);
            if (map == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in '{name}'");
            return map;
        }

        /// <summary>"Map/Action", an action name (first map that has it) or an action id.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            var action = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : m_Maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'");
            return action;
        }

        public int FindControlSchemeIndex(string name) => m_Schemes.FindIndex(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase));

        public void Enable() => m_Maps.ForEach(m => m.Enable());
        public void Disable() => m_Maps.ForEach(m => m.Disable());

        internal IEnumerable<InputAction> AllActions => m_Maps.SelectMany(m => m.m_Actions);

        public void RemoveAllBindingOverrides()
        {
            foreach (var action in AllActions)
                for (int i = 0; i < action.Bindings.Length; i++)
                    action.Bindings[i].m_OverridePath = null;
            InputSystem.Evaluate();
        }

        /// <summary>Unity's format: {"bindings":[{"action":"Map/Action","id":...,"path":...,"interactions":"","processors":""}]}.</summary>
        public string SaveBindingOverridesAsJson()
        {
            var list = new JArray();
            foreach (var action in AllActions)
                foreach (var binding in action.Bindings.Where(b => b.hasOverrides))
                    list.Add(new JObject
                    {
                        ["action"] = action.ToString(),
                        ["id"] = binding.id.ToString(),
                        ["path"] = binding.overridePath,
                        ["interactions"] = "",
                        ["processors"] = ""
                    });
            return new JObject { ["bindings"] = list }.ToString(Newtonsoft.Json.Formatting.None);
        }

        public void LoadBindingOverridesFromJson(string json, bool removeExisting = true)
        {
            if (removeExisting) RemoveAllBindingOverrides();
            foreach (var entry in JObject.Parse(json)["bindings"] ?? new JArray())
            {
                var action = FindAction((string)entry["action"] ?? "");
                if (action == null) continue;
                int index = Array.FindIndex(action.Bindings, b => b.id.ToString() == (string)entry["id"]);
                if (index >= 0) action.Bindings[index].m_OverridePath = (string)entry["path"];
            }
            InputSystem.Evaluate();
        }
    }

    /// <summary>Names one action of an asset: m_Asset (a resource) and m_ActionId ("Map/Action" or the action's id).</summary>
    public class InputActionReference : ScriptableObject
    {
        [SerializeField] internal InputActionAsset m_Asset;
        [SerializeField] internal string m_ActionId;
        [NonSerialized] private InputAction m_Action;

        public InputActionAsset asset => m_Asset;

        public InputAction action
        {
            get
            {
                if (m_Action == null && m_Asset != null && !string.IsNullOrEmpty(m_ActionId)) m_Action = m_Asset.FindAction(m_ActionId, true);
                return m_Action;
            }
        }

        public InputAction ToInputAction() => action;
    }
}
