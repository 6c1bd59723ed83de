// The scene and prefab files' part of each class's serialized fields, as (Class, Field, Rule) rows, applied by the engine stand-in
// as it fills a component's serialized references (Engine.SceneReference) and before the component wakes (Engine.ScenePart).
// Rules: hidden | shown | in:Field | prefab:[Class] | holds:Class | rows:N[:Class] | options:A|B | same:Field | empty | value:V
// | each:Class.Field:A|B (the field's object holds one child per value, named after it, holding Class with Field = the value).
// Class is the program's class name (base classes apply to subclasses); Field "" is the component's own object (hidden, shown,
// holds:Class: the object holds that class too; into:Class.Field: the live object of Class refers to this component in its Field).
// same:Field.Other reaches through a field to another component's field. Class@Name: the class on an object of that name only (a list's row prefab).
// A Field (or an in: target) that the class has no field of names a plain object of the scene under the component (a row or box), made on first use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;

namespace SellaTroStart
{
    public static partial class SceneTable
    {
        static Dictionary<string, List<(string Field, string Rule)>> parts;

        static Dictionary<string, List<(string Field, string Rule)>> Parts => parts ??=
            new[] { CoreParts, SettingsParts, BundleParts, CharacterParts, EditorParts, CampaignParts, LobbyParts, SyncParts }.SelectMany(x => x)
                .GroupBy(p => p.Class).ToDictionary(g => g.Key, g => g.Select(p => (p.Field, p.Rule)).ToList());

        /// <summary>The rules for a component's class and its base classes.</summary>
        static IEnumerable<(string Field, string Rule)> RulesOf(Component c)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (string key in new[] { t.Name + "@" + c.gameObject.name, t.Name })
                    if (Parts.TryGetValue(key, out var list))
                        foreach (var p in list) yield return p;
        }

