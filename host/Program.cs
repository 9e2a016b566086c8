// The start: does Unity's part for the game's scripts. It runs the [RuntimeInitializeOnLoadMethod]
// methods, loads the start-up scene (whose Loader loads the rest), runs the frames until
// Application.Quit, and feeds the player's input, one line a step, from standard input or a file.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace PlantsGame.Host
{
    public static class Host
    {
        public const string StartupScene = "Startup";

        private const string Help =
            "press <action|control>   press an input action (Map/Action or Action) or a control path (<Keyboard>/space)\n" +
            "release <action|control> release it\n" +
            "tap <action|control>     press, one frame, release\n" +
            "value <control> <x> [y]  set a value control (<Gamepad>/leftStick 0 1)\n" +
            "click <path>             click the object at that path in the scene (Canvas/Menu/Continue)\n" +
            "hover <path>             move the pointer onto that object\n" +
            "submit [path]            submit (gamepad/keyboard confirm) on that object, or on the selected one\n" +
            "move <path> <direction>  select that object and send it a navigation move (left, right, up, down)\n" +
            "pointer <x> <y>          move the pointer to that screen position\n" +
            "down <x> <y> / up <x> <y> press or release the pointer at that screen position\n" +
            "type <path> <text>       type the text into the input field at that path\n" +
            "gui <label>              press the debug panel button or toggle with that label\n" +
            "wait <seconds>           run the frames of that many seconds\n" +
            "frames <n>               run n frames\n" +
            "quit                     quit the game\n" +
            "help                     this list";

        /// <summary>
        /// Loads the game the way Unity starts it, up to its first frame.
        /// </summary>
        public static void Start()
        {
            Engine.RunRuntimeInitializers(typeof(Game).Assembly);
            Engine.LoadScene(StartupScene);
            Engine.Step();
        }

        /// <summary>
        /// Runs one input line and the frame after it; false once the game has quit.
        /// </summary>
        public static bool Execute(string line)
        {
            // The split keeps the command word apart from everything after it, so "value
            // <Gamepad>/leftStick 0 1" gives "value" and "<Gamepad>/leftStick 0 1"; the remainder
            // can keep extra leading spaces, which the argument Trim below removes.
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                // Blank lines and lines starting with # run no frame and change nothing; they only
                // report whether the game has quit.
                return !Engine.QuitRequested;
            }

            var argument = parts.Length > 1 ? parts[1].Trim() : "";
            // Each line is followed by one frame unless wait or frames sets another count.
            var frames = 1;
            switch (parts[0])
            {
                case "help":
                    Console.WriteLine(Help);
                    break;
                case "press":
                    HostInput.Press(argument);
                    break;
                case "release":
                    HostInput.Release(argument);
                    break;
                case "tap":
                    // A tap spans two frames: the step here lets the game see the press, and the
                    // frame loop below runs one more frame after the release.
                    HostInput.Press(argument);
                    Engine.Step();
                    HostInput.Release(argument);
                    break;
                case "value":
                    var value = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // Numbers parse with the invariant culture, and a missing y becomes 0, so
                    // "value <Gamepad>/leftStick 1" sets (1, 0); a line without x throws when it
                    // reads value[1].
                    HostInput.SetValue(value[0], new Vector2(Number(value[1]), value.Length > 2 ? Number(value[2]) : 0f));
                    break;
                case "click":
                case "hover":
                case "submit":
                    // An empty argument gives no target; only submit accepts that, and sends the
                    // submit to whatever object is selected.
                    var target = argument == "" ? null : GameObject.Find(argument);
                    if (target == null && parts[0] == "submit" && argument == "")
                    {
                        EventSystem.HostSubmit(null);
                    }
                    else if (target == null)
                    {
                        Console.WriteLine($"No object at '{argument}'");
                    }
                    else if (parts[0] == "click")
                    {
                        EventSystem.HostClick(target);
                    }
                    else if (parts[0] == "hover")
                    {
                        EventSystem.HostHover(target);
                    }
                    else
                    {
                        EventSystem.HostSubmit(target);
                    }

                    break;
                case "pointer":
                case "down":
                case "up":
                    // The pointer position goes to the input system first, so the event system and
                    // input reads agree on where the pointer is.
                    var position = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var screen = new Vector2(Number(position[0]), Number(position[1]));
                    HostInput.SetPointer(screen);
                    if (parts[0] == "pointer")
                    {
                        EventSystem.HostPointerMove(screen);
                    }
                    else if (parts[0] == "down")
                    {
                        EventSystem.HostPointerDown(screen);
                    }
                    else
                    {
                        EventSystem.HostPointerUp(screen);
                    }

                    break;
                case "move":
                    var move = argument.Split(' ');
                    // Object paths may contain spaces here: the last word is the direction and the
                    // words before it are joined back into the path, so "Canvas/Menu Options left"
                    // moves left from "Canvas/Menu Options"; the direction is matched without
                    // regard to case.
                    EventSystem.HostMove(GameObject.Find(string.Join(' ', move[..^1])), Enum.Parse<MoveDirection>(move[^1], true));
                    break;
                case "type":
                    var field = argument.Split(' ', 2);
                    // Only the first word is the path, so this path cannot contain spaces; the
                    // rest of the line, spaces included, becomes the field's text, set directly
                    // rather than typed key by key.
                    GameObject.Find(field[0]).GetComponent<TMPro.TMP_InputField>().text = field.Length > 1 ? field[1] : "";
                    break;
                case "gui":
                    GUI.HostPress(argument);
                    break;
                case "wait":
                    // Seconds are turned into a frame count in Time.fixedDeltaTime units and
                    // rounded, with at least one frame; with a fixedDeltaTime of 0.02, "wait 1"
                    // runs 50 frames.
                    frames = Mathf.Max(1, Mathf.RoundToInt(Number(argument) / Time.fixedDeltaTime));
                    break;
                case "frames":
                    // "frames 0" runs no frame at all, since the loop below does not run.
                    frames = int.Parse(argument, CultureInfo.InvariantCulture);
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine($"Unknown input line '{line}' (skipped; 'help' lists the lines)");
                    break;
            }

            // The loop stops early once the game asks to quit, so a long wait ends at the quit.
            for (var i = 0; i < frames && !Engine.QuitRequested; i++)
            {
                Engine.Step();
            }

            return !Engine.QuitRequested;
        }

        public static int Main(string[] args)
        {
            // A file named as the first argument replaces standard input; the using statement
            // disposes whichever reader is chosen.
            using var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            Start();
            string line;
            // Reading ends at a quit or at the end of the input.
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
            {
                Execute(line);
            }

            // When the input ends before any quit, a quit line is run so the game goes through
            // Application.Quit.
            if (!Engine.QuitRequested)
            {
                Execute("quit");
            }

            Engine.Reset();
            return 0;
        }

        private static float Number(string text)
        {
            // The invariant culture makes "0.5" parse the same way on every locale; a malformed
            // number throws FormatException out of Execute.
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
