/*
 * Shows one panel that compares two fighters' power numbers. The panel is loaded from a UI prefab
 * and held in the static instance, so Create refuses a second panel while one exists. Callers fill
 * each side through SetNumF1 and SetNumF2, and may store the two ID lists with SetData. Close
 * plays the animator's close transition and lets Update destroy the object afterwards, or destroys
 * it at once when there is no Animator. Both paths clear instance so Create can run again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BattleCompare : MonoBehaviour
{
	public static BattleCompare instance;

	public static bool IsInstance
	{
		get { return instance != null; }
	}

	private const string attackerFileName = "status_num_atk";	// 攻撃側
	private const string deffenderFileName = "status_num_def";	// 防御側

	public Image F1FighterImage;
	public Image F2FighterImage;

	public RenderImageNum F1Num;
	public RenderImageNum F2Num;
	public RenderImageNum F1StrikeNum;
	public RenderImageNum F2StrikeNum;

	private Animator animator;
	private bool isClose;

	public List<int> attackerIDs;
	public List<int> defecnderIDs;
	public bool attackerIsMe;

	/// <summary>
	/// 生成
	/// </summary>
	public static BattleCompare Create(UIRoot.Layer layer)
	{
		// A second Create while a panel is live returns null instead of replacing it, so the live
		// panel must be closed or deleted first.
		if (instance != null)
		{
			Dbg.Warning("BattleCompare : Already Create Instance!");
			return null;
		}

		var parentObj = UIRoot.Instance.Load(layer, "Fight/UI/BattleCompare");
		if (parentObj == null)
		{
			return null;
		}

		instance = parentObj.GetComponent<BattleCompare>();
		if (instance == null)
		{
			Object.Destroy(parentObj);
			return null;
		}

		return instance;

	}

	//戦闘力のセット、Nullなら自身を非表示にする処理など
	public void SetNumF1(int f1num = -1, bool isAttacker = false,int strikenum = -1)
	{
		// A value of -1 means no number: the side shows its fighter image and hides both number
		// displays.
		if (f1num != -1)
		{
			F1FighterImage.gameObject.SetActive(false);
			F1Num.gameObject.SetActive(true);

			// The digit sprites depend on the side: the attacking side uses status_num_atk and the
			// defending side uses status_num_def. The strike display is shown only for the
			// attacking side, and a strike of -1 leaves whatever it last rendered.
			var fileName = isAttacker ? attackerFileName : deffenderFileName;
			F1Num.SetFileName(fileName);
			F1Num.Render(f1num);

			F1StrikeNum.gameObject.SetActive(isAttacker);
			if (strikenum != -1)
			{
				F1StrikeNum.Render(strikenum);
			}
		}
		else
		{
			F1FighterImage.gameObject.SetActive(true);
			F1Num.gameObject.SetActive(false);
			F1StrikeNum.gameObject.SetActive(false);
		}
	}
	public void SetNumF2(int f2num = -1,bool isAttacker = false, int strikenum = -1)
	{
		if (f2num != -1)
		{
			F2FighterImage.gameObject.SetActive(false);
			F2Num.gameObject.SetActive(true);

			var fileName = isAttacker ? attackerFileName : deffenderFileName;
			F2Num.SetFileName(fileName);
			F2Num.Render(f2num);

			F2StrikeNum.gameObject.SetActive(isAttacker);
			if(strikenum != -1)
			{
				F2StrikeNum.Render(strikenum);
			}
		}
		else
		{
			F2FighterImage.gameObject.SetActive(true);
			F2Num.gameObject.SetActive(false);
			F2StrikeNum.gameObject.SetActive(false);
		}
	}

	public void Close()
	{
		if(animator != null)
		{
			animator.SetTrigger("isClose");
			isClose = true;
		}
		else
		{
			Delete();
		}

	}

	public void Delete()
	{
		instance = null;
		Object.Destroy(gameObject);
	}

	public void SetData(List<int> attackers,List<int> defenders,bool attackerIsMe)
	{
		attackerIDs.Clear();
		defecnderIDs.Clear();
		attackerIDs.AddRange(attackers);
		defecnderIDs.AddRange(defenders);
		this.attackerIsMe = attackerIsMe;
	}

	void Start()
	{
		animator = GetComponent<Animator>();
		isClose = false;
	}
	void Update()
	{
		if (isClose)
		{
			// The panel is destroyed only once layer 0's Close state has passed normalizedTime 1,
			// so the close animation plays to the end first.
			if (animator.GetCurrentAnimatorStateInfo(0).IsName("Close"))
			{
				if(animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f)
				{
					instance = null;
					Object.Destroy(gameObject);
				}
			}
		}
	}
}
