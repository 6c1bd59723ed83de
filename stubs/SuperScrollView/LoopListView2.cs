// Stand-in for SuperScrollView.LoopListView2 (a recycling list view): headless every item counts as shown, so the view asks its item callback for each index in turn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SuperScrollView
{
    public class LoopListViewInitParam { }

    public class LoopListView2 : MonoBehaviour
    {
        public Func<LoopListView2, int, LoopListViewItem2> mOnGetItemByIndex;
        readonly List<LoopListViewItem2> shown = new List<LoopListViewItem2>();
        readonly Dictionary<string, Stack<LoopListViewItem2>> pool = new Dictionary<string, Stack<LoopListViewItem2>>();
        readonly HashSet<GameObject> made = new HashSet<GameObject>();
        int itemCount;
        bool building, again;
        /// <summary>An item's callback threw: the view has an index in sight without its item, so it asks again on the next frame (as the view's update does).</summary>
        bool retry;
        LoopListViewItem2 handedOut;

        void Update()
        {
            if (!retry) return;
            retry = false;
            RefreshAllShownItem();
        }

        public int ItemTotalCount => itemCount;
        public int ShownItemCount => shown.Count;
        public LoopListViewItem2 GetShownItemByIndex(int index) => index >= 0 && index < shown.Count ? shown[index] : null;

        public void InitListView(int itemTotalCount, Func<LoopListView2, int, LoopListViewItem2> onGetItemByIndex, LoopListViewInitParam initParam = null)
        {
            mOnGetItemByIndex = onGetItemByIndex;
            SetListItemCount(itemTotalCount);
        }

        /// <summary>A negative count means an open-ended list: the view asks until the callback answers null.</summary>
        public void SetListItemCount(int itemCount, bool bResetPos = true)
        {
            this.itemCount = itemCount;
            RefreshAllShownItem();
        }

        /// <summary>Every item goes back to the pool by its template name, then the callback is asked for each index until the count or a null answer.</summary>
        public void RefreshAllShownItem()
        {
            if (mOnGetItemByIndex == null) return;
            if (building) { again = true; return; }
            building = true;
            try
            {
                do
                {
                    again = false;
                    for (int i = shown.Count - 1; i >= 0; i--) Recycle(shown[i]);
                    shown.Clear();
                    for (int i = 0; itemCount < 0 ? i < 100000 : i < itemCount; i++)
                    {
                        LoopListViewItem2 item;
                        try { item = mOnGetItemByIndex(this, i); }
                        catch (Exception)
                        {
                            retry = true;
                            if (handedOut != null && !shown.Contains(handedOut)) { Recycle(handedOut); handedOut.gameObject.SetActive(false); }
                            throw;
                        }
                        if (item == null) break;
                        item.ItemIndex = i;
                        item.transform.SetAsLastSibling();
                        shown.Add(item);
                    }
                    foreach (LoopListViewItem2 unused in pool.Values.SelectMany(s => s)) if (unused != null) unused.gameObject.SetActive(false);
                } while (again);
            }
            finally { building = false; }
        }

        public void RefreshItemByItemIndex(int itemIndex)
        {
            int at = shown.FindIndex(i => i != null && i.ItemIndex == itemIndex);
            if (at < 0 || building) return;
            Recycle(shown[at]);
            LoopListViewItem2 item = mOnGetItemByIndex(this, itemIndex);
            if (item != shown[at]) { shown[at].gameObject.SetActive(false); item?.transform.SetSiblingIndex(shown[at].transform.GetSiblingIndex()); }
            if (item == null) { shown.RemoveAt(at); return; }
            item.ItemIndex = itemIndex;
            shown[at] = item;
        }

        /// <summary>Headless every item is shown, so there is no panel to scroll.</summary>
        public void MovePanelToItemIndex(int itemIndex, float offset = 0f) { }

        /// <summary>An item made from the child template of that name (kept hidden), reusing a pooled one first; with no such template, a placeholder item of that name.</summary>
        public LoopListViewItem2 NewListViewItem(string itemPrefabName)
        {
            if (pool.TryGetValue(itemPrefabName, out Stack<LoopListViewItem2> free))
                while (free.Count > 0)
                {
                    LoopListViewItem2 reused = free.Pop();
                    if (reused == null) continue;
                    reused.gameObject.SetActive(true);
                    return handedOut = reused;
                }
            Transform template = Templates().FirstOrDefault(t => t.name == itemPrefabName);
            GameObject go;
            if (template != null)
            {
                template.gameObject.SetActive(false);
                go = Instantiate(template.gameObject, transform);
                go.name = itemPrefabName;
                go.SetActive(true);
            }
            else
            {
                go = new GameObject(itemPrefabName) { isPlaceholder = true };
                go.transform.SetParent(transform, false);
            }
            made.Add(go);
            LoopListViewItem2 item = go.GetComponent<LoopListViewItem2>() ?? go.AddComponent<LoopListViewItem2>();
            item.ItemPrefabName = itemPrefabName;
            item.ParentListView = this;
            return handedOut = item;
        }

        IEnumerable<Transform> Templates() => Below(transform);

        IEnumerable<Transform> Below(Transform t)
        {
            foreach (Transform c in t)
            {
                if (made.Contains(c.gameObject)) continue;
                yield return c;
                foreach (Transform d in Below(c)) yield return d;
            }
        }

        void Recycle(LoopListViewItem2 item)
        {
            if (item == null) return;
            if (!pool.TryGetValue(item.ItemPrefabName ?? "", out Stack<LoopListViewItem2> s)) pool[item.ItemPrefabName ?? ""] = s = new Stack<LoopListViewItem2>();
            if (!s.Contains(item)) s.Push(item);
        }
    }

    public class LoopListViewItem2 : MonoBehaviour
    {
        public int ItemIndex { get; set; } = -1;
        public string ItemPrefabName { get; set; }
        public LoopListView2 ParentListView { get; set; }
        /// <summary>Set by the item callback after it first prepares a new (not reused) item.</summary>
        public bool IsInitHandlerCalled { get; set; }
    }
}
