/*
 * Drives an animated banner that shows the current phase and whose turn it is. Create loads the
 * prefab and records a requested starting phase. Start takes the Animator, treats StartPhase as
 * current and triggers the request only if it differs. ChangePhase fires one animator trigger per
 * phase, and SetTurn swaps the background sprites and shows one side's turn number. The close
 * button and SetClose toggle isClose: closing fires toClose, and reopening replays the remembered
 * phase with open true.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class DisplayPhase : MonoBehaviour
{
	private Phase startPhase;

	public enum Phase
	{
		StartPhase,
		MainPhase,
		AttackPhase,
		FinalPhase,
	}

	//背景
	public List<Sprite> bgSpriteList;
	public Image startBG;
	public Image mainBG;
	public Image attackBG;
	public Image finalBG;

	//閉じるボタン
	public Button closeButton;

	//今のステップ
	private Phase currentPhase;

	private Animator animator;

	private bool isClose;

	//ターンのスプライト
	public RenderImageNum myTurnNum;
	public RenderImageNum enemyTurnNum;

	//生成
	public static DisplayPhase Create(UIRoot.Layer layer, Phase request = Phase.StartPhase)
	{
		var parentObj = UIRoot.Instance.Load(layer, "Fight/UI/DisplayPhase");
		if (parentObj == null)
		{
			return null;
		}
		
		var script = parentObj.GetComponent<DisplayPhase>();
		if (script == null)
		{
			GameObject.Destroy(parentObj);
			return null;
		}
		script.startPhase = request;

		return script;
	}

	/// <summary>
	/// フェイズチェンジ
	/// </summary>
	public void ChangePhase(Phase phase, bool open = false)
	{
		
		// Passing open as true skips the same-phase check, so a reopen can fire the current
		// phase's trigger again.
		if (currentPhase == phase && open == false)
		{
			Dbg.Log("DisplayPhase Same Phase!");
			return;
		}

		// 閉じる中には変更できない.
		if(this.isClose)
		{
			// While closed, only the phase is recorded, and reopening fires its trigger later.
			this.currentPhase = phase;
			return;
		}

		this.currentPhase = phase;
		switch (phase)
		{
		case Phase.StartPhase:
			this.animator.SetTrigger("toStart");
			break;
		case Phase.MainPhase:
			this.animator.SetTrigger("toMain");
			break;
		case Phase.AttackPhase:
			this.animator.SetTrigger("toAttack");
			break;
		case Phase.FinalPhase:
			this.animator.SetTrigger("toFinal");
			break;
		default:
			break;
		}
	}
	/// <summary>
	/// ターンセット
	/// </summary>
	public void SetTurn(int turn, bool isEnemy)
	{
		ChangeBG(isEnemy);

		if (isEnemy == false)
		{
			this.enemyTurnNum.gameObject.SetActive(false);
			this.myTurnNum.gameObject.SetActive(true);
			this.myTurnNum.Render(turn);
		}
		else
		{
			this.myTurnNum.gameObject.SetActive(false);
			this.enemyTurnNum.gameObject.SetActive(true);
			this.enemyTurnNum.Render(turn);
		}
		return;
	}

	public void Delete()
	{
		Object.Destroy(gameObject);
	}

	void Start()
	{
		this.animator = GetComponent<Animator>();
		this.currentPhase = Phase.StartPhase;
		// currentPhase is already StartPhase here, so a StartPhase request would be rejected as
		// the same phase and only other phases are triggered.
		if (this.startPhase != Phase.StartPhase)
		{
			ChangePhase(startPhase);
		}
		closeButton.onClick.AddListener(Close);
		isClose = false;
	}

	void Update()
	{


	}

	/// <summary>
	/// 表示可能かどうか
	/// </summary>
	public void SetVisible(bool flag)
	{
		// Only the first child is toggled, so this object and its Animator stay active.
		var panel = this.gameObject.transform.GetChild(0);
		if (panel == null)
		{
			return;
		}
		panel.gameObject.SetActive(flag);
	}

	public void SetClose(bool close)
	{
		if (close)
		{
			if (this.isClose == false)
			{
				this.isClose = true;
				animator.SetTrigger("toClose");
			}
		}
		else
		{
			// 閉じるフラグを解除して開く処理.
			if(isClose)
			{
				this.isClose = false;
				this.ChangePhase(this.currentPhase, true);
			}
		}
	}

	private void ChangeBG(bool isEnemy)
	{

		if (isEnemy == false)
		{
			// bgSpriteList needs at least two entries: index 0 for own turn and index 1 for enemy
			// turn.
			startBG.sprite = bgSpriteList[0];
			mainBG.sprite = bgSpriteList[0];
			attackBG.sprite = bgSpriteList[0];
			finalBG.sprite = bgSpriteList[0];
		}
		else
		{
			startBG.sprite = bgSpriteList[1];
			mainBG.sprite = bgSpriteList[1];
			attackBG.sprite = bgSpriteList[1];
			finalBG.sprite = bgSpriteList[1];
		}

	}

	//隠すまでに一連の処理
	private void Close()
	{
		// 閉じている最中の場合は開くトランジションに変更する処理.
		if (isClose)
		{
			isClose = false;
			this.ChangePhase(this.currentPhase, true);
		}
		// 開いている最中の場合は閉じる処理.
		else
		{
			isClose = true;
			animator.SetTrigger("toClose");
		}
	}
}
