/*
 * Shows a friend's name and win/loss record. Open loads the prefab and stores the friend. Start
 * then runs the state machine, whose ready state fills both texts. The back button makes the
 * friend list MenuTop's next menu.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class FriendUserInfo : MenuChild.MenuChildBase<FriendUserInfo>, MenuChild.IMenuChild
{
    public UIText playerName;

    public UIText fightResult;

    private SaveManager.User friend;

    class StateReady : StateMachine<FriendUserInfo>.State
    {
        public override void Init()
        {
            // friend is read here, so Open must have set it before Start runs.
            self.playerName.text = self.friend.name;

            var win = self.friend.winCount;
            var lose = self.friend.loseCount;

            // The win and loss counts are passed as strings to fill the message template.
            self.fightResult.text = MessageManager.Instance.GetMessage("MSG8905" , new[] { win.ToString(), lose.ToString() } );
        }
    }
    public static FriendUserInfo Open(GameObject parent, SaveManager.User friend)
    {
        var go = UIRoot.Instance.Load(parent, "Menu/FriendInfo");
        var friendInfo = go.GetComponent<FriendUserInfo>();

        friendInfo.friend = friend;
        return friendInfo;
    }

    void Start()
    {
        SetupStateMachine(this);
        RequestState<StateReady>();
    }


    public void OnClickBack()
    {
        MenuTop.Instance.next = MenuTop.Menu.FriendList;

        UICanvasGroupStack.DisableAll();
    }

}
