/*
 * Runs the Fight states that turn board and card-window clicks into battle choices: picking
 * attackers, picking where to call a monster, viewing a card played as a counter or cast, and
 * waiting for the opponent's networked counterattack choice. Init sets up field highlights,
 * navigation labels and windows. Click handlers ask the engine whether a choice is allowed, and
 * most states call RequestLowFPS in Update. Exit closes windows and clears field highlights, and
 * states move on through self.RequestState. When a card sits at Item, its field highlight is set
 * at Flag. Tutorial.Instance hears button events and can refuse some steps.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class Fight
{
	partial class StateSelectAttack : State
	{
		/// <summary>
		/// Ends attacker selection. If the tutorial refuses the EndAttack button, the board is made
		/// clickable again and nothing ends. In a network match, an End message is sent to the room
		/// before the local engine ends the attack, so both sides leave the phase. The post effect,
		/// select animation and phase display set up in Init are then undone, and the state waits
		/// for the next log.
		/// </summary>
		void EndAttack()
		{
			if (Tutorial.Instance != null)
			{
				Tutorial.Button b = new Tutorial.Button();
				b.type = Tutorial.Button.Type.EndAttack;
				if (!Tutorial.Instance.NoticeButtonClick(b))
				{
					EnableClickBoard(true);
					return;
				}
			}

			if (self.isNetworkVs)
			{
				SelectAttackMessage m = new SelectAttackMessage();
				m.action = SelectAttackMessage.Action.End;
				PhotonManager.Instance.SendRoomMessage(
					PhotonManager.Message.Type.Sequence,
					JsonUtility.ToJson(m));
			}

			self.engine.EndAttack();
			// Resets the Selected post effect that Init turned on.
			PostEffectManager.Instance.type = PostEffectManager.Type.NOP;
			field.SetFieldPostEffect(false);
			field.FinishSelectAnim();
			self.displayPhase.SetClose(false);
			self.RequestState<StateWaitForLog>();
		}

		/// <summary>
		/// Handles the end-button dialog of SelectFieldPosition. It returns false only in the
		/// PreEndDialog case where attackers were already chosen; every other path returns true.
		/// </summary>
		bool OnCallback(SelectFieldPosition.CallbackType type)
		{
			switch (type)
			{
				case SelectFieldPosition.CallbackType.PreEndDialog:
					// With attackers chosen, the end button works as a cancel: every chosen
					// attacker's position becomes selectable again, the list is emptied and the
					// button text goes back to Attacker.
					if (attackers.Count > 0)
					{
						// 直接シールドへの攻撃宣言を取りやめるケース
						for (int i = 0; i < attackers.Count; i++)
						{
							BF.Stage.Position pos = attackers[i].state.position;
							if (attackers[i].state.position == BF.Stage.Position.Item)
								pos = BF.Stage.Position.Flag;
							field.SetPositionSelectable(pos, true);
							}
							// Runs after the loop, once every attacker's position has been
							// restored.
							attackers.Clear();
						field.SetFieldPostEffect(false);
						field.FinishSelectAnim();
						ui.SetEndButtonText(SelectFieldPosition.SelectType.Attacker);
						return false;
						}
					else
					{
						string msg;
						// The final phase uses a different end-dialog message from a normal attack
						// phase.
						msg = final ? "MSG3116" : "MSG3098";
						ui.endDialogText = MessageManager.Instance.GetMessage(msg);
						EnableClickBoard(false);
						// If no card can attack, the dialog is not rendered.
						if (!self.engine.ExistCanAttack(final))
							ui.SetRenderDialog(false);
					}
					break;

				case SelectFieldPosition.CallbackType.CancelEnd:
					EnableClickBoard(true);
					break;

				case SelectFieldPosition.CallbackType.End:
					EndAttack();
					break;
			}

			return true;
		}

		/// <summary>
		/// Chooses the buttons for a clicked card. A card already in attackers gets Close and
		/// UnSelectAttacker, and a hand card gets Close only. A field card that CanAttacker rejects
		/// fatally also gets Close only. Otherwise it gets Close and Attack, plus Collaborate when
		/// at least one more card could join it. A ConfirmSoul button is added when any soul card
		/// belongs to this card.
		/// </summary>
		override public ConfirmCards CreateConfirmCardsWindow(BF.Card card, int index = -1)
		{
			List<ConfirmCardsButton.ButtonInfo> buttons = new List<ConfirmCardsButton.ButtonInfo>();

			if (attackers.Contains(card))
			{
				buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close));
				buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.UnSelectAttacker));
				}
			else if (card.state.position == BF.Stage.Position.Hand)
			{
				buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close));
				}
			else
			{
				// 一人目（attackers = (card)）での攻撃が出来るかチェック
				BF.CardSelectNG ng = self.engine.CanAttacker(card, final);
				if (ng != null && ng.IsFatal())
				{
					// 無効処理（非活性表示想定）
					buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close));
					}
				else
				{
					// Probes for a partner: the card and each candidate are added to attackers for
					// a moment and checked with CanAttackers. For example, with attackers empty
					// and card A, a fatal result for B and a pass for C give found = true. The
					// probe stops at the first card that passes.
					bool found = false;

					// 攻撃側合流候補の選出
					attackers.Add(card);

					// 攻撃に参加可能なカード一覧
					foreach (BF.Stage.Position position in BF.Stage.attackerPositions)
					{
						BF.Fighter fighter = self.engine.GetFighter(self.engine.turnFighterID);
						List<BF.Card> cards = fighter.GetCardList(position).cards;
						foreach (BF.Card current in cards)
						{
							// 選択済み
							if (attackers.Contains(current)) continue;
							attackers.Add(current);
							BF.CardSelectNG ngc = self.engine.CanAttackers(attackers, final);
							attackers.Remove(current);
							if (ngc != null && ngc.IsFatal()) continue;
							found = true;
							break;
							}
						// 一人見つかった時点で十分
						if (found) break;
						}
					// attackers is shared with the click handlers, so the probed card must be
					// removed again. Otherwise it would count as selected without any highlight.
					attackers.Remove(card);

					if(!found)
						{
						buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close));
						buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Attack));		// 単独攻撃
						}
					else
						{
						buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close));
						buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Attack));		// 単独攻撃
						buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Collaborate));	// 連携攻撃
						}
					}
			}

			// Only the presence of a matching soul is checked here. OnClickConfirmCardButton
			// collects the matching souls when the button is pressed.
			foreach (var c in card.fighter.soul.cards)
			{
				if (c.state.soulMasterUniqueID == card.uniqueID)
				{
					buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.ConfirmSoul));
					break;
				}
			}

			// Keeps Update from turning the hand canvas back on while this window is open.
			// OnClickConfirmCardButton clears it.
			openConfirmCard = true;

			return CreateConfirmCardsWindow(card, buttons.ToArray());
		}

		/// <summary>
		/// Gives only a Close button, whatever the card.
		/// </summary>
		override public ConfirmCardsButton.ButtonInfo[] CreateConfirmCardsButtons(BF.Card card)
		{
			List<ConfirmCardsButton.ButtonInfo> buttons = new List<ConfirmCardsButton.ButtonInfo>();
			buttons.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close));
			return buttons.ToArray();
		}

		/// <summary>
		/// Attack and Collaborate both add the card to attackers, highlight it and make its
		/// position unselectable. Attack then goes straight to defender selection with the current
		/// attackers and returns true. Collaborate stays in this state so more attackers can be
		/// picked. The end button turns into Cancel, so the PreEndDialog path in OnCallback can
		/// undo the picks.
		/// </summary>
		override public bool OnClickConfirmCardButton(BF.Card card, ConfirmCardsButton.ButtonInfo button)
		{
			openConfirmCard = false;
			switch (button.type)
			{
				case ConfirmCardsButton.ButtonInfo.Type.Attack:
				case ConfirmCardsButton.ButtonInfo.Type.Collaborate:
					attackers.Add(card);
					ui.SetEndButtonText(SelectFieldPosition.SelectType.Cancel);
					field.StartSelectAnim(card.uniqueID, card.state.position, true);
					field.SetPostEfect(card.uniqueID, card.state.position, true);
					{
					// 攻撃者に選択したので選択不可
					BF.Stage.Position pos = card.state.position;
					if (card.state.position == BF.Stage.Position.Item)
						pos = BF.Stage.Position.Flag;
					field.SetPositionSelectable(pos, false);
						}
					if (button.type == ConfirmCardsButton.ButtonInfo.Type.Attack)
					{
						self.RequestState<StateSelectDefender>().SetAttackers(attackers);
						return true;
					}
					break;
				// The reverse of the Attack/Collaborate steps: removes the card, stops its
				// highlight and makes its position selectable again.
				case ConfirmCardsButton.ButtonInfo.Type.UnSelectAttacker:
					attackers.Remove(card);
					field.StartSelectAnim(card.uniqueID, card.state.position, false);
					field.SetPostEfect(card.uniqueID, card.state.position, false);
					{
					// 攻撃者から外したので選択可能
					BF.Stage.Position pos = card.state.position;
					if (card.state.position == BF.Stage.Position.Item)
						pos = BF.Stage.Position.Flag;
					field.SetPositionSelectable(pos, true);
						}
					break;
				// Collects every soul card whose soulMasterUniqueID matches this card and shows
				// them in a separate list window.
				case ConfirmCardsButton.ButtonInfo.Type.ConfirmSoul:
					List<BF.Card> souls = new List<BF.Card>();
					foreach (var c in card.fighter.soul.cards)
					{
						if (c.state.soulMasterUniqueID == card.uniqueID)
						{
							souls.Add(c);
						}
					}
					
					self.OpenConfirmCards(souls, false, false, BF.Fighter.ID.F1, true, true, ConfirmCardList.CloseButtonType.Close);
					return false;
			}

			return false;
		}

		void OnSelectCallback(SelectHandCards.CallbackType type, BF.Card card)
		{
			// A debug button gives no card: the engine takes none at this step.
			if (card == null) return;
			CommonSelectHandCardsCallback(type, card, true, self.engine.turnFighterID);
		}

		/// <summary>
		/// Reuses the existing hand window when there is one, so the callback set in Init stays in
		/// place.
		/// </summary>
		public override SelectHandCards SetUpConfirmHandCard()
		{
			if (self.handUI != null) return self.handUI;
			return base.SetUpConfirmHandCard();
		}

		/// <summary>
		/// Sets up attacker selection for the turn fighter. final comes from the current log type
		/// and selects the final-phase messages and rules. field must be assigned before any early
		/// EndAttack, because EndAttack uses it.
		/// </summary>
		public override void Init()
		{
			self.enableDragStage = true;

			self.handUI.ResetCallback(OnSelectCallback);
			self.handUI.DisableButtons();

			final = (self.currentLog.type == BF.Log.Type.FinalPhaseAttack);
			field = self.stage.GetFighterField(self.engine.turnFighterID);

			// When the final phase skips all counters and no field card can attack, the phase ends
			// at once, before any window is opened.
			if (final && self.navigation.SkipAllCounter)
			{
				bool anyCanAttack = false;
				foreach (BF.Card card in self.engine.GetFighter(self.engine.turnFighterID).GetFieldCards())
				{
					BF.CardSelectNG ng = self.engine.CanAttacker(card, final);
					if (ng != null && ng.IsFatal()) continue;
					anyCanAttack = true;
					break;
				}

				if (!anyCanAttack)
				{
					EndAttack();
					return;
				}
			}


			// Only cards in attacker positions that CanAttacker does not reject fatally become
			// clickable.
			foreach (BF.Card card in self.engine.GetFighter(self.engine.turnFighterID).GetCards(BF.Stage.attackerPositions))
			{
				BF.CardSelectNG ng = self.engine.CanAttacker(card, final);
				if (ng != null && ng.IsFatal()) continue;
				BF.Stage.Position pos = card.state.position;
				if (card.state.position == BF.Stage.Position.Item)
					pos = BF.Stage.Position.Flag;
				field.SetPositionSelectable(pos, true);
			}

			// Someone watching the opponent's turn gets MSG9010. The turn player gets the
			// final-phase or normal-phase prompt.
			if (self.myFighterID != self.engine.turnFighterID)
				self.navigation.SetLabel("MSG9010");
			else if (final)
				self.navigation.SetLabel("MSG3052");
			else
				self.navigation.SetLabel("MSG3050");

			EnableClickBoard(true);

			// In the final phase the button offers ToEnd rather than Attacker.
			SelectFieldPosition.SelectType buttonType = final ? SelectFieldPosition.SelectType.ToEnd : SelectFieldPosition.SelectType.Attacker;
			ui = SelectFieldPosition.Open(buttonType, new SelectFieldPosition.OnCallback(this.OnCallback));
			// The end-dialog is hidden when confirm phases are skipped or a tutorial runs.
			if (self.navigation.SkipConfrimPhase || self.tutorial != null) ui.SetRenderDialog(false);

			if (BattleCompare.IsInstance) BattleCompare.instance.Close();

			CameraAnimator.Instance.Move(CameraAnimator.MoveType.SelectAttacker, false);
			PostEffectManager.Instance.type = PostEffectManager.Type.Selected;
			// Paired with SetClose(false) in EndAttack.
			self.displayPhase.SetClose(true);
		}

		/// <summary>
		/// Closes the window and clears every field highlight. EndSelectAttacker is sent to the
		/// tutorial only while isSelectable says a StartSelectAttacker was sent, so start and end
		/// stay paired.
		/// </summary>
		public override void Exit()
		{
			if (ui != null)
			{
				ui.Close();
				ui = null;
			}
			field.SetPositionSelectableAll(false);
			field.SetPositionSelectedAll(false);

			if (Tutorial.Instance != null && isSelectable)
			{
				Tutorial.Button b = new Tutorial.Button();
				b.type = Tutorial.Button.Type.EndSelectAttacker;
				Tutorial.Instance.NoticeButtonClick(b);
			}

			self.handUI.ResetCallback(null);
			self.handUI.SetCanvasStackEnable(false);
		}

		/// <summary>
		/// While a tutorial runs and no Important-layer UI has input, changes in the window's
		/// canvas-group enabled flag are sent to the tutorial. Turning on sends StartSelectAttacker
		/// and turning off sends EndSelectAttacker, and isSelectable remembers the last state. The
		/// hand canvas is turned back on whenever no card window is open.
		/// </summary>
		public override void Update()
		{
			FPSManager.Instance.RequestLowFPS();
			if (Tutorial.Instance != null && ui != null && UICanvasGroupStack.GetCurrentInteractiveLayer() != UIRoot.Layer.Important)
			{
				UICanvasGroupStack canvasStack = ui.GetComponent<UICanvasGroupStack>();
				bool isEnabled = canvasStack.isEnabled;
				if (isEnabled != isSelectable)
				{
					if (isEnabled)
					{
						Tutorial.Button b = new Tutorial.Button();
						b.type = Tutorial.Button.Type.StartSelectAttacker;
						Tutorial.Instance.NoticeButtonClick(b);
					}
					else
					{
						Tutorial.Button b = new Tutorial.Button();
						b.type = Tutorial.Button.Type.EndSelectAttacker;
						Tutorial.Instance.NoticeButtonClick(b);
					}
				}
				isSelectable = isEnabled;
			}

			if (!openConfirmCard)
			{
				if(!self.handUI.GetCanvasStackEnable())
					self.handUI.SetCanvasStackEnable(true);
			}
		}
	}

	class StateSelectCallPosition : State
	{
		/// <summary>
		/// Chooses a monster position for a call. SetCard does all the setup, and callback receives
		/// the chosen position, or Free on cancel.
		/// </summary>
		StageFighterField field;
		SelectCallPosition ui;
		YesNoDialog confirmui;
		BF.Fighter fighter;
		BF.Card card;
		/// <summary>
		/// The position waiting on the yes/no dialog. OnClickPosition sets it only when a warning
		/// dialog is opened.
		/// </summary>
		BF.Stage.Position position;
		/// <summary>
		/// Selects the buddy variants of the tutorial button events.
		/// </summary>
		bool buddy;
		/// <summary>
		/// A second warning held back for a second yes/no dialog, so at most two warnings are
		/// confirmed one after the other.
		/// </summary>
		string nextNG;
		public delegate void OnCallback(BF.Stage.Position position);
		OnCallback callback;

		/// <summary>
		/// On yes with a held warning, the second dialog opens and nextNG is cleared, so the next
		/// yes calls callback. On no, the board is made clickable again for another pick.
		/// </summary>
		void OnYesNoCallback(bool flag)
		{
			field.SetPositionSelected(position, false);
			if (flag)
			{
				if (string.IsNullOrEmpty(nextNG))
				{
					callback(position);
				}
				else
				{
					string message = MessageManager.Instance.GetMessage("MSG3117") + nextNG;
					confirmui = YesNoDialog.Open(UIRoot.Layer.Normal, message, OnYesNoCallback);
					nextNG = null;
				}
			}
			else
			{
				EnableClickBoard(true);
			}
		}

		/// <summary>
		/// Returns true without acting for the other fighter's field or a non-monster position, and
		/// when CanCall finds a fatal problem. Of the non-fatal results, only MonsterSizeOverSum
		/// and AlreadyCalledToPosition count as warnings. The first goes into ng; a later one goes
		/// into nextNG, and any after that overwrites it. For example, results [other, SizeOver,
		/// AlreadyCalled] give ng = MSG3118 and nextNG = MSG3119.
		/// </summary>
		override public bool OnClickPosition(BF.Fighter.ID fighterID, BF.Stage.Position pos, List<BF.Card> cards)
		{
			if (fighterID != fighter.fighterID) return true;
			if (!BF.Stage.monsterPositions.Contains(pos)) return true;

			string ng = null;
			// Cleared on every click so a warning from an earlier click cannot reach the dialog
			// chain.
			nextNG = null;
			BF.ExecType exec = self.engine.GetCurrentExecType();
			BF.CardSelectNG result = self.engine.CanCall(fighter, card, false, exec, pos);
			if (result != null)
			{
				if (result.IsFatal()) return true;	// 無効

				int count = 0;
				foreach (BF.CardSelectNG.SResult r in result.results)
				{
					switch (r.result)
					{
						case BF.CardSelectNG.Result.MonsterSizeOverSum:
							if (count <= 0)
								ng += MessageManager.Instance.GetMessage("MSG3118");
							else
								nextNG = MessageManager.Instance.GetMessage("MSG3118");
							break;
						case BF.CardSelectNG.Result.AlreadyCalledToPosition:
							if (count <= 0)
								ng += MessageManager.Instance.GetMessage("MSG3119");
							else
								nextNG = MessageManager.Instance.GetMessage("MSG3119");
							break;
						default:
							// continue moves to the next result, so unknown results skip count++.
							continue;
					}
					count++;
				}
			}

			field.SetPositionSelectedAll(false);
			field.SetPositionSelected(pos, true);
			field.GetStageCardManager(pos).PlaySelectEffect();

			EnableClickBoard(false);

			// If the tutorial refuses this position, the highlight is removed and the flow returns
			// to card selection.
			if (Tutorial.Instance != null)
			{
				Tutorial.Button b = new Tutorial.Button();
				b.type = buddy ? Tutorial.Button.Type.SelectBuddyCallPosition : Tutorial.Button.Type.SelectCallPosition;
				b.cardID = card.GetData().id;
				b.position = pos;
				if (!Tutorial.Instance.NoticeButtonClick(b))
				{
					field.SetPositionSelected(pos, false);
					self.RequestState<StatePlayTimingSelectCard>().Select();
					return true;
				}
			}

			// With a warning, the call waits for confirmation in OnYesNoCallback. Otherwise
			// callback runs at once.
			if (ng != null)
			{
				string message = MessageManager.Instance.GetMessage("MSG3117") + ng;
				position = pos;
				confirmui = YesNoDialog.Open(UIRoot.Layer.Normal, message, OnYesNoCallback);
			}
			else
			{
				field.SetPositionSelected(pos, false);
				callback(pos);
			}

			SEManager.Instance.Play("39_decide(S)", true);
			return true;
		}

		/// <summary>
		/// Must be called after entering the state, because Init does nothing. Exit also reads
		/// field and card set here. Every monster position is made selectable. The window's select
		/// button is hidden, since picking happens by clicking the board. Cancel reports
		/// Position.Free through callback.
		/// </summary>
		public void SetCard(BF.Fighter fighter, BF.Card card, bool buddy, OnCallback callback)
		{
			this.fighter = fighter;
			this.card = card;
			this.callback = callback;
			this.buddy = buddy;

			if (fighter.fighterID == self.myFighterID)
				self.navigation.SetLabel("MSG5057");
			else
				self.navigation.SetLabel("MSG9018");

			field = self.stage.GetFighterField(fighter.fighterID);
			foreach (BF.Stage.Position position in BF.Stage.monsterPositions)
				field.SetPositionSelectable(position, true);

			ui = SelectCallPosition.Create(UIRoot.Layer.Normal, card);
			ui.selectButton.gameObject.SetActive(false);
			ui.SetCancelCallBack(delegate
			{
				callback(BF.Stage.Position.Free);
			});

			EnableClickBoard(true);

			if (Tutorial.Instance != null)
			{
				Tutorial.Button b = new Tutorial.Button();
				b.type = this.buddy ? Tutorial.Button.Type.StartSelectBuddyCallPosition : Tutorial.Button.Type.StartSelectCallPosition;
				b.cardID = card.GetData().id;
				Tutorial.Instance.NoticeButtonClick(b);
			}
		}

		override public void Init()
		{
		}

		override public void Exit()
		{
			field.SetPositionSelectableAll(false);
			field.SetPositionSelectedAll(false);

			if (ui != null)
			{
				ui.Close();
				ui = null;
			}
			if (confirmui != null)
			{
				confirmui.Close();
				confirmui = null;
			}
			if (Tutorial.Instance != null)
			{
				Tutorial.Button b = new Tutorial.Button();
				b.type = this.buddy ? Tutorial.Button.Type.EndSelectBuddyCallPosition : Tutorial.Button.Type.EndSelectCallPosition;
				b.cardID = card.GetData().id;
				Tutorial.Instance.NoticeButtonClick(b);
			}
		}

		override public void Update()
		{
			FPSManager.Instance.RequestLowFPS();
		}
	}


	/// <summary>
	/// Shows the card played by the fighter in the current log so players can look before the flow
	/// goes on. cards holds that one card and decides which buttons a window gets.
	/// </summary>
	class StateSelectCounter : State
	{
		List<BF.Card> cards;
		BF.Fighter.ID fighterID;
		ConfirmPosition ui;

		public StateSelectCounter()
		{
		}

		override public void Init()
		{
			// The acting fighter is the first fighter of the current log. It picks the label and,
			// in debug mode, whose hand is shown.
			fighterID = self.currentLog.fighters[0].fighterID;

			string key = null;
			switch (self.currentLog.action.type)
			{
				case BF.Engine.PlayTimingAction.Type.Call:
					key = (self.myFighterID == fighterID) ? "MSG3020" : "MSG9004";
					break;
				case BF.Engine.PlayTimingAction.Type.Equip:
					key = (self.myFighterID == fighterID) ? "MSG3053" : "MSG9023";
					break;
				case BF.Engine.PlayTimingAction.Type.Cast:
					key = (self.myFighterID == fighterID) ? "MSG3040" : "MSG9014";
					break;
				default:
					key = (self.myFighterID == fighterID) ? "MSG3054" : "MSG9024";
					break;
			}

			if (key != null)
				self.navigation.SetLabel(key);

			// For Call and Equip the window can be skipped by a navigation setting. The flow then
			// goes straight on the same way the Next button does. Other action types always show
			// the window.
			if (self.currentLog.action.type == BF.Engine.PlayTimingAction.Type.Call || self.currentLog.action.type == BF.Engine.PlayTimingAction.Type.Equip)
			{
				if (!self.navigation.SkipConfrimAppear)
				{
					cards = new List<BF.Card>();
					cards.Add(self.currentLog.action.card);
					self.OpenConfirmCards(cards, false, true, fighterID, false, true, ConfirmCardList.CloseButtonType.None);
				}
				else
				{
					EnableClickBoard(false);
					IsRenderHand(false, fighterID);

					if (self.currentLog.type == BF.Log.Type.DoCounter)
					{
						self.RequestState<StateWaitForLog>();
					}
					else
					{
						self.RequestState<StatePlayTimingSelectCard>().Select();
					}
				}
			}
			else
			{
				cards = new List<BF.Card>();
				cards.Add(self.currentLog.action.card);
				self.OpenConfirmCards(cards, false, true, (self.mode == Mode.SINGLE_DEBUG) ? fighterID : self.myFighterID, false, true, ConfirmCardList.CloseButtonType.None);
			}
		}

		override public SelectHandCards SetUpConfirmHandCard()
		{
			if (self.handUI != null) return self.handUI;
			return base.SetUpConfirmHandCard();
		}

		/// <summary>
		/// Only an active magic stash reacts: its card opens in a list window. Every other position
		/// is ignored.
		/// </summary>
		override public bool OnClickPosition(BF.Fighter.ID fighterID, BF.Stage.Position pos, List<BF.Card> cards)
		{
			if (pos == BF.Stage.Position.MagicStash)
			{
				// 神秘魔法陣
				StageFighterField field = self.stage.GetFighterField(fighterID);
				if (!field.magicStash.IsActive) return true;
				
				SEManager.Instance.Play("39_decide(S)", true);
				List<BF.Card> stash = new List<BF.Card>();
				stash.Add(self.engine.GetCard(field.magicStash.UniqueID));
				self.OpenConfirmCards(stash, false, false, BF.Fighter.ID.F1, false, true, ConfirmCardList.CloseButtonType.None);
				return false;
			}

			return false;
		}
		/// <summary>
		/// During DoCounter, or for a card in cards, the buttons are ConfirmField and Next. Any
		/// other card, such as one opened from the stash, gets ConfirmField and Close.
		/// </summary>
		override public ConfirmCards CreateConfirmCardsWindow(BF.Card card, int index = -1)
		{
			ConfirmCardsButton.ButtonInfo[] button = null;

			if (self.currentLog.type == BF.Log.Type.DoCounter)
			{
				button = new ConfirmCardsButton.ButtonInfo[]
				{
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.ConfirmField),		// 選択肢：フィールドを確認
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Next),					// 選択肢：進行する
				};
			}
			else if (cards.Contains(card))
			{
				if (self.navigation.SkipAllCounter)
					button = new ConfirmCardsButton.ButtonInfo[]
					{
						new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.ConfirmField),		// 選択肢：フィールドを確認
						new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Next),					// 選択肢：進行する
					};
				else
					button = new ConfirmCardsButton.ButtonInfo[]
					{
						new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.ConfirmField),		// 選択肢：フィールドを確認
						new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Next),					// 選択肢：進行する
					};
			}
			else
			{
				button = new ConfirmCardsButton.ButtonInfo[]
				{
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.ConfirmField),		// 選択肢：フィールドを確認
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close),					// 選択肢：閉じる
				};
			}

			// For a skill action, skillIndex counts the Auto skills that have data and come before
			// the used skill, so the window can mark it. For example, skills [Auto X, Act Y, Auto
			// Z] with Z used give 1. Non-skill actions use -1.
			int skillIndex = 0;
			if (self.currentLog.action.type == BF.Engine.PlayTimingAction.Type.Skill)
			{
				// スキル時はピカピカさせたスキルの位置を計算
				foreach (BF.Skill skill in card.skills)
				{
					if (skill.data == null) continue;
					if (skill.data.usage != BF.Data.Skill.Usage.Auto) continue;
					if (skill == self.currentLog.action.skill) break;
					skillIndex++;
				}
			}
			else
			{
				skillIndex = -1;
			}

			return CreateConfirmCardsWindow(card, button, null, skillIndex);
		}

		/// <summary>
		/// Next and SelectCounter remove the field-view panel, hide the hand and continue to log
		/// waiting (DoCounter) or card selection. ConfirmField lets the board and hand be viewed
		/// and creates one panel whose BackInfo button reopens the card window. Close reopens the
		/// list of cards.
		/// </summary>
		override public bool OnClickConfirmCardButton(BF.Card card, ConfirmCardsButton.ButtonInfo button)
		{
			switch (button.type)
			{
				case ConfirmCardsButton.ButtonInfo.Type.Next:
				case ConfirmCardsButton.ButtonInfo.Type.SelectCounter:
					if (ui != null)
					{
						GameObject.Destroy(ui.gameObject);
						ui = null;
					}
					EnableClickBoard(false);
					IsRenderHand(false, fighterID);

					if (self.currentLog.type == BF.Log.Type.DoCounter)
					{
						self.RequestState<StateWaitForLog>();
					}
					else
					{
						self.RequestState<StatePlayTimingSelectCard>().Select();
					}
					break;

				case ConfirmCardsButton.ButtonInfo.Type.ConfirmField:
					EnableClickBoard(true);
					IsRenderHand(true, (self.mode == Mode.SINGLE_DEBUG) ? fighterID : self.myFighterID);
					if (ui == null)
					{
						ui = ConfirmPosition.Create(UIRoot.Layer.Normal);
						ui.SetCancelButtonActive(false);
						ui.SetSelectButtonInteractable(true);
						ui.SetSelectText(ConfirmPosition.ButtonType.BackInfo);
						ui.SetSelectCallBack(delegate
						{
							self.OpenConfirmCards(cards, false, true, (self.mode == Mode.SINGLE_DEBUG) ? fighterID : self.myFighterID, false, true, ConfirmCardList.CloseButtonType.None);
						});
					}
					break;

				case ConfirmCardsButton.ButtonInfo.Type.Close:
					EnableClickBoard(false);
					self.OpenConfirmCards(cards, false, true, (self.mode == Mode.SINGLE_DEBUG) ? fighterID : self.myFighterID, false, true, ConfirmCardList.CloseButtonType.None);
					break;
			}

			return true;
		}

		/// <summary>
		/// Uses the same button rules as CreateConfirmCardsWindow.
		/// </summary>
		override public ConfirmCardsButton.ButtonInfo[] CreateConfirmCardsButtons(BF.Card card)
		{
			ConfirmCardsButton.ButtonInfo[] button = null;

			if (self.currentLog.type == BF.Log.Type.DoCounter)
			{
				button = new ConfirmCardsButton.ButtonInfo[]
				{
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.ConfirmField),		// 選択肢：フィールドを確認
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Next),					// 選択肢：進行する
				};
			}
			else if (cards.Contains(card))
			{
				if (self.navigation.SkipAllCounter)
					button = new ConfirmCardsButton.ButtonInfo[]
					{
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.ConfirmField),		// 選択肢：フィールドを確認
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Next),					// 選択肢：進行する
					};
				else
					button = new ConfirmCardsButton.ButtonInfo[]
					{
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.ConfirmField),		// 選択肢：フィールドを確認
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Next),					// 選択肢：進行する
					};
			}
			else
			{
				button = new ConfirmCardsButton.ButtonInfo[]
				{
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.ConfirmField),		// 選択肢：フィールドを確認
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close),					// 選択肢：閉じる
				};
			}

			return button;
		}

		override public void Update()
		{
			FPSManager.Instance.RequestLowFPS();
		}

		/// <summary>
		/// Destroys the field-view panel if it still exists and hides every hand card.
		/// </summary>
		override public void Exit()
		{
			if (ui != null)
			{
				GameObject.Destroy(ui.gameObject);
				ui = null;
			}
			self.handUI.InvisibleAll(true);
		}
	}

	/// <summary>
	/// Shows an OK panel while a cast is being looked at. OK returns to card selection. A click on
	/// the magic stash opens its card, and card windows offer only Close.
	/// </summary>
	class StateConfirmCast : State
	{
		ConfirmPosition ui;

		override public bool OnClickPosition(BF.Fighter.ID fighterID, BF.Stage.Position pos, List<BF.Card> cards)
		{
			if (pos == BF.Stage.Position.MagicStash)
			{
				// 神秘魔法陣
				StageFighterField field = self.stage.GetFighterField(fighterID);
				SEManager.Instance.Play("39_decide(S)", true);
				List<BF.Card> stash = new List<BF.Card>();
				stash.Add(self.engine.GetCard(field.magicStash.UniqueID));
				self.OpenConfirmCards(stash, false, false, BF.Fighter.ID.F1, false, true, ConfirmCardList.CloseButtonType.None);
				return false;
			}

			return false;
		}

		override public ConfirmCards CreateConfirmCardsWindow(BF.Card card, int index = -1)
		{
			ConfirmCardsButton.ButtonInfo[] button = null;

			button = new ConfirmCardsButton.ButtonInfo[]
			{
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Close),					// 選択肢：閉じる
			};

			return CreateConfirmCardsWindow(card, button, null, -1);
		}

		/// <summary>
		/// Returns true for every button without acting.
		/// </summary>
		override public bool OnClickConfirmCardButton(BF.Card card, ConfirmCardsButton.ButtonInfo button)
		{
			return true;
		}

		override public void Init()
		{
			EnableClickBoard(true);

			ui = ConfirmPosition.Create(UIRoot.Layer.Normal);
			ui.SetSelectButtonActive(true);
			ui.SetSelectText(ConfirmPosition.ButtonType.OK);
			ui.SetSelectCallBack(delegate
			{
				Next();
			});
			ui.SetCancelButtonActive(false);
		}

		/// <summary>
		/// Destroys the panel and locks the board before leaving. Setting ui to null keeps Exit
		/// from destroying it twice.
		/// </summary>
		void Next()
		{
			if (ui != null)
			{
				GameObject.Destroy(ui.gameObject);
				ui = null;
			}
			EnableClickBoard(false);

			self.RequestState<StatePlayTimingSelectCard>().Select();	// スキル選択に戻る
		}

		override public void Update()
		{
			FPSManager.Instance.RequestLowFPS();
		}

		override public void Exit()
		{
			if (ui != null)
			{
				GameObject.Destroy(ui.gameObject);
				ui = null;
			}
		}
	}

	/// <summary>
	/// Message sent through the room for the opponent's counterattack choice, serialized by
	/// JsonUtility. Skills are matched by data id and cards by engine id.
	/// </summary>
	[System.Serializable]
	class SelectCounterAttackMessage
	{
		public int skillID;
		public int targetCardID; // スキルの対象
		public int baseCardID; // スキルの基準
		/// <summary>
		/// Treated as empty when absent after parsing.
		/// </summary>
		public int[] targetCardIDs; // スキルの効果対象になるユニーク
	}

	/// <summary>
	/// Waits for the opponent's counterattack choice and passes it on to
	/// StateSelectCounterAttackEffect.
	/// </summary>
	class StateSelectCounterAttackNetwork : State
	{
		List<BF.Skill> skills;


		public StateSelectCounterAttackNetwork()
		{
		}

		public override void Init()
		{
		}


		public override void Exit()
		{
		}

		/// <summary>
		/// Polls one sequence message per frame. While none has arrived, a single waiting display
		/// is shown. A message that fails to parse, or parses to null, is dropped and polling goes
		/// on. An unknown skill id leaves skill null, and target ids with no engine card are
		/// skipped. SetSkills must have run before a message arrives, because the loop walks
		/// skills.
		/// </summary>
		public override void Update()
		{
			FPSManager.Instance.RequestLowFPS();

			string recv = self.PopSequenceMessage();
			if (recv == null)
			{
				if (this.self.displayAct == null)
				{
					this.self.displayAct = DisplayAct.Create(UIRoot.Layer.Normal,DisplayAct.TextType.WaitAnotherFighter, true, 0.0f, true);
				}
				return;
			}

			if (this.self.displayAct != null)
			{
				this.self.displayAct.FinishRequest();
				this.self.displayAct = null;
			}

			SelectCounterAttackMessage m;
			try
			{
				m = JsonUtility.FromJson<SelectCounterAttackMessage>(recv);
			}

			catch
			{
				return;
			}

			if (m == null)
				return;

			Dbg.Log(string.Format("m.skillID : {0}; m.targetCardID : {1}; m.baseCardID : {2}", m.skillID, m.targetCardID, m.baseCardID));


			BF.Skill skill = null;
			foreach(BF.Skill s in this.skills)
			{
				if(s != null && s.data != null && s.data.id == m.skillID)
				{
					skill = s;
					break;
				}
			}

			BF.Card targetCard = self.engine.GetCard(m.targetCardID);
			BF.Card baseCard = self.engine.GetCard(m.baseCardID);
			int[] targetCardIDs = m.targetCardIDs ?? new int[0];
			List<BF.Card> targets = new List<BF.Card>(targetCardIDs.Length);
			foreach(int id in targetCardIDs)
			{
				BF.Card card = self.engine.GetCard(id);
				if (card == null) continue;
				targets.Add(card);
			}
			self.RequestState<StateSelectCounterAttackEffect>().Set(targetCard, baseCard, skill, targets);
		}

		/// <summary>
		/// Stores the skills a received skillID is matched against.
		/// </summary>
		public void SetSkills(List<BF.Skill> skills)
		{
			this.skills = skills;
		}
	}

	partial class StateSelectCounterAttackEffect : State
	{
		/// <summary>
		/// The skill, target card, base card and effect targets passed in from
		/// StateSelectCounterAttackNetwork.
		/// </summary>
		BF.Skill skill;
		BF.Card target;
		BF.Card baseCard;
		List<BF.Card> targets;

		public StateSelectCounterAttackEffect()
		{
		}

		public override void Init()
		{
		}

	}
}
