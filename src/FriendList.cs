/*
 * Shows the player's friends as a scrolling list that only keeps rows near the viewport. Open
 * loads the menu prefab, and Start enters StateReady. Its Init reads the friend array, sizes the
 * board and builds the first rows, and its Update calls UpdateItems again. UpdateItems compares
 * viewport and content in screen space, moves out-of-window rows into a pool, and fills any
 * missing indices, reusing pooled objects when it can.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FriendList : MenuChild.MenuChildBase<FriendList>, MenuChild.IMenuChild {

    #region Insepector
    public GameObject content;
    public UIText friendNum;
    #endregion

    #region Public
    public void OnBack() {
        MenuTop.Instance.next = MenuTop.Menu.PlayerInfo;
        UICanvasGroupStack.DisableAll();
    }
    #endregion

    #region Static
    /// <summary>
    /// Returns null when the prefab fails to load under parent.
    /// </summary>
    static public FriendList Open(GameObject parent) {
        GameObject go = UIRoot.Instance.Load(parent, "Menu/FriendList/FriendList");
        if (go == null)
            return null;
        FriendList friendList = go.GetComponent<FriendList>();
        return friendList;
    }
    #endregion

    #region MonoBehaiviour
    void Start() {
        SetupStateMachine(this);
        RequestState<StateReady>();
    }
    #endregion
    #region StateMachine
    /// <summary>
    /// Holds the row pool, the friend data and sizes measured once in Init.
    /// </summary>
    class StateReady : StateMachine<FriendList>.State {
        List<GameObject> empties = new List<GameObject>();
        GameObject prefab;
        Vector2 prefabSize;
        GameObject board;
        SaveManager.User[] friends;
        int friendNum;
        /// <summary>
        /// Ratio of screen width to the scaler's reference width; converts prefab units to screen
        /// pixels, e.g. 1080 / 720 = 1.5.
        /// </summary>
        float scale;

        public override void Init() {
            prefab = ResourceManager.Instance.Load<GameObject>("UI/Menu/FriendList/FriendListItem");
            friends = SaveManager.Instance.GetFriendsInfo();
            // With no friend array, nothing is laid out, the count label is left as is, and
            // UpdateItems returns early.
            if (friends == null)
                return;
            friendNum = friends.Length;
            UICanvasScaler canvasScaler = self.gameObject.GetComponentInParent<UICanvasScaler>();
            scale = Screen.width / canvasScaler.referenceResolution.x;
            prefabSize = prefab.GetComponent<RectTransform>().sizeDelta;
            board = self.content.transform.GetChild(0).gameObject;
            RectTransform record = board.GetComponent<RectTransform>();
            // Board height leaves room for three extra rows, e.g. 10 friends at height 100 gives
            // 1300.
            record.sizeDelta = new Vector2(prefabSize.x, prefabSize.y * (friendNum + 3));
            UpdateItems();
            if (self.friendNum != null) {
                self.friendNum.text = MessageManager.Instance.GetMessage("MSG8907", new string[] { friendNum.ToString() });
            }
        }
        public override void Update() {
            UpdateItems();
        }

        /// <summary>
        /// Takes the oldest pooled row, or null when the pool is empty.
        /// </summary>
        GameObject GetEmpty() {
            if (empties.Count <= 0)
                return null;
            GameObject go = empties[0];
            empties.Remove(go);
            return go;
        }
        /// <summary>
        /// The Contains check keeps a row from entering the pool twice.
        /// </summary>
        void Discard(GameObject go) {
            if (empties.Contains(go))
                return;
            go.SetActive(false);
            empties.Add(go);
        }
        void UpdateItems() {
            if (friends == null)
                return;
            ScrollRect scrollRect = self.gameObject.GetComponentInChildren<ScrollRect>();
            RectTransform scrollViewport = scrollRect.viewport.GetComponent<RectTransform>();
            Rect viewRect = CalcurateScreenSpaceRect(scrollViewport);
            RectTransform self_RectTransform = self.content.GetComponent<RectTransform>();
            Rect rect = CalcurateScreenSpaceRect(self_RectTransform);
            // Row height in screen pixels, e.g. 100 × 1.5 = 150.
            float itemHeight = (prefabSize.y * scale);
            // Whole rows the content top sits above the viewport top, minus one, e.g. 350 / 100 =
            // 3.5 → 3 - 1 = 2.
            int first = (int)((rect.yMax - viewRect.yMax) / itemHeight ) - 1;
            // Visible rows plus two, e.g. 500 / 100 = 5 → 7.
            int rowNum = (int)(viewRect.height / itemHeight) + 2;
            // Inactive pooled rows are not returned here, so only shown rows are checked.
            FriendListItem[] itemList = self.gameObject.GetComponentsInChildren<FriendListItem>();
            for (int i = 0; i < itemList.Length; ++i) {
                if (itemList[i].index < first || itemList[i].index > first + rowNum) {
                    Discard(itemList[i].gameObject);
                    // Nulling the entry stops the fill loop below from counting a discarded row as
                    // present.
                    itemList[i] = null;
                }
            }
            // Clamped because first can be -1 and first + rowNum can pass the last friend.
            for (int i = Mathf.Max(0, first); i < Mathf.Min(friendNum, first + rowNum); ++i) {
                bool find = false;
                foreach (var item in itemList) {
                    if (item != null && item.index == i) {
                        find = true;
                        break;
                    }
                }
                if (find)
                    continue;
                // GetEmpty passes a pooled object, or null if none is left.
                var go = FriendListItem.Create(board, friends[i], prefab, GetEmpty(), i);
                RectTransform item_RectTransform = go.GetComponent<RectTransform>();
                // Rows stack downward from the board's anchor, e.g. index 2 at height 100 sits at
                // y = -200.
                item_RectTransform.anchoredPosition = new Vector2(0, -go.index * prefabSize.y);
            }
        }
        static Rect CalcurateScreenSpaceRect(RectTransform rectTrans) {
            var canvas = rectTrans.GetComponentInParent<Canvas>();
            var camera = canvas.worldCamera;
            Vector3[] v = new Vector3[4];
            rectTrans.GetWorldCorners(v);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so these are
            // the top-left and bottom-right corners.
            Vector2 min = RectTransformUtility.WorldToScreenPoint(camera, v[1]);
            Vector2 max = RectTransformUtility.WorldToScreenPoint(camera, v[3]);
            var result = new Rect();
            result.x = min.x;
            result.width = max.x - result.x;
            // The result's y is the bottom edge and height is positive, so yMax is the top edge.
            result.y = max.y;
            result.height = min.y - result.y;
            return result;
        }
    }
    #endregion
}
