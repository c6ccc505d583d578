/*
 * Builds one friend-list row from a saved user and shows its name; clicking the row gives that
 * user to MenuTop as the friend to show, sets friend info as the next menu, then disables input.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public partial class FriendListItem : MonoBehaviour
{
	[SerializeField]
	public UIText userName;

	public int index { get; private set; }

	private SaveManager.User data;
	/// <summary>
	/// Reuses go if one is given, reparenting and activating it; otherwise it loads the given
	/// prefab or the default path. It returns null if loading fails, and index defaults to -1.
	/// </summary>
	public static FriendListItem Create(GameObject parent,  SaveManager.User data, GameObject prefab = null, GameObject go = null, int index = -1)
	{
		var onlyData = false;
		if (go != null){
			go.transform.SetParent(parent.transform, false);
			go.SetActive(true);
			onlyData = true;
		}
		else if (prefab == null){
			go = UIRoot.Instance.Load(parent, "Menu/FriendList/FriendListItem");
		}else{
			go = UIRoot.Instance.Load(parent , prefab);
		}
		if (go == null) return null;
		var friendlistitem = go.GetComponent<FriendListItem>();

		friendlistitem.data = data;
		friendlistitem.index = index;
		// 本物のオブジェクトではプレファブに設定されているデータで表示する
		if ( onlyData ){
			friendlistitem.userName.text = data.name;	
		}

		return friendlistitem;
	}
	
	void Start()
	{
		userName.text = data.name;
	}
	//オンクリック
	public void OnClick(){
		MenuTop.Instance.next = MenuTop.Menu.FriendInfo;
		MenuTop.Instance.friend = data;
		UICanvasGroupStack.DisableAll();
	}
}
