// Turns typed lines into what a user does (keys, clicks, typing, dropdown picks, waits) and runs frames until the screen settles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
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

        /// <summary>Registers the scene table, loads the start-up scene and runs until its screen settles (or max seconds pass).</summary>
        public static Session Boot(float maxSeconds = MaxBoot)
        {
            SceneTable.RegisterAll();
            SceneManager.LoadScene(SceneTable.StartUpScene);
            var s = new Session();
            s.Settle(maxSeconds);
            return s;
        }

        /// <summary>Runs one typed line. False when the line ends the session ("quit").</summary>
        public bool Do(string line)
        {
            Error = null;
            line = (line ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            string verb = line.Split(' ')[0].ToLowerInvariant();
            string rest = line.Length > verb.Length ? line.Substring(verb.Length).Trim() : "";
            switch (verb)
            {
                case "quit": return false;
                case "key":
                    if (!TryKey(rest, out KeyCode k)) { Error = "no key " + rest; return true; }
                    Input.PressKey(k);
                    break;
                case "click":
                    Button b = ScreenText.Buttons().FirstOrDefault(x => Same(x.name, rest)) ?? ScreenText.Buttons().FirstOrDefault(x => Same(ScreenText.LabelText(x), rest))
                        ?? ScreenText.Buttons().FirstOrDefault(x => x.transform.parent != null && Same(x.transform.parent.name + "/" + x.name, rest));   // Parent/Name
                    if (b == null && ScreenText.Find<Toggle>(rest) is Toggle toggle) { toggle.OnPointerClick(null); break; }
                    if (b == null) { Error = "no button " + rest; return true; }
                    if (!b.IsInteractable()) { Error = "button " + rest + " is disabled"; return true; }
                    b.OnPointerClick(null);
                    break;
                case "type":
                    string field = rest.Split(' ')[0], text = rest.Length > field.Length ? rest.Substring(field.Length + 1) : "";
                    TMP_InputField input = ScreenText.Find<TMP_InputField>(field);
                    if (input == null) { Error = "no input field " + field; return true; }
                    input.ActivateInputField();
                    input.text = text;
                    input.OnSubmit(null);      // Enter: onSubmit, then the edit ends (onEndEdit)
                    break;
                case "pick":
                    string name = rest.Split(' ')[0], option = rest.Length > name.Length ? rest.Substring(name.Length + 1) : "";
                    TMP_Dropdown drop = ScreenText.Find<TMP_Dropdown>(name);
                    if (drop == null) { Error = "no dropdown " + name; return true; }
                    int index = drop.options.FindIndex(o => Same(ScreenText.Plain(o.text), option));
                    if (index < 0 && !(int.TryParse(option, out index) && index >= 0 && index < drop.options.Count)) { Error = "no option " + option; return true; }
                    drop.value = index;
                    break;
                case "wait":
                    if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float secs) || secs < 0) { Error = "wait needs seconds"; return true; }
                    Engine.RunSeconds(secs);
                    Screen = ScreenText.Describe();
                    return true;
                default:
                    Error = "unknown command " + verb + " (key X, click BUTTON_OR_TOGGLE, type FIELD TEXT, pick DROPDOWN OPTION, wait N, quit)";
                    return true;
            }
            Settle(MaxSettle);
            return true;
        }

        static bool Same(string a, string b) => string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);

        static bool TryKey(string s, out KeyCode k)
        {
            if (s.Length == 1 && char.IsDigit(s[0])) s = "Alpha" + s;
            return Enum.TryParse(s, true, out k) && Enum.IsDefined(typeof(KeyCode), k);
        }

        /// <summary>Runs frames until the screen settles (and a freshly loaded start-up scene has shown its splash), the program quits, or max seconds pass.</summary>
        void Settle(float maxSeconds)
        {
            int w = (int)Math.Round(Window / Engine.FrameTime);
            var snaps = new List<List<string>>();
            float until = Time.time + maxSeconds;
            while (!Engine.QuitRequested && Time.time < until)
            {
                Engine.Step();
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
