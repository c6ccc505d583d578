/*
 * Runs the screen side of monster-move selection and target-card selection, plus the loop that
 * replays the engine's log. StateSelectMonsterMoveCard offers the monsters listed in the current
 * SelectMonsterMove entry and passes a chosen card to StateSelectMonsterMovePosition. Either state
 * ends the step with engine.EndSelectMonsterMove and a switch to StateWaitForLog. In a network
 * match the deciding side sends its choice as a JSON sequence message, and the matching Network
 * state on the other side pops that message and makes the same engine call. StateWaitForLog
 * executes entries in reading order until one switches state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class Fight : StateMachineBehaviour<Fight>, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    #region State

	private partial class StateSelectGauge : State
	{
		public delegate void OnCallback(List<BF.Card> selected);

		/// <summary>
		/// With auto-select on, this picks from the end of selectables backwards, up to selectNum
		/// cards, and calls back at once without building any window. For example, five selectables
		/// and selectNum 2 add the cards at index 4, then 3.
		/// </summary>
		public void SetCard(BF.Fighter fighter, List<BF.Card> selectables, int selectNum, OnCallback callback)
		{
			this.selectNum = selectNum;
			this.callback = callback;

			if (self.navigation.GaugeAutoSelect)
			{
				int picked = 0;
				for (int index = selectables.Count - 1; index >= 0; index--)
				{
					this.gauges.Add(selectables[index]);

					if (++picked >= selectNum)
					{
						break;
					}
				}
				callback(this.gauges);

				return;
			}

            // Manual path: the SelectGauge window reports the choice through Callback.
            ui = SelectGauge.Create(selectables, Callback);

			SetUI();

			// The label depends on whether the selecting fighter is this player or the opponent.
			if (fighter.fighterID == self.myFighterID)
			{
				self.navigation.SetLabel("MSG5053");

			} else {
				self.navigation.SetLabel("MSG9013");
			}
		}

        public override void Init()
        {
            
        }

        public override void Exit()
        {
            // Clearing ui after destroying it means a second Exit does nothing.
            if (ui != null)
            {
                Destroy(ui.gameObject);
                ui = null;
            }
        }

        public override void Update()
        {
            // Asks for low frame rate on every frame while this state waits for input. The other
            // states here do the same.
            FPSManager.Instance.RequestLowFPS();
        }
	}

    #endregion
    #region Message

    /// <summary>
    /// Wire form of a move choice. Senders use uniqueID -1, with position left at its default, to
    /// end the step without moving.
    /// </summary>
    [Serializable]
    class SelectMonsterMoveMessage
    {
        public int                   uniqueID;
        public BF.Stage.Position     position;
    }

    private class StateSelectMonsterMoveNetwork : State
    {
        public StateSelectMonsterMoveNetwork()
        {

        }

        public override void Init()
        {
            
        }

        public override void Exit()
        {
            
        }

        /// <summary>
        /// Handles at most one sequence message per frame. While none has arrived, a waiting banner
        /// is created once; when a message arrives it is finished and cleared.
        /// </summary>
        public override void Update()
        {
            FPSManager.Instance.RequestLowFPS();

            string message = self.PopSequenceMessage();
            if (message == null)
            {
                if (self.displayAct == null)
                {
                    self.displayAct = DisplayAct.Create(UIRoot.Layer.Normal, DisplayAct.TextType.WaitAnotherFighter, true, 0.0f, true);
                }
                return;
            } else {
                if (self.displayAct != null)
                {
                    self.displayAct.FinishRequest();
                    self.displayAct = null;
                }
            }

            SelectMonsterMoveMessage received;
            try
            {
                // A message that fails to parse is dropped, and the state polls again next frame.
                received = JsonUtility.FromJson<SelectMonsterMoveMessage>(message);

            } catch {
                return;
            }

            // If GetCard gives null, the check is skipped and the engine is told of no card. A
            // real card that fails IsMovable is ignored: its message is already popped, so the
            // state waits for another.
            BF.Card card = self.engine.GetCard(received.uniqueID);
            if (card != null && !IsMovable(card, received.position))
            {
                return;
            }

            // This is the same engine call the local card and position states make, so both sides
            // end the step the same way.
            self.engine.EndSelectMonsterMove(card, received.position);
            self.RequestState<StateWaitForLog>();
        }

        /// <summary>
        /// Re-checks a received move against the rules the local states apply. The current entry
        /// must be SelectMonsterMove and must list the card in its first fighter record, and the
        /// target must be a different monster position with room left. For example, a listed card
        /// that is already at the target position is refused.
        /// </summary>
        private bool IsMovable(BF.Card card, BF.Stage.Position position)
        {
            if (self.currentLog == null || self.currentLog.type != BF.Log.Type.SelectMonsterMove)
            {
                return false;
            }

            bool listed = false;
            // Reads the first fighter record as the list of movable cards, as CanMove does. An
            // entry with no records throws here.
            foreach (var logCard in self.currentLog.fighters[0].cards)
            {
                if (logCard.uniqueID == card.uniqueID)
                {
                    listed = true;
                    break;
                }
            }
            if (!listed || card.state.position == position)
            {
                return false;
            }

            bool isMonsterPosition = false;
            foreach (BF.Stage.Position pos in BF.Stage.monsterPositions)
            {
                if (pos == position)
                {
                    isMonsterPosition = true;
                    break;
                }
            }
            if (!isMonsterPosition)
            {
                return false;
            }

            BF.CardList cards = card.fighter.GetCardList(position);
            // Room is counted on the owner's list at the target, so Count 2 against capacity 2
            // refuses the move.
            return cards.Count < cards.capacity;
        }
    }

    /// <summary>
    /// Second half of a move: the card is already chosen, and the player clicks a free monster
    /// position of that card's owner.
    /// </summary>
    private class StateSelectMonsterMovePosition : State
    {
        private StageFighterField field;
        private ConfirmPosition ui = null;
        private BF.Card card;
        private bool openConfirmWindow;

        public StateSelectMonsterMovePosition()
        {

        }

        public override bool OnClickPosition(BF.Fighter.ID fighterID, BF.Stage.Position pos, List<BF.Card> cards)
        {
            // A position that is not selectable is answered with true and changes nothing.
            if (field.IsPositionSelectable(pos) == false)
            {
                return true;
            }

            field.SetPositionSelectedAll(false);
            field.SetPositionSelected(pos, true);

            // Only a network match sends the choice, using the uniqueID and position the engine is
            // about to receive. The engine call and the state switch happen either way.
            if (self.isNetworkVs)
            {
                SelectMonsterMoveMessage message = new SelectMonsterMoveMessage();
                message.uniqueID = this.card.uniqueID;
                message.position = pos;
                PhotonManager.Instance.SendRoomMessage
                (
                    PhotonManager.Message.Type.Sequence,
                    JsonUtility.ToJson(message)
                );
            }

            // Every highlight is cleared before the state switches, so none outlasts the step.
            field.SetPositionSelectableAll(false);
            field.SetPositionSelectedAll(false);
            self.engine.EndSelectMonsterMove(card, pos);
            self.RequestState<StateWaitForLog>();

            return true;
        }

        /// <summary>
        /// Hand cards get only a Close button; other cards get no buttons. Setting
        /// openConfirmWindow stops Update from re-enabling the hand's canvas stack until a confirm
        /// button is clicked.
        /// </summary>
        public override ConfirmCards CreateConfirmCardsWindow(BF.Card card, int index = -1)
        {
            List<ConfirmCardsButton.ButtonInfo> buttons = new List<ConfirmCardsButton.ButtonInfo>();
            if (card.state.position == BF.Stage.Position.Hand)
            {
                buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close));
            }
			this.openConfirmWindow = true;

            return CreateConfirmCardsWindow(card, buttons.ToArray());
        }

        public override bool OnClickConfirmCardButton(BF.Card card, ConfirmCardsButton.ButtonInfo button)
        {
			// Clearing the flag lets the next Update bring the hand's canvas stack back.
			this.openConfirmWindow = false;

            return base.OnClickConfirmCardButton(card, button);
        }

        public override ConfirmCardsButton.ButtonInfo[] CreateConfirmCardsButtons(BF.Card card)
        {
            List<ConfirmCardsButton.ButtonInfo> buttons = new List<ConfirmCardsButton.ButtonInfo>();
            {
                buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close));
            }
            return buttons.ToArray();
        }

        private void OnSelectCallback(SelectHandCards.CallbackType type, BF.Card card)
        {
            // A debug button gives no card: the engine takes none at this step.
            if (card != null)
            {
                CommonSelectHandCardsCallback(type, card, true, card.fighter.fighterID);
            }
        }

        /// <summary>
        /// Reuses the shared hand window whenever one exists.
        /// </summary>
        public override SelectHandCards SetUpConfirmHandCard()
        {
            if (self.handUI != null)
            {
                return self.handUI;
            }

            return base.SetUpConfirmHandCard();
        }

        /// <summary>
        /// Navigation text follows the selecting fighter, while the highlighted field belongs to
        /// the card's owner. The loop marks every monster position as selectable except the one the
        /// card stands on and any whose list is full. For example, with three monster positions,
        /// the card on one and another full, only the remaining one is highlighted.
        /// </summary>
        public void SetCard(BF.Fighter fighter, BF.Card card, List<BF.Card> cardList = null)
        {
            BF.Fighter owner = card.fighter;
            this.card = card;

            if (fighter.fighterID == self.myFighterID)
            {
                self.navigation.text.text = MessageManager.Instance.GetMessage("MSG3111");

            } else {
                self.navigation.text.text = MessageManager.Instance.GetMessage("MSG9027");
            }

            EnableClickBoard(true);

            field = self.stage.GetFighterField(owner.fighterID);
            foreach (BF.Stage.Position pos in BF.Stage.monsterPositions)
            {
                if (card.state.position != pos)
                {
                    BF.CardList cards = owner.GetCardList(pos);
                    if (cards.Count >= cards.capacity)
                    {
                        continue;
                    }

                } else {
                    continue;
                } 

                field.SetPositionSelectable(pos, true);
            }

            // Cancel clears the board state and goes back to card selection with the same fighter
            // and card list, so the card choice can be made again.
            ui = ConfirmPosition.Create(UIRoot.Layer.Normal);
            ui.SetSelectButtonActive(false);
            ui.SetCancelCallBack(() =>
            {
                EnableClickBoard(false);
                field.SetPositionSelectableAll(false);
                field.SetPositionSelectedAll(false);

                self.RequestState<StateSelectMonsterMoveCard>().SetCards(fighter, cardList);
            });
        }

        public override void Init()
        {
            // The hand callback is hooked here and unhooked in Exit, together with hiding the
            // hand's canvas stack.
            self.handUI.ResetCallback(OnSelectCallback);
        }

        public override void Exit()
        {
            if (ui != null)
            {
                ui.Close();
                ui = null;
            }
            self.handUI.ResetCallback(null);
            self.handUI.SetCanvasStackEnable(false);
        }

        public override void Update()
        {
            FPSManager.Instance.RequestLowFPS();

            // Brings the hand's canvas stack back on any frame when no confirm window is open and
            // it is off.
            if (!this.openConfirmWindow && !self.handUI.GetCanvasStackEnable())
            {
                self.handUI.SetCanvasStackEnable(true);
            }
        }
    }

    /// <summary>
    /// First half of a move: the player picks which monster to move, or ends the step without
    /// moving.
    /// </summary>
    private class StateSelectMonsterMoveCard : State
    {
        private SelectFieldPosition ui;
        private BF.Fighter fighter;
        private List<BF.Card> cards;
        private bool openConfirmWindow;

        public StateSelectMonsterMoveCard()
        {
            
        }

        private bool OnCallback(SelectFieldPosition.CallbackType type)
        {
            // PreEndDialog turns board clicks off while the end dialog shows, and CancelEnd turns
            // them back on. End sends -1 in a network match and ends the step with no card. Every
            // case returns true.
            switch (type)
            {
                case SelectFieldPosition.CallbackType.PreEndDialog:
                    ui.endDialogText = MessageManager.Instance.GetMessage("MSG3097");
                    EnableClickBoard(false);
                    break;

                case SelectFieldPosition.CallbackType.CancelEnd:
                    EnableClickBoard(true);
                    break;

                case SelectFieldPosition.CallbackType.End:
                    if (self.isNetworkVs)
                    {
                        SelectMonsterMoveMessage message = new SelectMonsterMoveMessage();
                        message.uniqueID = -1;
                        PhotonManager.Instance.SendRoomMessage
                        (
                            PhotonManager.Message.Type.Sequence,
                            JsonUtility.ToJson(message)
                        );
                    }
                    self.engine.EndSelectMonsterMove(null, BF.Stage.Position.Free);
                    self.RequestState<StateWaitForLog>();
                    break;
            }

            return true;
        }

        public override ConfirmCardsButton.ButtonInfo[] CreateConfirmCardsButtons(BF.Card card)
        {
            List<ConfirmCardsButton.ButtonInfo> buttons = new List<ConfirmCardsButton.ButtonInfo>();
            {
                buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close));
            }
            return buttons.ToArray();
        }

        private void OnSelectCallback(SelectHandCards.CallbackType type, BF.Card card)
        {
            // A debug button gives no card: the engine takes none at this step.
            if (card != null)
            {
                CommonSelectHandCardsCallback(type, card, true, card.fighter.fighterID);
            }
        }

        public override SelectHandCards SetUpConfirmHandCard()
        {
            if (self.handUI != null)
            {
                return self.handUI;
            }
            return base.SetUpConfirmHandCard();
        }

        public void SetCards(BF.Fighter fighter, List<BF.Card> cards)
        {
            this.cards = cards;
            this.fighter = fighter;

            // Navigation text depends on whether the selecting fighter is this player or the
            // opponent.
            if (fighter.fighterID == self.myFighterID)
            {
                self.navigation.text.text = MessageManager.Instance.GetMessage("MSG3095");

            } else {
                self.navigation.text.text = MessageManager.Instance.GetMessage("MSG9026");
            }

            StageFighterField field = self.stage.GetFighterField(fighter.fighterID);
            // Counts the cards shown on the screen's field, not the engine's lists. A single empty
            // monster position is enough to offer a move.
            bool allFilled = true;
            foreach (BF.Stage.Position pos in BF.Stage.monsterPositions)
            {
                List<int> uniqueIDs = field.GetCards(pos);
                if (uniqueIDs.Count <= 0)
                {
                    allFilled = false;
                    break;
                }
            }

            // With every monster position filled, no move is offered. A telop is shown only to
            // this player and only when not skipped. After it, the step ends with no card, just as
            // the End callback does, including the -1 message.
            if (allFilled)
            {
                EnableClickBoard(false);

                Telop telop = null;

                if (!self.navigation.SkipTelop
                    && self.myFighterID == fighter.fighterID)
                {
                    telop = Telop.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage("MSG3134"), null);
                }

                self.RequestState<StateWaitForTelop>().Start(telop,
                    () =>
                    {
                        if (self.isNetworkVs)
                        {
                            SelectMonsterMoveMessage message = new SelectMonsterMoveMessage();
                            message.uniqueID = -1;
                            PhotonManager.Instance.SendRoomMessage
                            (
                                PhotonManager.Message.Type.Sequence,
                                JsonUtility.ToJson(message)
                            );
                        }
                        self.handUI.SetCanvasStackEnable(true);
                        self.engine.EndSelectMonsterMove(null, BF.Stage.Position.Free);
                        self.RequestState<StateWaitForLog>();
                    }
                );

                return;
            }

            EnableClickBoard(true);

            // The window is opened with its dialog hidden. The positions to click are the
            // highlighted ones set below.
            ui = SelectFieldPosition.Open(SelectFieldPosition.SelectType.MoveMonster, OnCallback);
            ui.SetRenderDialog(false);

            // Of this fighter's monsters, only those CanMove accepts are highlighted.
            List<BF.Card> movableCards = self.engine.GetFighter(fighter.fighterID).GetCards(BF.Stage.monsterPositions);
            foreach (BF.Card card in movableCards)
            {
                if (!CanMove(card))
                {
                    continue;
                }

                BF.Stage.Position pos = card.state.position;
                if (pos == BF.Stage.Position.Item)
                {
                    // A card at Item highlights the Flag position, so Item itself is never passed
                    // to SetPositionSelectable.
                    pos = BF.Stage.Position.Flag;
                }
                field.SetPositionSelectable(pos, true);
            }

            // The hand callback is hooked only on this path; Exit unhooks it either way.
            self.handUI.ResetCallback(OnSelectCallback);
        }

        public override void Exit()
        {
            if (ui != null)
            {
                ui.Close();
                ui = null;
            }

            self.handUI.ResetCallback(null);
            self.handUI.SetCanvasStackEnable(false);

            if (self.stage != null)
            {
                // Uses the fighter stored by SetCards, so SetCards must run before this state
                // exits.
                StageFighterField field = self.stage.GetFighterField(fighter.fighterID);
                field.SetPositionSelectableAll(false);
            }
        }

        public override void Update()
        {
            FPSManager.Instance.RequestLowFPS();

            if (!this.openConfirmWindow && !self.handUI.GetCanvasStackEnable())
            {
                self.handUI.SetCanvasStackEnable(true);
            }
        }

        /// <summary>
        /// Hand cards get Close only. Field cards not in the list given to SetCards get Cancel.
        /// Listed cards also get SelectMove. ConfirmSoul is added once if any soul card names this
        /// card as its master.
        /// </summary>
        public override ConfirmCards CreateConfirmCardsWindow(BF.Card card, int index = -1)
        {
            List<ConfirmCardsButton.ButtonInfo> buttons = new List<ConfirmCardsButton.ButtonInfo>();
            if (card.state.position == BF.Stage.Position.Hand)
            {
                buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close));
            } else if (!this.cards.Contains(card)) {
                buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Cancel));
            } else {
                buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Cancel));
                buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.SelectMove));
            }
            foreach (BF.Card soulCard in card.fighter.soul.cards)
            {
                if (soulCard.state.soulMasterUniqueID == card.uniqueID)
                {
                    buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.ConfirmSoul));
                    break;
                }
            }
			this.openConfirmWindow = true;

            return CreateConfirmCardsWindow(card, buttons.ToArray());
        }

        public override bool OnClickConfirmCardButton(BF.Card card, ConfirmCardsButton.ButtonInfo button)
        {
			this.openConfirmWindow = false;

            // SelectMove passes the fighter and card list along, so the position state's cancel
            // can come back with the same list. Every other button, ConfirmSoul included, returns
            // false; only SelectMove returns true.
            switch (button.type)
            {
                case ConfirmCardsButton.ButtonInfo.Type.SelectMove:
                    self.RequestState<StateSelectMonsterMovePosition>().SetCard(this.fighter, card, this.cards);
                    break;

                case ConfirmCardsButton.ButtonInfo.Type.ConfirmSoul:
                    // Collects every soul card whose master is this card and shows them in a
                    // confirm window.
                    List<BF.Card> souls = new List<BF.Card>();
                    foreach (BF.Card soulCard in card.fighter.soul.cards)
                    {
                        if (soulCard.state.soulMasterUniqueID == card.uniqueID)
                        {
                            souls.Add(soulCard);
                        }
                    }
                    self.OpenConfirmCards(souls, false, false);

                    return false;

                default:
                    return false;
            }

            return true;
        }

        private bool CanMove(BF.Card card)
        {
            // Unlike IsMovable, this reads currentLog without a null check, so a current entry
            // must exist.
            if (self.currentLog.type != BF.Log.Type.SelectMonsterMove)
            {
                return false;
            }

            var fighter = self.currentLog.fighters[0];
            foreach (var logCard in fighter.cards)
            {
                if (logCard.uniqueID == card.uniqueID)
                {
                    return true;
                }
            }

            return false;
        }
    }

    // SelectTargetCards
    [Serializable]
    class SelectTargetCardsMessage
    {
        /// <summary>
        /// Defaults to -1. Decide sends -1 when no card is chosen.
        /// </summary>
        public int      uniqueID = -1;
    }

    private class StateSelectTargetCardsNetwork : State
    {
        /// <summary>
        /// Must be set through SetCallback before a message arrives, because Update calls it
        /// unchecked.
        /// </summary>
        private StateSelectTargetCards.OnCallback callback;

        public StateSelectTargetCardsNetwork()
        {

        }

        public override void Init()
        {
            
        }

        public void SetCallback(StateSelectTargetCards.OnCallback callback)
        {
            this.callback = callback;
        }

        public override void Exit()
        {
            
        }

        /// <summary>
        /// Polls and shows the waiting banner like the monster-move network state. The received
        /// card is passed on without any check against the shown choices.
        /// </summary>
        public override void Update()
        {
            FPSManager.Instance.RequestLowFPS();

            string      message = self.PopSequenceMessage();
            if (message == null)
            {
                if (self.displayAct == null)
                {
                    self.displayAct = DisplayAct.Create(UIRoot.Layer.Normal, DisplayAct.TextType.WaitAnotherFighter, true, 0.0f, true);
                }
                return;
            } else {
                if (self.displayAct != null)
                {
                    self.displayAct.FinishRequest();
                    self.displayAct = null;
                }
            }

            SelectTargetCardsMessage    received;
            try
            {
                // A message that fails to parse is dropped, and the state polls again next frame.
                received = JsonUtility.FromJson<SelectTargetCardsMessage>(message);

            } catch {
                return;
            }

            BF.Card                     card = self.engine.GetCard(received.uniqueID);
            callback(card);
            self.RequestState<StateWaitForLog>();
        }
    }

    /// <summary>
    /// Lets the player pick one card from a list shown in the hand window, or cancel. The result
    /// goes to the callback given to SetCards.
    /// </summary>
    private class StateSelectTargetCards : State
    {
        public delegate void OnCallback(BF.Card card);
        private OnCallback callback;

        public StateSelectTargetCards()
        {

        }

        /// <summary>
        /// In a network match the choice is sent before the callback runs, so the other side
        /// receives the same card, or -1 for none.
        /// </summary>
        private void Decide(BF.Card card)
        {
            if (self.isNetworkVs)
            {
                SelectTargetCardsMessage    message = new SelectTargetCardsMessage();
                message.uniqueID = (card == null) ? -1 : card.uniqueID;
                PhotonManager.Instance.SendRoomMessage
                (
                    PhotonManager.Message.Type.Sequence,
                    JsonUtility.ToJson(message)
                );
            }
            callback(card);
        }

        private void OnSelectCallback(SelectHandCards.CallbackType type, BF.Card card)
        {
            // A plain Cancel decides with no card. The cancel-dialog events go to the shared
            // handler with false and F1, while card events use the card's own fighter.
            switch (type)
            {
                case SelectHandCards.CallbackType.Cancel:
                    Decide(null);
                    break;

                case SelectHandCards.CallbackType.CancelCancel:
                case SelectHandCards.CallbackType.CancelDecide:
                case SelectHandCards.CallbackType.PreCancelDialog:
                    CommonSelectHandCardsCallback(type, card, false, BF.Fighter.ID.F1);
                    break;

                default:
                    // A debug button gives no card: the engine takes none at this step.
                    if (card != null)
                    {
                        CommonSelectHandCardsCallback(type, card, true, card.fighter.fighterID);
                    }
                    break;
            }
        }

        public override ConfirmCards CreateConfirmCardsWindow(BF.Card card, int index = -1)
        {
            // Both the window and the button set offer Cancel and Select. Only Select decides;
            // every other button returns false.
            var buttons = new ConfirmCardsButton.ButtonInfo[] {
                new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Cancel),
                new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Select),
            };
            return CreateConfirmCardsWindow(card, buttons);
        }

        public override bool OnClickConfirmCardButton(BF.Card card, ConfirmCardsButton.ButtonInfo button)
        {
            switch (button.type)
            {
                case ConfirmCardsButton.ButtonInfo.Type.Select:
                    Decide(card);
                    break;

                default:
                    return false;
            }

            return true;
        }

        public override ConfirmCardsButton.ButtonInfo[] CreateConfirmCardsButtons(BF.Card card)
		{
            var buttons = new ConfirmCardsButton.ButtonInfo[] {
                new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Cancel),
                new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Select),
            };
            return buttons;
        }

        public override SelectHandCards SetUpConfirmHandCard()
        {
            return self.handUI;
        }

        public override bool RenderCurrentHand()
        {
            return true;
        }

        /// <summary>
        /// The callback is stored before the hand window is re-initialised with the selectable
        /// cards and its cancel button.
        /// </summary>
        public void SetCards(BF.Fighter fighter, List<BF.Card> cards, string cancelText, OnCallback callback, SelectHandCards.ButtonType type = SelectHandCards.ButtonType.Cancel)
        {
            this.callback = callback;

            self.handUI.ReInitialize(cards, OnSelectCallback, type, cancelText);
        }

        public override void Init()
        {
        }

        public override void Exit()
        {
            // Unhooks the hand callback and turns off its buttons, so a later click cannot reach
            // this state.
            self.handUI.ResetCallback(null);
            self.handUI.DisableButtons();
        }

        public override void Update()
        {
            FPSManager.Instance.RequestLowFPS();
        }
	}

    private partial class StateWaitForLog : State
    {
        public StateWaitForLog()
        {
        }

        /// <summary>
        /// First steps past the entry that was current on arrival, so an entry whose Execute moved
        /// to another state is not run again on return. It then executes entries in reading order,
        /// pulling the next tree from engine.PopLog when GetNext runs out. If Execute leaves this
        /// state, the loop returns with currentLog on that entry.
        /// </summary>
        public override void Update()
        {
            if (self.currentLog != null)
            {
                self.currentLog = self.currentLog.GetNext();
            }

            if (self.currentLog == null)
            {
                self.currentLog = self.engine.PopLog();
            }

            while (self.currentLog != null)
            {
                Execute(self.currentLog);

                if (!self.IsInState<StateWaitForLog>())
                {
                    return;
                }

                self.currentLog = self.currentLog.GetNext();

                if (self.currentLog == null)
                {
                    self.currentLog = self.engine.PopLog();
                }
            }
            // Reached when the engine has no log left. Since currentLog is then null, the next
            // frame asks PopLog again.
            Dbg.Error("no logs");
        }
    }

    #endregion
}
