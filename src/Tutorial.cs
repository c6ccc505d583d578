using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The running tutorial. Outside a tutorial battle there is none: Instance is null. Its flow graph
/// hooks the battle's buttons and timings: a hooked button's click is asked first and may be
/// refused, and a hooked timing is handed to the graph. Instance sits over the battle's windows,
/// Instance2 over the navigation bar; each holds the tutorial's messages and arrows of its layer.
/// </summary>
public class Tutorial : MonoBehaviour, IPointerClickHandler
{
	public static Tutorial Instance { get; private set; }
	public static Tutorial Instance2 { get; private set; }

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
			EndAttack,
			EndSelectAttacker,
			EndSelectBuddyCallPosition,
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
		}

		public Type type;
		public int cardID;
		/// <summary>
		/// A hook that also takes the clicks of the other cards of its type.
		/// </summary>
		public bool hookOtherCardIDs;
		public List<BF.Stage.Position> attackers;
		public BF.Stage.Position defender;
		public BF.Fighter.ID fighterID;
		public BF.Stage.Position position;
		/// <summary>
		/// A hook that also takes the clicks on the other positions.
		/// </summary>
		public bool hookOtherPositions;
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
	/// Which clicks no hook takes are refused: None lets them through, All refuses every one.
	/// </summary>
	public enum ButtonLimitType
	{
		None,
		All,
	}

	/// <summary>
	/// True while the graph runs a step; the battle waits.
	/// </summary>
	public bool isBusy { get; set; }
	/// <summary>
	/// True while taps reach the battle; otherwise the guard takes them and tapped tells of one.
	/// </summary>
	public bool touchEnabled { get; private set; }
	/// <summary>
	/// True in the frame the guard was tapped.
	/// </summary>
	public bool tapped { get; private set; }
	public bool disableRenderArrows { get; set; }
	public ButtonLimitType buttonLimitType { get; set; }

	/// <summary>
	/// The full-screen picture that takes the taps while touch is off.
	/// </summary>
	public Image touchGuard;

	private List<Button> buttonHooks = new List<Button>();
	private Timing nextTiming;
	private OnTiming onTiming;
	private OnButtonClick onDisabledButtonClick;

	/// <summary>
	/// Opens the tutorial's two layers for a tutorial battle.
	/// </summary>
	public static void Open()
	{
		Instance = Load(UIRoot.Layer.Normal);
		Instance2 = Load(UIRoot.Layer.NavigationChild);
	}

	static Tutorial Load(UIRoot.Layer layer)
	{
		GameObject go = UIRoot.Instance.Load(layer, "Tutorial/Tutorial");
		return go == null ? null : go.GetComponent<Tutorial>();
	}

	/// <summary>
	/// Ends the tutorial with its battle.
	/// </summary>
	public static void Close()
	{
		foreach (Tutorial tutorial in new Tutorial[] { Instance, Instance2 })
		{
			if (tutorial != null)
			{
				Destroy(tutorial.gameObject);
			}
		}
		Instance = null;
		Instance2 = null;
	}

	void Awake()
	{
		EnableTouch(true);
	}

	void LateUpdate()
	{
		tapped = false;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
		if (Instance2 == this)
		{
			Instance2 = null;
		}
	}

	/// <summary>
	/// Lets taps reach the battle, or puts the guard over it.
	/// </summary>
	public void EnableTouch(bool enable)
	{
		touchEnabled = enable;
		tapped = false;
		if (touchGuard != null)
		{
			touchGuard.gameObject.SetActive(!enable);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (!touchEnabled)
		{
			tapped = true;
		}
	}

	/// <summary>
	/// Hooks the clicks of the button's type on its card and position (or any, with hookOther*).
	/// </summary>
	public void AddButtonCallback(Button button)
	{
		buttonHooks.Add(button);
	}

	/// <summary>
	/// While buttonLimitType limits them, clicks no hook takes are refused with this callback's
	/// answer.
	/// </summary>
	public void SetDisabledButtonCallback(OnButtonClick callback)
	{
		onDisabledButtonClick = callback;
	}

	/// <summary>
	/// Tells of a click; false when the tutorial refuses it. The first hook that takes the click
	/// answers it, and is removed when the click is on its own card and position; a click no hook
	/// takes goes through unless the button limit refuses it.
	/// </summary>
	public bool NoticeButtonClick(Button button)
	{
		Button hook = buttonHooks.Find(b => b.type == button.type && b.confirmBtn == button.confirmBtn
			&& (b.hookOtherCardIDs || b.cardID == button.cardID)
			&& (b.hookOtherPositions || b.position == button.position));
		if (hook == null)
		{
			if (buttonLimitType == ButtonLimitType.None || onDisabledButtonClick == null)
			{
				return true;
			}
			return onDisabledButtonClick(button);
		}
		if (hook.cardID == button.cardID && hook.position == button.position)
		{
			buttonHooks.Remove(hook);
		}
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

	/// <summary>
	/// The active object of that name under root, or null; the graph names the objects its arrows
	/// and highlights point at.
	/// </summary>
	public GameObject FindTutorialGameObject(GameObject root, string name)
	{
		if (root == null || string.IsNullOrEmpty(name))
		{
			return null;
		}
		foreach (Transform t in root.GetComponentsInChildren<Transform>())
		{
			if (t.name == name)
			{
				return t.gameObject;
			}
		}
		return null;
	}
}
