/*
 * Virtualizes a vertical list inside a Unity ScrollRect. Every entry keeps its content and size in
 * Items, but only entries overlapping the viewport get a view object. The top of each entry is
 * kept in _heights and the running total in _sumSize. RecalcHeights rebuilds these from a given
 * index, SetLocalPos places views from them, and the LayoutElement on this object gets TopOffset
 * plus _sumSize as its preferred height. OnChanged runs on scroll changes: it moves views that
 * left the window into _unusedItems and fills newly visible entries from that stack or from
 * GetNewEntry, while the normalized position is remembered per content id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Share;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using Utils = Unity.Utils.Utils;

namespace BelriNex.Unity.Game.Ui.Scroll {
  public abstract class VerticalScrollOptimizer<TVirtualItem, TRealItem> : MonoBehaviour
    where TVirtualItem : IScrollItemContent where TRealItem : RealScrollItem<TVirtualItem> {
    /// <summary>
    /// Is constant true, so views are placed by explicit local positions computed from _heights.
    /// The branches using the TopLayout and BottomLayout spacer elements and sibling order run only
    /// when it is false.
    /// </summary>
    private static readonly bool RearrangeByPos = true;

    [Tooltip("Отступ сверху для первого элемента")]
    public float TopOffset = 10f;

    [Tooltip("Отступ между соседними элементами")]
    public float Offset = 3f;

    public Scrollbar Scrollbar;

    /// <summary>
    /// _heights[i] is the distance from the top of item 0 to the top of item i, excluding
    /// TopOffset, and each earlier item adds its Size.y plus Offset. With Offset 3 and sizes 40 and
    /// 60 it holds 0 and 43, and _sumSize is 106. It must keep the same length as Items.
    /// </summary>
    private readonly List<float> _heights = new List<float>();
    /// <summary>
    /// Key is the content with its size; Value is the view currently showing it, or null while the
    /// entry is outside the viewport.
    /// </summary>
    protected readonly List<ScrollEntry> Items = new List<ScrollEntry>();
    /// <summary>
    /// Views released by HideEntry wait here and are popped by GetNewEntry before any new view is
    /// requested.
    /// </summary>
    private readonly SimpleStack<TRealItem> _unusedItems = new SimpleStack<TRealItem>(4);
    /// <summary>
    /// Indices that became visible during one OnChanged pass; views are assigned to them only after
    /// all hiding in that pass is done.
    /// </summary>
    private readonly HashSet<int> _temp = new HashSet<int>();
    /// <summary>
    /// Normalized scroll positions keyed by content id, so each content set passed to SetContent
    /// gets back its own position.
    /// </summary>
    private readonly Dictionary<string, Vector2> _lastContentPositions = new Dictionary<string, Vector2>();
    private ScrollRect _scroll;
    private LayoutElement _topLayout;
    private LayoutElement _bottomLayout;
    private LayoutElement _layout;
    private string _contentId = string.Empty;
    /// <summary>
    /// Horizontal local position that centers a view across the content width, computed in
    /// RecalcContentSize from the content pivot.
    /// </summary>
    private float _xOffset;
    /// <summary>
    /// Sum of Size.y plus Offset over all items, plus any extra room added by SetSpace and
    /// ExpandItem.
    /// </summary>
    private float _sumSize;
    private float _contentWidth;
    private float _contentHeight;
    /// <summary>
    /// Makes OnEnable apply ItemIdToScroll only once, until SetContent or ResetScrollPos clears it.
    /// </summary>
    private bool _scrolledToItem;
    protected bool Inited;
    /// <summary>
    /// Set at the end of the first SetContent; before that, OnChanged does not record positions
    /// into LastContentPos.
    /// </summary>
    private bool _filled;
    /// <summary>
    /// Screen width seen last, so a dimension change triggers recalculation only when the width
    /// differs.
    /// </summary>
    private int _prevWidth;

    /// <summary>
    /// NeedToResetScroll makes the next OnEnable restore LastContentPos. ItemIdToScroll, when 0 or
    /// more, makes OnEnable jump to that item once.
    /// </summary>
    protected bool NeedToResetScroll = true;
    protected int ItemIdToScroll = -1;

    /// <summary>
    /// Searches this object and then each ancestor for the first ScrollRect, caches it and
    /// subscribes OnChanged to its value changes once. While none is found, the field stays null
    /// and every read repeats the search and logs an error.
    /// </summary>
    public ScrollRect Scroll {
      get {
        if (_scroll == null) {
          for (var parent = transform; parent != null; parent = parent.parent) {
            _scroll = parent.GetComponent<ScrollRect>();
            if (_scroll != null) {
              break;
            }
          }

          if (_scroll != null) {
            _scroll.onValueChanged.AddListener(OnChanged);
          } else {
            Debug.LogErrorFormat("ScrollRect was not found on obj {0}", gameObject.FullName());
          }
        }

        return _scroll;
      }
    }

    protected Transform ContentRoot {
      get { return transform; }
    }

    protected RectTransform Content {
      get { return Scroll.content; }
    }

    protected RectTransform ViewportRect {
      get { return Scroll.viewport; }
    }

    /// <summary>
    /// Adds a LayoutElement to this object on first use; RecalcHeights, SetSpace, ExpandItem and
    /// SetContent write TopOffset plus _sumSize into its preferred height.
    /// </summary>
    private LayoutElement Layout {
      get { return _layout ?? (_layout = gameObject.AddComponent<LayoutElement>()); }
    }

    protected float TotalHeight { get; private set; }

    /// <summary>
    /// Reads the position stored for the current content id. When none exists, it stores and
    /// returns (0, 1), the top.
    /// </summary>
    protected Vector2 LastContentPos {
      get {
        Vector2 vector2;
        if (_lastContentPositions.TryGetValue(_contentId, out vector2)) {
          return vector2;
        } else {
          var pos = Vector2.up;
          _lastContentPositions[_contentId] = pos;
          return pos;
        }
      }
      set { _lastContentPositions[_contentId] = value; }
    }

    /// <summary>
    /// Derived classes can return false to stop OnChanged from creating or hiding views and
    /// RebuildLayout from rebuilding.
    /// </summary>
    public virtual bool Visible {
      get { return true; }
    }

    /// <summary>
    /// A VerticalLayoutGroup drives its children's positions, so it is disabled while SetLocalPos
    /// places them.
    /// </summary>
    private void Start() {
      if (RearrangeByPos) {
        var layout = GetComponent<VerticalLayoutGroup>();
        if (layout != null) {
          layout.enabled = false;
        }
      }
    }

    /// <summary>
    /// The item jump runs first. SetScroll also stores its value in LastContentPos, so the restore
    /// that follows keeps the item position. That restore is applied now and again at the end of
    /// the frame through ResetScroll, and RecalcContentSize then refreshes sizes over the next two
    /// frames.
    /// </summary>
    private void OnEnable() {
      if (!_scrolledToItem && ItemIdToScroll >= 0) {
        _scrolledToItem = true;
        SetScroll(GetItemsY(ItemIdToScroll));
      }

      if (NeedToResetScroll) {
        SetScroll(LastContentPos.y);
        NeedToResetScroll = false;
        StartCoroutine(ResetScroll(LastContentPos));
      }

      if (RearrangeByPos) {
        StartCoroutine(RecalcContentSize());
      } else {
        UpdateItemPositions();
        RebuildLayout();
      }
    }

    /// <summary>
    /// Saves the position under the current content id and stops pending ResetScroll and
    /// RecalcContentSize coroutines, which OnEnable starts again.
    /// </summary>
    private void OnDisable() {
      LastContentPos = Scroll.normalizedPosition;

      StopAllCoroutines();
    }

    /// <summary>
    /// Unity calls this on any size change of this RectTransform. Only a new screen width triggers
    /// recalculation, and only while active, because coroutines cannot start on inactive objects.
    /// </summary>
    private void OnRectTransformDimensionsChange() {
      if (gameObject.activeInHierarchy && _prevWidth != Screen.width) {
        StartCoroutine(RecalcContentSize());
        _prevWidth = Screen.width;
      }
    }

    /// <summary>
    /// Waits for the end of the frame and reapplies the y component, but only if the object is
    /// still active then.
    /// </summary>
    protected virtual IEnumerator ResetScroll(Vector2 scrollPos) {
      yield return new WaitForEndOfFrame();
      if (gameObject.activeInHierarchy) {
        SetScroll(scrollPos.y);
      }
    }

    /// <summary>
    /// Runs on two consecutive frames, repositioning views and forcing a layout pass each time.
    /// When the content rect differs from the cached size, it caches the new size, recomputes
    /// _xOffset, then resizes and repositions every live view. Example: width 400 with pivot x 0
    /// gives _xOffset (0.5 - 0) * 400 = 200, the horizontal center.
    /// </summary>
    private IEnumerator RecalcContentSize() {
      for (int i = 0; i < 2; i++) {
        UpdateItemPositions();
        RebuildLayout();
        if (Math.Abs(Content.rect.width - _contentWidth) > Mathf.Epsilon
          || Math.Abs(Content.rect.height - _contentHeight) > Mathf.Epsilon) {
          _contentWidth = Content.rect.width;
          _contentHeight = Content.rect.height;
          _xOffset = (0.5f - Content.pivot.x) * _contentWidth;
          for (int j = 0; j < Items.Count; j++) {
            var item = Items[j].Value;
            if (item == null) {
              continue;
            }

            // Each view spans the full content width and is its item height plus Offset tall.
            item.Rect.SetSize(new Vector2(_contentWidth, Items[j].Key.Size.y + Offset));
            SetLocalPos(j);
          }
        }

        yield return null;
      }
    }

    /// <summary>
    /// Returns early once Inited is set. With RearrangeByPos false it creates the two spacer
    /// children. A Scrollbar, if set, also drives OnChanged, keeping the last stored x.
    /// </summary>
    public virtual void Init() {
      if (Inited) {
        return;
      }

      NeedToResetScroll = true;
      if (!RearrangeByPos) {
        _topLayout = CreateLayoutChildElement("TopLayout");
        _bottomLayout = CreateLayoutChildElement("BottomLayout");
      }

      if (Scrollbar != null) {
        Scrollbar.onValueChanged.AddListener(f => OnChanged(new Vector2(LastContentPos.x, f)));
      }

      _prevWidth = Screen.width;

      Inited = true;
    }

    /// <summary>
    /// Negative pos becomes 0 and pos past the end appends. Appending extends _heights with the
    /// current total. Inserting adds a placeholder slot so both lists keep equal length, and
    /// RecalcHeights(pos) rewrites every top from pos onward.
    /// </summary>
    public virtual void AddItem(TVirtualItem item, int pos) {
      if (pos < 0) {
        pos = 0;
      }
      if (pos >= Items.Count) {
        Items.Add(new ScrollEntry(item, null));
        _heights.Add(_sumSize);
        _sumSize += item.Size.y + Offset;
        RecalcHeights(_heights.Count - 1);
      } else {
        Items.Insert(pos, new ScrollEntry(item, null));
        // This 0 is overwritten by RecalcHeights; only the added slot matters.
        _heights.Add(0);
        RecalcHeights(pos);
      }

      OnContentChanged();
    }

    /// <summary>
    /// Out-of-range indices are ignored. A size change recalculates totals and tops only when
    /// resetScrollIfNeeded is true; ChangeItems passes false and recalculates once after its loop.
    /// A live view receives the new content.
    /// </summary>
    public void ItemChanged(int index, TVirtualItem newItem, bool resetScrollIfNeeded = true) {
      if (index < 0 || index >= Items.Count) {
        return;
      }
      var item = Items[index];
      var lastSize = item.Key.Size;
      Items[index].Key = newItem;
      if (lastSize != newItem.Size) {
        if (resetScrollIfNeeded) {
          OnContentChanged(true);
          RecalcHeights(index);
        }
      }

      if (item.Value != null) {
        item.Value.Content = newItem;
        if (resetScrollIfNeeded) {
          OnChanged(LastContentPos);
        }
      }
    }

    /// <summary>
    /// Pools and deactivates the removed entry's view, removes it from both lists and recomputes
    /// tops from index, which now holds the following item. With resetScroll, totals are refreshed
    /// and the saved position is reapplied.
    /// </summary>
    public void RemoveItem(int index, bool resetScroll = true) {
      if (index < 0 || index >= Items.Count) {
        Debug.LogErrorFormat("Wrong index to remove item in scroll, id {0}, items count {1}", index, Items.Count);
        return;
      }
      var view = Items[index].Value;
      if (view != null) {
        HideEntry(view);
      }

      Items.RemoveAt(index);
      _heights.RemoveAt(index);
      RecalcHeights(index);
      if (resetScroll) {
        OnContentChanged(true);
        SetScroll(LastContentPos.y);
      }
    }

    /// <summary>
    /// Applies change to every item without per-item recalculation. Then it recomputes all tops
    /// from 0, the total height and the scroll position in one pass.
    /// </summary>
    public void ChangeItems(Func<TVirtualItem, TVirtualItem> change) {
      for (int i = 0; i < Items.Count; i++) {
        var virtEntry = change(Items[i].Key);
        ItemChanged(i, virtEntry, false);
      }

      RecalcHeights();
      OnContentChanged(true);
      SetScroll(LastContentPos.y);
    }

    /// <summary>
    /// Maps the normalized y onto content coordinates: y 1 gives curPos 0, the top, and y 0 gives
    /// viewport height minus content height. Example: content 1000, viewport 300, y 0.5 gives
    /// curPos -350, and the window ends at pos1 = -650. An item with top -400 and bottom -440
    /// therefore counts as visible.
    /// </summary>
    public void OnChanged(Vector2 v2) {
      float height;
      var rect = ViewportRect.rect;
      height = rect.height;
      // A position is recorded only after the first SetContent and only when the list is taller
      // than the viewport.
      if (_filled && TotalHeight > height) {
        LastContentPos = v2;
      }

      if (_scroll == null || !Visible) {
        return;
      }

      float curPos;
      var viewportRect = ViewportRect.rect;
      var viewportHeight = viewportRect.height;
      var rect2 = Content.rect;
      curPos = Mathf.LerpUnclamped(viewportHeight - rect2.height, 0f, v2.y);

      var pos0 = curPos;
      var rect3 = ViewportRect.rect;
      var pos1 = pos0 - rect3.height;

      _temp.Clear();

      var offset = -TopOffset;
      var topOfs = 0f;
      var bottomOfs = 0f;
      var changedState = false;
      for (int i = 0; i < Items.Count; i++) {
        if (RearrangeByPos) {
          // An item's top in content coordinates is minus its cumulative height minus TopOffset.
          offset = -_heights[i] - TopOffset;
        }

        var offset2 = offset;
        float itemOffset1;
        var itemTop = offset2;
        var item1 = Items[i];
        var itemSize = item1.Key.Size;
        itemOffset1 = itemTop - itemSize.y;

        // Visible means the item's span overlaps pos1 to curPos, so partly shown items count as
        // visible.
        var visible = offset >= pos1 && itemOffset1 <= curPos;
        if (visible && Items[i].Value == null) {
          _temp.Add(i);
        } else if (!visible && Items[i].Value != null) {
          var entry = Items[i];
          // The disable flag is false while RearrangeByPos holds, so the pooled view is not
          // deactivated here.
          HideEntry(entry.Value, !RearrangeByPos);
          Items[i].Value = null;
        }

        if (!RearrangeByPos) {
          if (visible) {
            bottomOfs = itemOffset1;
            if (!changedState) {
              topOfs = offset;
            }
          }

          changedState = visible;
          offset = itemOffset1 - Offset;
        }
      }

      // Views are taken only after the hiding loop, so views released in this same pass can be
      // reused at once for newly visible entries.
      foreach (var i in _temp) {
        var item = Items[i].Key;
        var newItem = GetNewEntry(item);
        // A null view leaves Value null, so the entry is picked up again on the next scroll
        // change.
        if (newItem == null) {
          Debug.LogWarningFormat("New scroll entry is null for panel {0}", gameObject.FullName());
          continue;
        }
        newItem.Content = item;
        if (!newItem.GameObject.activeSelf) {
          newItem.GameObject.SetActive(true);
        }
        Items[i].Value = newItem;

        if (RearrangeByPos) {
          var rectSize = new Vector2(_contentWidth, item.Size.y + Offset);
          newItem.Rect.SetSize(rectSize);
          SetLocalPos(i);
        }
      }

      // In spacer mode, views are reordered in item order after the top spacer, and the spacers
      // take the heights above and below the visible run.
      if (!RearrangeByPos) {
        if (_temp.Count > 0) {
          int id = 1;
          foreach (var scrEntry in Items) {
            if (scrEntry.Value == null) {
              continue;
            }
            scrEntry.Value.Transform.SetSiblingIndex(id++);
          }
        }

        _topLayout.preferredHeight = -topOfs;
        _bottomLayout.preferredHeight = TotalHeight + bottomOfs;
      }
    }

    /// <summary>
    /// Repositions every live view from _heights, for example after _xOffset has changed.
    /// </summary>
    private void UpdateItemPositions() {
      if (RearrangeByPos) {
        for (int i = 0; i < Items.Count; i++) {
          if (Items[i].Value != null) {
            SetLocalPos(i);
          }
        }
      }
    }

    /// <summary>
    /// Returns the normalized position that puts the top of item itemId Offset below the viewport
    /// top. Example: TopOffset 10, Offset 3, sizes 40 and 60, itemId 2 gives offset = 7 + 43 + 63 =
    /// 113. With content 1000 and viewport 300 the result is 1 - 113/700, about 0.84. Item 0 and
    /// non-scrollable content give 1; an out-of-range id gives 0.
    /// </summary>
    protected float GetItemsY(int itemId) {
      if (itemId == 0 || Content.rect.height - ViewportRect.rect.height < 1f) {
        return 1f;
      }

      if (itemId < 0 || itemId >= Items.Count) {
        return 0f;
      }

      var offset = TopOffset - Offset;
      for (int i = 0; i < itemId; i++) {
        offset += Items[i].Key.Size.y + Offset;
      }

      return 1f - offset / (Content.rect.height - ViewportRect.rect.height);
    }

    /// <summary>
    /// Moves every stored position to the top, keeping x. The keys are copied first, so the
    /// dictionary is not changed while its keys are enumerated.
    /// </summary>
    public void ResetScrollPos() {
      foreach (var s in _lastContentPositions.Keys.ToArray()) {
        _lastContentPositions[s] = new Vector2(_lastContentPositions[s].x, 1f);
      }
      _scrolledToItem = false;
      if (Scroll != null) {
        Scroll.verticalNormalizedPosition = 1;
      }
    }

    /// <summary>
    /// The base overload throws. A derived class therefore has to override it, or
    /// GetNewEntry(TVirtualItem), for OnChanged to get new views.
    /// </summary>
    protected virtual TRealItem GetNewEntry() {
      throw new NotSupportedException();
    }

    protected virtual TRealItem GetNewEntry(TVirtualItem item) {
      return _unusedItems.Count > 0 ? _unusedItems.Pop() : GetNewEntry();
    }

    /// <summary>
    /// Takes an object from the shared UI pool, initializes its TRealItem component and parents it
    /// under ContentRoot. The result is null when the object has no such component; OnChanged then
    /// logs and skips the entry.
    /// </summary>
    protected TRealItem GetNewEntry(GameObject prefab, int increasePoolIfEmpty = 1) {
      var item = Share.Pools.UiPool.GetFromPool(prefab, increasePoolIfEmpty);
      var rootObject = item.GetComponent<TRealItem>();
      if (rootObject == null) {
        Debug.LogWarningFormat("Controller for scroll item was not found, prefab {0}, scroll {1}",
          prefab == null ? "null" : prefab.name, gameObject.FullName());
      } else {
        rootObject.Init();
      }
      // Transform.SetParent keeps the world transform by default, which can change the local
      // scale, so the prefab's local scale is copied back.
      item.transform.SetParent(ContentRoot);
      var rectItem = item.GetComponent<RectTransform>();
      if (rectItem != null && prefab != null) {
        var rectTemplate = prefab.GetComponent<RectTransform>();
        if (rectTemplate != null) {
          rectItem.localScale = rectTemplate.localScale;
        }
      }

      // Keeps the bottom spacer as the last child, below any view just added.
      if (!RearrangeByPos) {
        _bottomLayout.transform.SetSiblingIndex(Content.childCount);
      }

      return rootObject;
    }

    /// <summary>
    /// Only pools the view and optionally deactivates it. Items is not touched, so callers clear or
    /// remove the entry themselves.
    /// </summary>
    protected virtual void HideEntry(TRealItem item, bool disable = true) {
      _unusedItems.Push(item);
      if (disable) {
        item.GameObject.SetActive(false);
      }
    }

    protected virtual IEnumerable<TRealItem> HiddenEntries() {
      return _unusedItems;
    }

    /// <summary>
    /// Returns every pooled view to the shared UI pool, emptying the stack.
    /// </summary>
    protected virtual void ClearUnusedItems<T>(SimpleStack<T> stack) where T : TRealItem {
      while (stack.Count > 0) {
        Share.Pools.UiPool.ReturnToPool(stack.Pop().GameObject);
      }
    }

    /// <summary>
    /// Returns only views of type T2 to the UI pool. The others are pushed back onto the cleared
    /// stack in their previous bottom-to-top order.
    /// </summary>
    protected void ClearUnusedItems<T1, T2>(SimpleStack<T1> stack) where T1 : TRealItem where T2 : T1 {
      var extraItems = new List<T1>();
      foreach (var item in stack) {
        var casted = item as T2;
        if (casted != null) {
          Share.Pools.UiPool.ReturnToPool(casted.GameObject);
        } else {
          extraItems.Add(item);
        }
      }
      stack.Clear();
      stack.PushAll(extraItems);
    }

    protected virtual void ClearUnusedItems() {
      ClearUnusedItems(_unusedItems);
    }

    /// <summary>
    /// Requests a position restore and, when active, runs the enable sequence immediately instead
    /// of waiting for the next OnEnable.
    /// </summary>
    protected void ResetOnEnable() {
      NeedToResetScroll = true;
      if (gameObject.activeInHierarchy) {
        OnEnable();
      }
    }

    /// <summary>
    /// Current views go to _unusedItems without being deactivated, so OnChanged can reuse them. The
    /// content id switches before the position is read, so the new id's saved position applies.
    /// After OnChanged takes the views it needs, ClearUnusedItems releases the rest and anything
    /// still hidden is deactivated. The first fill also requests a jump to item 0.
    /// </summary>
    protected void SetContent(List<TVirtualItem> items, string contentId = "") {
      foreach (var item in Items) {
        if (item.Value != null) {
          HideEntry(item.Value, false);
        }
      }

      Items.Clear();
      _sumSize = 0f;
      _heights.Clear();
      if (items != null) {
        foreach (var item in items) {
          Items.Add(new ScrollEntry(item, null));
          _heights.Add(_sumSize);
          _sumSize += item.Size.y + Offset;
        }

        // With startId equal to the count the loop is empty. This only recomputes _sumSize from
        // the last item, or 0 for an empty list, and sets the layout height.
        RecalcHeights(Items.Count);
        if (RearrangeByPos) {
          Layout.preferredHeight = TopOffset + _sumSize;
        }

        TotalHeight = TopOffset + _sumSize;
      }

      // A null id maps to the empty string, which is also the initial key.
      _contentId = contentId ?? string.Empty;
      OnContentChanged(true);
      SetScroll(LastContentPos.y);
      OnChanged(LastContentPos);
      ClearUnusedItems();
      if (!_filled && ItemIdToScroll < 0) {
        ItemIdToScroll = 0;
      }
      ResetOnEnable();
      foreach (var item in HiddenEntries()) {
        if (item != null) {
          item.GameObject.SetActive(false);
        }
      }
      _scrolledToItem = false;
      _filled = true;
    }

    /// <summary>
    /// Appends an entry that already has a view, then runs the same refresh sequence as SetContent
    /// without clearing anything.
    /// </summary>
    protected void AddItem(TVirtualItem content, TRealItem view) {
      Items.Add(new ScrollEntry(content, view));
      _heights.Add(_sumSize);
      _sumSize += content.Size.y + Offset;
      RecalcHeights(Items.Count);
      OnContentChanged(true);
      SetScroll(LastContentPos.y);
      OnChanged(LastContentPos);
      ResetOnEnable();
    }

    /// <summary>
    /// Reads the size from the prefab's LayoutElement, falling back to def when the prefab has
    /// none.
    /// </summary>
    protected Vector2 ItemSize(GameObject prefab, Vector2 def) {
      var layoutElement = prefab.GetComponent<LayoutElement>();
      if (layoutElement == null) {
        Debug.LogWarningFormat("LayoutElement was not found on prefab for LeaderboardScrollOptimizer {0}, prefab {1}",
          gameObject.FullName(), prefab.name);
        return def;
      }

      return LayoutElementSize(layoutElement);
    }

    protected void OnContentChanged() {
      OnContentChanged(false);
    }

    /// <summary>
    /// Recomputes TotalHeight from item sizes and moves Content's bottom edge by the difference;
    /// growth from 500 to 600 lowers offsetMin.y by 100. If the viewport was taller than the old
    /// content, it scrolls to the top. Otherwise, with holdBorder and a saved position within 0.01
    /// of either end, it reapplies that position so the list stays at that end.
    /// </summary>
    protected virtual void OnContentChanged(bool holdBorder) {
      var oldHeight = TotalHeight;
      float scrollPos;
      var lastContentPos = LastContentPos;
      scrollPos = lastContentPos.y;
      var newSize = TopOffset;
      for (int i = 0; i < Items.Count; i++) {
        newSize += Items[i].Key.Size.y + Offset;
      }

      TotalHeight = newSize;

      Content.offsetMin = new Vector2(Content.offsetMin.x, Content.offsetMin.y + oldHeight - TotalHeight);

      if (ViewportRect.rect.height > oldHeight) {
        SetScroll(1);
        OnChanged(new Vector2(LastContentPos.x, 1));
      } else if (holdBorder && (scrollPos >= 0.99f || scrollPos <= 0.01f)) {
        SetScroll(scrollPos);

        OnChanged(LastContentPos);
      } else if (gameObject.activeInHierarchy) {
        OnChanged(LastContentPos);
      }
    }

    /// <summary>
    /// Stores y as the saved position for the current content id and moves the ScrollRect, each
    /// only when the value differs by more than Mathf.Epsilon. clamp limits y to 0..1, and
    /// exceptions are logged rather than rethrown.
    /// </summary>
    protected void SetScroll(float y, bool clamp = false) {
      if (Scroll != null) {
        try {
          float newValue = clamp ? Mathf.Clamp01(y) : y;
          if (Mathf.Abs(newValue - LastContentPos.y) > Mathf.Epsilon) {
            LastContentPos = new Vector2(LastContentPos.x, newValue);
          }
          if (Mathf.Abs(newValue - Scroll.verticalNormalizedPosition) > Mathf.Epsilon) {
            Scroll.verticalNormalizedPosition = newValue;
          }
        } catch (Exception ex) {
          Debug.LogErrorFormat("SetScroll exception {0}", ex);
        }
      }
    }

    /// <summary>
    /// Animates the normalized position from startY to endY over time seconds. The curve's time
    /// axis is scaled so its last key is reached at the end: a curve ending at 2 is sampled at 2t
    /// while t runs from 0 to 1. Without a curve the motion is linear, and t is updated after
    /// SetScroll, so the first frame uses t 0.
    /// </summary>
    protected IEnumerator ScrollToPos(float startY, float endY, AnimationCurve curve, float time) {
      var startTime = Time.time;
      float t = 0f;
      float curveLength = curve != null ? curve.keys[curve.keys.Length - 1].time : 0f;
      while (Time.time < startTime + time) {
        float y = Mathf.LerpUnclamped(startY, endY, curve != null ? curve.Evaluate(t * curveLength) : t);
        SetScroll(y);
        t = (Time.time - startTime) / time;
        yield return null;
      }
    }

    /// <summary>
    /// Places a live view's pivot so its top edge sits at minus (TopOffset + _heights[i]). Example:
    /// TopOffset 10, height 50, pivot y 0.5 and size 40 give y = -10 - 50 - 20 = -80, which puts
    /// the top edge at -60.
    /// </summary>
    private void SetLocalPos(int entryId) {
      Items[entryId].Value.Transform.localPosition = new Vector3(_xOffset,
        -TopOffset - _heights[entryId] - (1 - Items[entryId].Value.Rect.pivot.y) * Items[entryId].Key.Size.y);
    }

    /// <summary>
    /// Seeds the total from the previous item's top plus its size and Offset, or 0 at the start,
    /// and rewrites tops from startId. It then repositions live views, updates the layout height
    /// and, while active, refreshes visibility. Entries before startId must already be correct.
    /// </summary>
    protected void RecalcHeights(int startId = 0) {
      if (!RearrangeByPos) {
        return;
      }
      _sumSize = startId > 0 ? _heights[startId - 1] + Items[startId - 1].Key.Size.y + Offset : 0f;
      for (int i = startId; i < Items.Count; i++) {
        _heights[i] = _sumSize;
        if (Items[i].Value != null) {
          SetLocalPos(i);
        }

        _sumSize += Items[i].Key.Size.y + Offset;
      }

      Layout.preferredHeight = TopOffset + _sumSize;
      if (gameObject.activeInHierarchy) {
        OnChanged(LastContentPos);
      }
    }

    /// <summary>
    /// Calls SetSpace each frame with the curve value at the elapsed time times multiplier, until
    /// the last key's time. It then applies the end value once more, so the gap finishes exactly
    /// there.
    /// </summary>
    protected IEnumerator SetSpaceRoutine(int prevItemId, AnimationCurve curve, float multiplier = 1f) {
      float length = curve.keys[curve.length - 1].time;
      float t = 0;
      while (t < length) {
        SetSpace(prevItemId, curve.Evaluate(t) * multiplier);
        t += Time.deltaTime;
        yield return null;
      }
      SetSpace(prevItemId, curve.Evaluate(length) * multiplier);
    }

    /// <summary>
    /// Drives ExpandItem over the curve the same way SetSpaceRoutine drives SetSpace, ending with
    /// the curve's last value.
    /// </summary>
    protected IEnumerator SetExpandRoutine(int id, AnimationCurve curve, bool resize) {
      float length = curve.keys[curve.length - 1].time;
      float t = 0;
      while (t < length) {
        ExpandItem(id, curve.Evaluate(t), resize);
        t += Time.deltaTime;
        yield return null;
      }
      ExpandItem(id, curve.Evaluate(length), resize);
    }

    /// <summary>
    /// Forces an immediate layout pass on the content, so rect sizes read right afterwards are
    /// current.
    /// </summary>
    private void RebuildLayout() {
      if (Visible) {
        LayoutRebuilder.ForceRebuildLayoutImmediate(Content);
      }
    }

    /// <summary>
    /// Sets the whole gap after item prevItemId to spaceHeight, Offset included. A negative id
    /// means the room above item 0, and the last index means the room after the last item. Example:
    /// with Offset 3 and spaceHeight 20, offset is 17 and every later top moves down by 17.
    /// </summary>
    protected void SetSpace(int prevItemId, float spaceHeight) {
      if (!RearrangeByPos) {
        return;
      }
      float prevSpace;
      if (prevItemId < 0) {
        prevSpace = _heights[0];
      } else if (prevItemId >= _heights.Count - 1) {
        prevSpace = _sumSize - _heights[_heights.Count - 1] - Items[_heights.Count - 1].Key.Size.y;
      } else {
        prevSpace = _heights[prevItemId + 1] - _heights[prevItemId] - Items[prevItemId].Key.Size.y;
      }

      var offset = spaceHeight - prevSpace;
      if (prevItemId < _heights.Count) {
        for (int i = prevItemId + 1; i < _heights.Count; i++) {
          _heights[i] += offset;
          if (Items[i].Value != null) {
            SetLocalPos(i);
          }
        }
      }

      // The new value keeps y times _sumSize, read as distance from the bottom, fixed when the gap
      // lies above the viewport. It adds all of offset when the gap lies below the viewport, and
      // half of it when the item's top is inside the viewport.
      float newPos;
      if (prevItemId < 0) {
        newPos = Scroll.normalizedPosition.y * _sumSize / (_sumSize + offset);
      } else if (prevItemId >= _heights.Count) {
        newPos = (Scroll.normalizedPosition.y * _sumSize + offset) / (_sumSize + offset);
      } else {
        float curPos;
        var viewportRect = ViewportRect.rect;
        var viewportHeight = viewportRect.height;
        var rect = Content.rect;
        var minPos = viewportHeight - rect.height;
        var maxPos = 0f;
        var normalizedPosition = Scroll.normalizedPosition;
        curPos = Mathf.LerpUnclamped(minPos, maxPos, normalizedPosition.y);

        var pos0 = curPos;
        var rect2 = ViewportRect.rect;
        var pos1 = pos0 - rect2.height;

        // The item's top in content coordinates, compared with the visible window as in OnChanged.
        var offsetY = -_heights[prevItemId] - TopOffset;
        if (offsetY >= pos1 && offsetY <= curPos) {
          var scrollPos = Scroll.normalizedPosition;
          newPos = (scrollPos.y * _sumSize + offset * 0.5f) / (_sumSize + offset);
        } else if (offsetY >= pos1) {
          var scrollPos = Scroll.normalizedPosition;
          newPos = scrollPos.y * _sumSize / (_sumSize + offset);
        } else {
          newPos = (Scroll.normalizedPosition.y * _sumSize + offset) / (_sumSize + offset);
        }
      }

      _sumSize += offset;
      Layout.preferredHeight = TopOffset + _sumSize;
      RebuildLayout();
      SetScroll(newPos);
    }

    /// <summary>
    /// Adds spaceHeight of extra room both above and below item itemId; prevSpace is the current
    /// extra room below it. Example: going from 0 to spaceHeight 10 gives offset 20, so the item
    /// moves down 10 and later items move down 20. With resize, its view grows to its size plus 10.
    /// </summary>
    protected void ExpandItem(int itemId, float spaceHeight, bool resize) {
      if (!RearrangeByPos || itemId < 0 || itemId >= _heights.Count) {
        return;
      }
      float prevSpace;
      if (itemId == _heights.Count - 1) {
        prevSpace = _sumSize - _heights[itemId] - Items[itemId].Key.Size.y - Offset;
      } else {
        prevSpace = _heights[itemId + 1] - _heights[itemId] - Items[itemId].Key.Size.y - Offset;
      }

      var offset = (spaceHeight - prevSpace) * 2f;
      _heights[itemId] += offset * 0.5f;
      if (Items[itemId].Value != null) {
        SetLocalPos(itemId);
        if (resize) {
          Items[itemId].Value.Rect.SetHeight(Items[itemId].Key.Size.y + spaceHeight);
        }
      }

      for (int i = itemId + 1; i < _heights.Count; i++) {
        _heights[i] += offset;
        if (Items[i].Value != null) {
          SetLocalPos(i);
        }
      }

      // The scroll value is adjusted as in SetSpace, using the item's shifted top.
      float newPos;
      float curPos;
      var viewportRect = ViewportRect.rect;
      var viewportHeight = viewportRect.height;
      var rect = Content.rect;
      var minPos = viewportHeight - rect.height;
      var maxPos = 0f;
      var normalizedPosition = Scroll.normalizedPosition;
      curPos = Mathf.LerpUnclamped(minPos, maxPos, normalizedPosition.y);

      var pos0 = curPos;
      var rect2 = ViewportRect.rect;
      var pos1 = pos0 - rect2.height;

      var offsetY = -_heights[itemId] - TopOffset;
      if (offsetY >= pos1 && offsetY <= curPos) {
        var scrollPos = Scroll.normalizedPosition;
        newPos = (scrollPos.y * _sumSize + offset * 0.5f) / (_sumSize + offset);
      } else if (offsetY >= pos1) {
        var scrollPos = Scroll.normalizedPosition;
        newPos = scrollPos.y * _sumSize / (_sumSize + offset);
      } else {
        newPos = (Scroll.normalizedPosition.y * _sumSize + offset) / (_sumSize + offset);
      }

      _sumSize += offset;
      Layout.preferredHeight = TopOffset + _sumSize;
      RebuildLayout();
      SetScroll(newPos);
    }

    /// <summary>
    /// Each axis takes the first positive value among min, preferred and flexible, or else 0; a
    /// height with none set is also logged.
    /// </summary>
    private Vector2 LayoutElementSize(LayoutElement element) {
      float width;
      if (element.minWidth > 0) {
        width = element.minWidth;
      } else if (element.preferredWidth > 0) {
        width = element.preferredWidth;
      } else if (element.flexibleWidth > 0) {
        width = element.flexibleWidth;
      } else {
        width = 0;
      }

      float height;
      if (element.minHeight > 0) {
        height = element.minHeight;
      } else if (element.preferredHeight > 0) {
        height = element.preferredHeight;
      } else if (element.flexibleHeight > 0) {
        height = element.flexibleHeight;
      } else {
        Debug.LogWarningFormat("LayoutElement for {0} doesnt have any height settings, ScrollOptimizer {1}",
          element.name, gameObject.FullName());
        height = 0;
      }
      return new Vector2(width, height);
    }

    /// <summary>
    /// Creates a spacer child under ContentRoot whose preferred height OnChanged sets.
    /// </summary>
    private LayoutElement CreateLayoutChildElement(string objName) {
      var obj = new GameObject(objName);
      obj.transform.SetParent(ContentRoot);
      var layoutElement = obj.AddComponent<LayoutElement>();
      return layoutElement;
    }

    /// <summary>
    /// A mutable pair, so OnChanged and ItemChanged can swap the view or the content in place
    /// through Items[i].
    /// </summary>
    protected class ScrollEntry {
      public TVirtualItem Key;
      public TRealItem Value;

      public ScrollEntry(TVirtualItem key, TRealItem value) {
        Key = key;
        Value = value;
      }
    }

    /// <summary>
    ///   Простенький стек, в котором не обновляется весь массив каждый раз при расширении, а создается блок данных заново.
    /// </summary>
    protected class SimpleStack<T> : IEnumerable<T> {
      /// <summary>
      /// Slots 0 to Count-1 hold the stack from bottom to top. Clear and Pop only move Count and
      /// leave the array length unchanged.
      /// </summary>
      private T[] _data;

      public SimpleStack(int capacity) {
        // A negative capacity becomes 0, and EnsureCapacity then grows the array from 1.
        capacity = Math.Max(capacity, 0);
        _data = new T[capacity];
        Count = 0;
      }

      public int Count { get; private set; }

      public void Push(T entry) {
        EnsureCapacity(Count + 1);
        _data[Count++] = entry;
      }

      public void PushAll(List<T> l) {
        if (l.Count > 0) {
          EnsureCapacity(Count + l.Count);
          for (int i = 0; i < l.Count; i++) {
            _data[Count++] = l[i];
          }
        }
      }

      /// <summary>
      /// Expects Count above 0.
      /// </summary>
      public T Pop() {
        return _data[--Count];
      }

      public void Clear() {
        Count = 0;
      }

      /// <summary>
      /// Enumerates from bottom to top, the reverse of the order Pop returns.
      /// </summary>
      public IEnumerator<T> GetEnumerator() {
        for (int i = 0; i < Count; i++) {
          yield return _data[i];
        }
      }

      IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
      }

      /// <summary>
      /// Doubles the length until size fits, then copies the existing slots once; length 4 with
      /// size 9 grows to 16.
      /// </summary>
      private void EnsureCapacity(int size) {
        if (_data.Length < size) {
          int newSize = Math.Max(_data.Length << 1, 1);
          while (newSize < size) {
            newSize <<= 1;
          }
          var newArray = new T[newSize];
          Array.Copy(_data, newArray, _data.Length);
          _data = newArray;
        }
      }
    }

    /// <summary>
    ///   Просчитывает занимаемый размер для контента, использует дополнительные размерности для просчета.
    ///   Является кастомом для текстовой инфы, но можно расширить до любой химии, связанной с контентом.
    /// </summary>
    protected class SizeCalculator<TContentBase> {
      /// <summary>
      /// Maximum number of measurements running at once, and the starting capacity of both temp
      /// view collections.
      /// </summary>
      private readonly int _tempEntriesNum;
      private readonly Func<TRealItem> _entryGetter;
      private readonly Func<TContentBase, Action, TVirtualItem> _virtEntryGetter;

      /// <summary>
      /// Requests beyond the limit wait here, ordered by the key from _sortId. A taken key is
      /// incremented until free, so a duplicate id is queued under the next free key.
      /// </summary>
      private readonly SortedList<long, CalcSizeItem> _sortedItemsToCalcSize =
        new SortedList<long, CalcSizeItem>(8);

      private readonly Transform _root;
      private readonly Func<TContentBase, long> _sortId;
      private readonly SimpleStack<TRealItem> _unusedTempItems;
      private readonly List<TRealItem> _usingTempItems;
      /// <summary>
      /// Number of measurements started but not yet called back; Reset sets it to 0.
      /// </summary>
      private int _calculatingItems;

      public SizeCalculator(Transform root, Func<TContentBase, long> sortIdGetter, Func<TRealItem> entryGetter,
        Func<TContentBase, Action, TVirtualItem> virtEntryGetter, int tempEntriesNum) {
        _root = root;
        _sortId = sortIdGetter;
        _entryGetter = entryGetter;
        _virtEntryGetter = virtEntryGetter;
        _unusedTempItems = new SimpleStack<TRealItem>(tempEntriesNum);
        _usingTempItems = new List<TRealItem>(tempEntriesNum);
        _tempEntriesNum = tempEntriesNum;
      }

      /// <summary>
      /// Assigns the content built by _virtEntryGetter to a temp view and passes that view's rect
      /// size to callback once the getter invokes the supplied action. At the limit, the request is
      /// queued instead. The completion handler passes its own view as temp, so the next queued
      /// item is measured on that same view.
      /// </summary>
      public void CalcMessageItemSize(TContentBase item, Action<Vector2> callback, TRealItem temp = null) {
        if (_calculatingItems >= _tempEntriesNum) {
          // Из-за возможных состояний гонки, пересечений каллбэков не позволяем вернуть линкованый список, продолжаем искать и добавлять в
          // дерево повторы элементов. Не самое лучшее решение среди всех других
          var id = _sortId(item);
          while (_sortedItemsToCalcSize.ContainsKey(id)) {
            id++;
          }
          _sortedItemsToCalcSize.Add(id, new CalcSizeItem(item, callback));
          return;
        }
        _calculatingItems++;
        // A new temp view comes from the entry getter, is initialized and is parented under the
        // root.
        if (temp == null) {
          if (_unusedTempItems.Count > 0) {
            temp = _unusedTempItems.Pop();
          } else {
            temp = _entryGetter();
            temp.Init();
            temp.Rect.SetParent(_root);
          }
        }
        _usingTempItems.Add(temp);
        // The size is read from the temp view when the content getter calls back. The same temp
        // view then measures the next queued item, or is pooled and deactivated when the queue is
        // empty.
        temp.Content = _virtEntryGetter(item, () => {
          callback(new Vector2(temp.Rect.rect.width, temp.Rect.rect.height));
          _usingTempItems.Remove(temp);
          _calculatingItems--;
          if (_sortedItemsToCalcSize.Count > 0) {
            var calcItem = _sortedItemsToCalcSize.Values[0];
            _sortedItemsToCalcSize.RemoveAt(0);
            CalcMessageItemSize(calcItem.Item, calcItem.Callback, temp);
          } else {
            _unusedTempItems.Push(temp);
            temp.GameObject.SetActive(false);
          }
        });
        // The view is activated only after its content has been assigned.
        if (!temp.GameObject.activeSelf) {
          temp.GameObject.SetActive(true);
        }
      }

      /// <summary>
      /// Drops queued requests, moves every in-use view back to the idle stack, clears the content
      /// of all idle views and resets the counter.
      /// </summary>
      public void Reset() {
        _sortedItemsToCalcSize.Clear();
        foreach (var item in _usingTempItems) {
          _unusedTempItems.Push(item);
        }
        foreach (var item in _unusedTempItems) {
          item.Content = default(TVirtualItem);
        }
        _usingTempItems.Clear();
        _calculatingItems = 0;
      }

      /// <summary>
      /// One queued request: the content to measure and the callback that receives its size.
      /// </summary>
      private struct CalcSizeItem {
        public readonly TContentBase Item;
        public readonly Action<Vector2> Callback;

        public CalcSizeItem(TContentBase item, Action<Vector2> callback) {
          Item = item;
          Callback = callback;
        }
      }
    }
  }
}
