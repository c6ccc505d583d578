/*
 * One row of the reward card list, showing a reward's name, the friend progress and a stamp once
 * the reward is received. Setup picks one of three states from the received IDs and the friend
 * count set by the owning page; Start calls it, and the page calls it again after changes.
 * Clicking opens a RewardWindow. Locked and already received cards show the window with an OK
 * dialog. An unlocked card goes through two confirmation dialogs before the receipt is saved and
 * the stamp effect plays. Any dialog or window still open is closed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// リワードカードのフレンド要求リスト

public class RewardCardItem : MonoBehaviour
{
    public float delayStamp;

    public UIText rewardName;

    public UIText starNum;

    public GameObject received;

    public GameObject receiveOK;

    enum State
    {
        NG, // まだ届いてないよ
        OK, // 受け取れるよ
        Done, // 受け取り済みだよ
    }
    State state;

    OKDialog okDialog;

    RewardWindow rewardWindow;

    RewardCardDialog confirmDialog;

    YesNoDialog yesNoDialog;

	public void OnClick()
    {
        switch (state)
        {
            case State.NG:
                {
                    // The window opens on the Navigation layer and the message dialog on the child
                    // layer above it; dismissing the dialog also closes the window.
                    rewardWindow = RewardWindow.Open(UIRoot.Instance.GetLayerRoot(UIRoot.Layer.Navigation), data, null);
                    okDialog = OKDialog.Open(UIRoot.Layer.NavigationChild, MessageManager.Instance.GetMessage("MSG8911"), () =>
                    {
                        rewardWindow.Close(null);
                        rewardWindow = null;
                        okDialog = null;
                    });
                }
                break;
            case State.Done:
                {
                    rewardWindow = RewardWindow.Open(UIRoot.Instance.GetLayerRoot(UIRoot.Layer.Navigation), data, null);
                    okDialog = OKDialog.Open(UIRoot.Layer.NavigationChild, MessageManager.Instance.GetMessage("MSG8912"), () =>
                    {
                        rewardWindow.Close(null);
                        rewardWindow = null;
                        okDialog = null;
                    });
                }
                break;
            case State.OK:
                {
                    // Any cancel along this chain closes the window and opens the same MSG8915
                    // dialog as a child of the owning page. A cancel is the window declined,
                    // either confirmation declined, or ReceiveReward failing.
                    rewardWindow = RewardWindow.Open(UIRoot.Instance.GetLayerRoot(UIRoot.Layer.Navigation), data, (bool okFlag) => 
                    {
                        if (!okFlag)
                        {
                            rewardWindow.Close(null);
                            rewardWindow = null;
                            
                            OKDialog.Open(menu.gameObject, MessageManager.Instance.GetMessage("MSG8915"));
                        }
                        else
                        {
                            // The first confirmation uses the default two-button message; the
                            // second one passes MSG8917 as its text.
                            confirmDialog = RewardCardDialog.Open(UIRoot.Instance.GetLayerRoot(UIRoot.Layer.NavigationChild), data, null, false, (bool yes) =>
                            {
                                confirmDialog = null;
                                if (!yes)
                                {
                                    rewardWindow.Close(null);
                                    rewardWindow = null;
                                    
                                    OKDialog.Open(menu.gameObject, MessageManager.Instance.GetMessage("MSG8915"));
                                }
                                else
                                {
                                    confirmDialog = RewardCardDialog.Open(UIRoot.Instance.GetLayerRoot(UIRoot.Layer.NavigationChild), data, MessageManager.Instance.GetMessage("MSG8917"), false, (bool ok) =>
                                    {
                                        confirmDialog = null;

                                        if (!ok)
                                        {
                                            rewardWindow.Close(null);
                                            rewardWindow = null;
                                            
                                            OKDialog.Open(menu.gameObject, MessageManager.Instance.GetMessage("MSG8915"));
                                        }
                                        else
                                        {
                                            // The save is written and the row switched to Done
                                            // only when ReceiveReward returns true. The receive
                                            // mark is hidden at once, while the received stamp
                                            // appears later.
                                            if (!SaveManager.Instance.ReceiveReward(data.id))
                                            {
                                                rewardWindow.Close(null);
                                                rewardWindow = null;
                                                
                                                OKDialog.Open(menu.gameObject, MessageManager.Instance.GetMessage("MSG8915"));
                                            }
                                            else
                                            {
                                                SaveManager.Instance.Save();
                                                state = State.Done;
                                                receiveOK.SetActive(false);
                                                rewardWindow.GetComponent<UICanvasGroupStack>().alwaysDisable = true;
                                                UICanvasGroupStack.DisableAll();

                                                // The button value is ignored, so any press closes
                                                // the window. After the close finishes, the stamp
                                                // particle effect plays at the received mark and the
                                                // stamp itself appears delayStamp seconds later.
                                                confirmDialog = RewardCardDialog.Open(UIRoot.Instance.GetLayerRoot(UIRoot.Layer.NavigationChild), data, null, true, (bool done) =>
                                                {
                                                    rewardWindow.Close(() =>
                                                    {
                                                        StartCoroutine(UpdateReceived());

                                                        OneshotPtcl.Create("Effect/Prefabs/Eff_reward_stamp.prefab", UIRoot.Instance.GetLayerRoot(UIRoot.Layer.Navigation), received.transform, () =>
                                                        {

                                                        }, true);
                                                    });
                                                    // rewardWindow is cleared as soon as Close is
                                                    // requested, so OnDestroy will not close it again.
                                                    rewardWindow = null;
                                                });
                                            }
                                        }
                                    });
                                }
                            });
                        }
                    });
                }
                break;
        }
	}

	IEnumerator UpdateReceived()
	{
		yield return new WaitForSeconds(delayStamp);
		received.SetActive(true);
	}

	/// <summary>
	/// friendNum and receivedList are read only by Setup.
	/// </summary>
	public int friendNum { get; set; }

    BF.Data.RewardCard data;

    RewardCard menu;

    public List<int> receivedList { get; set; }

    /// <summary>
    /// Create sets only menu and data. Setup reads friendNum and receivedList, so unless they are
    /// set first the row shows zero friends and nothing received.
    /// </summary>
    public static RewardCardItem Create(RewardCard menu, GameObject parent, BF.Data.RewardCard data)
    {
        GameObject go = UIRoot.Instance.Load(parent, "Menu/RewardCard/RewardCardItem");
        if (go == null)
        {
            return null;
        }

        RewardCardItem item = go.GetComponent<RewardCardItem>();
        item.menu = menu;
        item.data = data;
        return item;
    }

	private void Start()
	{
		Setup();
    }

    private void OnDestroy()
    {
        if (okDialog != null)
        {
            okDialog.Close();
            okDialog = null;
        }

        if (yesNoDialog != null)
        {
            yesNoDialog.Close();
            yesNoDialog = null;
        }

        if (rewardWindow != null)
        {
            rewardWindow.Close(null);
            rewardWindow = null;
        }

        if (confirmDialog != null)
        {
            confirmDialog.Close();
            confirmDialog = null;
        }
    }

    public void Setup()
    {
		rewardName.text = data.displayName;
		starNum.text = MessageManager.Instance.GetMessage("MSG8908", friendNum.ToString(), data.needNum.ToString());

		// Being received takes priority over the count, so a received card stays Done even if
		// friends drop below needNum. With needNum 4, 5 friends gives OK and 3 friends gives NG.
		if (receivedList != null && receivedList.Contains(data.id))
		{
			received.SetActive(true);
			receiveOK.SetActive(false);
			state = State.Done;
		}
		else if (friendNum >= data.needNum)
		{
			received.SetActive(false);
			receiveOK.SetActive(true);
			state = State.OK;
		}
		else
		{
			received.SetActive(false);
			receiveOK.SetActive(false);
			state = State.NG;
		}
    }

	void Update()
    {

    }
}
