/*
 * Drives the engine host from text commands. Run cuts off a trailing # comment, splits the rest on
 * spaces and tabs, and passes the lower-cased command to Execute. Execute turns the command into
 * key, mouse, touch or UI input through EngineHost, then steps fixed 0.02 s frames through Frames.
 * Drags and touch gestures move from the screen centre over ten interpolated frames, and show
 * prints a snapshot of the scene. Argument errors are caught in Run, reported on the output, and
 * still cost one frame. Each frame loop stops once EngineHost reports a quit request.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using TorvoRa.NewGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The host's command line: one command a line, `#` starts a comment. Every command but quit steps
    /// at least one 0.02 s frame.
    /// </summary>
    public static class Commands
    {
        public const float FrameSeconds = 0.02f;
        /// <summary>
        /// Number of interpolation steps for drag and every touch gesture, one frame each.
        /// </summary>
        private const int DragFrames = 10;
        /// <summary>
        /// Fixed finger radius for twist, the starting radius of an opening pinch and the ending
        /// radius of a closing one.
        /// </summary>
        private const float FingerSpread = 100f;
        /// <summary>
        /// Start point of every drag and gesture; the mouse is put back here after a drag.
        /// </summary>
        private static readonly Vector3 ScreenCentre = new Vector3(960f, 540f, 0f);
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Runs one command line; false once the program should end (quit or Application.Quit).</summary>
        public static bool Run(string line, TextWriter output)
        {
            // Any # cuts the line, including one inside an object name.
            int comment = line.IndexOf('#');
            string[] args = (comment >= 0 ? line.Substring(0, comment) : line)
                .Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // A blank or comment-only line steps no frame; it only reports whether a quit is
            // pending.
            if (args.Length == 0)
            {
                return !EngineHost.QuitRequested;
            }

            // Only the command word is lower-cased; object and key names keep their case for the
            // lookups.
            string command = args[0].ToLowerInvariant();
            if (command == "quit")
            {
                // quit ends the program without stepping a frame.
                return false;
            }

            // The exceptions caught here are FormatException from number parsing,
            // IndexOutOfRangeException from a missing args entry, and ArgumentException from
            // Enum.Parse on an unknown key name; anything else propagates.
            try
            {
                Execute(command, args, output);
            }
            catch (Exception exception) when (exception is FormatException || exception is IndexOutOfRangeException || exception is ArgumentException)
            {
                // For example, "wait" on its own prints "error: wait: missing argument".
                output.WriteLine($"error: {line.Trim()}: {(exception is IndexOutOfRangeException ? "missing argument" : exception.Message)}");
                // A failed command still advances time by one frame, like a successful one.
                Frames(1);
            }

            return !EngineHost.QuitRequested;
        }

        /// <summary>Steps whole frames covering the given seconds, at least one.</summary>
        public static void Wait(float seconds)
        {
            // For example, 0.1 s gives 5 frames, and 0 s still gives 1, so every wait moves the
            // game forward.
            Frames(Math.Max(1, (int)Math.Round(seconds / FrameSeconds)));
        }

        private static void Execute(string command, string[] args, TextWriter output)
        {
            switch (command)
            {
                case "click":
                    // The name is rejoined from all remaining arguments so names with spaces work;
                    // runs of spaces collapse to one, because the split drops empty entries.
                    Click(string.Join(" ", args, 1, args.Length - 1), output);
                    Frames(1);
                    break;
                case "slider":
                    // When Find fails it prints its own error, the null-conditional yields null,
                    // and the slider error below is printed as well.
                    Slider slider = Find(args[1], output)?.GetComponent<Slider>();
                    if (slider != null)
                    {
                        slider.value = Num(args[2]);
                    }
                    else
                    {
                        output.WriteLine("error: no slider " + args[1]);
                    }
                    Frames(1);
                    break;
                case "key":
                case "hold":
                    // The key and duration are parsed before the key goes down, so a bad argument
                    // throws before anything is held.
                    KeyCode key = ParseKey(args[1]);
                    float seconds = command == "key" ? FrameSeconds : Num(args[2]);
                    EngineHost.SetKey(key, true);
                    // key holds for one frame; for example, "hold W 0.5" holds for 25 frames, then
                    // adds the release frame.
                    Wait(seconds);
                    EngineHost.SetKey(key, false);
                    // A frame with the key up, so the next `key` of the same key is a new press.
                    Frames(1);
                    break;
                case "scroll":
                    EngineHost.SetMouseScroll(new Vector2(0f, Num(args[1])));
                    Frames(1);
                    break;
                case "drag":
                    // dx and dy are offsets from the screen centre that the mouse travels while
                    // the button is held.
                    Drag(ParseButton(args[1]), Num(args[2]), Num(args[3]));
                    break;
                case "touch":
                    Vector3 move = new Vector3(Num(args[1]), Num(args[2]), 0f);
                    // One finger, id 0, slides from the centre to the centre plus the given
                    // offset.
                    Gesture(t => new[] { ScreenCentre + move * t });
                    break;
                case "pinch":
                    float pinch = Num(args[1]);
                    // A closing pinch starts wider, so the fingers never meet or cross.
                    float spread = FingerSpread + Mathf.Max(0f, -pinch / 2f);
                    Gesture(t => Fingers(spread + pinch * t / 2f, 0f));
                    break;
                case "twist":
                    // The argument is in degrees; the fingers turn around the centre at a fixed
                    // radius, so 90 turns them from horizontal to vertical.
                    float twist = Num(args[1]) * Mathf.Deg2Rad;
                    Gesture(t => Fingers(FingerSpread, twist * t));
                    break;
                case "wait":
                    Wait(Num(args[1]));
                    break;
                case "show":
                    Show(output);
                    Frames(1);
                    break;
                default:
                    output.WriteLine("error: unknown command " + command);
                    Frames(1);
                    break;
            }
        }

        private static void Frames(int count)
        {
            // The quit check runs before each step, so a quit mid-command drops that command's
            // remaining frames.
            for (int i = 0; i < count && !EngineHost.QuitRequested; i++)
            {
                EngineHost.Step(FrameSeconds);
            }
        }

        private static GameObject Find(string name, TextWriter output)
        {
            GameObject go = EngineHost.FindInScene(name);
            // Inactive objects count as missing, matching show, which skips them too.
            if (go == null || !go.activeInHierarchy)
            {
                output.WriteLine("error: no active object " + name);
                return null;
            }

            return go;
        }

        /// <summary>
        /// A Button gets what the EventSystem would send (enter, down, up, click to its pointer
        /// handlers), then onClick when interactable; any other object gets OnMouseDown.
        /// </summary>
        private static void Click(string name, TextWriter output)
        {
            GameObject go = Find(name, output);
            if (go == null)
            {
                return;
            }

            Button button = go.GetComponent<Button>();
            if (button == null)
            {
                EngineHost.SendMessage(go, "OnMouseDown");
                return;
            }

            // One PointerEventData with default fields is shared by all four handler calls.
            PointerEventData data = new PointerEventData(EventSystem.current);
            // Handlers are collected only from components on the button's own object, not from its
            // children.
            MonoBehaviour[] behaviours = button.GetComponents<MonoBehaviour>();
            Send<IPointerEnterHandler>(behaviours, handler => handler.OnPointerEnter(data));
            Send<IPointerDownHandler>(behaviours, handler => handler.OnPointerDown(data));
            Send<IPointerUpHandler>(behaviours, handler => handler.OnPointerUp(data));
            Send<IPointerClickHandler>(behaviours, handler => handler.OnPointerClick(data));
            // The pointer handlers have already run by here; only onClick depends on interactable.
            if (button.interactable)
            {
                button.onClick.Invoke();
            }
            else
            {
                output.WriteLine($"click {name}: not interactable");
            }
        }

        private static void Send<T>(MonoBehaviour[] behaviours, Action<T> send)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                // Disabled components are skipped; a component implementing several handler
                // interfaces gets each call once.
                if (behaviour.enabled && behaviour is T handler) send(handler);
            }
        }

        private static void Drag(int button, float dx, float dy)
        {
            // The sequence is press at the centre, one frame, ten moving frames, release, one
            // frame: 12 frames in all. The reset to the centre afterwards gets no frame of its
            // own.
            EngineHost.SetMousePosition(ScreenCentre);
            EngineHost.SetMouseButton(button, true);
            Frames(1);
            for (int i = 1; i <= DragFrames; i++)
            {
                // For example, with dx = 100 the mouse moves to x offsets 10, 20, ... 100 across
                // the ten frames.
                EngineHost.SetMousePosition(ScreenCentre + new Vector3(dx, dy, 0f) * (i / (float)DragFrames));
                Frames(1);
            }

            EngineHost.SetMouseButton(button, false);
            Frames(1);
            EngineHost.SetMousePosition(ScreenCentre);
        }

        /// <summary>Two fingers either side of the centre, that far from it, turned by that many radians.</summary>
        private static Vector3[] Fingers(float radius, float radians)
        {
            // At 0 radians the fingers sit at the centre minus and plus (radius, 0), on one
            // horizontal line.
            Vector3 offset = new Vector3(MathF.Cos(radians), MathF.Sin(radians), 0f) * radius;
            return new[] { ScreenCentre - offset, ScreenCentre + offset };
        }

        /// <summary>Fingers put down where the gesture starts (t = 0), moved over the drag's frames to where it ends (t = 1), then lifted.</summary>
        private static void Gesture(Func<float, Vector3[]> at)
        {
            // A gesture takes 12 frames: one Began frame, ten Moved frames and one frame after
            // lifting.
            Vector3[] previous = at(0f);
            EngineHost.SetTouches(previous.Select((p, id) => new Touch { fingerId = id, position = p, phase = TouchPhase.Began }).ToArray());
            Frames(1);
            for (int i = 1; i <= DragFrames; i++)
            {
                Vector3[] current = at(i / (float)DragFrames);
                // Finger ids are array indexes and deltas are taken against the previous array, so
                // at must return the same number of points for every t.
                EngineHost.SetTouches(current.Select((p, id) => new Touch { fingerId = id, position = p, deltaPosition = p - previous[id], phase = TouchPhase.Moved }).ToArray());
                previous = current;
                Frames(1);
            }

            // Called with no touches, so the fingers are lifted before the final frame.
            EngineHost.SetTouches();
            Frames(1);
        }

        /// <summary>Prints the scene, its active UI, live combat entities, the camera and the clips started since the last show.</summary>
        private static void Show(TextWriter output)
        {
            output.WriteLine("scene " + EngineHost.ActiveSceneName);
            foreach (GameObject go in EngineHost.SceneObjects)
            {
                if (!go.activeInHierarchy) continue;
                TMP_Text text = go.GetComponent<TMP_Text>();
                if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
                    output.WriteLine($"text {go.name}: {text.text.Replace("\r", "").Replace("\n", " / ")}");
                Button button = go.GetComponent<Button>();
                if (button != null)
                    output.WriteLine($"button {go.name} {(button.interactable ? "on" : "off")}");
                Slider slider = go.GetComponent<Slider>();
                if (slider != null)
                    output.WriteLine($"slider {go.name} {slider.value.ToString("0.00", Inv)}");
                Image image = go.GetComponent<Image>();
                if (image != null && image.enabled && image.sprite != null)
                    output.WriteLine($"image {go.name} {image.sprite.name}");
            }

            foreach (CombatEntity entity in UnityEngine.Object.FindObjectsByType<CombatEntity>(FindObjectsSortMode.None))
            {
                if (entity.IsAlive)
                    output.WriteLine($"entity {entity.name} {entity.Team} {entity.Category} {Mathf.CeilToInt(entity.CurrentHealth)}/{Mathf.CeilToInt(entity.MaxHealth)} {Pos(entity.transform.position)}");
            }

            Camera camera = Camera.main;
            output.WriteLine("camera " + (camera != null ? Pos(camera.transform.position) : "none"));
            // Repeated clips are counted, in the order each first started.
            string clips = string.Join(", ", EngineHost.TakeStartedClips().GroupBy(c => c).Select(g => g.Count() > 1 ? g.Key + " x" + g.Count() : g.Key));
            output.WriteLine("clips " + (clips.Length > 0 ? clips : "-"));
        }

        private static string Pos(Vector3 p)
        {
            // One decimal per axis in invariant culture, for example (-40.0, 0.0, 0.0).
            return string.Format(Inv, "({0:0.0}, {1:0.0}, {2:0.0})", p.x, p.y, p.z);
        }

        private static float Num(string text)
        {
            // Invariant culture makes "0.5" parse the same on every machine; signs and exponents
            // are accepted.
            return float.Parse(text, NumberStyles.Float, Inv);
        }

        private static KeyCode ParseKey(string name)
        {
            // A lone digit becomes Alpha1 and so on; otherwise Enum.Parse would read "1" as the
            // numeric KeyCode value 1.
            if (name.Length == 1 && char.IsDigit(name[0])) name = "Alpha" + name;
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        private static int ParseButton(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "left": return 0;
                case "right": return 1;
                case "middle": return 2;
                // Any other text must be an integer button index; non-numeric text throws
                // FormatException, which Run reports.
                default: return int.Parse(name, Inv);
            }
        }
    }
}
