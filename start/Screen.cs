// What the screen shows, read from the live objects: active texts, buttons (name + label), input fields, dropdowns, sliders, open dialogs.
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>Active buttons; those inside an open dialog first (a dialog is modal).</summary>
        public static List<Button> Buttons()
        {
            var all = Roots().SelectMany(Walk).SelectMany(g => g.GetComponents<Button>()).Where(b => b.enabled).ToList();
            return all.Where(InDialog).Reverse().Concat(all.Where(b => !InDialog(b))).ToList();
        }

        static bool InDialog(Component c) => c.GetComponentInParent<BC_DialogBox>() != null;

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

        /// <summary>A visible component by its object's name, its "Parent/Name" path, or the name of an object it sits in.</summary>
        public static T Find<T>(string name) where T : Component
        {
            bool Same(string a) => string.Equals(a, name, System.StringComparison.OrdinalIgnoreCase);
            List<T> all = Roots().SelectMany(Walk).SelectMany(g => g.GetComponents<T>()).ToList();
            return all.LastOrDefault(c => Same(c.name)) ?? all.LastOrDefault(c => Same(PathName(c)))
                ?? all.FirstOrDefault(c => c.GetComponentsInParent<Transform>(true).Any(t => Same(t.name)));
        }

        static string PathName(Component c) => c.transform.parent == null ? c.name : c.transform.parent.name + "/" + c.name;

        /// <summary>The screen as lines: scene name, then texts, buttons, toggles, inputs, dropdowns; then each open dialog.</summary>
        public static List<string> Describe()
        {
            var main = new List<string> { "[scene " + SceneManager.GetActiveScene().name + "]" };
            var dialogs = new List<string>();
            var labels = new HashSet<TMP_Text>(Buttons().Select(Label).Where(l => l != null));
            var fields = Roots().SelectMany(Walk).SelectMany(g => g.GetComponents<Selectable>()).Where(c => c is TMP_InputField || c is TMP_Dropdown).ToList();
            // inputs and dropdowns that share a name are shown as Parent/Name (what "type" and "pick" take)
            string Named(Component c) => fields.Count(x => x.name == c.name) > 1 ? PathName(c) : c.name;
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
                                to.Add(ind + "input " + Named(f) + " = \"" + Short(f.text ?? "") + "\"");
                                break;
                            case TMP_Dropdown d:
                                to.Add(ind + "dropdown " + Named(d) + " = \"" + (d.options.Count > d.value && d.value >= 0 ? Plain(d.options[d.value].text) : "") + "\" [" +
                                    string.Join("|", d.options.Select(o => Plain(o.text))) + "]");
                                break;
                            case Slider sl when sl.enabled:
                                to.Add(ind + "slider " + g.name + " = " + sl.value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                break;
                            case Toggle tg when tg.enabled:
                                to.Add(ind + "toggle " + g.name + (tg.isOn ? " [x]" : " [ ]"));
                                break;
                            case Button b when b.enabled:
                                string label = LabelText(b);
                                to.Add(ind + "button " + g.name + (label.Length > 0 ? " \"" + label + "\"" : "") + (b.IsInteractable() ? "" : " (disabled)"));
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
