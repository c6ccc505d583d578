using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The running tutorial. Outside a tutorial battle there is none: Instance is null. Its flow graph
/// hooks the battle's buttons and timings: a hooked button's click is asked first and may be
/// refused, and a hooked timing is handed to the graph.
/// </summary>
public class Tutorial : MonoBehaviour
{
	public static Tutorial Instance { get; private set; }

	/// <summary>
	/// A click on a battle button, or a hook waiting for one.
	/// </summary>
	public class Button
	{
		public enum Type
		{
			Attack,
			BoardPosition,
			BuddyCall,
			BuddyEquip,
			Call,
			Cast,
			ChargeAndDraw,
			CloseConfirmCards,
			ConfirmCardsButton,
			ConfirmFingerOnRobotBuddyField,
			ConfirmFingerOnRobotCallPosition,
			EndAttack,
			EndSelectAttacker,
			EndSelectBuddyCallPosition,
			EndSelectBuddyField,
			EndSelectCallPosition,
			EndSelectDefender,
			EndSelectHand,
			Equip,
			Launch,
			OpenConfirmCards,
			SelectBuddyCallPosition,
			SelectCallPosition,
			SelectGaugeCancel,
			SelectGaugeDecide,
			SelectHand,
			SelectHandCancel,
			SelectHandDecide,
			StartSelectAttacker,
			StartSelectBuddyCallPosition,
			StartSelectCallPosition,
			StartSelectDefender,
			StartSelectHand,
			WaitSelectBuddyField,
			WaitSelectCallPosition,
		}

		public Type type;
		public int cardID;
		public BF.Stage.Position position;
		public ConfirmCardsButton.ButtonInfo.Type confirmBtn;
		/// <summary>
		/// A hook's answer to the click: false refuses it.
		/// </summary>
		public OnButtonClick onClick;
	}

	public delegate bool OnButtonClick(Button button);

	/// <summary>
	/// The points of the battle a tutorial can take over.
	/// </summary>
	public enum Timing
	{
		BeforeOpenTheFlag,
		BeforeStartTurn,
		StartChargeAndDraw,
		StartMainPhaseAction,
		StartAttackPhaseAttack,
		StartBattleAction,
		StartFinalPhaseAction,
		SelectEffectActionAndTargets,
		Win,
	}

	/// <summary>
	/// True when the graph takes the timing.
	/// </summary>
	public delegate bool OnTiming();

	/// <summary>
	/// True while the graph runs a step; the battle waits.
	/// </summary>
	public bool isBusy { get; set; }

	private List<Button> buttonHooks = new List<Button>();
	private Timing nextTiming;
	private OnTiming onTiming;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Hooks the next click of the button's type.
	/// </summary>
	public void AddButtonCallback(Button button)
	{
		buttonHooks.Add(button);
	}

	/// <summary>
	/// Tells of a click; false when the tutorial refuses it. A hook answers the first click of its
	/// type and is then removed; a click nothing hooks goes through.
	/// </summary>
	public bool NoticeButtonClick(Button button)
	{
		Button hook = buttonHooks.Find(b => b.type == button.type);
		if (hook == null)
		{
			return true;
		}
		buttonHooks.Remove(hook);
		return hook.onClick == null || hook.onClick(button);
	}

	/// <summary>
	/// Hooks the next time the battle reaches the timing.
	/// </summary>
	public void SetNextTiming(Timing timing, OnTiming onTiming)
	{
		nextTiming = timing;
		this.onTiming = onTiming;
	}

	/// <summary>
	/// Tells that the battle has reached the timing; true when the graph takes it over. The hook
	/// is used once.
	/// </summary>
	public bool NoticeTiming(Timing timing)
	{
		if (onTiming == null || nextTiming != timing)
		{
			return false;
		}
		OnTiming callback = onTiming;
		onTiming = null;
		return callback();
	}
}
