/*
 * Unit tests of the shared-variable types, built directly in code without scenes: references that
 * read a constant or a shared variable, a GameEvent with its GameEventListener components, and a
 * runtime set of Thing components with a monitor and a disabler. Components are made with Wired,
 * so their OnEnable runs with their fields already set, just as it would when a scene loads. The
 * tests check registration as objects are enabled, disabled and deactivated, the order of items in
 * the set, and what the monitor logs on a Space press.
 */
using System;
using System.Collections.Generic;
using SellaTro;
using SellaTro.Events;
using SellaTro.Sets;
using UnityEngine;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>The three jobs of the shared variables: shared references, game events, runtime sets.</summary>
    public class SharedVariablesTests
    {
        /// <summary>
        /// Each test starts from a reset engine, so objects and input left by an earlier test are
        /// gone.
        /// </summary>
        public SharedVariablesTests() => Engine.Reset();

        // A component whose OnEnable needs its fields is added to an inactive object, wired, then activated (as a scene would).
        static T Wired<T>(string name, Action<T> wire) where T : MonoBehaviour
        {
            var go = new GameObject(name);
            // While the object is inactive, AddComponent does not run OnEnable, so wire can set
            // the fields before the SetActive(true) below runs OnEnable with them.
            go.SetActive(false);
            T c = go.AddComponent<T>();
            wire(c);
            go.SetActive(true);
            return c;
        }

        [Fact]
        public void References_GiveConstantOrTheSharedVariable()
        {
            var b = ScriptableObject.CreateInstance<BoolVariable>();
            var f = ScriptableObject.CreateInstance<FloatVariable>();
            var i = ScriptableObject.CreateInstance<IntVariable>();
            b.Value = true; f.Value = 2.5f; i.Value = 7;
            var br = new BoolReference { ConstantValue = false, Variable = b };
            var fr = new FloatReference { ConstantValue = 1f, Variable = f };
            var ir = new IntReference { ConstantValue = 3, Variable = i };
            // A new reference uses its constant even when a variable is assigned: false, 1 and 3
            // are returned, not true, 2.5 and 7.
            Assert.Equal((false, 1f, 3), (br.Value, fr.Value, ir.Value));

            br.UseConstant = fr.UseConstant = ir.UseConstant = false;
            Assert.Equal((true, 2.5f, 7), (br.Value, fr.Value, ir.Value));

            // The reference reads the variable each time: values changed after the switch show at
            // once (-4, 42).
            b.Value = false; f.Value = -4f; i.Value = 42;
            Assert.Equal((false, -4f, 42), (br.Value, fr.Value, ir.Value));
        }

        [Fact]
        public void GameEvent_RaiseRunsEachEnabledListenerOnce()
        {
            var gameEvent = ScriptableObject.CreateInstance<GameEvent>();
            int heardA = 0, heardB = 0;
            // Each listener is registered with the event in its OnEnable, which runs when Wired
            // activates it, so the first Raise reaches both.
            var a = Wired<GameEventListener>("A", l => { l.gameEvent = gameEvent; l.OnEventRaised.AddListener(() => heardA++); });
            var b = Wired<GameEventListener>("B", l => { l.gameEvent = gameEvent; l.OnEventRaised.AddListener(() => heardB++); });

            gameEvent.Raise();
            Assert.Equal((1, 1), (heardA, heardB));

            gameEvent.RegisterListener(a);           // registering twice still runs it once
            gameEvent.Raise();
            Assert.Equal((2, 2), (heardA, heardB));

            b.enabled = false;                       // a disabled listener no longer hears the event
            // a is turned off by deactivating its object and b by disabling its component; both
            // ways take the listener out.
            a.gameObject.SetActive(false);
            gameEvent.Raise();
            Assert.Equal((2, 2), (heardA, heardB));

            b.enabled = true;                        // enabled again: registered again
            gameEvent.Raise();
            // Only b is re-enabled; a's object is still inactive, so the counts go from (2,2) to
            // (2,3).
            Assert.Equal((2, 3), (heardA, heardB));
        }

        [Fact]
        public void Things_JoinTheirSet_DisablerEmptiesIt_MonitorLogsOnSpace()
        {
            var set = ScriptableObject.CreateInstance<ThingRuntimeSet>();
            var things = new List<Thing>();
            foreach (string n in new[] { "Alpha", "Beta", "Gamma", "Delta" })
                things.Add(Wired<Thing>(n, t => t.RuntimeSet = set));
            // The set holds the things in the order they were enabled.
            Assert.Equal(things, set.Items);

            things[1].enabled = false;               // leaves when disabled, joins again once when enabled
            things[1].enabled = true;
            // Activating an object that is already active adds nothing: the count stays 4, and
            // Beta sits last (index 3) because it rejoined after the others.
            things[1].gameObject.SetActive(true);
            Assert.Equal(4, set.Items.Count);
            Assert.Equal("Beta", set.Items[3].name);

            var monitor = Wired<ThingMonitor>("Monitor", m => m.Set = set);
            var disabler = Wired<ThingDisabler>("Disabler", d => d.Set = set);
            var log = new List<string>();
            // Collects only LogType.Log messages; the finally block removes the hook so other
            // tests do not feed this list.
            Application.LogCallback hook = (msg, stack, type) => { if (type == LogType.Log) log.Add(msg); };
            Application.logMessageReceived += hook;
            try
            {
                Engine.Step();
                Assert.Empty(log);                   // nothing logged without Space
                Input.PressKey(KeyCode.Space);
                Engine.Step();
                // The items are listed in the set's order, with Beta last after it rejoined.
                Assert.Equal(new[] { "There are 4 items in the set", "Item 0: Alpha", "Item 1: Gamma", "Item 2: Delta", "Item 3: Beta" }, log);
                Engine.Step();
                Assert.Equal(5, log.Count);          // only on the frame Space is pressed

                // Deactivating one thing takes it out of the set: 4 items become 3, and exactly
                // one object is inactive.
                disabler.DisableRandom();
                Assert.Equal(3, set.Items.Count);
                Assert.Single(things, t => !t.gameObject.activeSelf);

                disabler.DisableAll();
                Assert.Empty(set.Items);
                Assert.All(things, t => Assert.False(t.gameObject.activeSelf));
                Assert.Throws<ArgumentOutOfRangeException>(() => disabler.DisableRandom());   // nothing left to pick

                log.Clear();
                Input.PressKey(KeyCode.Space);
                Engine.Step();
                // The monitor still reports when the set is empty, with a count of 0 and no item
                // lines.
                Assert.Equal(new[] { "There are 0 items in the set" }, log);
            }
            finally { Application.logMessageReceived -= hook; }
        }
    }
}
