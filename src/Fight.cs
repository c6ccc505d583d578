/*
 * Runs the battle screen's interactive selection states: choosing a counter-attack target and
 * playing its hit effect, choosing monsters to drop when an entering monster exceeds the size
 * limit (locally or from the opponent's network message), picking effect target cards from the
 * hand or field, and picking gauge cards. Control passes from StateSelectCounterAttack.Start,
 * through SelectCard, to StateSelectCounterAttackEffect.Set, whose hit-effect callback ends the
 * selection in the engine and requests StateWaitForLog. The drop states report their result to the
 * engine the same way. In a network match, each local choice is also sent as a Sequence room
 * message so the other client can replay it. StateSelectEffectTargetCards fills action.selected
 * and hands the action back through its callback, sometimes straight away when no choice is
 * needed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using BF;
using Photon;

public partial class Fight : StateMachineBehaviour<Fight>
								, IPointerClickHandler
								, IBeginDragHandler
								, IDragHandler
								, IEndDragHandler
{

	/*==========================================================================*/
	/*==========================================================================*/
	/*==========================================================================*/
	// 対象を選択する" StateSelectCounterAttack "。
	// 反撃対象を選び終えたら今度は反撃演出を行うための " StateSelectCounterAttackEffect "。
	private partial class StateSelectCounterAttackEffect : State
	{
		/* 処理ルーチン */
		// 反撃対象に対して演出を行う。
		public void Set(
			BF.Card				targetCard,
			BF.Card				baseCard,
			BF.Skill				skill,
			List <BF.Card>			targets
			){
			// Everything is stored before the hit effect starts, because OnHitEffectFinish runs
			// later and reads skill, target, baseCard and targets from these fields.
			this.skill			=skill;			// 使われたスキル。
			this.target			=targetCard;		// ターゲット。

			this.baseCard		=baseCard;		// ターゲットに向かって発動したカード。
			this.targets		=targets;		// 複数の反撃対象がいる場合に使われるのものみ。

			// The attacking card's attack type picks which hit effect is played on the target.
			string attackType	=baseCard.GetData().attackType;


			// ターゲットのフィールドマネージャを取得し、シェイクとエフェクト表示を行う。
			StageFighterField	fieldManager	=self.stage.GetFighterField(targetCard.fighter.fighterID);
			// The shake and the hit effect start together. The state then only lowers FPS in
			// Update until HitEffect calls OnHitEffectFinish.
			CameraShake.Instance.Shake();
			HitEffect.Create(UIRoot.Layer.Normal,fieldManager.GetStageCardManager(targetCard.state.position),attackType,OnHitEffectFinish);
		}

		// ヒットエフェクト再生終了後に呼ばれる。
		void OnHitEffectFinish(){
			// This hides the attacking card again, undoing the render that
			// StateSelectCounterAttack.Start turned on.
			StageFighterField fieldManager=self.stage.GetFighterField(baseCard.fighter.fighterID);
			fieldManager.GetStageCardManager(baseCard.state.position).ChangeRenderStatus(false);

			// 見た目上のターゲットの描画を戻してバトル処理へ。
			StageFighterField 	targetField		=self.stage.GetFighterField(targets[0].fighter.fighterID);
			// This restores the targets that Start hid, so they are visible again before the
			// battle processing.
			foreach (BF.Card _target in targets)
			{
				StageCardManager	target		=targetField.GetStageCardManager(_target.state.position);
				// A position with no card manager is skipped here rather than dereferenced.
				if (target!=null) target.ChangeRenderStatus(true);
			}

			// The engine receives the one chosen target, not the whole list. After that, the state
			// machine waits for the resulting log.
			self.engine.EndSelectCounterAttack(skill,target);
			self.RequestState<StateWaitForLog>();
		}



		/* 制御 */
		// 描画FPSを抑える。
		public override void Update(){
			// Only FPS throttling happens per frame. Progress is driven by the hit-effect
			// callback.
			FPSManager.Instance.RequestLowFPS();
		}












		/* 終了関連 */
		public override void Exit(){
		}
	}



	/* 反撃対象の選択 */
	private class StateSelectCounterAttack : State
	{
		/* 内部変数 */
		StageFighterField	field;
		/// <summary>
		/// This is created only when there is more than one target. In the single-target path it
		/// stays null, which is why Exit checks it before closing.
		/// </summary>
		ConfirmPosition		ui;

		/// <summary>
		/// Only skills[0] is ever read: its ID goes into the network message, and it is passed on
		/// to the effect state.
		/// </summary>
		List <BF.Skill>		skills;
		BF.Card					baseCard;
		List <BF.Card>		targets;



		/* 処理ルーチン */
		// カード確認ウィンドウ作成時に呼ばれるオーバライドメソッド。
		public override ConfirmCards CreateConfirmCardsWindow(BF.Card card,int index = -1)
		{
			// Inspecting a card here offers only Cancel. The target is chosen by clicking the
			// field, not from this window.
			List<ConfirmCardsButton.ButtonInfo> 	buttonInfos	=new List<ConfirmCardsButton.ButtonInfo>();
			// いいえ（キャンセル）ボタン。
			buttonInfos.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Cancel));
			return CreateConfirmCardsWindow(card,buttonInfos.ToArray());
		}

		/// <summary>
		/// This is set once SelectCard runs, so further field clicks are refused. It is cleared in
		/// Init and by the multi-target cancel callback.
		/// </summary>
		bool alreadySelect;

		// カード確認ウィンドウの決定ボタンが押された。
		public override bool OnClickConfirmCardButton (BF.Card card,ConfirmCardsButton.ButtonInfo button)
		{
			ConfirmCardsButton.ButtonInfo.Type	type = button.type;
			// ConfirmField returns true. For any other button, board clicks are switched back on
			// and false is returned.
			if (type == ConfirmCardsButton.ButtonInfo.Type.ConfirmField) 
			{
				return true;
			}
			EnableClickBoard(true);

			return false;
		}

		// カード確認ウィンドウで使われるボタンを作る。
		public override ConfirmCardsButton.ButtonInfo[] CreateConfirmCardsButtons(BF.Card card)
		{
			List<ConfirmCardsButton.ButtonInfo> buttonInfos = new List<ConfirmCardsButton.ButtonInfo> ();
			buttonInfos.Add (new ConfirmCardsButton.ButtonInfo (
				ConfirmCardsButton.ButtonInfo.Type.Cancel));
			return buttonInfos.ToArray ();
		}


		// フィールド選択時に呼ばれる。
		public override bool OnClickPosition(BF.Fighter.ID fighterID,BF.Stage.Position pos,List<BF.Card> cards)
		{
			// 敵のフィールドを押したのは無視。
			if (field.IsEnemy && (fighterID==self.myFighterID)) return false;

			// 選択された部分でなかったらスルー。
			if (!field.IsPositionSelectable(pos))
			{
				// On a position that isn't selectable, a click on cards returns false so that
				// later handling still runs, while a click on an empty spot returns true and is
				// swallowed.
				if (cards!=null && cards.Count > 0) return false;
				return true;
			}
			//----------------------------------------------
			// #53348 許す。
			//----------------------------------------------
			if (alreadySelect) return false;


			// 対象を選択完了させて次の演出へ。
			SelectCard(cards[0]);

			// cards[0] is passed to SelectCard, so a selectable position is expected to hold at
			// least one card.
			return true;		// 選択できる場所だったので次を処理しない。
		}


		/* 制御 */
		/* 内部からの呼び出し */
		public void Start(List <BF.Skill> 						skills,
						  List <BF.Card> 						targets,
						  BF.Card 								baseCard
		){
			// Start uses field, which Init sets, so Init must have run before this is called.
			this.skills		=skills;
			this.baseCard	=baseCard;		// ターゲットに向かって発動したカード。
			this.targets	=targets;


			// 対象をクリックできるように。
			foreach (BF.Card target in targets) field.SetPositionSelectable(target.state.position,true);
			// Board clicks are enabled before the single-target shortcut below. SelectCard
			// switches them off again on that path.
			EnableClickBoard(true);


			// 向かってくるカード側のフィールドマネージャを取得し、
			// 攻撃カードのレンダリングをオンにする。
			StageFighterField	baseField	=self.stage.GetFighterField(baseCard.fighter.fighterID);
			StageCardManager	baseManager	=baseField.GetStageCardManager(baseCard.state.position);
			// The attacking card is made visible for the counter-attack presentation, and
			// OnHitEffectFinish hides it again.
			baseManager.ChangeRenderStatus(true);


			// 次に受けるであろうカードをオフにする。
			StageFighterField	targetField	=self.stage.GetFighterField(targets[0].fighter.fighterID);
			foreach (BF.Card target in targets)
			{
				StageCardManager	targetManager	=targetField.GetStageCardManager(target.state.position);
				// Unlike OnHitEffectFinish, this loop does no null check, so every target position
				// must have a card manager.
				targetManager.ChangeRenderStatus(false);
			}




			// 対象が1体だけならば対象選択を飛ばして次の演出へ。
			if (targets.Count<=1)
			{
				// With one target the choice is automatic. isSingle makes SelectCard send the
				// message and go straight to the effect state, without creating the
				// ConfirmPosition UI.
				SelectCard(targets[0],true);
				return;
			}


			// UI表示。
			ui				=ConfirmPosition.Create(UIRoot.Layer.Normal);
			// Both buttons stay off until SelectCard picks a target. Cancel then turns them off
			// again.
			ui.SetCancelButtonActive(false);			// スキル選択画面はキャンセルボタンを非アクティブに。
			ui.SetSelectButtonInteractable(false);		// ターゲット選択ボタンを非アクティブに。
			ui.SetSelectText(ConfirmPosition.ButtonType.Attack);
			ui.SetCancelText(ConfirmPosition.ButtonType.UnDo);
		}



		/* 初期化関連 */
		// スキルがクリックされたか、スキル選択を終了した直後に呼び出される。
		public override void Init(){
			// The selectable positions belong to the turn fighter's field, which is where the
			// counter-attack targets are looked up.
			field						=self.stage.GetFighterField(self.engine.turnFighterID);
			self.navigation.SetLabel("MSG3128");


			// The one-pick guard is reset for each entry into this state.
			alreadySelect=false;
		}




		/* 終了関連 */
		//-----------------------------------------------
		// 演出を終了して次のステートへ。
		//-----------------------------------------------
		public override void Exit(){
			// The cleanup runs for both the single-target path and the multi-target path,
			// whichever was taken.
			EnableClickBoard(false);

			if (ui != null)
			{
				ui.Close ();
				ui		= null;
			}



			// Clearing both the selectable and the selected flags leaves no highlights on the
			// field for the next state.
			field.SetPositionSelectableAll(false);
			field.SetPositionSelectedAll(false);
		}




		/* 制御 */
		// 描画FPSを抑える。
		public override void Update(){
			FPSManager.Instance.RequestLowFPS();
		}

		/// <summary>
		/// SelectCard plays the selection effect, shows the power comparison, and then either
		/// finishes at once (isSingle) or waits for the Select and Cancel buttons.
		/// </summary>
		private void SelectCard(BF.Card target,bool isSingle = false)
		{
			//------------------------------------------------------
			// 味方カードを選んだ瞬間の演出。
			//------------------------------------------------------
			StageFighterField fieldAnother	=self.stage.GetFighterField(self.engine.anotherFighterID);
			// The attacking card is looked up on the non-turn fighter's field and the target on
			// the turn fighter's field, so baseCard must sit on the other side from the targets.
			StageFighterField fieldTurn	=self.stage.GetFighterField(self.engine.turnFighterID);
			StageCardManager manager		=fieldAnother.GetStageCardManager(baseCard.state.position);
			manager.SelectAttackEffect(
				manager.transform,
				fieldTurn.GetStageCardManager(target.state.position).transform,
				isCollaborate: false,
				isEnemy: field.IsEnemy);

			//------------------------------------------------------
			// 簡易戦力比較の表示。
			//------------------------------------------------------
			if (!BattleCompare.IsInstance) 
			{
				BattleCompare.Create (UIRoot.Layer.Normal);
			}

			if(BattleCompare.IsInstance)
			{

				// The player's card always fills slot F1. If the attacking card is mine, F1 shows
				// its offense with strike and F2 shows the target's defense. Otherwise, F1 shows
				// my target's defense and F2 shows the opponent's offense.
				bool baseCardIsMine = baseCard.fighter.fighterID == self.myFighterID;
				if(baseCardIsMine)
				{
					BattleCompare.instance.SetNumF1(baseCard.param.offense , true , baseCard.param.strike);
					BattleCompare.instance.SetNumF2(target.param.defense , false , -1);
				}
				else
				{
					BattleCompare.instance.SetNumF1(target.param.defense , false , -1);
					BattleCompare.instance.SetNumF2(baseCard.param.offense , true , baseCard.param.strike);
				}
			}

			//------------------------------------------------------
			// 単体選択ならば処理を終えて次のステートへ若しくは、ターゲット表示を変更して待機。
			//------------------------------------------------------
			if (!isSingle)
			{
				// For multiple targets, picking a card only arms the buttons. The choice is
				// committed by the select callback below.
				ui.SetSelectButtonInteractable(true);
				ui.SetCancelButtonActive(true);
				//-----------------------------------
				// ターゲット決定時。
				//-----------------------------------
				ui.SetSelectCallBack(delegate () {
					// The select callback repeats the single-target steps below: it stops clicks,
					// sends the network message, clears highlights, ends the effect and closes the
					// comparison.
					EnableClickBoard(false);

					if (self.isNetworkVs)
					{
						// The message carries the skill, the chosen target, the attacker and the
						// full target list by uniqueID, so the receiving side can rebuild the same
						// Set call.
						SelectCounterAttackMessage m = new SelectCounterAttackMessage();
						m.skillID		= skills[0].data.id;
						m.targetCardID	= target.uniqueID;
						m.baseCardID	= baseCard.uniqueID;
						m.targetCardIDs	= new int[targets.Count];
						for (int i = 0 ; i < targets.Count ; i++) { m.targetCardIDs[i] = targets[i].uniqueID; }
						PhotonManager.Instance.SendRoomMessage(PhotonManager.Message.Type.Sequence, JsonUtility.ToJson(m));
					}

					field.SetPositionSelectableAll(false);
					field.SetPositionSelectedAll(false);

					// The selection effect started at the top of SelectCard is ended before the
					// state changes.
					manager.FinishSelectAttackEffect();
					//-------------------------------
					// 簡易戦力比較の削除。
					//-------------------------------
					if (BattleCompare.IsInstance) BattleCompare.instance.Close();
					// 次のステートへ。
					self.RequestState<StateSelectCounterAttackEffect>().Set(target,baseCard,skills[0],targets);
				});
				//-----------------------------------
				// ターゲット選択やり直しキャンセル時。
				//-----------------------------------
				ui.SetCancelCallBack(delegate () {
					// Cancel clears the highlight, reopens the field for clicking, hides the
					// buttons and deletes the comparison panel. Resetting alreadySelect lets the
					// next click pick again.
					field.SetPositionSelectedAll(false);
					EnableClickBoard(true);
					ui.SetCancelButtonActive(false);		// スキル選択画面はキャンセルボタンを非アクティブに。
					ui.SetSelectButtonInteractable(false);	// ターゲット選択ボタンを非アクティブに。

					manager.FinishSelectAttackEffect();
					//-------------------------------
					// 簡易戦力比較の削除。
					//-------------------------------
					if (BattleCompare.IsInstance) BattleCompare.instance.Delete();

					alreadySelect	=false;
				});
				// 決定演出用にターゲットを取りあえず描画を有効にすること。
				field.SetPositionSelectedAll(false);
				// Only the picked position stays highlighted, so choosing a different card after a
				// cancel moves the highlight.
				field.SetPositionSelected(target.state.position,true);
			}
			else
			{
				// The single-target path commits immediately with the same steps as the select
				// callback.
				EnableClickBoard(false);

				if (self.isNetworkVs)
				{
					SelectCounterAttackMessage m = new SelectCounterAttackMessage();
					m.skillID		= skills[0].data.id;
					m.targetCardID	= target.uniqueID;
					m.baseCardID	= baseCard.uniqueID;
					m.targetCardIDs	= new int[targets.Count];
					for (int i = 0 ; i < targets.Count ; i++) { m.targetCardIDs[i] = targets[i].uniqueID; }
					PhotonManager.Instance.SendRoomMessage(PhotonManager.Message.Type.Sequence, JsonUtility.ToJson(m));
				}

				field.SetPositionSelectableAll(false);
				field.SetPositionSelectedAll(false);

				manager.FinishSelectAttackEffect();
				//-------------------------------
				// 簡易戦力比較の削除。
				//-------------------------------
				if (BattleCompare.IsInstance) BattleCompare.instance.Close();

				// Control passes to the effect state, whose Set starts the hit effect.
				self.RequestState<StateSelectCounterAttackEffect>().Set(target,baseCard,skills[0],targets);
			}




			//--------------------------------------------
			// 決定演出用に、最初の1回だけしか処理しないフラグを立てる。
			//--------------------------------------------
			//--------------------------------------------
			// #53348 許す。
			//--------------------------------------------
			alreadySelect=true;
		}
	}




	/// <summary>
	/// The Serializable attribute lets JsonUtility write and read this class on both sides of a
	/// network match.
	/// </summary>
	[System.Serializable]
	private class SelectDropsByMonsterSizeOverMessage
	{
		/// <summary>
		/// Holds the uniqueIDs of the monsters that the opponent chose to drop.
		/// </summary>
		public int[]	drops;
	}

	/// <summary>
	/// Used on the waiting side of a network match: it polls each frame for the opponent's drop
	/// message and applies it as if it had been chosen locally.
	/// </summary>
	private class StateSelectDropsByMonsterSizeOverNetwork : State
	{
		public override void Init() {}
		public override void Exit() {}

		public override void Update()
		{
			FPSManager.Instance.RequestLowFPS();
			// While no message has arrived, a waiting display is created once and kept until a
			// message is popped.
			var msg = self.PopSequenceMessage();
			if (msg == null)
			{
				if (self.displayAct == null)
				{
					self.displayAct	= DisplayAct.Create(UIRoot.Layer.Normal,
											DisplayAct.TextType.WaitAnotherFighter
											,true			// アニメーションフラグ
											,0.0f			// フィールドY座標
											,true			// カードフィールドは不要
						);
				}
				return;
			}
			// The waiting display is finished as soon as any message arrives, even one that later
			// fails to parse.
			if (self.displayAct != null)
			{
				self.displayAct.FinishRequest();
				self.displayAct	= null;
			}
			SelectDropsByMonsterSizeOverMessage m;
			// A message that can't be parsed has already been popped, so it is discarded, and
			// polling resumes next frame.
			try{ m = JsonUtility.FromJson<SelectDropsByMonsterSizeOverMessage>(msg); } catch { return; }
			if (m == null || m.drops == null) return;

			// Each ID must name a card owned by the opponent, in a monster position, and not
			// already listed. Any failure abandons the whole message.
			BF.Fighter.ID fid = BF.Fighter.GetAnotherFighterID(self.myFighterID);
			var drops = new List<BF.Card>(m.drops.Length);
			foreach (var id in m.drops)
			{
				var card = self.engine.GetCard(id);
				if (card == null || card.fighter == null || card.fighter.fighterID != fid) return;
				if (!BF.Stage.monsterPositions.Contains(card.state.position)) return;
				if (drops.Contains(card)) return;
				drops.Add(card);
			}
			// The same engine pair as the local OnSelect is called, so both clients apply an
			// identical drop.
			self.engine.SelectDropsByMonsterSizeOver(self.engine.GetFighter(fid), drops);
			self.engine.EndSelectDropsByMonsterSizeOver();

			self.RequestState<StateWaitForLog>();
		}
	}

	// 上限を超えるモンスター入場時ドロップ対象選択ステート
	private class StateSelectDropsByMonsterSizeOver : State
	{
		/// <summary>
		/// The candidate cards and the marked drops are kept apart. drops is always a subset of
		/// cards, which OnClickPosition checks.
		/// </summary>
		ConfirmPosition		ui;
		StageFighterField	field;
		List<BF.Card>			cards = new List<BF.Card>();
		List<BF.Card>			drops = new List<BF.Card>();
		BF.Fighter				fighter;
		/// <summary>
		/// The size limit comes from the log, and UpdateUI compares the engine's size calculation
		/// against it.
		/// </summary>
		int					targetSize;


		void OnSelect()
		{
			// In a network match, the local choice is sent first so the opponent's
			// StateSelectDropsByMonsterSizeOverNetwork can replay it.
			if (self.isNetworkVs)
			{
				var m = new SelectDropsByMonsterSizeOverMessage();
				m.drops	= new int[drops.Count];
				for (int i=0; i<drops.Count; i++){ m.drops[i]	= drops[i].uniqueID; }
				PhotonManager.Instance.SendRoomMessage(PhotonManager.Message.Type.Sequence, JsonUtility.ToJson(m));
			}

			self.engine.SelectDropsByMonsterSizeOver(fighter, drops);
			self.engine.EndSelectDropsByMonsterSizeOver();

			self.RequestState<StateWaitForLog>();
		}

		/// <summary>
		/// Cancel discards every marked drop, rather than only the last one, and makes each
		/// candidate position selectable again.
		/// </summary>
		void OnCancel()
		{
			field.SetPositionSelectableAll(false);
			field.SetPositionSelectedAll(false);
			foreach (var c in cards) { field.SetPositionSelectable(c.state.position, true); }
			drops.Clear();
			UpdateUI();
		}

		/// <summary>
		/// Example: with a limit of 3 and a computed size of 4, the text reads red "4/3" and Select
		/// is disabled. Once the marked drops bring the size to 3 or below, it reads "3/3" and
		/// Select is enabled.
		/// </summary>
		void UpdateUI()
		{
			int currentSize = self.engine.CalcMonsterSize(fighter, drops, null, BF.Stage.Position.Free);
			var text = string.Format("{0}/{1}", currentSize, targetSize);
			if (currentSize > targetSize) { text = string.Format("<color=red>{0}</color>/{1}", currentSize, targetSize); }
			// Confirm is enabled once the marked drops bring the size total within the limit.
			ui.SetSelectButtonInteractable(currentSize <= targetSize);
			ui.SetText(text);
		}


		/* 初期化関連 */
		public override void Init()
		{
			// The first fighter entry in the log is the one that must drop, and its first card is
			// the monster that is entering.
			var log			=	self.currentLog.fighters[0];
			fighter			=	self.engine.GetFighter(log.fighterID);
			if (self.myFighterID == fighter.fighterID)
			{
				self.navigation.SetLabel("MSG5059");
			}
			else
			{
				self.navigation.SetLabel("MSG9020");
			}

			// The limit is read before any UI is built, because UpdateUI at the end of Init needs
			// it.
			targetSize		=	log.limitSize;
			var entryCard	=	log.cards[0].card;
			field			=	self.stage.GetFighterField(fighter.fighterID);
			// Empty positions are skipped, as is a position holding only the entering card. Every
			// other monster position has all of its cards added, and the position becomes
			// clickable.
			foreach (var p in BF.Stage.monsterPositions)
			{
				var cl = fighter.GetCardList(p).cards;
				if (cl==null || cl.Count<=0) continue;
				if (cl.Contains(entryCard) && cl.Count<=1) continue;
				cards.AddRange(cl);
				field.SetPositionSelectable(p, true);
			}
			// The entering card is removed from the candidates even when it shares a position with
			// other cards, so it can never be marked for dropping.
			cards.Remove(entryCard);
			EnableClickBoard(true);
			
			ui		= ConfirmPosition.Create(UIRoot.Layer.Normal);
			ui.SetSelectButtonInteractable(false);
			ui.SetSelectCallBack(OnSelect);
			ui.SetCancelCallBack(OnCancel);
			ui.SetTextArea(true);
			UpdateUI();
		}


		/// <summary>
		/// Exit removes the highlights and closes the ConfirmPosition UI.
		/// </summary>
		public override void Exit()
		{
			field.SetPositionSelectableAll(false);
			field.SetPositionSelectedAll(false);
			if (ui != null)
			{
				ui.Close ();
				ui		= null;
			}
		}


		// フィールド選択時に呼ばれる。
		public override bool OnClickPosition(BF.Fighter.ID fighterID,BF.Stage.Position pos,List<BF.Card> cards)
		{
			// A click on an empty position is swallowed. Clicks off monster positions, or on cards
			// that are not candidates or already marked, return false.
			if (cards.Count <= 0) return true;
			if (!BF.Stage.monsterPositions.Contains(pos)) return false;
			if (!this.cards.Contains(cards[0])) return false;
			if (drops.Contains(cards[0])) return false;
			SEManager.Instance.Play("39_decide(S)");
			drops.Add(cards[0]);
			// A click marks only the top card, cards[0], of the position.
			field.SetPositionSelected(cards[0].state.position, true);
			UpdateUI();
			return true;
		}

		// カード確認ウィンドウ作成時に呼ばれるオーバライドメソッド。
		public override ConfirmCards CreateConfirmCardsWindow(BF.Card card,int index = -1)
		{
			ConfirmCardsButton.ButtonInfo[] buttons = null;
			// Select is offered only for an unmarked candidate while nothing is marked yet. Once
			// any drop exists, every window shows Cancel only.
			if (!cards.Contains(card) || drops.Contains(card) || drops.Count > 0)
			{
				buttons = new ConfirmCardsButton.ButtonInfo[] {
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Cancel),
				};
			}
			else
			{
				buttons = new ConfirmCardsButton.ButtonInfo[] {
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Cancel),
					new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Select),
				};
			}
			return CreateConfirmCardsWindow(card,buttons);
		}

		// カード確認ウィンドウの決定ボタンが押された時に呼ばれるオーバライドメソッド。
		public override bool OnClickConfirmCardButton(BF.Card card,ConfirmCardsButton.ButtonInfo button)
		{
			switch (button.type)
			{
				case ConfirmCardsButton.ButtonInfo.Type.Select:
					// The card is marked just as a field click would mark it, and the size text is
					// refreshed.
					drops.Add(card);
					field.SetPositionSelected(card.state.position, true);
					UpdateUI();
					break;
				case ConfirmCardsButton.ButtonInfo.Type.Unselect:
					drops.Remove(card);
					field.SetPositionSelected(card.state.position, false);
					UpdateUI();
					break;
				default:
					break;
			}
			return false;
		}
	}

	/// <summary>
	/// Lets a fighter pick the target cards for an effect, from the hand UI or from highlighted
	/// field positions, and returns the filled SelectTargetAction through callback. A null is
	/// returned on a cancel that discards the action.
	/// </summary>
	private class StateSelectEffectTargetCards : State
	{
		public delegate void OnCallback(BF.Engine.SelectTargetAction action);


		BF.Card						card;
		OnCallback					callback;
		BF.Engine.SelectTargetAction	action;
		BF.Fighter						fighter;
		/// <summary>
		/// When true, the selectable cards are shown in the hand UI. When false, they are picked on
		/// the field, and CreateConfirmCardsWindow may select a magic card's target immediately.
		/// </summary>
		bool						renderHand;

		public StateSelectEffectTargetCards() {}


		// カード確認ウィンドウ作成時に呼ばれるオーバライドメソッド。
		public override ConfirmCards CreateConfirmCardsWindow(BF.Card card,int index = -1)
		{
			List<ConfirmCardsButton.ButtonInfo> 	buttonInfos	=new List<ConfirmCardsButton.ButtonInfo>();

			buttonInfos.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Cancel));

			// Selectable cards are matched by uniqueID, and already-picked cards by reference. A
			// card that isn't selectable gets Cancel only.
			if (action.selectableCards.Find(s => s.uniqueID == card.uniqueID)==null)
			{
			}
			else if (action.selected.Find(s => s.card == card) != null)
			{
				buttonInfos.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Unselect));
			}
			else switch (action.type)
			{
				case BF.Engine.SelectTargetAction.Type.CallCards:
				case BF.Engine.SelectTargetAction.Type.CallCardsAndPositions:
					buttonInfos.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Call));
					// BuddyCall is offered only for a buddy monster whose fighter has not yet made
					// a buddy call, and only while no other pick in this action is a buddy, so one
					// action holds at most one buddy pick.
					if (card.isBuddyMonster && !card.fighter.buddyCallDone)
					{
						if (action.selected.Find(s => s.buddy)==null)
						{
							buttonInfos.Add(
								new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.BuddyCall));
						}
					}
					break;
				default:
					// When the effect's source card is not Magic, Select is always offered. For
					// Magic, Select appears only when the hand is shown. Otherwise, the card is
					// selected at once and no window opens, shown by the null return.
					if (this.card.type !=BF.Data.Card.Type.Magic)
					{
						buttonInfos.Add(
							new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Select));
					}
					else if ((action.selectableCards.Count > 0) && renderHand)
					{
						buttonInfos.Add(
							new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Select));
					}
					else
					{
						var button	= new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Select);
						OnClickConfirmCardButton(card, button);
						return null;
					}
					break;
			}
			return CreateConfirmCardsWindow(card,buttonInfos.ToArray());
		}


		// カード確認ウィンドウの決定ボタンが押された。
		public override bool OnClickConfirmCardButton (BF.Card card,ConfirmCardsButton.ButtonInfo button)
		{
			bool isCallback		= false;
			switch (button.type)
			{
				case ConfirmCardsButton.ButtonInfo.Type.Call:
				case ConfirmCardsButton.ButtonInfo.Type.BuddyCall:
				case ConfirmCardsButton.ButtonInfo.Type.Select:
					var s	= new BF.Engine.SelectTargetAction.Selected();
					s.card	= card;
					s.buddy	= (button.type==ConfirmCardsButton.ButtonInfo.Type.BuddyCall);
					action.selected.Add(s);
					// The counter shows the number picked and whether it has reached action.num.
					self.handUI.ChangeSelectNum(action.selected.Count,(action.num<=action.selected.Count));
					self.handUI.StartSelectEffect(card);
					// With num 1 under Equal or LessEqual, the first pick completes the action
					// immediately. UpdateUI is then skipped, because the callback has already
					// ended the selection.
					if (action.num == 1)
					{
						if ((action.numType == BF.Engine.SelectTargetAction.NumType.Equal) ||
							(action.numType == BF.Engine.SelectTargetAction.NumType.LessEqual))
						{
							OnSelectCallback(SelectHandCards.CallbackType.Decide,null);
							isCallback		= true;
						}
					}

					break;
				case ConfirmCardsButton.ButtonInfo.Type.Unselect:
					self.handUI.FinishSelectEffect(card);
					// Every pick of this card is removed, by reference.
					action.selected.RemoveAll(s => s.card == card);
					break;
				default:
					break;
			}
			if (!isCallback) UpdateUI();
			return false;
		}


		// 手札選択UIの設定。
		public override SelectHandCards SetUpConfirmHandCard()
		{
			return self.handUI;
		}
		// カード確認ウィンドウで使われるボタンを作る。
		public override ConfirmCardsButton.ButtonInfo[] CreateConfirmCardsButtons(BF.Card card)
		{
			List<ConfirmCardsButton.ButtonInfo> 	buttonInfos	=new List<ConfirmCardsButton.ButtonInfo>();

			buttonInfos.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Cancel));

			// This mirrors CreateConfirmCardsWindow, except that a Magic source with the hand
			// hidden simply gets no Select button instead of an immediate pick.
			if (action.selectableCards.Find(s => s.uniqueID == card.uniqueID)==null)
			{
			}
			else if (action.selected.Find(s => s.card == card) != null)
			{
				buttonInfos.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Unselect));
			}
			else switch (action.type)
			{
				case BF.Engine.SelectTargetAction.Type.CallCards:
				case BF.Engine.SelectTargetAction.Type.CallCardsAndPositions:
					buttonInfos.Add(new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Call));
					if (card.isBuddyMonster && !card.fighter.buddyCallDone)
					{
						if (action.selected.Find(s => s.buddy)==null)
						{
							buttonInfos.Add(
								new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.BuddyCall));
						}
					}
					break;
				default:
					if (this.card.type !=BF.Data.Card.Type.Magic)
					{
						buttonInfos.Add(
							new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Select));
					}
					else if ((action.selectableCards.Count > 0) && renderHand)
					{
						buttonInfos.Add(
							new ConfirmCardsButton.ButtonInfo(ConfirmCardsButton.ButtonInfo.Type.Select));
					}
					break;
			}
			return buttonInfos.ToArray();
		}


		// 表示される手札を取得。
		public override bool RenderCurrentHand()
		{
			return true;
		}

		/// <summary>
		/// Dispatches the hand UI's buttons: Decide returns the action, Cancel may return it empty
		/// or return null, and PreDecideDialog adjusts the confirmation text.
		/// </summary>
		private void OnSelectCallback(SelectHandCards.CallbackType type, BF.Card card)
		{
			switch (type)
			{
				case SelectHandCards.CallbackType.Cancel:
					// Cancel discards the picks; under LessEqual the action still goes back, with
					// no picks, unless the hand UI is in DontCall mode, and every other count
					// type returns null.
					action.selected	= null;
					if (action.numType == BF.Engine.SelectTargetAction.NumType.LessEqual)
					{
						if (self.handUI.CurrentButtonType() != SelectHandCards.ButtonType.DontCall)
						{
							callback(action);
						}
						else
						{
							callback(null);
						}
					}
					else
					{
						callback(null);
					}
					break;
				case SelectHandCards.CallbackType.Decide:
					callback(action);
					break;
				case SelectHandCards.CallbackType.PreDecideDialog:
					// For TargetCards under LessEqual within the limit, the decide dialog text is
					// built from message MSG3133, with the current pick count as its argument.
					if ((action.type == BF.Engine.SelectTargetAction.Type.TargetCards)
						&& (action.numType == BF.Engine.SelectTargetAction.NumType.LessEqual)
						&& (action.num >= action.selected.Count))
					{
						self.handUI.decideText	= MessageManager.Instance.GetMessage("MSG3133",new string[]{action.selected.Count.ToString()});
					}
					break;
				default:
					// A debug button gives no card; it is not taken while targets are picked.
					if (card != null)
					{
						CommonSelectHandCardsCallback(type,card);
					}
					break;
			}
		}


		/* 処理ルーチン */
		/* 更新関連 */
		// UI更新。
		private void UpdateUI()
		{
			// Example: under Equal with num 3, Decide is enabled only at exactly 3 picks. Under
			// GreaterEqual with num 0, Decide and Cancel are both on from the start. When num is
			// 1, Decide stays off, because the first pick decides directly.
			bool enableDecide	= false;
			bool enableCancel	= false;
			switch (action.numType)
			{
				case BF.Engine.SelectTargetAction.NumType.Equal:
					if (action.num == 1)
					{
					}
					else
					{
						enableDecide	= (action.num == action.selected.Count);
						if (action.num<=0) enableCancel	= true;
					}
					break;
				case BF.Engine.SelectTargetAction.NumType.GreaterEqual:
					enableDecide	= (action.num <= action.selected.Count);
					if (action.num<=0) enableCancel	= true;
					break;
				case BF.Engine.SelectTargetAction.NumType.LessEqual:
					if (action.num == 1)
					{
					}
					else
					{
						enableDecide	= (action.num >= action.selected.Count);
					}
					// LessEqual always allows Cancel, which OnSelectCallback turns into returning
					// the action with no picks.
					enableCancel	= true;
					break;
				default:
					break;
			}

			if (self.handUI != null)
			{
				self.handUI.decideButton.SetActive(enableDecide);
				self.handUI.cancelButton.SetActive(enableCancel);
				if (enableDecide)
				{
					// The pick-count area is shown only when more than one card can be picked.
					if (action.num > 1)
					{
						self.handUI.SelectNumAreaActive(true);
						self.handUI.ChangeSelectNum(action.selected.Count,(action.num<=action.selected.Count));
						self.handUI.isRenderYesNoDialog		= false;
					}
				}
			}
		}

		/* 設定関連 */
		public void SetAction(
			BF.Fighter					fighter,
			BF.Engine.SelectTargetAction	action,
			BF.Card							card,
			OnCallback					callback
		){
			// The fields must be stored first, because callback can be invoked inside this method
			// and the other handlers read action and fighter.
			this.action				= action;
			this.callback			= callback;
			this.card				= card;
			this.fighter			= fighter;
			// Each call starts with a fresh list of picks, so nothing carries over from a previous
			// use of the same action.
			action.selected			= new List<BF.Engine.SelectTargetAction.Selected>();
			// With nothing selectable, the action is returned at once with an empty selection, and
			// no UI is set up.
			if ((action.selectableCards == null) || (action.selectableCards.Count <= 0))
			{
				callback(action);
				return;
			}

			// 全員召喚なら選択の必要なし。
			switch (action.type)
			{
				case BF.Engine.SelectTargetAction.Type.CallCards:
					// When every selectable card must be called (for example, num 2 with 2
					// selectable), all of them are picked automatically. The exception is a buddy
					// monster that could still be buddy-called, because that choice is left to the
					// player.
					if ((action.numType == BF.Engine.SelectTargetAction.NumType.Equal) &&
						(action.num == action.selectableCards.Count))
					{
						if (!fighter.buddyCallDone)
						{
							if (action.selectableCards.Find(c => c.isBuddyMonster) != null)
							{
								break;
							}
						}
						foreach (var c in action.selectableCards)
						{
							var s	= new BF.Engine.SelectTargetAction.Selected();
							s.card	= c;
							action.selected.Add(s);
						}
						callback(action);
						return;
					}
					break;
				// TargetCards takes the same all-cards shortcut, with no buddy exception.
				case BF.Engine.SelectTargetAction.Type.TargetCards:
					if ((action.numType == BF.Engine.SelectTargetAction.NumType.Equal) &&
						(action.num == action.selectableCards.Count))
					{
						foreach (var c in action.selectableCards)
						{
							var s	= new BF.Engine.SelectTargetAction.Selected();
							s.card	= c;
							action.selected.Add(s);
						}
						callback(action);
						return;
					}
					break;
				default:
					break;
			}


			//-------------------------------------------------
			// 選択カードが全員選択された時の文言を変更。
			//-------------------------------------------------
			{
				// For call actions, the cancel button becomes "DontCall" with its own text, and
				// OnSelectCallback checks that mode on Cancel.
				SelectHandCards.ButtonType buttonType 	= SelectHandCards.ButtonType.Cancel;
				string cancelButtonTextId 					= "MSG3075";
				if(action.type == BF.Engine.SelectTargetAction.Type.CallCards || action.type == BF.Engine.SelectTargetAction.Type.CallCardsAndPositions)
				{
					buttonType = SelectHandCards.ButtonType.DontCall;
					cancelButtonTextId = "MSG3121";
				}


				EnableClickBoard(true);
				if ((action.selectableCards != null) && (action.selectableCards.Count > 0))
				{
					// If any selectable card lies outside the attacker positions, the selection
					// moves to the hand UI, which also renders positions.
					foreach (var c in action.selectableCards)
					{
						if (!BF.Stage.attackerPositions.Contains(c.state.position))
						{
						renderHand								= true;
						self.handUI.IsRenderPos					= true;
						break;
						}
					}
				}

				//状態異常でエフェクトが対象外の場合の処理追加
				if ((action.refines != null) && (action.refines.Length > 1))
				{
					// An action with more than one refine entry always uses the hand UI.
					renderHand								= true;
					self.handUI.IsRenderPos					= true;
				}




				if (renderHand)
				{
					// The hand UI shows only the selectable cards and routes its buttons to
					// OnSelectCallback.
					self.handUI.ReInitialize(action.selectableCards, OnSelectCallback, buttonType,
						MessageManager.Instance.GetMessage(cancelButtonTextId));
				}
				else
				{
					self.handUI.ReInitialize(null, OnSelectCallback, buttonType,
						MessageManager.Instance.GetMessage(cancelButtonTextId));
					if ((action.selectableCards != null) && (action.selectableCards.Count > 0))
					{
						foreach (var c in action.selectableCards)
						{
							var field				= self.stage.GetFighterField(c.fighter.fighterID);
							var pos					= c.state.position;
							// Cards in the Item position are highlighted at the Flag position on
							// the field.
							if (pos == BF.Stage.Position.Item) pos = BF.Stage.Position.Flag;
							field.SetPositionSelectable(pos,true);
						}
					}
				}

				UpdateUI();
				// For a Magic source, the cancel button is forced visible even if UpdateUI hid it,
				// and the Yes/No dialog is turned off.
				if (card.type == BF.Data.Card.Type.Magic)
				{
					self.handUI.cancelButton.gameObject.SetActive(true);
					self.handUI.isRenderYesNoDialog			= false;
				}
				if (action.type == BF.Engine.SelectTargetAction.Type.CallCards)
				{
					self.handUI.isRenderYesNoDialog			= false;
				}
			}

			// The prompt differs when the opponent, not the local player, is the one choosing.
			if (fighter.fighterID == self.myFighterID)
			{
				self.navigation.text.text					= MessageManager.Instance.GetMessage("MSG3112");
			}
			else
			{
				self.navigation.text.text					= MessageManager.Instance.GetMessage("MSG9028");
			}
		}


		/* 初期化関連 */
		// スキルがクリックされたか、スキル選択を終了した直後に呼び出される。
		public override void Init(){}
		public override void Exit ()
		{
			// The hand UI is reset to the fighter's full hand with no callback, and every
			// fighter's field is cleared of selectable positions.
			self.handUI.ReInitialize(fighter.hand.cards,null,SelectHandCards.ButtonType.Cancel,null);
			self.handUI.ResetCallback(null);
			self.handUI.DisableButtons();

			foreach (BF.Fighter.ID f in BF.Fighter.IDs)
			{
				var field	= self.stage.GetFighterField(f);
				field.SetPositionSelectableAll(false);
			}
		}




		public override void Update()
		{
			FPSManager.Instance.RequestLowFPS();
		}
	}

	//----------------------------------------------
	// ゲージ選択用の対象カード選択ステート。
	//----------------------------------------------
	private partial class StateSelectGauge : State
	{
		/// <summary>
		/// Shown by the owning flow and set to null when it reports Cancel or Decide, so SetUI must
		/// not run after either of those.
		/// </summary>
		SelectGauge				ui;
		OnCallback				callback;
		/// <summary>
		/// The gauge cards the player has currently ticked, kept in step with UpdateSelect events.
		/// </summary>
		List<BF.Card> gauges		= new List<BF.Card>();
		int selectNum;
		/* コールバック */
		void Callback(SelectGauge.CallbackType type, BF.Card card, bool selected)
		{
			// Cancel returns null and Decide returns the ticked list. UpdateSelect adds or removes
			// one card and refreshes the counter.
			switch (type)
			{
				case SelectGauge.CallbackType.Cancel:
					ui			= null;
					callback(null);
					break;
				case SelectGauge.CallbackType.Decide:
					ui			= null;
					callback(gauges);
					break;
				case SelectGauge.CallbackType.UpdateSelect:
					if (selected)
					{
						gauges.Add(card);
					}
					else
					{
						gauges.Remove(card);
					}
					SetUI();
					break;
				default:
					break;
			}
		}



		/* 処理ルーチン */
		/* 更新関連 */
		// UIの文字表示。
		private void SetUI()
		{
			// Decide needs exactly selectNum cards. For example, with selectNum 2 and one card
			// ticked, the text shows a red "1/2" and Decide stays disabled.
			bool enableDecide	= (gauges.Count == selectNum);
			ui.EnableDecide(enableDecide);
			if (enableDecide)
			{
				ui.SetInfoText(""+gauges.Count+"/"+selectNum);
			}
			else
			{
				ui.SetInfoText("<color=red>"+gauges.Count+"</color>/"+selectNum);
			}
		}



	}
}
