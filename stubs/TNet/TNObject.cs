// Stand-in for TNet.TNObject, TNBehaviour and [RFC] (Tasharen Network remote calls): a call goes to the [RFC] method of the same-id object of each targeted player (this one at once, the others through the server).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIns;
using UnityEngine;

namespace TNet
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RFC : Attribute { }

    public class TNObject : MonoBehaviour
    {
        static readonly List<TNObject> live = new List<TNObject>();
        /// <summary>The network id: objects with the same id on each player's side are one object. Unset, it is made from the object's
        /// place in the hierarchy, so the same object of two programs has the same id.</summary>
        public uint uid;

        void Awake() => live.Add(this);

        void OnDestroy() => live.Remove(this);

        uint Id
        {
            get
            {
                if (uid != 0) return uid;
                string path = name;
                for (Transform t = transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
                uint h = 2166136261;
                foreach (char c in path) h = (h ^ c) * 16777619;
                return uid = h == 0 ? 1 : h;
            }
        }

        /// <summary>All and Broadcast run here at once and go to the others in the channel; Host runs here (next frame) when this player hosts,
        /// else goes to the host; Others go to the others. Admin reaches no one (no player of these servers is an administrator).</summary>
        public void Send(string rfcName, Target target, params object[] objs)
        {
            switch (target)
            {
                case Target.All: case Target.AllSaved: case Target.Broadcast:
                    Deliver(rfcName, objs);
                    TNManager.Forward(Route.Others, 0, Id, rfcName, objs);
                    break;
                case Target.Others: case Target.OthersSaved:
                    TNManager.Forward(Route.Others, 0, Id, rfcName, objs);
                    break;
                case Target.Host:
                    if (!TNManager.isConnected) Deliver(rfcName, objs);
                    else if (TNManager.HostsAChannel) NextFrame.Run(() => Deliver(rfcName, objs));
                    else TNManager.Forward(Route.Host, 0, Id, rfcName, objs);
                    break;
            }
        }

        /// <summary>To one player: runs here (next frame) when that player is this one, else goes through the server to that player.</summary>
        public void Send(string rfcName, int playerID, params object[] objs)
        {
            if (playerID != TNManager.playerID) { TNManager.Forward(Route.Player, playerID, Id, rfcName, objs); return; }
            if (TNManager.isConnected) NextFrame.Run(() => Deliver(rfcName, objs)); else Deliver(rfcName, objs);
        }

        /// <summary>A call that came from another player: run on this program's objects with that id.</summary>
        internal static void Receive(uint id, string rfcName, object[] objs)
        {
            List<TNObject> to = live.Where(o => o != null && o.Id == id).ToList();
            if (to.Count == 0) Debug.LogError("[TNet] No object " + id + " for RFC \"" + rfcName + "\"");
            foreach (TNObject o in to) o.Invoke(rfcName, objs);
        }

        void Deliver(string rfcName, object[] objs)
        {
            foreach (TNObject o in live.Where(o => o != null && o.Id == Id).ToList()) o.Invoke(rfcName, objs);
        }

        void Invoke(string rfcName, object[] objs)
        {
            bool found = false;
            foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>(true))
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == rfcName && m.IsDefined(typeof(RFC), true) && m.GetParameters().Length == objs.Length)
                        {
                            found = true;
                            ParameterInfo[] ps = m.GetParameters();
                            object[] args = objs.Select((o, i) => Wire.As(o, ps[i].ParameterType)).ToArray();
                            try { m.Invoke(mb, args); }
                            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                            catch (ArgumentException e) { Debug.LogError("[TNet] RFC \"" + rfcName + "\" got arguments it cannot take: " + e.Message); }
                        }
            if (!found) Debug.LogError("[TNet] No RFC \"" + rfcName + "\" with " + objs.Length + " parameter(s) on " + name);
        }
    }

    public class TNBehaviour : MonoBehaviour
    {
        TNObject mTNO;

        /// <summary>The TNObject of this object or a parent (one is added here if there is none, as [RequireComponent] would).</summary>
        public TNObject tno
        {
            get
            {
                if (mTNO == null) mTNO = GetComponentInParent<TNObject>() ?? gameObject.AddComponent<TNObject>();
                return mTNO;
            }
        }

        protected virtual void Awake() { mTNO = GetComponentInParent<TNObject>(); }
    }

    /// <summary>Base of components that hear the client's network events while enabled.</summary>
    public class TNEventReceiver : MonoBehaviour
    {
        protected virtual void OnError(string msg) { }
        protected virtual void OnConnect(bool success, string message) { }
        protected virtual void OnDisconnect() { }
        protected virtual void OnJoinChannel(int channelID, bool success, string message) { }
        protected virtual void OnLeaveChannel(int channelID) { }
        protected virtual void OnPlayerJoin(int channelID, Player p) { }
        protected virtual void OnPlayerLeave(int channelID, Player p) { }
        protected virtual void OnRenamePlayer(Player p, string previous) { }
        protected virtual void OnChat(Player player, string msg, bool isPrivate) { }
        protected virtual void onStillThere() { }
        protected virtual void onGetServerIP(Player player, string internalIP, string externalIP) { }

        protected virtual void OnEnable()
        {
            TNManager.onError += OnError;
            TNManager.onConnect += OnConnect;
            TNManager.onDisconnect += OnDisconnect;
            TNManager.onJoinChannel += OnJoinChannel;
            TNManager.onLeaveChannel += OnLeaveChannel;
            TNManager.onPlayerJoin += OnPlayerJoin;
            TNManager.onPlayerLeave += OnPlayerLeave;
            TNManager.onRenamePlayer += OnRenamePlayer;
            TNManager.onChat += OnChat;
            TNManager.onStillThere += onStillThere;
            TNManager.onGetServerIP += onGetServerIP;
        }

        protected virtual void OnDisable()
        {
            TNManager.onError -= OnError;
            TNManager.onConnect -= OnConnect;
            TNManager.onDisconnect -= OnDisconnect;
            TNManager.onJoinChannel -= OnJoinChannel;
            TNManager.onLeaveChannel -= OnLeaveChannel;
            TNManager.onPlayerJoin -= OnPlayerJoin;
            TNManager.onPlayerLeave -= OnPlayerLeave;
            TNManager.onRenamePlayer -= OnRenamePlayer;
            TNManager.onChat -= OnChat;
            TNManager.onStillThere -= onStillThere;
            TNManager.onGetServerIP -= onGetServerIP;
        }
    }
}
