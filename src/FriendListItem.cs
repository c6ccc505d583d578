using UnityEngine;
using UnityEngine.UI;

public class FriendListItem : MonoBehaviour {

    #region Inspector
    public UITexture icon;
    public UIText friendName;
    public UIImage pickupOn;
    public UIButton button;
    #endregion

    #region Property
    public int index { get; set; }
    #endregion

    #region Static
    /// <summary>
    /// Reuses destObj when given, otherwise instantiates under parent. Returns null only when
    /// instantiation fails.
    /// </summary>
    static public FriendListItem Create(GameObject parent, SaveManager.User user, GameObject prefab, GameObject destObj, int index) {
        GameObject go;
        if (destObj != null)
            go = destObj;
        else
            go = UIRoot.Instance.Instantiate(parent, prefab);
        if (go == null)
            return null;
        // Pooled objects arrive deactivated.
        go.SetActive(true);
        FriendListItem record = go.GetComponent<FriendListItem>();
        record.index = index;
        record.Refresh(user);
        return record;
    }
    #endregion

    #region Public
    public void OnPush() {
    }
    #endregion

    #region Private
    void Refresh(SaveManager.User user) {
        // Embedded icon data takes priority over iconPath. If neither yields a texture, the icon
        // is left unchanged.
        if (user.profile.iconData != null && icon != null) {
            icon.SetTexture2D(user.profile.iconData);
        } else {
            var texture = ResourceManager.Instance.Load<Texture2D>(user.profile.iconPath);
            if (icon != null && texture != null)
                icon.texture = texture;
        }
        if (friendName != null)
            friendName.text = user.profile.name;
        if (pickupOn != null) {
            pickupOn.enabled = user.profile.pickup;
        }
    }
    #endregion
}
