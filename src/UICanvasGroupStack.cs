/*
 * Keeps a static, ordered stack of panels for each UIRoot layer and decides which panels may
 * accept input. Awake makes sure the panel has a CanvasGroup, collects the interactable child
 * groups this panel owns, and disables every panel already stacked. Start finds the panel's layer,
 * inserts it into that layer's stack in hierarchy order, and recomputes interactivity with
 * UpdateTree. OnDestroy removes the panel and recomputes again. SetEnable and the static updates
 * reset the InputManager afterward.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UICanvasGroupStack : MonoBehaviour {
	class Stack {
		public List<UICanvasGroupStack> list = new List<UICanvasGroupStack>(); 
	}

	CanvasGroup mCanvasGroup = null;
	List<CanvasGroup> canvasGroups = new List<CanvasGroup>();

	UIRoot.Layer layer;
	bool startFlag = false;
	/// <summary>
	/// Static and shared by all instances; every layer's entry exists from the start, so DisableAll
	/// and UpdateTree also work before any panel has woken.
	/// </summary>
	static Stack[] sStacks = Array.ConvertAll(new Stack[Enum.GetValues(typeof(UIRoot.Layer)).Length], s => new Stack());
	public bool alwaysDisable { get; set; }

	/// <summary>
	/// Walks up from the parent. The first ancestor that is a layer root gives that layer, and the
	/// first ancestor holding a UICanvasGroupStack gives that panel's layer. If neither is found,
	/// it logs an error and falls back to Normal.
	/// </summary>
	UIRoot.Layer GetLayer() {
		Transform t = gameObject.transform;
		while (t != null)
		{
			t = t.parent;
			if (t == null)
			{
				break;
			}

			foreach (UIRoot.Layer l in Enum.GetValues(typeof(UIRoot.Layer))) {
				if (t.gameObject == UIRoot.Instance.GetLayerRoot(l)) {
					return l;
				}
			}
			var c = t.gameObject.GetComponent<UICanvasGroupStack>();
			if (c != null) {
				return c.layer;
			}
		}
		Dbg.Error("GetLayer error");
		return UIRoot.Layer.Normal;
	}

	bool HasRoot(Transform root) {
		Transform t = gameObject.transform;
		while (t != null) {
			if (t == root) {
				return true;
			}
			t = t.parent;
		}
		return false;
	}
	
	//最後に追加されたルートの位置調べ
	int FindLastInstanceIndexOfRoot(Transform root) {
		List<UICanvasGroupStack> stack = sStacks[(int)layer].list;
		for (int i = stack.Count - 1; i >= 0; i--) {
			if (stack[i].HasRoot(root)) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Inserts this panel just above the last stacked panel found under an earlier sibling of
	/// itself or of an ancestor, so stack order follows hierarchy order. Reaching a layer root
	/// inserts it at the bottom, and reaching a stacked ancestor panel inserts it just above that
	/// panel. An unstacked ancestor panel logs an error and nothing is inserted.
	/// </summary>
	void InsertToStack() {
		List<UICanvasGroupStack> stack = sStacks[(int)layer].list;
		Transform t = gameObject.GetComponent<RectTransform>();
		while (t != null) {
			Transform parent = t.parent;
			if (parent == null) {
				break;
			}
			int index = t.GetSiblingIndex();
			for (int i = index - 1; i >= 0; i--) {
				Transform sibling = parent.GetChild(i);
				// 先にroot検索
				int stackIndex = FindLastInstanceIndexOfRoot(sibling);
				if (stackIndex >= 0) {
					stack.Insert(stackIndex + 1, this);
					return;
				}
			}
			//Offset以下UICanvasGroupがなく、stack[0]として追加する場合
			foreach (UIRoot.Layer l in Enum.GetValues(typeof(UIRoot.Layer))) {
				if (parent.gameObject == UIRoot.Instance.GetLayerRoot(l)) {
					stack.Insert(0, this);
					return;
				}
			}
			// まだUICanvasGroupだったらその上を探す
			var cg = parent.gameObject.GetComponent<UICanvasGroupStack>();
			if (cg != null) {
				int stackIndex = stack.FindIndex(l => l == cg);
				if (stackIndex < 0) {
					//ツリーの上に無い
					break;
				}
				stack.Insert(stackIndex + 1, this);
				return;
			}
			t = parent;
		}
		Dbg.Error("InsertToStack error");
	}

	void Awake () {
		for (int i = 0; i < sStacks.Length; i++) {
			if (sStacks[i] == null) {
				sStacks[i] = new Stack();
			}
		}

		mCanvasGroup = gameObject.GetComponent<CanvasGroup>();
		if (mCanvasGroup == null) {
			mCanvasGroup = gameObject.AddComponent<CanvasGroup>();
			// A group added here ignores parent groups, so this panel's interactivity does not
			// follow enclosing panels.
			mCanvasGroup.ignoreParentGroups = true;
		}

		// 子collectionを listに取り込み
		CanvasGroup[] cgs = gameObject.GetComponentsInChildren<CanvasGroup>();
		foreach (var cg in cgs) {
			if (cg == mCanvasGroup) {
				continue;
			}
			// Groups that are not interactable at Awake are skipped and are never re-enabled by
			// this panel; groups owned by nested panels are left to those panels.
			if (!cg.interactable) {
				continue;
			}
			var owner = cg.gameObject.GetComponentInParent<UICanvasGroupStack>();
			if (owner != this) {
				continue;
			}
			canvasGroups.Add(cg);
		}

		// This panel is not stacked yet, so only earlier panels are disabled until Start runs
		// UpdateTree.
		DisableAll();
	}

	void Start () {
		startFlag = true;
		layer = GetLayer();
		InsertToStack();
		UpdateTree();
	}

	void OnDestroy() {
		// Panels destroyed before Start were never stacked, so removal is skipped.
		if (!startFlag) {
			return;
		}
		if (!sStacks[(int)layer].list.Remove(this)) {
			Dbg.Error("UICanvasGroup remove error");
		}	
		UpdateTree();
	}
	
	public void SetEnable(bool flag) {
		SetEnableCore(flag);
		InputManager.Instance.Reset();
	}
	
	public bool isEnabled {
		get { return mCanvasGroup.interactable; }
	}
	
	void SetEnableCore(bool flag) {
		// alwaysDisable overrides any request to enable; child groups copy the result.
		mCanvasGroup.interactable = flag && !alwaysDisable;
		foreach (CanvasGroup cg in canvasGroups) {
			cg.interactable = mCanvasGroup.interactable;
		}
	}

	public static void DisableAll() {
		foreach (var stack in sStacks) {
			foreach (var l in stack.list) {
				l.SetEnableCore(false);
			}
		}
		InputManager.Instance.Reset();
	}

	/// <summary>
	/// Reports the first non-empty layer in the order Important, NavigationChild, Navigation, and
	/// falls back to Normal even when its stack is empty.
	/// </summary>
	public static UIRoot.Layer GetCurrentInteractiveLayer() {
		var importants = sStacks[(int)UIRoot.Layer.Important].list;
		if (importants.Count > 0) {
			return UIRoot.Layer.Important;
		}
		var navChildren = sStacks[(int)UIRoot.Layer.NavigationChild].list;
		if (navChildren.Count > 0) {
			return UIRoot.Layer.NavigationChild;
		}
		var navigations = sStacks[(int)UIRoot.Layer.Navigation].list;
		if (navigations.Count > 0) {
			return UIRoot.Layer.Navigation;
		}
		return UIRoot.Layer.Normal;
	}

	/// <summary>
	/// Only the last, most recently inserted entry of each list can be enabled. Important panels
	/// block all other layers, and NavigationChild blocks Navigation and Normal. Navigation does
	/// not block Normal, so with one Navigation panel and one Normal panel, both are interactable.
	/// </summary>
	public static void UpdateTree() {
		var importants = sStacks[(int)UIRoot.Layer.Important].list;
		for (int i = 0; i < importants.Count; i++) {
			importants[i].SetEnableCore(i == importants.Count - 1);
		}
		var navChildrens = sStacks[(int)UIRoot.Layer.NavigationChild].list;
		for (int i = 0; i < navChildrens.Count; i++) {
			navChildrens[i].SetEnableCore(i == navChildrens.Count - 1 && importants.Count <= 0);
		}
		var navigations = sStacks[(int)UIRoot.Layer.Navigation].list;
		for (int i = 0; i < navigations.Count; i++) {
			navigations[i].SetEnableCore(i == navigations.Count - 1 && importants.Count <= 0 && navChildrens.Count <= 0);
		}
		var normals = sStacks[(int)UIRoot.Layer.Normal].list;
		for (int i = 0; i < normals.Count; i++) {
			normals[i].SetEnableCore(i == normals.Count - 1 && importants.Count <= 0 && navChildrens.Count <= 0);
		}
		InputManager.Instance.Reset();
	}
}
