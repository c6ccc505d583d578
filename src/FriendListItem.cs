/*
 * Adds a push handler, OnPush, to the friend row component.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class FriendListItem : MonoBehaviour {

    #region Public
    public void OnPush() {
    }
    #endregion
}
