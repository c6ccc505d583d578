/*
 * Menu page listing reward cards that unlock according to the number of friends in the save data.
 * Start loads three asset bundles and starts a state machine. Its init state creates one
 * RewardCardItem per reward, shows the debug controls in debug builds, refreshes the friend counts
 * and then moves to an idle ready state. UpdateFriends pushes the friend count and the received
 * IDs into each item and into the header text; the debug buttons change the save data and call it
 * again. OnDestroy closes any open dialog and unloads the same bundles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MenuChild;


// リワードカードページ
public class RewardCard : MenuChildBase<RewardCard>, IMenuChild
{
	public GameObject content;

	public GameObject debug;

    public UIText friendNum;

	YesNoDialog ynDialog;

	List<string> bundles = new List<string>
	{
		"Reward",
		"Effect",
		"TextIcon"
	};

	public void OnClickCampain()
	{
		// ynDialog is cleared inside the callback, so OnDestroy only closes a dialog that is still
		// open.
		ynDialog = YesNoDialog.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage("MSG8600"), (bool yes) =>
		{
			ynDialog = null;

			if (yes)
			{
				Application.OpenURL(BF.Data.Instance.campainURL);
			}
		});
	}

	public void OnBack()
	{
		// Going back only sets the next menu on MenuTop and disables all canvas groups; the page
		// itself is not closed here.
		MenuTop.Instance.next = MenuTop.Menu.PlayerInfo;
		UICanvasGroupStack.DisableAll();
	}

	public static RewardCard Open(GameObject parent)
	{
		GameObject go = UIRoot.Instance.Load(parent, "Menu/RewardCard/RewardCard");
		if (go == null)
		{
			return null;
		}

		return go.GetComponent<RewardCard>();
	}

	void Start()
	{
		foreach (var item in bundles)
		{
			AssetBundleManager.Instance.Load(item);
		}

		SetupStateMachine(this);
		RequestState<StateInit>();
	}

	private void OnDestroy()
	{
		if (ynDialog != null)
		{
			ynDialog.Close();
			ynDialog = null;
		}

		foreach (var item in bundles)
		{
			AssetBundleManager.Instance.Unload(item);
		}

		base.OnDestroy();
	}

	public void DebugReset()
	{
		SaveManager.Instance.Reset();
		SaveManager.Instance.Save();
		UpdateFriends();
	}

	public void DebugAddFriend()
	{
		string uuid = System.Guid.NewGuid().ToString();
		SaveManager.Instance.AddFightResult(uuid, "デバッグフレンド", "デバッグフレンド", Fight.Result.Win);
		SaveManager.Instance.Save();
		UpdateFriends();
	}

	#region --- ステート関数 ---
	class StateInit : StateMachine<RewardCard>.State
	{
		public override void Init()
		{
			BF.Data.RewardCard[] rewards = BF.Data.Instance.rewards;

            // In a debug build without reward data, five generated cards are used, with ids 0 to 4
            // and needNum (i+1) squared: 1, 4, 9, 16, 25.
            if(Dbg.isDebugBuild && rewards == null)
            {
                rewards = new BF.Data.RewardCard[] {
                    new BF.Data.RewardCard (),
                    new BF.Data.RewardCard (),
                    new BF.Data.RewardCard (),
                    new BF.Data.RewardCard (),
                    new BF.Data.RewardCard ()
                };
                for (var i = 0; i < rewards.Length; i++)
                {
                    rewards[i].displayName = "報酬その" + (i + 1);
                    rewards[i].description = "説明その" + (i + 1);
                    rewards[i].id = i;
                    rewards[i].needNum = (i + 1) * (i + 1);
                }
            }

            if (rewards != null)
            {
                foreach (var item in rewards)
                {
                    RewardCardItem.Create(self, self.content, item);
                }
            }
			if (Dbg.isDebugBuild)
			{
				self.debug.gameObject.SetActive(true);
			}

            self.UpdateFriends();

			self.RequestState<StateReady>();
		}
	}
	class StateReady : StateMachine<RewardCard>.State
	{

	}

    /// <summary>
    /// フレンド数変更
    /// </summary>
    void UpdateFriends()
    {
        var save = SaveManager.Instance.GetSaveData();

        // A missing save gives a null received list and zero friends, so each item is judged by
        // its friend count alone.
        var receivedList = (save == null) ? null : save.GetReceivedRewardIDs();

        var friends = (save == null || save.friends == null) ? 0 : save.friends.Length;
        // includeInactive is true so that hidden items are refreshed as well.
        var list = gameObject.GetComponentsInChildren<RewardCardItem>(true);
        if (list != null)
        {
            foreach (var item in list)
            {
                item.friendNum = friends;
                item.receivedList = receivedList;
                item.Setup();
            }
        }

        if (friendNum != null)
        {
            friendNum.text = MessageManager.Instance.GetMessage("MSG8907", friends.ToString());
        }
    }
	#endregion
}