        static FieldInfo FieldOf(Component c, string name)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                if (t.GetField(name, Fields | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
            return null;
        }

        static GameObject ObjectOf(object v) => v is GameObject g ? g : (v as Component)?.gameObject;

        /// <summary>A reference the scene gives: a prefab or scene object holding a class, or none.</summary>
        static bool SceneReference(Component owner, FieldInfo field, out UnityEngine.Object value)
        {
            value = null;
            foreach (var (f, rule) in RulesOf(owner))
            {
                if (f != field.Name) continue;
                if (rule == "empty") return true;
                bool prefab = rule.StartsWith("prefab:");
                if (!prefab && !rule.StartsWith("holds:")) continue;
                string kind = rule.Substring(rule.IndexOf(':') + 1);
                Type t = kind == "" ? null : ProgramType(kind);     // "prefab:" alone: a prefab that holds no class the code reads
                if (t == null && kind != "") { Debug.LogError("Start: no class " + rule); return false; }
                GameObject g = Engine.BlankObject(field.Name, prefab ? Engine.PrefabShelf : owner.transform);
                if (t != null) g.AddComponent(t);
                g.SetActive(true);
                value = field.FieldType == typeof(GameObject) ? g : (UnityEngine.Object)g.GetComponent(field.FieldType);
                return true;
            }
            return false;
        }

        /// <summary>Sets a component up as its scene or prefab holds it.</summary>
        static void ScenePart(Component c)
        {
            foreach (var (name, rule) in RulesOf(c).ToList())
            {
                if (name == "")
                {
                    if (rule == "hidden" || rule == "shown") c.gameObject.SetActive(rule == "shown");
                    else if (rule.StartsWith("holds:") && c.GetComponent(ProgramType(rule.Substring(6))) == null) c.gameObject.AddComponent(ProgramType(rule.Substring(6)));
                    else if (rule.StartsWith("into:") && UnityEngine.Object.FindObjectOfType(ProgramType(rule.Substring(5).Split('.')[0])) is Component holder)
                        FieldOf(holder, rule.Split('.')[1]).SetValue(holder, c);
                    continue;
                }
                FieldInfo f = FieldOf(c, name);
                if (f == null && rule != "hidden" && rule != "shown") { Debug.LogError("Start: " + c.GetType().Name + " has no field " + name); continue; }
                string arg = rule.Contains(':') ? rule.Substring(rule.IndexOf(':') + 1) : "";
                object v = f != null ? f.GetValue(c) : PlainObject(c, name);
                switch (rule.Split(':')[0])
                {
                    case "hidden": case "shown": ObjectOf(v)?.SetActive(rule == "shown"); break;
                    case "in":
                        GameObject box = ObjectOf(FieldOf(c, arg) is FieldInfo bf ? bf.GetValue(c) : PlainObject(c, arg));
                        if (box != null && ObjectOf(v) is GameObject child) child.transform.SetParent(box.transform, false);
                        break;
                    case "same":
                        object other = c;
                        foreach (string step in arg.Split('.')) other = other is Component oc ? FieldOf(oc, step)?.GetValue(oc) : null;
                        if (ObjectOf(v) is GameObject made && made != ObjectOf(other) && made.transform.parent == c.transform) UnityEngine.Object.DestroyImmediate(made);
                        f.SetValue(c, f.FieldType == typeof(GameObject) ? ObjectOf(other) : f.FieldType.IsInstanceOfType(other) ? other : ObjectOf(other)?.GetComponent(f.FieldType));
                        break;
                    case "options":
                        if (v is TMP_Dropdown d && d.options.Count == 0) d.AddOptions(arg.Split('|').ToList());
                        break;
                    case "value":
                        f.SetValue(c, Value(f.FieldType, arg));
                        break;
                    case "each":
                        string[] kind = arg.Split(':')[0].Split('.');
                        foreach (string one in arg.Substring(arg.IndexOf(':') + 1).Split('|'))
                        {
                            GameObject row = Engine.BlankObject(one, ObjectOf(v).transform);
                            Component held = row.AddComponent(ProgramType(kind[0]));
                            FieldOf(held, kind[1]).SetValue(held, Value(FieldOf(held, kind[1]).FieldType, one));
                            row.SetActive(true);
                        }
                        break;
                    case "rows":
                        Rows(c, f, arg);
                        break;
                }
            }
        }

        /// <summary>A plain object of the scene under the component, named so (no field refers to it), made active on first use.</summary>
        static GameObject PlainObject(Component c, string name)
        {
            if (c.transform.Find(name) is Transform t) return t.gameObject;
            GameObject g = Engine.BlankObject(name, c.transform);
            g.SetActive(true);
            return g;
        }

        static object Value(Type t, string v) => t.IsEnum ? Enum.Parse(t, v) : Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>A list or array of N rows, each its own object under the component (holding the given class, or the element type), or N blank assets.</summary>
        static void Rows(Component c, FieldInfo f, string arg)
        {
            string[] a = arg.Split(':');
            int n = int.Parse(a[0]);
            Type element = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
            if (f.GetValue(c) is ICollection have && have.Cast<object>().Any(x => x != null)) return;    // an initialiser's empty slots are the scene's to fill
            Type holds = a.Length > 1 ? ProgramType(a[1]) : element;
            var rows = new List<object>();
            for (int i = 0; i < n; i++)
            {
                if (!typeof(Component).IsAssignableFrom(element) && element != typeof(GameObject))
                {   // assets (e.g. materials): blank placeholders
                    var asset = (UnityEngine.Object)Activator.CreateInstance(element, true);
                    asset.name = f.Name + i;
                    rows.Add(asset);
                    continue;
                }
                GameObject g = Engine.BlankObject(f.Name + i, c.transform);
                if (element != typeof(GameObject)) g.AddComponent(holds);
                g.SetActive(true);
                rows.Add(element == typeof(GameObject) ? g : (object)g.GetComponent(element));
            }
            if (f.FieldType.IsArray)
            {
                Array arr = Array.CreateInstance(element, n);
                for (int i = 0; i < n; i++) arr.SetValue(rows[i], i);
                f.SetValue(c, arr);
            }
            else
            {
                var list = (IList)Activator.CreateInstance(f.FieldType);
                foreach (object r in rows) list.Add(r);
                f.SetValue(c, list);
            }
        }
    }
}
