/*
 * Menu panel that fills in the saved user name and friend count when it starts. Its buttons set
 * MenuTop's next menu (friend list, reward cards, or back to options) and then disable every
 * canvas group stack. Open loads the prefab under a parent.
 */
using UnityEngine;
using MenuChild;

// プレイヤー情報
public class PlayerInfo : MenuChildBase<PlayerInfo>, IMenuChild
{
	public UIText userName;

	public UIText friendNum;

	class StateReady : StateMachine<PlayerInfo>.State
	{
		public override void Init()
		{
			self.userName.text = SaveManager.Instance.userName;
			// The count is the length of the saved friends array, formatted into a message.
			self.friendNum.text = MessageManager.Instance.GetMessage("MSG8907", SaveManager.Instance.GetFriendsInfo().Length.ToString());
		}
	}

	public static PlayerInfo Open(GameObject parent)
	{
		var go = UIRoot.Instance.Load(parent, "Menu/PlayerInfo");
		return go.GetComponent<PlayerInfo>();
	}

	void Start()
	{
		SetupStateMachine(this);
		RequestState<StateReady>();
	}

	public void OnClickFriendList()
	{
		MenuTop.Instance.next = MenuTop.Menu.FriendList;
		UICanvasGroupStack.DisableAll();
	}

	public void OnClickRewardCard()
	{
		MenuTop.Instance.next = MenuTop.Menu.RewardCard;
		UICanvasGroupStack.DisableAll();
	}

	public void OnClickBack()
	{
		MenuTop.Instance.next = MenuTop.Menu.Option;
		UICanvasGroupStack.DisableAll();
	}
}
