// Turns typed lines into what a user does (keys, clicks, typing, dropdown picks, pointer clicks and drags, file picks, waits) and runs frames until the screen settles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SellaTroStart
{
    public sealed class Session
    {
        /// <summary>The screen counts as settled when the screens of the last 1.5 s are the screens of the 1.5 s before (a blinking prompt settles too).</summary>
        const float Window = 1.5f;
        /// <summary>The start-up splash holds at least 8 s before it takes a key.</summary>
        const float SplashSeconds = 10f;
        const float MaxSettle = 30f, MaxBoot = 120f;

        /// <summary>The screen as printed after the last line (the fullest screen of the settled window).</summary>
        public List<string> Screen { get; private set; } = new List<string>();
        /// <summary>Why the last line did nothing (null when it did what it said).</summary>
        public string Error { get; private set; }
        public bool Ended => Engine.QuitRequested;
        /// <summary>Exceptions logged while the last line ran (or the boot): type, message and the program's frame that threw; a repeat is counted.</summary>
        public List<string> Exceptions => thrown.Select(t => times[t] > 1 ? t + " (" + times[t] + " times)" : t).ToList();
        readonly List<string> thrown = new List<string>();
        readonly Dictionary<string, int> times = new Dictionary<string, int>();
        static Session current;

        /// <summary>Registers the scene table, loads the start-up scene and runs until its screen settles (or max seconds pass).</summary>
        public static Session Boot(float maxSeconds = MaxBoot)
        {
            if (current == null) Application.logMessageReceived += Logged;
            var s = current = new Session();
            SceneTable.RegisterAll();
            SceneManager.LoadScene(SceneTable.StartUpScene);
            s.Settle(maxSeconds);
            return s;
        }

        /// <summary>Loads a scene that no code of the program loads (a start option) and runs until its screen settles.</summary>
        public void LoadScene(string scene)
        {
            SceneManager.LoadScene(scene);
            Settle(MaxSettle);
        }

        /// <summary>Runs one typed line. False when the line ends the session ("quit"). What a handler throws is logged, as the engine's event
        /// system does, and the frames go on.</summary>
        public bool Do(string line)
        {
            Error = null;
            thrown.Clear(); times.Clear();
            line = (line ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            string verb = line.Split(' ')[0].ToLowerInvariant();
            string rest = line.Length > verb.Length ? line.Substring(verb.Length).Trim() : "";
            try
            {
                switch (verb)
                {
                    case "quit": return false;
                    case "key":
                        if (!TryKey(rest, out KeyCode k)) { Error = "no key " + rest; return true; }
                        Input.PressKey(k);
                        break;
                    case "click":
                        Button b = Target<Button>(rest, true, false, out _, out string what, ScreenText.LabelText);
                        Toggle toggle = b == null ? Target<Toggle>(rest, true, false, out _, out what) : null;
                        if (b == null && toggle == null) { Error = "no button " + rest; return true; }
                        if (Behind(b ?? (Component)toggle, what)) return true;
                        if (toggle != null) { toggle.OnPointerClick(null); break; }
                        if (!b.IsInteractable()) { Error = "button " + what + " is disabled"; return true; }
                        b.OnPointerClick(null);
                        break;
                    case "type":
                        TMP_InputField input = Target<TMP_InputField>(rest, false, true, out string text, out string field);
                        if (input == null) { Error = "no input field " + field; return true; }
                        if (Behind(input, field)) return true;
                        input.ActivateInputField();
                        input.text = text;
                        input.OnSubmit(null);      // Enter: onSubmit, then the edit ends (onEndEdit)
                        break;
                    case "pick":
                        TMP_Dropdown drop = Target<TMP_Dropdown>(rest, false, true, out string option, out string name);
                        if (drop == null) { Error = "no dropdown " + name; return true; }
                        if (Behind(drop, name)) return true;
                        int index = drop.options.FindIndex(o => Same(ScreenText.Plain(o.text), option));
                        if (index < 0 && !(int.TryParse(option, out index) && index >= 0 && index < drop.options.Count)) { Error = "no option " + option; return true; }
                        drop.value = index;
                        break;
                    case "slide":
                        Slider slider = Target<Slider>(rest, false, true, out string to, out string sname);
                        if (slider == null) { Error = "no slider " + sname; return true; }
                        if (Behind(slider, sname)) return true;
                        if (!float.TryParse(to, NumberStyles.Float, CultureInfo.InvariantCulture, out float at)) { Error = "slide needs a value"; return true; }
                        slider.value = at;
                        break;
                    case "point":
                        string[] w = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (w.Length < 3 || !float.TryParse(w[^2], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                            || !float.TryParse(w[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) { Error = "point needs NAME X Y"; return true; }
                        Transform spot = Target<Transform>(string.Join(" ", w.Take(w.Length - 2)), true, false, out _, out string obj);
                        if (spot == null) { Error = "no object " + obj; return true; }
                        if (Behind(spot, obj)) return true;
                        if (!Point(spot.gameObject, spot.TransformPoint(new Vector3(x, y, 0f)))) { Error = obj + " takes no click"; return true; }
                        break;
                    case "drag":
                        Transform from = Target<Transform>(rest, false, false, out string more, out string src);
                        if (from == null) { Error = "no object " + src; return true; }
                        Transform onto = Target<Transform>(more, false, false, out string half, out string dst);
                        if (onto == null) { Error = "no object " + dst; return true; }
                        if (Behind(from, src) || Behind(onto, dst)) return true;
                        half = half.Trim().ToLowerInvariant();
                        if (half != "" && half != "top" && half != "bottom") { Error = "drag SOURCE TARGET [top|bottom]"; return true; }
                        GameObject dragged = Handler<IDragHandler>(from.gameObject), catcher = Handler<IDropHandler>(onto.gameObject);
                        if (dragged == null) { Error = src + " cannot be dragged"; return true; }
                        if (catcher == null) { Error = dst + " takes no drop"; return true; }
                        Rect r = ((RectTransform)onto).rect;     // the pointer lets go in the target's top or bottom half (or its middle)
                        Drag(from.gameObject, dragged, catcher, from.position, onto.TransformPoint(new Vector3(r.center.x, r.center.y + (half == "top" ? r.height / 4f : half == "bottom" ? -r.height / 4f : 0f), 0f)));
                        break;
                    case "file":
                        if (rest.Length == 0 || !File.Exists(rest) && !Directory.Exists(rest)) { Error = "no file " + rest; return true; }
                        SimpleFileBrowser.FileBrowser.NextAnswer = new[] { Path.GetFullPath(rest) };     // the next file dialog answers with it
                        return true;
                    case "wait":
                        if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float secs) || secs < 0) { Error = "wait needs seconds"; return true; }
                        Engine.RunSeconds(secs);
                        Screen = ScreenText.Describe();
                        return true;
                    default:
                        Error = "unknown command " + verb + " (key X, click BUTTON_OR_TOGGLE [N], type FIELD [N] TEXT, pick DROPDOWN [N] OPTION, slide SLIDER [N] VALUE, point NAME X Y, " +
                            "drag SOURCE TARGET [top|bottom], file PATH, wait N, quit)";
                        return true;
                }
            }
            catch (Exception ex) { Debug.LogException(ex); }
            Settle(MaxSettle);
            return true;
        }

        static bool Same(string a, string b) => string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>What a line names, in screen order: "NAME" or "Parent/Name" (a button also by its label), then "N" for the N-th of those.
        /// A whole name takes the rest of the line (a last word that is a number is the index when the whole names nothing); else the name is
        /// one word, an index follows it when several share it, and tail is the rest. Without an index: the first (or last) one reachable.</summary>
        static T Target<T>(string rest, bool whole, bool last, out string tail, out string name, Func<T, string> label = null) where T : Component
        {
            name = whole ? rest : rest.Split(' ')[0];
            tail = rest.Length > name.Length ? rest.Substring(name.Length + 1) : "";
            List<T> found = ScreenText.Named(name, label);
            int index = 0, cut = rest.LastIndexOf(' ');
            string next = tail.Split(' ')[0];
            if (whole && found.Count == 0 && cut > 0 && int.TryParse(rest.Substring(cut + 1), out index))
                found = ScreenText.Named(name = rest.Substring(0, cut).Trim(), label);
            else if (!whole && found.Count > 1 && int.TryParse(next, out int i) && i >= 1 && i <= found.Count)
            {
                index = i;
                tail = tail.Length > next.Length ? tail.Substring(next.Length + 1) : "";
            }
            return ScreenText.Choose(found, index, last);
        }

        /// <summary>A click behind an open modal dialog does not reach what the dialog covers.</summary>
        bool Behind(Component c, string name)
        {
            if (ScreenText.Reachable(c, ScreenText.OpenDialog())) return false;
            Error = name + " is behind the open dialog";
            return true;
        }

        /// <summary>The object that takes a pointer event: the first one up from the given one with an enabled handler of the kind (as the event system looks).</summary>
        static GameObject Handler<T>(GameObject g) where T : class
        {
            for (Transform t = g.transform; t != null; t = t.parent)
                if (t.gameObject.GetComponents<T>().Any(h => !(h is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
            return null;
        }

        /// <summary>Runs the event on each enabled handler of the object; an exception is logged and the others still run.</summary>
        static void Send<T>(GameObject g, Action<T> call) where T : class
        {
            if (g == null) return;
            foreach (T h in g.GetComponents<T>())
                if (!(h is Behaviour b) || b.isActiveAndEnabled)
                    try { call(h); } catch (Exception ex) { Debug.LogException(ex); }
        }

        /// <summary>A click at a screen point of the object: down, up, click on the objects that take them, with the pointer (and the mouse) there.</summary>
        static bool Point(GameObject g, Vector2 at)
        {
            GameObject press = Handler<IPointerDownHandler>(g), click = Handler<IPointerClickHandler>(g);
            if (press == null && click == null) return false;
            var data = new PointerEventData(EventSystem.current) { position = at };
            Input.mousePosition = at;
            Send<IPointerDownHandler>(press, h => h.OnPointerDown(data));
            Send<IPointerUpHandler>(press ?? click, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(click, h => h.OnPointerClick(data));
            return true;
        }

        /// <summary>A drag as the event system plays it: a press on the source, begin and drag on the dragged object (pointerDrag) as the pointer
        /// moves over frames, then the release: up, drop on the target, end drag.</summary>
        static void Drag(GameObject source, GameObject dragged, GameObject target, Vector2 from, Vector2 to)
        {
            GameObject press = Handler<IPointerDownHandler>(source);
            var data = new PointerEventData(EventSystem.current) { position = from, pointerDrag = dragged };
            Input.mousePosition = from;
            Send<IPointerDownHandler>(press, h => h.OnPointerDown(data));
            Send<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
            foreach (float f in new[] { 0.5f, 1f })
            {
                Engine.Step();
                Vector2 p = from + (to - from) * f;
                data.delta = p - data.position;
                Input.mousePosition = data.position = p;
                Send<IDragHandler>(dragged, h => h.OnDrag(data));
            }
            Engine.Step();
            Send<IPointerUpHandler>(press, h => h.OnPointerUp(data));
            Send<IDropHandler>(target, h => h.OnDrop(data));
            Send<IEndDragHandler>(dragged, h => h.OnEndDrag(data));
        }

        /// <summary>Keeps each exception the engine logs while a line runs, with the first frame of the program's own code.</summary>
        static void Logged(string condition, string stack, LogType type)
        {
            if (type != LogType.Exception || current == null) return;
            string at = (stack ?? "").Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("at ")
                && !Regex.IsMatch(l, @"^at (System|Microsoft|UnityEngine|TMPro|Newtonsoft|SellaTroStart)\.") && !Regex.IsMatch(l, @"[/\\](stubs|start)[/\\]"));
            int i = at?.IndexOf(" in ") ?? -1;
            string line = condition.Split('\n')[0] + (at == null ? "" : " (" + (i < 0 ? at : at.Substring(0, i + 4) + Path.GetFileName(at.Substring(i + 4))) + ")");
            if (!current.times.ContainsKey(line)) { current.thrown.Add(line); current.times[line] = 0; }
            current.times[line]++;
        }

        static bool TryKey(string s, out KeyCode k)
        {
            if (s.Length == 1 && char.IsDigit(s[0])) s = "Alpha" + s;
            return Enum.TryParse(s, true, out k) && Enum.IsDefined(typeof(KeyCode), k);
        }

        /// <summary>Runs frames until the screen settles (and a freshly loaded start-up scene has shown its splash), the program quits, or max seconds pass.
        /// The screen is read every third frame (a tenth of a second).</summary>
        void Settle(float maxSeconds)
        {
            const int every = 3;
            int w = (int)Math.Round(Window / Engine.FrameTime / every);
            var snaps = new List<List<string>>();
            float until = Time.time + maxSeconds;
            for (int frame = 1; !Engine.QuitRequested && Time.time < until; frame++)
            {
                try { Engine.Step(); } catch (Exception ex) { Debug.LogException(ex); }
                if (frame % every != 0) continue;
                snaps.Add(ScreenText.Describe());
                if (snaps.Count > 2 * w) snaps.RemoveAt(0);
                bool splash = SceneManager.GetActiveScene().name == SceneTable.StartUpScene && Time.timeSinceLevelLoad < SplashSeconds;
                if (snaps.Count == 2 * w && !splash &&
                    new HashSet<string>(snaps.Take(w).Select(x => string.Join("\n", x))).SetEquals(snaps.Skip(w).Select(x => string.Join("\n", x))))
                    break;
            }
            Screen = snaps.Count == 0 ? ScreenText.Describe() : snaps.Skip(Math.Max(0, snaps.Count - w)).OrderByDescending(x => x.Count).First();
        }
    }
}
