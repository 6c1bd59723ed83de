// What the screen shows, read from the live objects: active texts, buttons (name + label), input fields, dropdowns, sliders, open dialogs.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SellaTro;

namespace SellaTroStart
{
    /// <summary>Reads only components that exist (GetComponents): a placeholder object would make the one asked for by GetComponent.</summary>
    public static class ScreenText
    {
        /// <summary>Visible text of a TMP string: rich-text tags dropped, line breaks as " / ".</summary>
        public static string Plain(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            s = Regex.Replace(s, @"<br\s*/?>|\r?\n", " / ", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "<[^>]*>", "");
            return Regex.Replace(s, @"\s+", " ").Trim();
        }

        static string Short(string s) => s.Length > 160 ? s.Substring(0, 157) + "..." : s;

        /// <summary>Roots of the live scene objects (the scene's and the kept ones), in creation order.</summary>
        static IEnumerable<GameObject> Roots() =>
            Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);

        /// <summary>Active objects, less those inside a fully faded CanvasGroup (not visible).</summary>
        static IEnumerable<GameObject> Walk(GameObject g)
        {
            if (!g.activeInHierarchy || g.GetComponents<CanvasGroup>().Any(cg => cg.enabled && cg.alpha <= 0f)) yield break;
            yield return g;
            for (int i = 0; i < g.transform.childCount; i++)
                foreach (GameObject d in Walk(g.transform.GetChild(i).gameObject)) yield return d;
        }

        /// <summary>Visible components of a kind (buttons and toggles: enabled ones) in screen order: the main screen's, then the dialogs', as Describe prints them.</summary>
        public static List<T> Shown<T>() where T : Component
        {
            var all = Roots().SelectMany(Walk).SelectMany(g => g.GetComponents<T>()).Where(c => !(c is Button || c is Toggle) || ((Behaviour)(Component)c).enabled).ToList();
            return all.Where(c => !InDialog(c)).Concat(all.Where(InDialog)).ToList();
        }

        public static List<Button> Buttons() => Shown<Button>();

        static bool InDialog(Component c) => c.GetComponentInParent<BC_DialogBox>() != null;

