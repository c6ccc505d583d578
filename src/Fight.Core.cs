using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using BF;

/// <summary>
/// The battle screen's core: the start from the menu's SInitParam, the board input, the helpers the
/// states share, and the exit back to the menu.
/// </summary>
public partial class Fight : StateMachineBehaviour<Fight>, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public delegate void OnExit(Fight.Result result);

	SInitParam initParam;
	OnExit onExit;

	public Fighter.ID myFighterID { get; private set; }
	Mode mode;
	/// <summary>
	/// True while the other player of a network match is there; the COM takes over when they leave.
	/// </summary>
	bool isNetworkVs;
	/// <summary>
	/// The other player left mid-battle: the match is kept as EnemyDisconnected.
	/// </summary>
	bool enemyLeft;
	FightNavigation navigation;
	SelectHandCards handUI;
	InGameUI uiPrefab;
	DisplayPhase displayPhase;
	DisplayAct displayAct;
	Log currentLog;
	Result result;
	Data.Tutorial tutorial;
	FlowNodePlayer tutorialPlayer;
	bool enableDragStage;
	UnityEvent uiForceCloseEvent = new UnityEvent();
	Dictionary<Fighter.ID, AIManager> ais = new Dictionary<Fighter.ID, AIManager>();
	State currentState;
	bool clickBoard;
	/// <summary>
	/// The windows that were open before the battle; the others are the battle's.
	/// </summary>
	List<GameObject> menuWindows = new List<GameObject>();
	float dragX;

	/// <summary>
	/// Starts a battle under the stage root; onExit gets the result when the battle is left.
	/// </summary>
	public static Fight Create(SInitParam param, OnExit onExit)
	{
		var go = new GameObject("Fight");
		go.transform.SetParent(StageRoot.Instance.transform, false);
		var fight = go.AddComponent<Fight>();
		fight.initParam = param;
		fight.onExit = onExit;
		return fight;
	}

	void Start()
	{
		SetupStateMachine(this);
		foreach (GameObject root in UIRoot.Instance.layerRoot)
		{
			foreach (Transform window in root.transform)
			{
				menuWindows.Add(window.gameObject);
			}
		}
		mode = initParam.mode;
		myFighterID = mode == Mode.NETWORK_F2 ? Fighter.ID.F2 : Fighter.ID.F1;
		isNetworkVs = mode == Mode.NETWORK_F1 || mode == Mode.NETWORK_F2;
		tutorial = initParam.tutorial;
		navigation = FightNavigation.Open(this, UIRoot.Layer.Navigation);
		VoiceManager.Instance.AddCueSheet("Voice_" + initParam.deck1.dataName);
		VoiceManager.Instance.AddCueSheet("Voice_" + initParam.deck2.dataName);

		engine = new Engine();
		if (!engine.Setup(initParam.seed, DeckInfo.FromDeck(initParam.deck1), DeckInfo.FromDeck(initParam.deck2)))
		{
			Dbg.Error("Fight: the decks can't start a battle");
			result = Result.Draw;
			RequestState<StateExit>();
			return;
		}
		if (tutorial != null)
		{
			StartTutorial();
		}
		engine.StartFight();
		RequestState<StateWaitForLog>();
	}

	/// <summary>
	/// The states that wait for the other player's decision.
	/// </summary>
	static readonly Type[] networkStates =
	{
		typeof(StatePlayTimingNetwork), typeof(StateChargeAndDrawNetwork), typeof(StateSelectAttackNetwork),
		typeof(StateYesNoDialogNetwork), typeof(StateSelectMonsterMoveNetwork), typeof(StateSelectTargetCardsNetwork),
		typeof(StateSelectDropsByMonsterSizeOverNetwork), typeof(StateSelectCounterAttackNetwork),
	};

	/// <summary>
	/// The other player of a network match leaving mid-battle, or the connection dropping, hands
	/// their side to the COM at the match's comLevel once the decisions they sent are played; the
	/// decision waited for is asked again. A leave announced at the battle's end changes nothing.
	/// </summary>
	public override void OnUpdate()
	{
		if (!isNetworkVs || IsInState<StateExit>())
		{
			return;
		}
		PhotonManager photon = PhotonManager.Instance;
		if (photon.state != PhotonManager.State.DISCONNECTED && photon.GetRoomPlayerList().Count >= 2)
		{
			return;
		}
		if (photon.messages.Exists(m => m.type == PhotonManager.Message.Type.Disconnect || m.type == PhotonManager.Message.Type.Sequence))
		{
			return;
		}
		Dbg.Log("Fight: the other player left; the COM takes their side");
		isNetworkVs = false;
		enemyLeft = true;
		if (currentState != null && Array.IndexOf(networkStates, currentState.GetType()) >= 0)
		{
			if (displayAct != null)
			{
				displayAct.FinishRequest();
				displayAct = null;
			}
			RequestState<StateWaitForLog>().Execute(currentLog);
		}
	}

	//--------------------------------------------------------------------------------------------
	// 入力

	/// <summary>
	/// A click on the board goes to the current state as a position; a position the state does not
	/// take opens the window of its top card.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		GameObject target = eventData.pointerCurrentRaycast.gameObject;
		StagePositionSelecter selecter = target == null ? null : target.GetComponentInParent<StagePositionSelecter>();
		if (!clickBoard || currentState == null || selecter == null || stage == null)
		{
			Dbg.Log("Fight: the click on " + (target == null ? "nothing" : target.name) + " is not taken now");
			return;
		}
		List<Card> cards = GetPositionCards(selecter.fighterID, selecter.position);
		if (currentState.OnClickPosition(selecter.fighterID, selecter.position, cards))
		{
			return;
		}
		if (cards.Count > 0)
		{
			currentState.CreateConfirmCardsWindow(cards[0]);
		}
	}

	/// <summary>
	/// The engine's cards shown at a board position; an item comes before the flag it is on.
	/// </summary>
	List<Card> GetPositionCards(Fighter.ID fighterID, BF.Stage.Position position)
	{
		var cards = new List<Card>();
		List<int> ids = stage.GetFighterField(fighterID).GetCards(position);
		if (ids != null)
		{
			foreach (int id in ids)
			{
				cards.Add(engine.GetCard(id));
			}
		}
		cards.Sort((a, b) => (b.state.position == BF.Stage.Position.Item).CompareTo(a.state.position == BF.Stage.Position.Item));
		return cards;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		dragX = eventData.position.x;
	}

	/// <summary>
	/// While a state allows it, a drag slides the camera sideways over the board.
	/// </summary>
	public void OnDrag(PointerEventData eventData)
	{
		if (!enableDragStage || Camera.main == null)
		{
			return;
		}
		Vector3 position = Camera.main.transform.localPosition;
		position.x = Mathf.Clamp(position.x - (eventData.position.x - dragX) * Stage.CENTI(0.1f), -Stage.CardWidth * 2, Stage.CardWidth * 2);
		Camera.main.transform.localPosition = position;
		dragX = eventData.position.x;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
	}

	//--------------------------------------------------------------------------------------------
	// ステートが使う処理

	List<int> CreateUniqueIDs(List<Log.CardLog> cards)
	{
		return cards.ConvertAll(c => c.uniqueID);
	}

	List<Card> CreateCards(List<Log.CardLog> cards)
	{
		return cards.ConvertAll(c => c.card);
	}

	/// <summary>
	/// The computer opponent for a fighter, made on first use with the COM's flow graph.
	/// </summary>
	AIManager GetAI(Fighter.ID fighterID)
	{
		AIManager ai;
		if (!ais.TryGetValue(fighterID, out ai))
		{
			ai = gameObject.AddComponent<AIManager>();
			ai.Setup(engine, engine.GetFighter(fighterID));
			Data.Deck deck = fighterID == Fighter.ID.F1 ? initParam.deck1 : initParam.deck2;
			AssetBundleManager.Instance.Load("AI");
			ai.Load(this, initParam.com != null ? initParam.com.dataName : deck.dataName, initParam.comLevel);
			AssetBundleManager.Instance.Unload("AI");
			ais[fighterID] = ai;
		}
		return ai;
	}

	/// <summary>
	/// A line from the fighter's character, whose cue sheet is named after its deck.
	/// </summary>
	public void PlayFighterVoice(Fighter.ID fighterID, string label)
	{
		Data.Deck deck = fighterID == Fighter.ID.F1 ? initParam.deck1 : initParam.deck2;
		PlayFighterVoice("Voice_" + deck.dataName, label);
	}

	/// <summary>
	/// The engine in its error state cannot go on, so the battle is left.
	/// </summary>
	void CheckError()
	{
		if (uiPrefab != null)
		{
			uiPrefab.CheckError();
		}
		if (engine.isError)
		{
			Dbg.Error("Fight: the engine stopped in its error state");
			result = Result.Draw;
			RequestState<StateExit>();
		}
	}

	/// <summary>
	/// Whether the tutorial takes this timing; outside a tutorial nothing does. A timing it takes
	/// waits for the tutorial, then executes the current log again, or else lets the state the
	/// caller is in go on.
	/// </summary>
	bool TutorialTiming(Tutorial.Timing timing, bool again = false)
	{
		if (Tutorial.Instance == null || !Tutorial.Instance.NoticeTiming(timing))
		{
			return false;
		}
		State resume = again ? null : currentState;
		RequestState<StateWaitForTutorial>().Start(currentLog, resume);
		return true;
	}

	/// <summary>
	/// Shows cards in a list window, or one card's window when openFirstCard; viewer decides whose
	/// hand the window shows.
	/// </summary>
	void OpenConfirmCards(List<Card> cards, bool isDrop, bool openFirstCard, Fighter.ID viewer = Fighter.ID.F1, bool isEnemy = false, bool closeList = true, ConfirmCardList.CloseButtonType closeButton = ConfirmCardList.CloseButtonType.Close)
	{
		if (openFirstCard && cards.Count > 0)
		{
			if (currentState != null)
			{
				ConfirmCards window = currentState.CreateConfirmCardsWindow(cards[0]);
				if (window != null)
				{
					window.SetUser(engine.GetFighter(viewer));
				}
			}
			return;
		}
		ConfirmCardList list = ConfirmCardList.Create(UIRoot.Layer.Normal, cards, (Card card, int index) =>
		{
			if (card != null && currentState != null)
			{
				currentState.CreateConfirmCardsWindow(card, index);
			}
		}, isDrop, isEnemy);
		if (list != null)
		{
			list.ChangeCloseButton(closeButton);
			uiForceCloseEvent.AddListener(() =>
			{
				if (list != null && closeList)
				{
					list.ForceClose();
				}
			});
		}
	}

	/// <summary>
	/// Takes the first Sequence message from the other player, or null when none came.
	/// </summary>
	string PopSequenceMessage()
	{
		List<PhotonManager.Message> messages = PhotonManager.Instance.messages;
		PhotonManager.Message message = messages.Find(m => m.type == PhotonManager.Message.Type.Sequence);
		if (message == null)
		{
			return null;
		}
		messages.Remove(message);
		return message.message;
	}

	/// <summary>
	/// At the battle's end: tells the other player that the leave that follows is meant.
	/// </summary>
	void NotifyMyDisconnectToAnother()
	{
		if (isNetworkVs)
		{
			isNetworkVs = false;
			PhotonManager.Instance.SendRoomMessage(PhotonManager.Message.Type.Disconnect, "");
		}
	}

	/// <summary>
	/// The in-battle menu's way out: the battle ends as lost by leaving; in a network match the
	/// COM takes this side on the other player's screen.
	/// </summary>
	public void RequestExit()
	{
		if (IsInState<StateExit>())
		{
			return;
		}
		result = Result.Disconnected;
		RequestState<StateExit>();
	}

	/// <summary>
	/// Soul guard with the chosen soul, or none.
	/// </summary>
	void SelectSoulGuard(Card soul)
	{
		engine.SelectSoulGuard(soul);
		RequestState<StateWaitForLog>();
	}

	/// <summary>
	/// The player's answer to the end of the final phase, sent first in a network match.
	/// </summary>
	void DoEndFinalPhase(bool flag)
	{
		if (isNetworkVs)
		{
			StateYesNoDialogNetwork.Message msg = new StateYesNoDialogNetwork.Message();
			msg.flag = flag ? 1 : 0;
			PhotonManager.Instance.SendRoomMessage(PhotonManager.Message.Type.Sequence, JsonUtility.ToJson(msg));
		}
		engine.EndFinalPhase(flag);
		RequestState<StateWaitForLog>();
	}

	/// <summary>
	/// The other player's answer to the end of the final phase.
	/// </summary>
	void EndFinalPhase(bool flag)
	{
		engine.EndFinalPhase(flag);
		RequestState<StateWaitForLog>();
	}

	/// <summary>
	/// The other player's answer to the end of the attack phase.
	/// </summary>
	void EndAttackPhase(bool flag)
	{
		engine.EndAttackPhase(flag);
		RequestState<StateWaitForLog>();
	}

	/// <summary>
	/// After a skill's effect: the damage caption, then the life display.
	/// </summary>
	void OpenDamageTelop(string message)
	{
		foreach (Log.FighterLog fighter in currentLog.fighters)
		{
			stage.GetFighterField(fighter.fighterID).StartDamageFighter(fighter.life);
		}
		if (BattleCompare.IsInstance)
		{
			BattleCompare.instance.Close();
		}
		RequestState<StateWaitLifeAnim>().Start(Telop.Open(UIRoot.Layer.Normal, message));
	}

	/// <summary>
	/// After the player's Cast banner the log goes on.
	/// </summary>
	void DoCast()
	{
		RequestState<StateWaitForLog>();
	}

	/// <summary>
	/// After the other side's Cast banner its spell is shown before the log goes on.
	/// </summary>
	void AnotherDoCast()
	{
		if (navigation.SkipConfrimAppear)
		{
			RequestState<StateWaitForLog>();
			return;
		}
		var cards = new List<Card>();
		foreach (Log.CardLog card in currentLog.fighters[0].cards)
		{
			cards.Add(card.card);
		}
		RequestState<StateConfirmDropCard>().Start(cards);
	}

	/// <summary>
	/// The hand-to-gauge animation of the player's own charge is over.
	/// </summary>
	void DestroyCharge(List<int> uniqueIDs)
	{
		stage.GetFighterField(currentLog.fighters[0].fighterID).StartChargeFromHandAnim(uniqueIDs);
		RequestState<StateWaitForAnim<StateWaitForLog>>();
	}

	/// <summary>
	/// The choices of an effect: each of the work's actions in turn (gauges to pay, target cards,
	/// cards to call and where), then the answer to the engine.
	/// </summary>
	void SelectEffectActionAndTargets(Fighter.ID fighterID, Card card, Engine.EffectWork work)
	{
		FillWork(engine.GetFighter(fighterID), card, work, filled =>
		{
			if (isNetworkVs && fighterID == myFighterID)
			{
				PhotonManager.Instance.SendRoomMessage(PhotonManager.Message.Type.Sequence, JsonUtility.ToJson(WorkMessage.From(filled)));
			}
			engine.EndSelectEffectActionAndTargets(filled);
			RequestState<StateWaitForLog>();
		});
	}

	/// <summary>
	/// Lets the player fill every action of a work (null when there is none), then calls back with
	/// it; a cancel gives null.
	/// </summary>
	void FillWork(Fighter fighter, Card card, Engine.EffectWork work, Action<Engine.EffectWork> done, int index = 0)
	{
		if (work == null || work.selectTargetActions == null || index >= work.selectTargetActions.Count)
		{
			done(work);
			return;
		}
		Engine.SelectTargetAction action = work.selectTargetActions[index];
		Action next = () => FillWork(fighter, card, work, done, index + 1);
		switch (action.type)
		{
			case Engine.SelectTargetAction.Type.PayGauges:
				RequestState<StateSelectGauge>().SetCard(fighter, action.selectableCards, action.num, gauges =>
				{
					if (gauges == null)
					{
						done(null);
						return;
					}
					action.selected = gauges.ConvertAll(g => new Engine.SelectTargetAction.Selected { card = g });
					next();
				});
				break;
			default:
				RequestState<StateSelectEffectTargetCards>().SetAction(fighter, action, card, filled =>
				{
					if (filled == null)
					{
						done(null);
						return;
					}
					if (action.type == Engine.SelectTargetAction.Type.CallCardsAndPositions)
					{
						SelectCallPositions(fighter, action, 0, next, () => done(null));
						return;
					}
					next();
				});
				break;
		}
	}

	/// <summary>
	/// Where each card chosen for a call goes.
	/// </summary>
	void SelectCallPositions(Fighter fighter, Engine.SelectTargetAction action, int index, Action next, Action cancel)
	{
		if (index >= action.selected.Count)
		{
			next();
			return;
		}
		Engine.SelectTargetAction.Selected selected = action.selected[index];
		RequestState<StateSelectCallPosition>().SetCard(fighter, selected.card, selected.buddy, position =>
		{
			if (position == BF.Stage.Position.Free)
			{
				cancel();
				return;
			}
			selected.position = position;
			SelectCallPositions(fighter, action, index + 1, next, cancel);
		});
	}

	/// <summary>
	/// True when both fighters' fields have finished their moves.
	/// </summary>
	bool IsAnimEnd()
	{
		if (stage == null)
		{
			return true;
		}
		foreach (Fighter.ID id in Fighter.IDs)
		{
			StageFighterField field = stage.GetFighterField(id);
			if (field != null && !field.isAnimEnd)
			{
				return false;
			}
		}
		return true;
	}

	//--------------------------------------------------------------------------------------------
	// ステートの基底

	/// <summary>
	/// The battle's states. A state takes the board's clicks, the card windows' buttons and the
	/// hand's buttons through these members.
	/// </summary>
	public class State : StateMachine<Fight>.State
	{
		public override void PreInit()
		{
			self.currentState = this;
		}

		public override void PreExit()
		{
			if (self.currentState == this)
			{
				self.currentState = null;
			}
			self.clickBoard = false;
		}

		/// <summary>
		/// A card's window with the buttons this state offers for it.
		/// </summary>
		public virtual ConfirmCards CreateConfirmCardsWindow(Card card, int index = -1)
		{
			return CreateConfirmCardsWindow(card, CreateConfirmCardsButtons(card));
		}

		public ConfirmCards CreateConfirmCardsWindow(Card card, ConfirmCardsButton.ButtonInfo[] buttons, string infoText = null, int skillIndex = -1)
		{
			ConfirmCards window = ConfirmCards.Open(card, (Card c, ConfirmCardsButton.ButtonInfo info) =>
			{
				if (self.currentState == this)
				{
					OnClickConfirmCardButton(c, info);
				}
			}, buttons, infoText, skillIndex);
			if (window == null)
			{
				return null;
			}
			window.SetUser(self.engine.GetFighter(self.myFighterID));
			if (RenderCurrentHand())
			{
				SelectHandCards hand = SetUpConfirmHandCard();
				window.OpenCardList(card.fighter.hand.cards, c => CreateConfirmCardsButtons(c), hand);
			}
			self.uiForceCloseEvent.AddListener(() =>
			{
				if (window != null)
				{
					window.ForceClose();
				}
			});
			return window;
		}

		/// <summary>
		/// A button of a card's window; true when it was acted on.
		/// </summary>
		public virtual bool OnClickConfirmCardButton(Card card, ConfirmCardsButton.ButtonInfo button)
		{
			return false;
		}

		public virtual ConfirmCardsButton.ButtonInfo[] CreateConfirmCardsButtons(Card card)
		{
			return new ConfirmCardsButton.ButtonInfo[] { new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close) };
		}

		/// <summary>
		/// A click on a board position; false leaves it to open the card's window.
		/// </summary>
		public virtual bool OnClickPosition(Fighter.ID fighterID, BF.Stage.Position position, List<Card> cards)
		{
			return false;
		}

		public virtual SelectHandCards SetUpConfirmHandCard()
		{
			return null;
		}

		public virtual bool RenderCurrentHand()
		{
			return false;
		}

		protected void EnableClickBoard(bool flag)
		{
			self.clickBoard = flag;
		}

		/// <summary>
		/// Shows the hand panel with that fighter's hand, or hides it.
		/// </summary>
		protected void IsRenderHand(bool flag, Fighter.ID fighterID)
		{
			if (flag)
			{
				self.handUI.ReInitialize(self.engine.GetFighter(fighterID).hand.cards, null, SelectHandCards.ButtonType.Cancel, null);
			}
			self.handUI.InvisibleAll(flag);
		}

		/// <summary>
		/// The hand panel's buttons that every state answers alike: a card opens its window, the
		/// dialogs' own answers, and the debug buttons.
		/// </summary>
		protected void CommonSelectHandCardsCallback(SelectHandCards.CallbackType type, Card card, bool openWindow = true, Fighter.ID fighterID = Fighter.ID.F1)
		{
			switch (type)
			{
				case SelectHandCards.CallbackType.PreConfirmCardDialog:
					if (openWindow && card != null)
					{
						CreateConfirmCardsWindow(card);
					}
					break;
				case SelectHandCards.CallbackType.DebugDraw:
					self.engine.DebugDraw(fighterID, 1);
					self.RequestState<StateWaitForLog>();
					break;
				case SelectHandCards.CallbackType.DebugCharge:
					self.engine.DebugCharge(fighterID, 1);
					self.RequestState<StateWaitForLog>();
					break;
				case SelectHandCards.CallbackType.DebugChangeLife_F1Inc:
				case SelectHandCards.CallbackType.DebugChangeLife_F1Dec:
				case SelectHandCards.CallbackType.DebugChangeLife_F2Inc:
				case SelectHandCards.CallbackType.DebugChangeLife_F2Dec:
					{
						Fighter.ID id = (type == SelectHandCards.CallbackType.DebugChangeLife_F1Inc || type == SelectHandCards.CallbackType.DebugChangeLife_F1Dec) ? Fighter.ID.F1 : Fighter.ID.F2;
						int delta = (type == SelectHandCards.CallbackType.DebugChangeLife_F1Inc || type == SelectHandCards.CallbackType.DebugChangeLife_F2Inc) ? 1 : -1;
						self.engine.DebugSetLife(id, self.engine.GetFighter(id).life + delta);
						self.RequestState<StateWaitForLog>();
					}
					break;
				default:
					break;
			}
		}
	}
}