        static readonly FieldInfo background = typeof(BC_DialogBox).GetField("DialogBackground", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The open modal dialog on top (the last one shown; one fading counts while its background shows), or null.</summary>
        public static BC_DialogBox OpenDialog() => Roots().SelectMany(Walk).SelectMany(g => g.GetComponents<BC_DialogBox>()).LastOrDefault(d =>
            background.GetValue(d) is not CanvasGroup cg || cg == null || cg.gameObject.activeInHierarchy && cg.alpha > 0f);

        /// <summary>Reachable by the pointer: no modal dialog covers the screen, or the component is in the one on top.</summary>
        public static bool Reachable(Component c, BC_DialogBox top) => top == null || c.transform.IsChildOf(top.transform);

        /// <summary>A button's label: the text in its children, or (placeholder layout) the sibling text named after it.</summary>
        public static TMP_Text Label(Button b)
        {
            TMP_Text t = b.GetComponentsInChildren<TMP_Text>().FirstOrDefault(x => !string.IsNullOrEmpty(x.text));
            if (t != null || b.transform.parent == null) return t;
            Transform p = b.transform.parent;
            for (int i = 0; i < p.childCount; i++)
            {
                GameObject s = p.GetChild(i).gameObject;
                if (s.activeInHierarchy && (s.name == b.name + "Text" || s.name == b.name + "Label")) return s.GetComponents<TMP_Text>().FirstOrDefault();
            }
            return null;
        }

        public static string LabelText(Button b) => Plain(Label(b)?.text);

        /// <summary>The visible components of a kind that a name reaches, in screen order: by object name or "Parent/Name", else by label
        /// (buttons), else (other kinds) the first that sits in an object of that name.</summary>
        public static List<T> Named<T>(string name, System.Func<T, string> label = null) where T : Component
        {
            bool Same(string a) => string.Equals(a, name, System.StringComparison.OrdinalIgnoreCase);
            List<T> all = Shown<T>();
            List<T> found = all.Where(c => Same(c.name) || Same(PathName(c))).ToList();
            if (found.Count == 0 && label != null) found = all.Where(c => Same(label(c))).ToList();
            if (found.Count == 0 && label == null) found = all.Where(c => c.GetComponentsInParent<Transform>(true).Any(t => Same(t.name))).Take(1).ToList();
            return found;
        }

        /// <summary>The one meant: the N-th (from 1) when an index is given; else the first (or last) of those the open dialog leaves reachable, else of all.</summary>
        public static T Choose<T>(List<T> found, int index, bool last) where T : Component
        {
            if (index > 0) return index <= found.Count ? found[index - 1] : null;
            BC_DialogBox top = OpenDialog();
            List<T> from = found.Where(c => Reachable(c, top)).ToList();
            if (from.Count == 0) from = found;
            return last ? from.LastOrDefault() : from.FirstOrDefault();
        }

        static string PathName(Component c) => c.transform.parent == null ? c.name : c.transform.parent.name + "/" + c.name;

        /// <summary>How the screen names each one so that a line reaches it: its name; when several share it, "Parent/Name" when that is its
        /// own, else "Name N" (the N-th of the name in screen order).</summary>
        static System.Func<Component, string> Namer<T>(List<T> shown) where T : Component
        {
            var byName = shown.GroupBy(c => c.name).ToDictionary(g => g.Key, g => g.ToList());
            var paths = shown.GroupBy(PathName).ToDictionary(g => g.Key, g => g.Count());
            return c => !byName.TryGetValue(c.name, out List<T> same) || same.Count < 2 || !same.Contains((T)c) ? c.name
                : paths[PathName(c)] == 1 ? PathName(c) : c.name + " " + (same.IndexOf((T)c) + 1);
        }

        /// <summary>The screen as lines: scene name, then texts, buttons, toggles, inputs, dropdowns; then each open dialog.</summary>
        public static List<string> Describe()
        {
            var main = new List<string> { "[scene " + SceneManager.GetActiveScene().name + "]" };
            var dialogs = new List<string>();
            List<Button> buttons = Buttons();
            var labels = new HashSet<TMP_Text>(buttons.Select(Label).Where(l => l != null));
            // controls that share a name are shown as Parent/Name or Name N (what "click", "type" and "pick" take)
            System.Func<Component, string> buttonName = Namer(buttons), toggleName = Namer(Shown<Toggle>()), inputName = Namer(Shown<TMP_InputField>()),
                dropName = Namer(Shown<TMP_Dropdown>());
            foreach (GameObject root in Roots())
                foreach (GameObject g in Walk(root))
                {
                    BC_DialogBox dialog = g.GetComponentInParent<BC_DialogBox>();
                    List<string> to = dialog != null ? dialogs : main;
                    if (g.GetComponents<BC_DialogBox>().Length > 0) dialogs.Add("dialog " + g.name + ":");
                    string ind = dialog != null ? "    " : "  ";
                    foreach (Component c in g.GetComponents<Component>())
                    {
                        switch (c)
                        {
                            case TMP_InputField f:
                                to.Add(ind + "input " + inputName(f) + " = \"" + Short(f.text ?? "") + "\"");
                                break;
                            case TMP_Dropdown d:
                                to.Add(ind + "dropdown " + dropName(d) + " = \"" + (d.options.Count > d.value && d.value >= 0 ? Plain(d.options[d.value].text) : "") + "\" [" +
                                    string.Join("|", d.options.Select(o => Plain(o.text))) + "]");
                                break;
                            case Slider sl when sl.enabled:
                                to.Add(ind + "slider " + g.name + " = " + sl.value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                break;
                            case Toggle tg when tg.enabled:
                                to.Add(ind + "toggle " + toggleName(tg) + (tg.isOn ? " [x]" : " [ ]"));
                                break;
                            case Button b when b.enabled:
                                string label = LabelText(b);
                                to.Add(ind + "button " + buttonName(b) + (label.Length > 0 ? " \"" + label + "\"" : "") + (b.IsInteractable() ? "" : " (disabled)"));
                                break;
                            case TMP_Text t when !labels.Contains(t) && t.GetComponentInParent<TMP_InputField>() == null && t.GetComponentInParent<TMP_Dropdown>() == null:
                                string s = Plain(t.text);
                                if (s.Length > 0) to.Add(ind + "text " + Short(s));
                                break;
                        }
                    }
                }
            main.AddRange(dialogs);
            return main;
        }
    }
}
