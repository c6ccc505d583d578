/*
 * Runs a two-player card battle as a tree of command objects. Entry points such as Setup,
 * StartFight, Janken, Attack, Call, Cast, Equip and Launch check a request, push commands and then
 * call ExecCommand. ExecCommand walks the tree depth-first until some command returns false to
 * wait for the next player choice. Each turn phase is built from play timings, where both fighters
 * may act and counter, and from rules passes that check for a loser, over-full areas, monster size
 * and persistent boosts. Card effects are data arrays checked by CheckEffect and run by
 * PushEffectCore, and every step leaves a Log tree that callers drain with PopLog.
 */
using System.Collections.Generic;

namespace BF
{
    public class Engine
    {
        /// <summary>
        /// Top-level command queue, first in first out. PushCommand with a null parent appends
        /// here, and PopCommand takes from the front once the tree under the current command is
        /// finished. It is null until Setup creates it.
        /// </summary>
        private List<Engine.Command> commands;
        /// <summary>
        /// Cursor into the command tree. It stays on a command whose Exec returned false, so the
        /// matching entry point can find it through GetCurrentCommand. DiscardCurrentCommand moves
        /// it past that command.
        /// </summary>
        private Engine.Command currentCommand;
        /// <summary>
        /// Set only on the path in StartFight that skips janken. It keeps isFirstTurn false, so
        /// turn 1 of such a fight has no single-attack or no-combined-attack limit.
        /// </summary>
        private bool ignoreFirstTurn;
        /// <summary>
        /// Fine-grained engine state that entry points check before acting; for example Attack
        /// needs AttackPhase or FinalPhase_Attack. Error and End make ExecCommand return at once.
        /// </summary>
        private Engine.State state;
        /// <summary>
        /// Every card in the fight, indexed by uniqueID: the deck1 cards first, then the deck2
        /// cards, in the order Setup builds them.
        /// </summary>
        private List<Card> cards;

        /// <summary>
        /// Gates DebugLog and DebugWarning only; DebugError does not read it.
        /// </summary>
        public static bool logging;
        /// <summary>
        /// Two fighters indexed by the int value of Fighter.ID. Setup puts the F1 fighter at index
        /// 0 and the F2 fighter at index 1, and GetFighter and anotherFighter index with that cast.
        /// </summary>
        private Fighter[] fighters;
        /// <summary>
        /// The fighter who takes the next turn. StartPhase promotes it to turnFighter and then
        /// points it at the other fighter, so turns alternate.
        /// </summary>
        private Fighter nextFighter;
        /// <summary>
        /// Top-level log queue that PopLog reads in order; child logs hang off their parent Log and
        /// are not in this list.
        /// </summary>
        private List<Log> logs;
        /// <summary>
        /// Set whenever cards enter or leave the field, a battle starts or ends, or boosts change.
        /// UpdatePersistantSkills does nothing while it is false, and
        /// UpdatePersistantSkills_ApplyBoost clears it.
        /// </summary>
        private bool isPersistantSkillsDirty;

        //==============================================================================================================
        private List<Engine.EvokeEvent> evokeEvents = new List<Engine.EvokeEvent>();

        //==============================================================================================================
        public Engine()
        {
            // The engine starts in state NOP with no fighters, cards, commands or logs, so Setup
            // is the next call it accepts.
            this.Reset();
        }

        /// <summary>
        /// Attaches cmd to the end of the top-level queue when parent is null, or as the last child
        /// of parent. Children run right after their parent's Exec and before the parent's next
        /// sibling, so pushing onto the running command inserts work immediately, while a null
        /// parent defers the work until everything already queued has run. Returns cmd so callers
        /// can hang more children under it.
        /// </summary>
        private Engine.Command PushCommand(Engine.Command parent, Engine.Command cmd)
        {
            // A null cmd is ignored, and the null result lets callers chain calls without a check.
            if(cmd == null) return null;
            cmd.parent = parent;
            if(parent == null)
            {
                this.commands.Add(cmd);
            }
            else
            {
                // The child list is created on first use, so commands with no children keep a null
                // list, which GetNext allows for.
                if(parent.children == null) parent.children = new List<Engine.Command>();
                parent.children.Add(cmd);
            }
            Engine.DebugLog("PushCommand:" + cmd.GetType() + "(" + cmd.debugInfo + ") parent:" + (parent == null ? "null" : parent.GetType() + "(" + parent.debugInfo + ")"));
            return cmd;
        }

        /// <summary>
        /// Removes and returns the oldest top-level command, or null when the queue is empty.
        /// Top-level commands have no parent, so GetNext on them never reaches the next queued
        /// command; ExecCommand pops that command here instead.
        /// </summary>
        private Engine.Command PopCommand()
        {
            if(this.commands.Count <= 0)return null;
            Engine.Command result = this.commands[0];
            this.commands.RemoveAt(0);
            return result;
        }

        /// <summary>
        /// Drives the command tree until something needs player input. Each loop calls CallExec; a
        /// false result leaves the cursor in place and returns. Otherwise the cursor moves
        /// depth-first through GetNext, and when a top-level tree is used up the next queued
        /// command is popped. Example: a queue of A and B, where A pushes child A1 during its Exec,
        /// runs A, then A1, then B.
        /// </summary>
        public void ExecCommand()
        {
            // isError also scans every card list, so a card list in error halts the loop as well
            // as an explicit Error state; End stops it after CheckFightEnd.
            if(this.isError || this.state == Engine.State.End) return;
            // A null cursor means the previous tree finished, or a paused command was discarded
            // past the end of its tree, so the next queued command is taken.
            if(this.currentCommand == null)
            {
                this.currentCommand = this.PopCommand();
            }
            while(this.currentCommand != null)
            {
                // False means the command waits for a choice, such as a play timing or a selection
                // prompt, or that the fight is over. The cursor is kept so the next entry point
                // can resume at that command.
                if(!this.currentCommand.CallExec(this))
                {
                    Engine.DebugLog("currentCommand return false");
                    break;
                }
                // Depth-first step: the first child, else the next sibling, else the next sibling
                // of the nearest ancestor that has one.
                this.currentCommand = this.currentCommand.GetNext(false);
                if(this.currentCommand == null)
                {
                    this.currentCommand = this.PopCommand();
                }
            }
        }

        /// <summary>
        /// Turn counter. It is 0 until the first StartPhase (or the direct start in StartFight)
        /// increments it, and CreateLog stamps it onto every Log.
        /// </summary>
        public int turnID { get; private set; }

        /// <summary>
        /// True only on turn 1 of a fight that went through janken. It gates the one-attack rule,
        /// the no-combined-attack rule and the forced end after the first battle.
        /// </summary>
        public bool isFirstTurn { get { return this.turnID == 1 && !this.ignoreFirstTurn; } }

        public bool startFromMainPhase { get; set; }    // じゃんけんで終了させメインフェイズから開始する

        /// <summary>
        /// Read by StartFight only while startFromMainPhase is set: true gives F2 the first turn,
        /// false gives F1.
        /// </summary>
        public bool jankenWinnerIsAI { get; set; }     // じゃんけん強制実行終了時のメインフェイズはAIから開始する

        /// <summary>
        /// Coarse phase read by effect conditions such as InAttackPhase; state carries the finer
        /// detail.
        /// </summary>
        public Engine.Phase phase { get; private set; }

        /// <summary>
        /// The last PlayTiming that executed; EndPlayTiming clears it.
        /// </summary>
        private Engine.PlayTiming playTiming { get; set; }

        /// <summary>
        /// True when state is Error, or when any fighter has a missing or erroring card list at any
        /// stage position. ExecCommand checks this before every run.
        /// </summary>
        public bool isError {
            get {
                if(this.state == Engine.State.Error) return true;
                if(this.fighters != null)
                {
                    foreach(Fighter fighter in this.fighters)
                    {
                        foreach(Stage.Position pos in Stage.positions)
                        {
                            CardList list = fighter.GetCardList(pos);
                            if(list == null || list.isError)
                                return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the engine's own list rather than a copy, so callers see later changes to it.
        /// </summary>
        public List<Card> GetAllCards()=> this.cards;

        /// <summary>
        /// uniqueID is the index into cards, and out-of-range values give null. Example with two
        /// 40-card decks: IDs 0 to 39 belong to F1, 40 to 79 to F2, and 80 or -1 gives null.
        /// </summary>
        public Card GetCard(int uniqueID)
        {
            if(uniqueID < 0 || uniqueID >= this.cards.Count)
                return null;
            return this.cards[uniqueID];
        }

        /// <summary>
        /// Prefixes the message with [Engine] and stays silent unless the static logging flag is
        /// on.
        /// </summary>
        public static void DebugLog(string msg)
        {
            if(!Engine.logging) return;
            Dbg.Log("[Engine] " + msg);
        }

        public static void DebugWarning(string msg)
        {
            if(!Engine.logging) return;
            Dbg.Warning("[Engine] " + msg);
        }

        /// <summary>
        /// Unlike DebugLog and DebugWarning, this one ignores the logging flag.
        /// </summary>
        public static void DebugError(string msg)=> Dbg.Error("[Engine] " + msg);

        /// <summary>
        /// Null until the first turn starts; anotherFighter and the two ID properties below read
        /// through it.
        /// </summary>
        public Fighter turnFighter { get; private set; }

        /// <summary>
        /// The opponent is found through the turn fighter's anotherFighterID rather than by
        /// position in the array.
        /// </summary>
        public Fighter anotherFighter => this.fighters[(int)this.turnFighter.anotherFighterID];

        public Fighter.ID turnFighterID => this.turnFighter.fighterID;

        public Fighter.ID anotherFighterID => this.anotherFighter.fighterID;

        public Fighter GetFighter(Fighter.ID fighterID)=> this.fighters[(int)fighterID];

        //==============================================================================================================
        /// <summary>
        /// シャッフルとか
        /// </summary>
        public Random rnd { get; private set; }

        /// <summary>
        /// Attackers and defenders of the current battle. Attack creates it, MoveCardCommand
        /// removes cards that leave the field, and the AttackPhaseAttackEnd step sets it to null
        /// after an attack-phase battle.
        /// </summary>
        public Engine.AttackState attackState { get; private set; }

        //==============================================================================================================
        /// <summary>
        /// ログ入りの
        /// </summary>
        private Log PushLog(Log.Type type)=> this.PushLog(null, type);

        /// <summary>
        /// Builds a log stamped with the current turnID without attaching it anywhere. LogCommand
        /// and Command.CallExec attach such logs when their command runs, so the log order follows
        /// the execution order rather than the queuing order.
        /// </summary>
        private Log CreateLog(Log.Type type)=> new Log { type = type, turnID = this.turnID };

        /// <summary>
        /// Creates and attaches in one step, so the log is visible to PopLog at once when parent is
        /// null.
        /// </summary>
        private Log PushLog(Log parent, Log.Type type)
        {
            Log log = this.CreateLog(type);
            return this.PushLog(parent, log);
        }

        /// <summary>
        /// Attaches an existing log at the top level or as the last child of parent, creating the
        /// child list on first use. The debug lines only report play timing types and do not change
        /// the log.
        /// </summary>
        private Log PushLog(Log parent, Log log)
        {
            log.parent = parent;
            if(parent == null)
            {
                this.logs.Add(log);
                Engine.DebugLog("[PushLog] " + log.type.ToString());
            }
            else
            {
                if(parent.children == null) parent.children = new List<Log>();
                parent.children.Add(log);
                Engine.DebugLog("[PushLog] " + log.type.ToString() + " parent:" + parent.type.ToString());
            }
            if(log.type == Log.Type.PlayTiming && log.playTimingType != Engine.PlayTiming.Type.NOP)
            {
                Engine.DebugLog(" -> playTiming:" + log.playTimingType);
            }
            if(parent != null && parent.type == Log.Type.PlayTiming && parent.playTimingType != Engine.PlayTiming.Type.NOP)
            {
                Engine.DebugLog(" -> parent playTiming:" + parent.playTimingType);
            }

            return log;
        }

        /// <summary>
        /// Consumer side of the log queue: returns the oldest top-level log, or null when none is
        /// waiting. Children are reached through the returned log, and a command's log can still
        /// gain children after it has been popped, because commands add to it by reference while
        /// they run.
        /// </summary>
        public Log PopLog()
        {
            if(this.logs.Count <= 0) return null;
            Log result = this.logs[0];
            this.logs.RemoveAt(0);
            return result;
        }

        /// <summary>
        /// Moves the cursor past a paused command. Because GetNext looks at children first, the
        /// commands a resume handler pushed onto the paused command run next. Reaching null only
        /// logs a warning; ExecCommand then pops the next queued command.
        /// </summary>
        private void DiscardCurrentCommand()
        {
            if(this.currentCommand == null) return;
            this.currentCommand = this.currentCommand.GetNext(false);
            if(this.currentCommand == null)
            {
                Engine.DebugWarning("DiscardCurrentCommand > null");
            }
        }

        //==============================================================================================================
        /// <summary>
        /// 初期化
        /// </summary>
        public void Reset()
        {
            this.turnID = 0;
            this.state = Engine.State.NOP;
            this.phase = Engine.Phase.Setup;
            this.playTiming = null;
            this.cards = null;
            this.attackState = null;
            this.evokeEvents.Clear();
            this.fighters = null;
            this.turnFighter = null;
            this.nextFighter = null;
            this.rnd = null;
            this.commands = null;
            this.logs = null;
        }

        /// <summary>
        /// Factory hook that Setup calls once per card; a subclass can override it to build its own
        /// Card type.
        /// </summary>
        public virtual Card CreateCard(Engine engine, int uniqueID, int dataID)=> new Card(engine, uniqueID, dataID);

        /// <summary>
        /// 拡張用
        /// </summary>
        public virtual Fighter CreateFighter()=> new Fighter();

        /// <summary>
        /// Builds the cards and both fighters from two decks. It is only allowed in state NOP with
        /// two decks that pass IsValid; otherwise the state becomes Error and it returns false. The
        /// state stays NOP on success, and StartFight is the next call.
        /// </summary>
        public bool Setup(int seed, DeckInfo deck1, DeckInfo deck2)
        {
            // Checking state first means a second Setup without Reset fails and puts the engine in
            // Error.
            if(this.state != Engine.State.NOP || deck1 == null || deck2 == null || !deck1.IsValid() || !deck2.IsValid())
            {
                Dbg.Error("[Engine]Setup error");
                this.state = Engine.State.Error;
                return false;
            }
            this.logs = new List<Log>();
            this.commands = new List<Engine.Command>();
            Engine.DebugLog("Setup seed:" + seed);

            // Cards get uniqueIDs 0 to cardNum-1 in deck order, deck1 first. Example: decks of 50
            // and 48 give IDs 0 to 49 for F1 and 50 to 97 for F2, and card 50 is built from
            // deck2.cardDataIDs[0].
            int cardNum = deck1.cardDataIDs.Length + deck2.cardDataIDs.Length;
            this.cards = new List<Card>(cardNum);
            for(int i = 0 ; i < cardNum ; i++)
            {
                // Indexes past the end of deck1 are shifted back by deck1's length to read deck2.
                int id = i >= deck1.cardDataIDs.Length ? deck2.cardDataIDs[i - deck1.cardDataIDs.Length] : deck1.cardDataIDs[i];
                Card card = this.CreateCard(this, i, id);
                this.cards.Add(card);
                Engine.DebugLog("Setup card uniqueID:" + card.uniqueID + " dataID:" + card.dataID + " fighter:" + (i >= deck1.cardDataIDs.Length ? Fighter.ID.F2 : Fighter.ID.F1));
            }

            // Both fighters come from the CreateFighter hook, so a subclass's fighter type is used
            // for both.
            this.fighters = new Fighter[2];
            this.fighters[0] = this.CreateFighter();
            this.fighters[1] = this.CreateFighter();

            // The last argument is the offset of this fighter's cards inside the shared list,
            // matching the IDs assigned above: 0 for F1 and deck1's length for F2.
            this.fighters[0].Setup(this, Fighter.ID.F1, deck1, this.cards, 0);
            this.fighters[1].Setup(this, Fighter.ID.F2, deck2, this.cards, deck1.cardDataIDs.Length);

            // The seeded generator is kept for the whole fight; StartFight shuffles both decks
            // with it.
            this.rnd = new Random();
            this.rnd.Seed(seed);

            this.turnID = 0;
            return true;
        }

        /// <summary>
        /// Records the starting layout, shuffles, deals opening hands and gauges, then either waits
        /// for janken or, with startFromMainPhase, goes straight into turn 1's main phase. If a
        /// deck cannot supply the opening draw or charge, it sets Error and returns false. It does
        /// not check state, so it belongs right after a successful Setup.
        /// </summary>
        public bool StartFight()
        {
            // start
            Log log = this.PushLog(Log.Type.Setup).AddFighterSetup(this.fighters);
            // One CardLog per card captures every card's starting data in the Setup log before any
            // card moves.
            log.cards = new List<Log.CardLog>(this.cards.Count);
            foreach(Card card in this.cards)
            {
                log.cards.Add(new Log.CardLog(card));
            }
            foreach(Fighter fighter in this.fighters)
            {
                // Flag, buddy and deck contents are logged per fighter before the shuffle, so the
                // log holds the order before and after it.
                log.AddCards(Log.FighterLog.Type.Flag, fighter.fighterID, fighter.flag.cards, Stage.Position.Free);
                log.AddCards(Log.FighterLog.Type.Buddy, fighter.fighterID, fighter.buddy.cards, Stage.Position.Free);
                log.AddCards(Log.FighterLog.Type.Deck, fighter.fighterID, fighter.deck.cards, Stage.Position.Free);
            }       

            log = this.PushLog(Log.Type.FightStart);
            // The shuffle, draw and charge logs are created once under FightStart and collect
            // entries for both fighters.
            Log shuffleLog = this.PushLog(log, Log.Type.ShuffleDeck);
            Log drawLog = this.PushLog(log, Log.Type.DrawFromDeck);
            Log chargeLog = this.PushLog(log, Log.Type.ChargeFromDeck);
            foreach(Fighter fighter in this.fighters)
            {
                // A fighter with disableShuffle keeps its deck order, but that order is still
                // logged under the shuffle entry.
                if(!fighter.disableShuffle)
                {
                    fighter.deck.Shuffle(this.rnd);
                }
                shuffleLog.AddCards(Log.FighterLog.Type.Target, fighter.fighterID, fighter.deck.cards, Stage.Position.Free);
                // 初期手札
                List<Card> drawn = fighter.deck.Draw(fighter.startDrawNum);
                // A null or short draw means the deck holds fewer cards than the opening hand, so
                // the fight cannot start.
                if(drawn == null || drawn.Count < fighter.startDrawNum)
                {
                    Dbg.Error("[Engine]setup failed");
                    this.state = Engine.State.Error;
                    return false;
                }
                fighter.hand.Add(drawn, true);
                drawLog.AddCards(Log.FighterLog.Type.Target, fighter.fighterID, drawn, Stage.Position.Free);

                // 初期ゲージ
                List<Card> charged = fighter.deck.Draw(fighter.startChargeNum);
                if(charged == null || charged.Count < fighter.startChargeNum)
                {
                    Dbg.Error("[Engine]setup failed");
                    this.state = Engine.State.Error;
                    return false;
                }
                fighter.gauge.Add(charged, true);
                chargeLog.AddCards(Log.FighterLog.Type.Target, fighter.fighterID, charged, Stage.Position.Free);
            }

            // Janken is set even on the direct path; the MainPhase command replaces it when it
            // runs.
            this.state = Engine.State.Janken;
            if(!this.startFromMainPhase)
            {
                // じゃんけん
                this.PushLog(Log.Type.Janken);
            }
            else
            {
                // The direct start skips janken and the start phase: flags and buddies are opened,
                // the first fighter comes from jankenWinnerIsAI, and turn 1 begins at the main
                // phase with no stand, draw or charge step.
                Log frontLog = this.PushLog(Log.Type.SetCardFront);
                foreach(Fighter fighter in this.fighters)
                {
                    fighter.OpenTheFlag();
                    frontLog.AddCards(Log.FighterLog.Type.Target, fighter.fighterID, fighter.flag.cards, Stage.Position.Free);
                    frontLog.AddCards(Log.FighterLog.Type.Target, fighter.fighterID, fighter.buddy.cards, Stage.Position.Free);
                }
                Fighter.ID nextFighterID = this.jankenWinnerIsAI ? Fighter.ID.F2 : Fighter.ID.F1;
                this.nextFighter = this.fighters[(int)nextFighterID];
                // Makes isFirstTurn false for the whole of turn 1, so that turn is not limited to
                // a single attack.
                this.ignoreFirstTurn = true;
                // These steps repeat StartPhase's turn hand-off without its logs, events or boost
                // refresh.
                ++this.turnID;
                this.turnFighter = this.nextFighter;
                this.nextFighter = this.anotherFighter;
                this.turnFighter.turnState.Reset();
                this.PushMainPhase();
                // Runs until the MainPhase play timing pauses for the turn fighter.
                this.ExecCommand();
            }

            return true;
        }

        /// <summary>
        /// Resolves one round of janken. A call outside state Janken sets Error. A draw logs a new
        /// Janken prompt under the result and keeps the state, so the next call replays the round.
        /// A decisive round picks the first player, opens both flags and buddies, and runs turn 1's
        /// start phase until its first pause.
        /// </summary>
        public bool Janken(JankenHand f1, JankenHand f2)
        {
            if(this.state != Engine.State.Janken)
            {
                this.state = Engine.State.Error;
                return false;
            }
            // Both hands are logged before the outcome is known, so draws are recorded too.
            Log log = this.PushLog(Log.Type.JankenResult).AddFighterJanken(Fighter.ID.F1, f1).AddFighterJanken(Fighter.ID.F2, f2);
            if(f1 == f2)
            {
                this.PushLog(log, Log.Type.Janken);
                return true;
            }
            // F1 wins when f2 is the hand that follows f1 in the cyclic order of three values;
            // otherwise F2 wins. Example: hands 0 and 1 give (0+1)%3 == 1, so F1 goes first; hands
            // 1 and 0 give 2, which is not 0, so F2 goes first.
            Fighter.ID nextFighterID = (((((int)f1 + 1) % 3) == (int)f2) ? Fighter.ID.F1 : Fighter.ID.F2);
            Engine.DebugLog("Janken f1:" + f1 + " f2:" + f2 + " >> next:" + nextFighterID);
            // The winner becomes nextFighter, and the StartPhase command then makes it the first
            // turnFighter.
            this.nextFighter = this.fighters[(int)nextFighterID];
            log.AddFighterID(Log.FighterLog.Type.Winner, nextFighterID);
            // Flags and buddies open only once janken is decided, under a log of their own.
            Log openLog = this.PushLog(Log.Type.OpenTheFlag);
            foreach(Fighter fighter in this.fighters)
            {
                fighter.OpenTheFlag();
                openLog.AddCards(Log.FighterLog.Type.Target, fighter.fighterID, fighter.flag.cards, Stage.Position.Free);
                openLog.AddCards(Log.FighterLog.Type.Target, fighter.fighterID, fighter.buddy.cards, Stage.Position.Free);
            }
            this.PushStartPhase();
            this.ExecCommand();
            return true;
        }

        /// <summary>
        /// Draws num cards from fighter's deck into the hand, under parent or at the top level when
        /// parent is null. The log records the requested count as well as the cards that Draw
        /// returned. Returns those cards.
        /// </summary>
        private List<Card> DrawFromDeck(Log parent, Fighter fighter, int num)
        {
            Log log = this.PushLog(parent, Log.Type.DrawFromDeck).SetCardNum(Log.FighterLog.Type.Target, fighter.fighterID, num, Stage.Position.Free);
            List<Card> list = fighter.deck.Draw(num);
            fighter.hand.Add(list, true);
            log.AddCards(Log.FighterLog.Type.Target, fighter.fighterID, list, Stage.Position.Free);
            return list;
        }

        /// <summary>
        /// ソウルガード
        /// </summary>
        public void SelectSoulGuard(Card soul)
        {
            Engine.SoulGuardCommand cmd = this.GetCurrentCommand<Engine.SoulGuardCommand>();
            if(cmd == null)
            {
                Dbg.Error("[Engine] SelectSoulGuard error.");
                return;
            }
            // Do pushes the chosen move onto the prompt and discards it, so ExecCommand runs that
            // move next.
            cmd.Do(this, soul);
            this.ExecCommand();
        }

        /// <summary>
        /// Returns the paused command only when it is of type T, otherwise null. Entry points use
        /// this to reject calls that do not match what the engine is waiting for.
        /// </summary>
        private T GetCurrentCommand<T>() where T : Engine.Command { return this.currentCommand as T; }

        /// <summary>
        /// 攻撃フェイズ終了
        /// </summary>
        public void EndAttack()
        {
            if(this.state == Engine.State.AttackPhase)
            {
                this.EndAttackPhaseAttack();
            }
            else
            {
                this.EndFinalPhaseAttack();
            }
        }

        //==============================================================================================================
        /// <summary>
        /// プレイタイミングの相手が誰かで今がどのアクション中かを活性処理用enumで返す
        /// </summary>
        public ExecType GetCurrentExecType()
        {
            Engine.PlayTiming playTiming = this.GetCurrentCommand<Engine.PlayTiming>();
            if(playTiming == null) return ExecType.SkillEffect;

            ExecType result = ExecType.Counter;
            // The step is tested before the state, so every counter step maps to a counter type
            // whatever the state.
            if(playTiming.step == Engine.PlayTiming.Step.Counter)
            {
                switch(playTiming.type)
                {
                    case PlayTiming.Type.Battle:
                        result = ExecType.BattleCounter;
                        break;
                    default:
                        result = ExecType.Counter;
                        break;
                }
            }
            else if(playTiming.state == Engine.PlayTiming.State.TurnFighterAction)
            {
                switch(playTiming.type)
                {
                    case Engine.PlayTiming.Type.MainPhase:
                        result = ExecType.MainPhaseAction;
                        break;
                    case Engine.PlayTiming.Type.FinalPhase:
                        result = ExecType.FinalPhaseAction;
                        break;
                    case Engine.PlayTiming.Type.Battle:
                        result = ExecType.BattleAction;
                        break;
                    default:
                        result = ExecType.Action;
                        break;
                }
            }
            else if(playTiming.state == Engine.PlayTiming.State.AnotherFighterAction)
            {
                switch(playTiming.type)
                {
                    case Engine.PlayTiming.Type.Battle:
                        result = ExecType.BattleActionCounter;
                        break;
                    default:
                        result = ExecType.ActionCounter;
                        break;
                }
            }
            else
            {
                result = ExecType.AutoSkill;
            }
            return result;
        }

        /// <summary>
        /// Returns who may act now. In the turn fighter's two states the turn fighter acts in the
        /// Action step and the opponent answers in the Counter step; in the other fighter's states
        /// the roles swap. Example: TurnFighterAction with step Counter gives anotherFighter. Null
        /// when no PlayTiming is paused, so the fighter comparisons in Call, Cast, Equip and Launch
        /// fail.
        /// </summary>
        private Fighter GetCurrentPlayTimingFighter()
        {
            Engine.PlayTiming playTiming = this.GetCurrentCommand<Engine.PlayTiming>();
            if(playTiming == null) return null;

            Fighter fighter = null;
            if(playTiming.state == Engine.PlayTiming.State.TurnFighterReadySkill || playTiming.state == Engine.PlayTiming.State.TurnFighterAction)
            {
                fighter = (playTiming.step == Engine.PlayTiming.Step.Action) ? this.turnFighter : this.anotherFighter;
            }
            else
            {
                fighter = (playTiming.step == Engine.PlayTiming.Step.Action) ? this.anotherFighter : this.turnFighter;
            }
            return fighter;
        }


        /// <summary>
        /// コスト犠牲処理可能化を選択
        /// </summary>
        /// <returns>処理不能ならnGを返す</returns>
        public CardSelectNG CanPayCost(Fighter fighter, Card card, Data.Card.Cost.Type type, CardSelectNG.Type ngType, CardSelectNG ng = null)
        {
            Data.Card.Cost cost = card.GetCost(type);
            if(cost == null || cost.data == null) return ng; // 空のコストを許容するということ
            return this.CheckEffect(null, null, fighter, card, null, cost.data.effects, Data.Effect.Type.NOP, ngType);
        }

        /// <summary>
        /// コスト犠牲処理作成
        /// </summary>
        public Engine.EffectWork CreatePayCostWork(Fighter fighter, Card card, Data.Card.Cost.Type type, out Engine.CancelType cancel)
        {
            cancel = Engine.CancelType.NOP;
            Data.Card.Cost cost = card.GetCost(type);
            Engine.EffectWork result = new Engine.EffectWork(null, card, null);
            if(cost != null && cost.data != null)
            {
                result.selectTargetActions = this.CreateSelectTargetActions(fighter, card, cost.data.effects, Data.Effect.Type.NOP, out cancel);
            }
            return result;
        }

        /// <summary>
        /// コスト犠牲処理
        /// </summary>
        private void PushPayCost(Engine.Command parent, Fighter fighter, Card card, Data.Card.Cost.Type type, Engine.EffectWork work)
        {
            Data.Card.Cost cost = card.GetCost(type);
            if(cost == null || cost.data == null || cost.data.effects == null || cost.data.effects.Length <= 0) return; // 空のコストを許容するということ
            this.PushEffect(parent, fighter, cost.data.effects, work, true);
        }

        /// <summary>
        /// 攻撃フェイズ
        /// </summary>
        private void PushAttackPhase()
        {
            this.PushCommand(null, new Engine.DelegateCommand("AttackPhase", delegate (Engine engine, Engine.Command cmd)
            {
                this.state = Engine.State.AttackPhase;
                this.phase = Engine.Phase.Attack;
                this.PushLog(cmd.commandLog, Log.Type.AttackPhase);
                // The refresh is a child of this step, so it runs before the monster moves queued
                // after it.
                this.PushCommand(cmd, new Engine.UpdatePersistantSkills(this));
                return true;
            }));
            // Monster moves come before the phase's play timing, the turn fighter's first.
            this.PushMonsterMove(null);
            this.PushExecRules(null);
            this.PushCommand(null, new Engine.DelegateCommand("EvokeAttackPhase", delegate (Engine engine, Engine.Command cmd)
            {
                engine.CreateEvokeEvent(Data.Skill.EvokeEvent.AttackPhaseStart, null, null, Stage.Position.Free, null);
                return true;
            }));
            this.PushPlayTiming(null, Engine.PlayTiming.Type.AttackPhase);
            this.PushExecRules(null);
            this.PushCommand(null, new Engine.DelegateCommand("AttackPhaseAttack", delegate (Engine engine, Engine.Command cmd)
            {
                // A FirstTurnAttack log is added only on the first turn, before the regular attack
                // prompt.
                if(isFirstTurn)
                {
                    this.PushLog(cmd.commandLog, Log.Type.FirstTurnAttack);
                }
                this.state = Engine.State.AttackPhase;
                this.PushLog(cmd.commandLog, Log.Type.AttackPhaseAttack);
                // Discarding before returning false moves the cursor past this command, so the
                // next ExecCommand, after Attack or EndAttack has queued its commands, pops those
                // instead of running this prompt again.
                this.DiscardCurrentCommand();
                return false;
            }));
        }

        /// <summary>
        /// 攻撃フェイズ終了
        /// </summary>
        private void EndAttackPhaseAttack()
        {
            // Outside AttackPhase this only logs an error; the state is not set to Error.
            if(this.state != Engine.State.AttackPhase)
            {
                Dbg.Error("[Engine] state error");
                return;
            }
            this.PushPlayTiming(null, Engine.PlayTiming.Type.AfterTurnPlayerAttackEnd);
            this.PushExecRules(null);
            this.PushCommand(null, new Engine.DelegateCommand("ConfirmEndAttackPhase", delegate (Engine engine, Engine.Command cmd)
            {
                if(!this.ExistCanAttack(false))
                {
                    this.PushFinalPhase(false);
                    return true;
                }
                this.state = Engine.State.ConfirmEndAttackPhase;
                this.PushLog(cmd.commandLog, Log.Type.ConfirmEndAttackPhase);
                this.DiscardCurrentCommand();
                return false;
            }));
            this.ExecCommand();
        }

        /// <summary>
        /// Answer to the confirmation prompt. false returns to attacking with a fresh
        /// AttackPhaseAttack log and runs no commands; true queues the final phase and runs it.
        /// </summary>
        public void EndAttackPhase(bool endFlag)
        {
            if(this.state != Engine.State.ConfirmEndAttackPhase)
            {
                Dbg.Error("[Engine] state error.");
                return;
            }
            if(!endFlag)
            {
                this.state = Engine.State.AttackPhase;
                this.PushLog(Log.Type.AttackPhaseAttack);
                return;
            }
            this.PushFinalPhase(false);
            this.ExecCommand();
        }

        /// <summary>
        /// The same ending as the confirmed path without asking; used when the first turn has had
        /// its one attack.
        /// </summary>
        private void PushForceEndAttackPhase()
        {
            this.PushPlayTiming(null, Engine.PlayTiming.Type.AfterTurnPlayerAttackEnd);
            this.PushExecRules(null);
            this.PushFinalPhase(false);
        }

        /// <summary>
        /// Queued by Attack after each attack-phase battle: an AfterBattleMultiAttack play timing,
        /// a rules pass, then either a forced end on the first turn or a return to the attack
        /// prompt. attackState is dropped only when the last step runs, so effects in that timing
        /// can still refer to the battle.
        /// </summary>
        private void PushAttackPhaseAfterBattle()
        {
            this.PushPlayTiming(null, Engine.PlayTiming.Type.AfterBattleMultiAttack);
            this.PushExecRules(null);
            this.PushCommand(null, new Engine.DelegateCommand("AttackPhaseAttackEnd", delegate (Engine engine, Engine.Command cmd)
            {
                this.attackState = null;
                if(this.isFirstTurn)
                {
                    this.PushLog(cmd.commandLog, Log.Type.FirstTurnAttackOnlyOnce);
                    this.PushForceEndAttackPhase();
                    return true;
                }
                this.state = Engine.State.AttackPhase;
                this.PushLog(cmd.commandLog, Log.Type.AttackPhaseAttack);
                this.DiscardCurrentCommand();
                return false;
            }));
        }

        //==============================================================================================================
        public bool isInBattle { get; private set; }

        /// <summary>
        /// アタック可能なカードがあるかを調べる
        /// </summary>
        public bool ExistCanAttack(bool final)
        {
            foreach(Stage.Position pos in Stage.attackerPositions)
            {
                foreach(Card card in this.turnFighter.GetCardList(pos).cards)
                {
                    CardSelectNG ng = this.CanAttacker(card, final);
                    if(ng == null || !ng.IsFatal())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 攻撃可能化をチェック
        /// </summary>
        /// <returns>処理不能ならnGを返す</returns>
        public CardSelectNG CanAttacker(Card card, bool final, CardSelectNG ng = null)
        {
            if(card.fighter.fighterID != this.turnFighterID)
            {
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Attacker, CardSelectNG.Result.NotInField);
            }
            if(!Stage.attackerPositions.Contains(card.state.position))
            {
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Attacker, CardSelectNG.Result.NotInField);
            }
            if(!card.state.isStand)
            {
                ng = CardSelectNG.Create(ng, card, CardSelectNG.Type.Attacker, CardSelectNG.Result.NotStand);
            }
            // A count above zero in the owner's center list means a card stands in front of the
            // item.
            if(card.state.position == Stage.Position.Item && card.fighter.center.Count > 0)
            {
                // アイテムがセンターに表示されていたら
                Skill skill = card.FindSkillOfType(Data.Skill.Type.ItemIgnoreCenter, true);
                if(skill == null || skill.data == null)
                {
                    return CardSelectNG.Create(ng, card, CardSelectNG.Type.Attacker, CardSelectNG.Result.ItemAttackOverCenter);
                }
                // The skill's evoke conditions decide whether ItemIgnoreCenter applies right now.
                CardSelectNG ignoreCenterNG = this.CheckEffect(null, null, card.fighter, card, skill, skill.data.evokeEffects, Data.Effect.Type.NOP, CardSelectNG.Type.Attacker);
                if(ignoreCenterNG != null && ignoreCenterNG.IsFatal())
                {
                    return CardSelectNG.Create(ng, card, CardSelectNG.Type.Attacker, CardSelectNG.Result.ItemAttackOverCenter);
                }
            }
            if(final)
            {
                // 終焉フェイズにも攻撃できるかどうか
                bool ok = false;
                if(card.type == Data.Card.Type.SpecialMonster)
                {
                    ok = true;
                }
                else if(card.type == Data.Card.Type.Item)
                {
                    if(card.FindSkillOfType(Data.Skill.Type.FinalChangeToItem, true) != null)
                    {
                        ok = true;
                    }
                }
                if(!ok)
                {
                    return CardSelectNG.Create(ng, card, CardSelectNG.Type.Attacker, CardSelectNG.Result.AttackAtFinalPhase);
                }
            }
            return ng;
        }

        /// <summary>
        /// 攻撃可能化をチェック
        /// </summary>
        /// <returns>処理不能ならnGを返す</returns>
        public CardSelectNG CanAttackers(List<Card> attackers, bool final, CardSelectNG ng = null)
        {
            foreach(Card card in attackers)
            {
                ng = this.CanAttacker(card, final, ng);
            }
            // The attack count is checked first, so a second attack with several cards reports
            // FirstTurnAttackOnlyOnce.
            if(isFirstTurn && this.turnFighter.turnState.attackCount > 0)
            {
                return CardSelectNG.Create(ng, null, CardSelectNG.Type.Attacker, CardSelectNG.Result.FirstTurnAttackOnlyOnce);
            }
            if(isFirstTurn && attackers.Count > 1)
            {
                return CardSelectNG.Create(ng, null, CardSelectNG.Type.Attacker, CardSelectNG.Result.FirstTurnAttackNoCollaboration);
            }
            return ng;
        }

        /// <summary>
        /// アタックされ可能化をチェック
        /// </summary>
        /// <returns>処理不能ならnGを返す</returns>
        public CardSelectNG CanDefender(Card card, CardSelectNG ng = null)
        {
            if(card.fighter.fighterID == this.turnFighterID)
            {
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Defender, CardSelectNG.Result.NotInField);
            }
            if(!Stage.defenderPositions.Contains(card.state.position))
            {
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Defender, CardSelectNG.Result.NotInField);
            }
            return ng;
        }

        /// <summary>
        /// 攻撃可能化をチェック
        /// </summary>
        /// <returns>処理不能ならnGを返す</returns>
        public CardSelectNG CanAttack(Card attacker, Card defender, bool final, CardSelectNG ng = null)
        {
            ng = this.CanAttacker(attacker, final, ng);
            ng = this.CanDefender(defender, ng);

            // 攻撃対象がフラッグでセンターにいたらアウト
            if(defender.state.position == Stage.Position.Flag && defender.fighter.center.cards.Count > 0)
            {
                return CardSelectNG.Create(ng, defender, CardSelectNG.Type.Attack, CardSelectNG.Result.FighterOverCenter);
            }
            return ng;
        }

        /// <summary>
        /// 攻撃可能化をチェック
        /// </summary>
        /// <returns>処理不能ならnGを返す</returns>
        public CardSelectNG CanAttack(List<Card> attackers, Card defender, bool final, CardSelectNG ng = null)
        {
            ng = this.CanAttackers(attackers, final, null);
            foreach(Card attacker in attackers)
            {
                ng = this.CanAttack(attacker, defender, final, ng);
            }
            return ng;
        }

        /// <summary>
        /// アタック
        /// </summary>
        public void Attack(List<Card> attackers, Card defender)
        {
            Engine.DebugLog("Attack(" + attackers.Count + "):" + defender);
            if(this.state != Engine.State.AttackPhase && this.state != Engine.State.FinalPhase_Attack)
            {
                Engine.DebugError("attack phase error");
                this.state = Engine.State.Error;
                return;
            }
            CardSelectNG conditionNG = this.CanAttack(attackers, defender, this.state == Engine.State.FinalPhase_Attack, null);
            if(conditionNG != null && conditionNG.IsFatal())
            {
                Engine.DebugError("attack error:" + conditionNG.Dump());
                this.state = Engine.State.Error;
                return;
            }

            // attackState keeps the caller's attackers list object itself, and MoveCardCommand
            // removes cards from it when they leave the field.
            this.attackState = new Engine.AttackState();
            this.attackState.attackers = attackers;
            this.attackState.defenders = new List<Card>();
            this.attackState.defenders.Add(defender);

            var battleLog = this.PushLog(Log.Type.Attack);
            battleLog.AddFighterID(Log.FighterLog.Type.Target, this.turnFighterID);
            battleLog.AddCards(Log.FighterLog.Type.Attack, this.turnFighter.fighterID, this.attackState.attackers);
            battleLog.AddCards(Log.FighterLog.Type.Defence, this.anotherFighter.fighterID, this.attackState.defenders);
            // The attack is counted before the battle resolves, so CanAttackers sees it even if
            // the battle is later invalidated.
            this.turnFighter.turnState.attackCount++;
            foreach(Card attacker in this.attackState.attackers)
            {
                // Resting here is what lets MultiAttack later offer a stand for another attack.
                attacker.state.isStand = false;// rest
            }
            this.PushLog(battleLog, Log.Type.Rest).AddCards(Log.FighterLog.Type.Target, this.turnFighter.fighterID, this.attackState.attackers);

            // isInBattle must be true before the next UpdatePersistantSkills runs, so InThisBattle
            // enchants are kept during the battle.
            this.isInBattle = true;
            foreach(Fighter fighter in this.fighters) // BattleStart
            {
                fighter.battleState.Reset();
            }
            // Marking dirty forces that refresh to run, so battle-only conditions are evaluated
            // again.
            this.isPersistantSkillsDirty = true;
            this.PushCommand(null, new Engine.UpdatePersistantSkills(this));
            this.PushExecRules(null);
            // Events are raised when this command runs, after the refresh and rules pass, not at
            // Attack time.
            this.PushCommand(null, new Engine.DelegateCommand("EvokeBattleStart", delegate (Engine engine, Engine.Command cmd)
            {
                this.CreateEvokeEvent(Data.Skill.EvokeEvent.BattleStart, null, null, Stage.Position.Free);
                foreach(Card card in this.attackState.attackers)
                {
                    this.CreateEvokeEvent(Data.Skill.EvokeEvent.AttackStart, this.turnFighter, card);
                    this.CreateEvokeEvent(Data.Skill.EvokeEvent.CardBattleStart, this.turnFighter, card);
                }
                foreach(Card card in this.attackState.defenders)
                {
                    this.CreateEvokeEvent(Data.Skill.EvokeEvent.DefendStart, this.anotherFighter, card);
                    this.CreateEvokeEvent(Data.Skill.EvokeEvent.CardBattleStart, this.turnFighter, card);
                }
                return true;
            }));
            // The Battle play timing comes before DoAttack, so actions and counters there can
            // still change the outcome or invalidate the attack.
            this.PushPlayTiming(null, Engine.PlayTiming.Type.Battle);
            this.PushExecRules(null);
            this.PushCommand(null, new Engine.DoAttack(this));
            // Clearing isInBattle and marking dirty before the refresh that follows makes that
            // refresh remove InThisBattle boosts.
            this.PushCommand(null, new Engine.DelegateCommand("BattleEnd", delegate (Engine engine, Engine.Command cmd)
            {
                this.isInBattle = false;
                this.isPersistantSkillsDirty = true;
                return true;
            }));
            this.PushCommand(null, new Engine.UpdatePersistantSkills(this));
            this.PushCommand(null, new Engine.DelegateCommand("EvokeBattleEnd", delegate (Engine engine, Engine.Command cmd)
            {
                this.CreateEvokeEvent(Data.Skill.EvokeEvent.BattleEnd, null, null, Stage.Position.Free);
                foreach(Card card in this.attackState.attackers)
                {
                    this.CreateEvokeEvent(Data.Skill.EvokeEvent.AttackEnd, this.turnFighter, card);
                    this.CreateEvokeEvent(Data.Skill.EvokeEvent.CardBattleEnd, this.turnFighter, card);
                }
                foreach(Card card in this.attackState.defenders)
                {
                    this.CreateEvokeEvent(Data.Skill.EvokeEvent.DefendEnd, this.anotherFighter, card);
                    this.CreateEvokeEvent(Data.Skill.EvokeEvent.CardBattleEnd, this.turnFighter, card);
                }
                return true;
            }));
            this.PushPlayTiming(null, Engine.PlayTiming.Type.AfterBattle);
            this.PushExecRules(null);
            // MultiAttack pauses while an attacker can be stood for another attack.
            this.PushCommand(null, new Engine.MultiAttack());
            this.PushExecRules(null);
            // The phase is read now, at Attack time, to choose how the battle returns: to the
            // attack prompt or to a restarted final phase.
            if(this.state == Engine.State.AttackPhase)
            {
                this.PushAttackPhaseAfterBattle();
            }
            else
            {
                this.PushFinalPhaseAfterBattle();
            }
            this.ExecCommand();
        }

        /// <summary>
        /// アタック計算方法
        /// </summary>
        public int CalcOffense(List<Card> attackers)
        {
            int offense = 0;
            foreach(Card card in attackers)
            {
                offense += card.param.offense;
            }
            return offense;
        }

        /// <summary>
        /// パルス計算方法
        /// </summary>
        public int CalcStrike(List<Card> attackers)
        {
            int strike = 0;
            foreach(Card card in attackers)
            {
                strike += card.param.strike;
            }
            return strike;
        }

        /// <summary>
        /// A monster's defense includes the defense of every item its owner holds; other cards use
        /// only their own value. Example: a monster with 3000 and one item with 1000 defends with
        /// 4000.
        /// </summary>
        public int CalcDefense(Card defender)
        {
            int defense = defender.param.defense;
            if(defender.type == Data.Card.Type.Monster)
            {
                foreach(Card card in defender.fighter.item.cards)
                {
                    defense += card.param.defense;
                }
            }
            return defense;
        }

        /// <summary>
        /// Lowers target's life by damage and logs it under parentLog. StrikeEnemy events are
        /// raised for each card in cards only when damage is positive, so a 0-strike hit triggers
        /// nothing. Life may reach zero or below; CheckFightEnd in the next rules pass settles the
        /// loss.
        /// </summary>
        private void DamageFighter(Log parentLog, Fighter fighter, List<Card> cards, Fighter target, int damage)
        {
            this.PushLog(parentLog, Log.Type.DamageFighter).AddFighterDamage(target.fighterID, damage);
            target.life -= damage;
            if(damage > 0)
            {
                foreach(Card card in cards)
                {
                    this.CreateEvokeEvent(Data.Skill.EvokeEvent.StrikeEnemy, fighter, card);
                }
            }
        }

        /// <summary>
        /// Queues a destroy under parent: a LogCommand holding the Destroy log, with the move to
        /// the drop as its child, then a boost refresh. The CardDestroyed and DestroyMonster events
        /// are raised now, when this is pushed, with the card's position before the move.
        /// </summary>
        private void PushDestroyMonster(Engine.Command parent, Log rootLog, Card card, List<Card> attackers, DropReason dropReason)
        {
            Log log = this.CreateLog(Log.Type.Destroy).AddCard(Log.FighterLog.Type.Target, card.fighter.fighterID, card, card.state.position);
            parent = this.PushCommand(parent, new Engine.LogCommand(log));
            // The move carries the root log from the caller, so counter-attack destroys group
            // under DoCounterAttack.
            this.PushCommand(parent, new Engine.MoveCardCommand(rootLog, card, Stage.Position.Drop, dropReason, null));
            this.CreateEvokeEvent(Data.Skill.EvokeEvent.CardDestroyed, card.fighter, card, card.state.position, null);
            // Attackers get DestroyMonster events only when the destroyed card is a monster and
            // attackers were passed in.
            if(attackers != null && card.type == Data.Card.Type.Monster)
            {
                foreach(Card attacker in attackers)
                {
                    this.CreateEvokeEvent(Data.Skill.EvokeEvent.DestroyMonster, attacker.fighter, attacker, Stage.Position.Free, null);
                }
            }
            this.PushCommand(parent, new Engine.UpdatePersistantSkills(this));
        }

        /// <summary>
        /// Decides whether a queued battle still happens when DoAttack runs. Invalidation comes
        /// first, then an attacker list with no card left in an attacker position, then a defender
        /// list with no card left in a defender position. NOP means the attack goes ahead, and it
        /// is also returned when there is no attackState.
        /// </summary>
        public Log.AttackFailedReason GetAttackFailedReason()
        {
            // 攻撃不可判定が可能になったら無効
            if(this.attackState == null) return Log.AttackFailedReason.NOP;
            if(this.attackState.invalidated) return Log.AttackFailedReason.Invalidated;

            {
                bool found = false;
                foreach(Card card in this.attackState.attackers)
                {
                    if(Stage.attackerPositions.Contains(card.state.position))
                    {
                        found = true;
                        break;
                    }
                }
                if(!found) return Log.AttackFailedReason.NoAttackers;
            }
            {
                bool found = false;
                foreach(Card card in this.attackState.defenders)
                {
                    if(Stage.defenderPositions.Contains(card.state.position))
                    {
                        found = true;
                        break;
                    }
                }
                if(!found) return Log.AttackFailedReason.NoDefenders;
            }
            return Log.AttackFailedReason.NOP;
        }

        /// <summary>
        /// The first skill whose usage is Call, or null. Its declare effects drive both CanCall and
        /// the call itself.
        /// </summary>
        private Skill GetCallSkill(Card card)
        {
            if(card == null || card.skills == null) return null;
            foreach(Skill skill in card.skills)
            {
                if(skill.data != null && skill.data.usage == Data.Skill.Usage.Call)
                    return skill;
            }
            return null;
        }

        /// <summary>
        /// コール可能化をチェック
        /// </summary>
        /// <returns>処理不能ならnGを返す</returns>
        public CardSelectNG CanCall(Fighter fighter, Card card, bool buddy, Stage.Position pos, ExecType execType, bool needCost = true, CardSelectNG ng = null)
        {
            if(!card.canUse)
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Call, CardSelectNG.Result.FlagNotMatch);

            switch(execType)
            {
                case ExecType.MainPhaseAction:
                    if(card.type != Data.Card.Type.Monster)
                        return CardSelectNG.Create(ng, card, CardSelectNG.Type.Call, CardSelectNG.Result.NotMonster);
                    break;
                case ExecType.FinalPhaseAction:
                    if(card.type != Data.Card.Type.SpecialMonster)
                        return CardSelectNG.Create(ng, card, CardSelectNG.Type.Call, CardSelectNG.Result.NotSpecialMonster);
                    break;
                case ExecType.SkillEffect:
                    break;
                default:
                    return CardSelectNG.Create(ng, card, CardSelectNG.Type.Call, CardSelectNG.Result.TimingNotMatch);
            }
            if(card.fighter != fighter || card.state.position != Stage.Position.Hand)
            {
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Call, CardSelectNG.Result.NotInHand);
            }
            // This compares the card alone with the limit; the sum with cards already on the field
            // is checked in the overload that takes a position.
            if(card.param.size > fighter.monsterSizeLimit)
            {
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Call, CardSelectNG.Result.MonsterSizeOver);
            }
            if(needCost)
            {
                ng = this.CanPayCost(fighter, card, Data.Card.Cost.Type.Call, CardSelectNG.Type.Call, ng);
                if(ng != null && ng.IsFatal())
                {
                    return ng;
                }
            }
            // The buddy checks come after the cost, so a card that cannot pay reports the cost NG
            // first.
            if(buddy)
            {
                if(fighter.buddyCallDone)
                {
                    return CardSelectNG.Create(ng, card, CardSelectNG.Type.Call, CardSelectNG.Result.BuddyCallAlreadyDone);
                }
                if(!card.isBuddyMonster)
                {
                    return CardSelectNG.Create(ng, card, CardSelectNG.Type.Call, CardSelectNG.Result.NotBuddy);
                }
            }
            if(card.type == Data.Card.Type.SpecialMonster)
            {
                if(fighter.turnState.finalCallCount > 0) // 終焉召喚は1ターンに1回
                {
                    return CardSelectNG.Create(ng, card, CardSelectNG.Type.Call, CardSelectNG.Result.FinalCallOnlyOncePerTurn);
                }
            }
            Skill skill = this.GetCallSkill(card);
            if(skill != null)
            {
                ng = this.CheckEffect(null, null, fighter, card, skill, skill.data.declareEffects, Data.Effect.Type.NOP, CardSelectNG.Type.Call, ng);
                if(ng != null && ng.IsFatal())
                {
                    return ng;
                }
            }
            return ng;
        }

        /// <summary>
        /// 陣のモンスターレベルの総計を求める
        /// </summary>
        public int CalcMonsterSize(Fighter fighter, List<Card> ignores, Card callCard, Stage.Position position = Stage.Position.Free)
        {
            int size = 0;
            foreach(Stage.Position pos in Stage.monsterPositions)
            {
                CardList cardList = fighter.GetCardList(pos);
                for(int i = 0 ; i < cardList.cards.Count ; i++)
                {
                    Card card = cardList.cards[i];
                    if(card == callCard)
                        continue; // コール時のカード
                    if(ignores != null && ignores.Contains(card))
                        continue; // ドロップに指定したカード
                    size += card.param.size;
                }
            }
            if(callCard != null)
                size += callCard.param.size; // コール時のカード
            return size;
        }

        /// <summary>
        /// Position-aware wrapper around CanCall. position must be Free or a monster position. When
        /// the target position is full it notes AlreadyCalledToPosition without returning, and for
        /// the size sum it assumes the largest card there is replaced. Example: limit 3, left holds
        /// size 2, center holds size 1, calling size 2 to a full left: 1 + 2 = 3 passes.
        /// </summary>
        public CardSelectNG CanCall(Fighter fighter, Card card, bool buddy, ExecType execType, Stage.Position position, bool needCost = true, CardSelectNG ng = null)
        {
            if(position != Stage.Position.Free && !Stage.monsterPositions.Contains(position))
            {
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Call, CardSelectNG.Result.NotInField);
            }
            ng = this.CanCall(fighter, card, buddy, position, execType, needCost, ng);
            if(ng != null && ng.IsFatal()) return ng;

            CardList cardList = fighter.GetCardList(position);
            if(cardList.Count >= cardList.capacity)
            {
                ng = CardSelectNG.Create(ng, card, CardSelectNG.Type.Call, CardSelectNG.Result.AlreadyCalledToPosition, false);
            }

            // The largest card is taken, so the sum assumes the most size that the call could
            // free.
            List<Card> replaced = null;
            if(cardList.Count >= cardList.capacity)
            {
                Card largest = null;
                if(cardList.cards != null)
                {
                    foreach(Card item in cardList.cards)
                    {
                        if(largest == null || largest.param.size < item.param.size)
                        {
                            largest = item;
                        }
                    }
                }
                if(largest != null)
                {
                    replaced = new List<Card>();
                    replaced.Add(largest);
                }
            }
            int size = this.CalcMonsterSize(fighter, replaced, card, position);
            if(size > fighter.monsterSizeLimit)
            {
                ng = CardSelectNG.Create(ng, card, CardSelectNG.Type.Call, CardSelectNG.Result.MonsterSizeOverSum, false);
            }
            return ng;
        }

        /// <summary>
        /// The chosen card moves from its current list to the buddy area, rested, and the card that
        /// was in the buddy area is returned to be called in its place. buddyCallDone is set so
        /// later buddy checks in CanCall and CanEquip fail. Returns null when the move fails.
        /// </summary>
        private Card PrepareBuddyCall(Fighter fighter, Card card, Log parent)
        {
            // Read before the move, so this is the old buddy card and not the one that just went
            // in.
            Card result = fighter.buddy.cards[0];
            CardList cardList = fighter.GetCardList(card.state.position);
            if(!cardList.MoveTo(fighter.buddy, card, true))
            {
                Engine.DebugError("PrepareBuddyCall error");
                return null;
            }
            card.state.isStand = false;
            fighter.buddyCallDone = true;
            this.PushLog(parent, Log.Type.MoveToBuddy).AddCard(Log.FighterLog.Type.Target, fighter.fighterID, card);
            this.PushLog(parent, Log.Type.Rest).AddCard(Log.FighterLog.Type.Target, fighter.fighterID, card);
            return result;
        }

        /// <summary>
        /// Entry point for calling a monster during a play timing. The caller must be the fighter
        /// allowed to act now and the position a monster position; CanCall is run again with the
        /// current exec type and cost, and any NG fatal for Call sets Error. The selections in
        /// payCosts and work are moved to decided, then a CallAction is built, which queues logs,
        /// cost and effects on the paused PlayTiming, and the timing moves on to its counter step.
        /// </summary>
        public void Call(
            Fighter fighter,
            Card card,
            bool buddy,
            Stage.Position position,
            Engine.EffectWork payCosts,
            Engine.EffectWork work)
        {
            Engine.DebugLog("Call uniqueID:" + card.uniqueID + " pos:" + position);
            if(this.GetCurrentPlayTimingFighter() != fighter)
            {
                Engine.DebugError("call sequence error");
                this.state = Engine.State.Error;
                return;
            }
            if(!Stage.monsterPositions.Contains(position))
            {
                Engine.DebugError("call position error");
                this.state = Engine.State.Error;
                return;
            }
            ExecType execType = this.GetCurrentExecType();
            // Only NGs fatal for the Call type stop the call, so AlreadyCalledToPosition and a
            // full position can still go through.
            CardSelectNG conditionNG = this.CanCall(fighter, card, buddy, execType, position, true, null);
            if(conditionNG != null && conditionNG.IsFatal(CardSelectNG.Type.Call))
            {
                Engine.DebugError("call error:" + conditionNG.Dump());
                this.state = Engine.State.Error;
                return;
            }
            // call actual
            if(payCosts != null) payCosts.MoveToDecided(this);
            // MoveToDecided checks the selected counts; a wrong count leaves the choices
            // undecided, so later effects find no targets.
            work.MoveToDecided(this);
            Engine.PlayTiming playTiming = this.GetCurrentCommand<Engine.PlayTiming>();
            // isCounter is false, so a call never raises counterCount.
            this.NextPlayTimingStep(new Engine.CallAction(this, playTiming, fighter, card, buddy, position, payCosts, work, execType, null), false);
        }

        /// <summary>
        /// スキル効果により検索対象になるカード一覧を作る
        /// </summary>
        public List<Card> RefineCards(Card skillOwner, Data.CardRefine refine)
        {
            if(refine == null) return null;

            //　決められた場所から取得
            List<Card> selectables = null;
            Fighter fighter = null;
            if(skillOwner != null)
            {
                fighter = skillOwner.fighter;
                if(refine.fighter == Data.CardRefine.Fighter.Another)
                {
                    fighter = GetFighter(fighter.anotherFighterID);
                }
            }
            switch(refine.position)
            {
                case Data.CardRefine.Position.Attacker:
                    // The Attacker and Defender lists are narrowed to the chosen fighter; Battle
                    // takes both lists unfiltered.
                    selectables = attackState == null ? null : attackState.attackers;
                    selectables = selectables == null ? null : selectables.FindAll(c => c.fighter == fighter);
                    break;
                case Data.CardRefine.Position.Defender:
                    selectables = attackState == null ? null : attackState.defenders;
                    selectables = selectables == null ? null : selectables.FindAll(c => c.fighter == fighter);
                    break;
                case Data.CardRefine.Position.Battle:
                    if(attackState != null)
                    {
                        selectables = new List<Card>();
                        selectables.AddRange(attackState.attackers);
                        selectables.AddRange(attackState.defenders);
                    }
                    break;
                case Data.CardRefine.Position.Field:
                    selectables = fighter == null ? null : fighter.GetFieldCards();
                    break;
                case Data.CardRefine.Position.Item:
                    selectables = fighter == null ? null : fighter.item.cards;
                    break;
                case Data.CardRefine.Position.Monster:
                    selectables = fighter == null ? null : fighter.GetCards(Stage.monsterPositions);
                    break;
                case Data.CardRefine.Position.Center:
                    selectables = fighter == null ? null : fighter.center.cards;
                    break;
                case Data.CardRefine.Position.Left:
                    selectables = fighter == null ? null : fighter.left.cards;
                    break;
                case Data.CardRefine.Position.Right:
                    selectables = fighter == null ? null : fighter.right.cards;
                    break;
                case Data.CardRefine.Position.MonsterAndItem:
                    selectables = fighter == null ? null : fighter.GetCards(Stage.attackerPositions);
                    break;
                case Data.CardRefine.Position.Deck:
                    selectables = fighter == null ? null : fighter.deck.cards;
                    break;
                case Data.CardRefine.Position.Magic:
                    selectables = fighter == null ? null : fighter.magic.cards;
                    break;
                case Data.CardRefine.Position.Drop:
                    selectables = fighter == null ? null : fighter.drop.cards;
                    break;
                case Data.CardRefine.Position.Gauge:
                    selectables = fighter == null ? null : fighter.gauge.cards;
                    break;
                case Data.CardRefine.Position.Hand:
                    selectables = fighter == null ? null : fighter.hand.cards;
                    break;
            }
            if(selectables == null)
                return null;

            //絞り込み
            if(refine.conditions == null || refine.conditions.Length <= 0)
                return selectables;

            // Filtering builds a new list, so callers may change it without touching any card
            // area.
            List<Card> refinedCards = new List<Card>(selectables.Count);
            foreach(Card card in selectables)
            {
                bool match = true;
                foreach(Data.CardRefine.Condition con in refine.conditions)
                {
                    switch(con.type)
                    {
                        case Data.CardRefine.Condition.Type.ThisCard:
                            match = card == skillOwner;
                            break;
                        case Data.CardRefine.Condition.Type.OtherCard:
                            match = card != skillOwner;
                            break;
                        // Excludes a card whose dataID equals the index of any listed container
                        // that has data.
                        case Data.CardRefine.Condition.Type.IgnoreCard:
                            if(con.ignoreCards != null)
                            {
                                foreach(Data.CardContainer cc in con.ignoreCards)
                                {
                                    if(cc.data != null && cc.index == card.dataID)
                                    {
                                        match = false;
                                        break;
                                    }
                                }
                            }
                            break;
                        // The three size conditions compare the card's current boosted size.
                        // Example: SizeLessEqual 1 keeps size 0 and 1.
                        case Data.CardRefine.Condition.Type.Size:
                            match = card.param.size == con.intParam;
                            break;
                        case Data.CardRefine.Condition.Type.SizeGreaterEqual:
                            match = card.param.size >= con.intParam;
                            break;
                        case Data.CardRefine.Condition.Type.SizeLessEqual:
                            match = card.param.size <= con.intParam;
                            break;
                        // Matches when the card's data lists at least one of the requested
                        // attribute IDs; a missing list on either side fails.
                        case Data.CardRefine.Condition.Type.Attr:
                            if(con.attrIDs == null || card.GetData().attributeIDs == null)
                            {
                                match = false;
                            }
                            else
                            {
                                bool found = false;
                                foreach(int attrID in con.attrIDs)
                                {
                                    if(Extensions.Contains(card.GetData().attributeIDs, attrID))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                match = found;
                            }
                            break;
                        // Matches when the card has at least one of the listed skill types, looked
                        // up with FindSkillOfType's second argument false.
                        case Data.CardRefine.Condition.Type.SkillType:
                            if(con.skillTypes == null)
                            {
                                match = false;
                            }
                            else
                            {
                                bool found = false;
                                foreach(Data.Skill.Type skillType in con.skillTypes)
                                {
                                    if(card.FindSkillOfType(skillType, false) != null)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                match = found;
                            }
                            break;
                        // Matches when any of the card's skills has the same data id as one of the
                        // listed skills.
                        case Data.CardRefine.Condition.Type.Skill:
                            match = false;
                            if(con.skills != null && card.skills != null)
                            {
                                foreach(Data.SkillContainer sc in con.skills)
                                {
                                    if(sc.data == null) continue;
                                    if(card.skills.Find(s => s.data != null && s.data.id == sc.data.id) != null)
                                    {
                                        match = true;
                                        break;
                                    }
                                }
                            }
                            break;
                        case Data.CardRefine.Condition.Type.Monster:
                            match = card.type == Data.Card.Type.Monster;
                            break;
                        case Data.CardRefine.Condition.Type.Stand:
                            match = card.state.isStand;
                            break;
                        case Data.CardRefine.Condition.Type.Rest:
                            match = !card.state.isStand;
                            break;
                    }
                    // The first failing condition ends the checks for this card.
                    if(!match) break;
                }
                if(match)
                {
                    refinedCards.Add(card);
                }
            }
            return refinedCards;
        }

        /// <summary>
        /// The first skill whose usage is Cast or CounterCast; that usage then decides when the
        /// card may be cast.
        /// </summary>
        private Skill GetCastSkill(Card card)
        {
            if(card == null || card.skills == null) return null;
            foreach(Skill skill in card.skills)
            {
                if(skill.data != null && (skill.data.usage == Data.Skill.Usage.Cast || skill.data.usage == Data.Skill.Usage.CounterCast))
                    return skill;
            }
            return null;
        }

        /// <summary>
        /// 使用可能化をチェック
        /// </summary>
        /// <returns>処理不能ならnGを返す</returns>
        public CardSelectNG CanCast(Fighter fighter, Card card, ExecType execType, Engine.EvokeEvent ev, CardSelectNG ng = null)
        {
            if(!card.canUse)
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Cast, CardSelectNG.Result.FlagNotMatch);

            if(card.type != Data.Card.Type.Magic && card.type != Data.Card.Type.Special)
            {
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Cast, CardSelectNG.Result.CardTypeNotMatch);
            }
            if(card.fighter != fighter || card.state.position != Stage.Position.Hand)
            {
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Cast, CardSelectNG.Result.NotInHand);
            }
            Skill skill = this.GetCastSkill(card);
            if(skill == null)
            {
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Cast, CardSelectNG.Result.CardTypeNotMatch);
            }
            // The usage of the cast skill, not the card type alone, picks which timing table
            // applies.
            switch(skill.data.usage)
            {
                case Data.Skill.Usage.CounterCast:
                    switch(execType)
                    {
                        case ExecType.MainPhaseAction:
                        case ExecType.FinalPhaseAction:
                        case ExecType.Counter:
                        case ExecType.Action:
                        case ExecType.ActionCounter:
                            break;
                        case ExecType.BattleAction:
                        case ExecType.BattleActionCounter:
                        case ExecType.BattleCounter:
                            break;
                        default:
                            return CardSelectNG.Create(ng, card, CardSelectNG.Type.Cast, CardSelectNG.Result.TimingNotMatch);
                    }
                    break;
                case Data.Skill.Usage.Cast:
                    switch(execType)
                    {
                        case ExecType.MainPhaseAction:
                            if(card.type != Data.Card.Type.Magic)
                            {
                                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Cast, CardSelectNG.Result.TimingNotMatch);
                            }
                            break;
                        case ExecType.FinalPhaseAction:
                            if(card.type != Data.Card.Type.Special)
                            {
                                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Cast, CardSelectNG.Result.TimingNotMatch);
                            }
                            break;
                        default:
                            return CardSelectNG.Create(ng, card, CardSelectNG.Type.Cast, CardSelectNG.Result.TimingNotMatch);
                    }
                    break;
                default:
                    return CardSelectNG.Create(ng, card, CardSelectNG.Type.Cast, CardSelectNG.Result.TimingNotMatch);
            }
            // The cost is checked only after the timing passes, so off-timing requests report
            // TimingNotMatch.
            ng = this.CanPayCost(fighter, card, Data.Card.Cost.Type.Cast, CardSelectNG.Type.Cast, ng);
            if(ng != null && ng.IsFatal())
            {
                return ng;
            }

            ng = this.CheckEffect(null, ev, fighter, card, skill, skill.data.declareEffects, Data.Effect.Type.NOP, CardSelectNG.Type.Cast, ng);
            if(ng != null && ng.IsFatal())
            {
                return ng;
            }
            return ng;
        }

        /// <summary>
        /// Checks only the declare conditions of skill, without the hand, timing or cost checks of
        /// CanCast.
        /// </summary>
        public CardSelectNG CheckDeclareCastCondition(Fighter fighter, Card card, Skill skill, Engine.EvokeEvent ev, CardSelectNG ng = null)
        {
            ng = this.CheckEffect(null, ev, fighter, card, skill, skill.data.declareEffects, Data.Effect.Type.NOP, CardSelectNG.Type.Cast, ng);
            if(ng != null && ng.IsFatal())
            {
                return ng;
            }
            return ng;
        }

        /// <summary>
        /// Adds the turn-order check: only the fighter allowed to act in the paused PlayTiming
        /// passes.
        /// </summary>
        public CardSelectNG CanCast(Fighter fighter, Fighter.EvokedSkill evoked, CardSelectNG ng = null)
        {
            if(this.GetCurrentPlayTimingFighter() != fighter)
            {
                return CardSelectNG.Create(ng, evoked.card, CardSelectNG.Type.Cast, CardSelectNG.Result.TimingNotMatch);
            }
            return this.CanCast(fighter, evoked.card, this.GetCurrentExecType(), evoked.ev, ng);
        }

        /// <summary>
        /// Entry point for casting an evoked hand skill. After the checks, evoked is removed from
        /// its fighter's evoked list, and a missing entry sets Error. The cost and effect
        /// selections are decided, a CastAction is built on the paused PlayTiming, and the
        /// CounterCast usage is passed on so a counter-cast in the Battle timing's action step
        /// raises counterCount.
        /// </summary>
        public void Cast(
            Fighter fighter,
            Fighter.EvokedSkill evoked,
            Engine.EffectWork payCosts,
            Engine.EffectWork work)
        {
            Engine.DebugLog("Cast uniqueID:" + evoked.card.uniqueID);
            CardSelectNG conditionNG = this.CanCast(fighter, evoked, null);
            if(conditionNG != null && conditionNG.IsFatal())
            {
                Engine.DebugError("cast error:" + conditionNG.Dump());
                this.state = Engine.State.Error;
                return;
            }
            // Removing the entry means one evoked offer can be cast once, until the next step
            // rebuilds the list.
            if(!evoked.fighter.evokedSkills.Remove(evoked))
            {
                Engine.DebugError("cast sequence error");
                this.state = Engine.State.Error;
                return;
            }
            // cast actual
            if(payCosts != null) payCosts.MoveToDecided(this);
            work.MoveToDecided(this);
            bool isCounter = evoked.skill.data.usage == Data.Skill.Usage.CounterCast;
            Engine.PlayTiming playTiming = this.GetCurrentCommand<Engine.PlayTiming>();
            this.NextPlayTimingStep(new Engine.CastAction(this, playTiming, fighter, evoked, payCosts, work), isCounter);
        }

        /// <summary>
        /// カウンター攻撃対象を選択完了
        /// </summary>
        public void EndSelectCounterAttack(Skill skill, Card target)
        {
            Engine.DebugLog("EndSelectCounterAttack");
            Engine.CounterAttack counter = this.GetCurrentCommand<Engine.CounterAttack>();
            if(counter == null)
            {
                Engine.DebugError("EndSelectCounterAttack error");
                return;
            }
            counter.Launch(this, skill, target);
            this.ExecCommand();
        }

        //==============================================================================================================
        private void DebugAction(Engine.OnDebugAction action)
        {
            if(this.state == Engine.State.ChargeAndDraw)
            {
                action(null);
                this.PushChargeAndDraw();
            }
            else
            {
                Engine.PlayTiming playTiming = this.currentCommand as Engine.PlayTiming;
                if(playTiming == null)
                {
                    Engine.DebugError("PlayTiming error");
                    return;
                }
                // The change is logged under the paused command's log, next to its prompt.
                action(this.currentCommand.commandLog);
                Engine.PlayTiming playTimingCopy = new PlayTiming(playTiming.type, playTiming.state, playTiming.step);
                // The copy is appended to the end of the same parent's children, and discarding
                // the original moves the cursor toward it.
                this.PushCommand(playTiming.parent, playTimingCopy);
                playTimingCopy.SetCounterTarget(playTiming.counterTarget);
                this.DiscardCurrentCommand();
            }
            this.ExecCommand();
        }

        public void DebugDraw(Fighter.ID fighterID, int num)
        {
            Engine.DebugLog("DebugDraw");
            this.DebugAction(delegate (Log rootLog)
            {
                Log parent = this.PushLog(rootLog, Log.Type.Debug);
                this.DrawFromDeck(parent, this.GetFighter(fighterID), num);
            });
        }

        public void DebugCharge(Fighter.ID fighterID, int num)
        {
            Engine.DebugLog("DebugCharge");
            this.DebugAction(delegate (Log rootLog)
            {
                Fighter fighter = this.GetFighter(fighterID);
                Log chargeLog = this.PushLog(rootLog, Log.Type.ChargeFromDeck).SetCardNum(Log.FighterLog.Type.Target, fighterID, num, Stage.Position.Free);
                List<Card> list = fighter.deck.Draw(num);
                fighter.gauge.Add(list, true);
                chargeLog.AddCards(Log.FighterLog.Type.Target, fighterID, list);
            });
        }

        /// <summary>
        /// Logs the difference as a heal or as damage, then sets life directly. Example: life 10
        /// set to 15 logs HealFighter 5; set to 4 it logs DamageFighter 6. Equal values log damage
        /// 0.
        /// </summary>
        public void DebugSetLife(Fighter.ID fighterID, int life)
        {
            Engine.DebugLog("DebugSetLife");
            this.DebugAction(delegate (Log rootLog)
            {
                Fighter fighter = this.GetFighter(fighterID);
                if(fighter.life < life)
                {
                    this.PushLog(rootLog, Log.Type.HealFighter).AddFighterDamage(fighterID, life - fighter.life);
                    fighter.life = life;
                }
                else
                {
                    this.PushLog(rootLog, Log.Type.DamageFighter).AddFighterDamage(fighterID, fighter.life - life);
                    fighter.life = life;
                }
            });
        }

        //==============================================================================================================
        //==============================================================================================================
        //==============================================================================================================
        /// <summary>
        /// スキル効果のブロック関連
        /// </summary>
        private bool IsEffectsBlockBegin(Data.Effect.Type type)
        {
            switch(type)
            {
                case Data.Effect.Type.BeginNeed:
                case Data.Effect.Type.BeginSelect:
                case Data.Effect.Type.IfDone:
                    return true;
            }
            return false;
        }
        private bool IsEffectsBlockEnd(Data.Effect.Type type)
        {
            switch(type)
            {
                case Data.Effect.Type.EndNeed:
                case Data.Effect.Type.EndSelect:
                case Data.Effect.Type.EndIf:
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Decides, effect by effect, whether a scan is outside the block being processed. For the
        /// root (block NOP) a begin marker starts skipping and an end marker stops it; for a named
        /// block, a marker of that type stops skipping and any end marker starts it. Example list
        /// A, BeginNeed, B, EndNeed, C: the root pass sees A, EndNeed and C; the BeginNeed pass
        /// sees BeginNeed and B. Markers that reach a switch match no case there.
        /// </summary>
        private bool CheckSkipEffect(bool skip, Data.Effect effect, Data.Effect.Type block)
        {
            if(block == Data.Effect.Type.NOP)
            {
                if(this.IsEffectsBlockEnd(effect.type))
                {
                    skip = false;
                }
                else if(this.IsEffectsBlockBegin(effect.type))
                {
                    skip = true;
                }
            }
            else
            {
                if(effect.type == block)
                {
                    skip = false;
                }
                else if(this.IsEffectsBlockEnd(effect.type))
                {
                    skip = true;
                }
            }

            return skip;
        }

        /// <summary>
        /// スキル効果の発動条件チェック
        /// </summary>
        /// <returns>処理不能ならnGを返す</returns>
        public CardSelectNG CheckEffect(Engine.EffectWork work, Engine.EvokeEvent ev, Fighter you, Card card, Skill skill, Data.Effect[] effects, Data.Effect.Type block, CardSelectNG.Type ngType, CardSelectNG ng = null)
        {
            if(effects == null) return ng;
            Fighter another = this.GetFighter(you.anotherFighterID);
            // A named block starts skipped until its marker is reached, as CheckSkipEffect
            // expects.
            bool skip = block != Data.Effect.Type.NOP;
            foreach(Data.Effect effect in effects)
            {
                Fighter target = (effect.fighter == Data.Effect.Fighter.You) ? you : another;
                skip = this.CheckSkipEffect(skip, effect, block);
                if(skip)
                {
                    continue;
                }
                switch(effect.type)
                {
                    case Data.Effect.Type.FighterLifeGreaterEqualN:
                        // ライフが以下
                        if(target.life < effect.intParam)
                        {
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.NotEnoughLife);
                        }
                        break;
                    case Data.Effect.Type.FighterLifeLessEqualN:
                        // ライフが以上
                        if(target.life > effect.intParam)
                        {
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.TooManyLife);
                        }
                        break;
                    case Data.Effect.Type.CardNumGreaterEqualN:
                    case Data.Effect.Type.CardNumLessEqualN:
                        // With no refines the count is every card in the fight; otherwise the
                        // sizes of all refine results are added, so a card matched by two refines
                        // counts twice.
                        int cardNum = 0;
                        if(effect.refines == null)
                        {
                            cardNum = this.cards.Count;
                        }
                        else
                        {
                            foreach(Data.CardRefineContainer crc in effect.refines)
                            {
                                List<Card> selectables = this.RefineCards(card, crc.data);
                                if(selectables != null)
                                    cardNum += selectables.Count;
                            }
                        }
                        if(effect.type == Data.Effect.Type.CardNumGreaterEqualN)
                        {
                            if(cardNum < effect.intParam)
                            {
                                return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.CardNumNotMatch);
                            }
                        }
                        else
                        {
                            if(cardNum > effect.intParam)
                            {
                                return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.CardNumNotMatch);
                            }
                        }
                        break;
                    case Data.Effect.Type.IsSelectedCardsInRefine:
                        // 選択したカードが指定したカード内にある
                        if(work != null && work.selectTargetActionsDecided != null)
                        {
                            foreach(Engine.SelectTargetAction action in work.selectTargetActionsDecided)
                            {
                                if(action.selected == null)
                                    return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.Invalid);

                                if(action.type == Engine.SelectTargetAction.Type.PayGauges)
                                {
                                    if(action.selected.Find(s => s.card.state.position != Stage.Position.Gauge) != null)
                                        return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.Invalid);
                                    continue;
                                }
                                if(action.refines == null) continue;
                                foreach(Engine.SelectTargetAction.Selected selected in action.selected)
                                {
                                    bool found = false;
                                    foreach(Data.CardRefineContainer crc in effect.refines)
                                    {
                                        List<Card> selectables = this.RefineCards(card, crc.data);
                                        if(selectables != null && selectables.Contains(selected.card))
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    if(!found)
                                        return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.Invalid);
                                }
                            }
                        }
                        break;
                    case Data.Effect.Type.IsCardsSelected:
                        // カードか選択されている
                        if(work == null || work.selectTargetActionsDecided == null)
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.Invalid);
                        foreach(Engine.SelectTargetAction action in work.selectTargetActionsDecided)
                        {
                            if(action.type != Engine.SelectTargetAction.Type.TargetCards)
                                continue;
                            if(action.selected == null || action.selected.Count <= 0)
                                return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.Invalid);
                        }
                        break;
                    case Data.Effect.Type.IsCallCardsSelected:
                        // カードか選択されている
                        if(work == null || work.selectTargetActionsDecided == null)
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.Invalid);
                        foreach(Engine.SelectTargetAction action in work.selectTargetActionsDecided)
                        {
                            if(action.type != Engine.SelectTargetAction.Type.CallCards && action.type != Engine.SelectTargetAction.Type.CallCardsAndPositions)
                                continue;
                            if(action.selected == null || action.selected.Count <= 0)
                                return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.Invalid);
                        }
                        break;
                    case Data.Effect.Type.InFightersTurn:
                        // 自分のターン中
                        if(this.turnFighterID != target.fighterID)
                        {
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.TimingNotMatch);
                        }
                        break;
                    case Data.Effect.Type.InAttackPhase:
                        // アタックフェイズ
                        if(this.phase != Engine.Phase.Attack)
                        {
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.TimingNotMatch);
                        }
                        break;
                    case Data.Effect.Type.InBattle:
                        // バトル中
                        if(!this.isInBattle)
                        {
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.TimingNotMatch);
                        }
                        break;
                    case Data.Effect.Type.InSoloAttack:
                        // 単体攻撃
                        if(this.attackState == null || this.attackState.attackers.Count > 1)
                        {
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.TimingNotMatch);
                        }
                        break;
                    case Data.Effect.Type.InCollaborateAttack:
                        // 攻撃合体
                        if(this.attackState == null || this.attackState.attackers.Count <= 1)
                        {
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.TimingNotMatch);
                        }
                        break;
                    case Data.Effect.Type.Position:
                        // 発生源が指定した場所にいる
                        if(ev == null) break;
                        // ev.position is the position given when the event was created, such as
                        // the call position in CardCall.
                        if(effect.positions == null)
                        {
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.TimingNotMatch);
                        }
                        bool contains = false;
                        foreach(Stage.Position pos in effect.positions)
                        {
                            if(pos == ev.position)
                            {
                                contains = true;
                                break;
                            }
                        }
                        if(!contains)
                        {
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.TimingNotMatch);
                        }
                        break;
                    case Data.Effect.Type.Fighter:
                        // 発生源プレイヤーが一致
                        if(ev == null) break;
                        // The event's fighter must be the effect's target fighter.
                        if(ev.fighter != target)
                        {
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.TimingNotMatch);
                        }
                        break;
                    case Data.Effect.Type.Card:
                        // 発生源カードが一致
                        if(ev == null) break;
                        // The event's card must be the card being checked, so the skill reacts
                        // only to events about itself.
                        if(ev.card != card)
                        {
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.TimingNotMatch);
                        }
                        break;
                    // Counts this turn's uses of any skill with the same label in the target's
                    // used list, and fails when the count exceeds intParam. Example: intParam 1
                    // passes with 0 or 1 recorded uses and fails at 2.
                    case Data.Effect.Type.UseNumLessEqualNAtTurn:
                        int useCount = 0;
                        foreach(Fighter.TurnState.UsedSkill usedSkill in target.turnState.usedSkills)
                        {
                            if(usedSkill.label.Equals(skill.data.label))
                            {
                                useCount++;
                            }
                        }
                        if(useCount > effect.intParam)
                        {
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.TooManyUseNum);
                        }
                        break;
                    // Same rule, counting only this exact skill instance rather than every skill
                    // with its label.
                    case Data.Effect.Type.ThisUseNumLessEqualNAtTurn:
                        int thisUseCount = 0;
                        foreach(Fighter.TurnState.UsedSkill usedSkill in target.turnState.usedSkills)
                        {
                            if(usedSkill.skill == skill)
                            {
                                thisUseCount++;
                            }
                        }
                        if(thisUseCount > effect.intParam)
                        {
                            return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.TooManyUseNum);
                        }
                        break;
                    // Needs an event caused by a skill whose data id matches one of the listed
                    // skills.
                    case Data.Effect.Type.CauseSkill:
                        {
                            if(ev == null || ev.execSkill == null || ev.execSkill.data == null)
                            {
                                return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.Invalid);
                            }
                            bool found = false;
                            foreach(Data.SkillContainer sc in effect.skills)
                            {
                                if(sc.data == null) continue;
                                if(ev.execSkill.data.id == sc.data.id)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if(!found)
                            {
                                return CardSelectNG.Create(ng, card, ngType, CardSelectNG.Result.Invalid);
                            }
                        }
                        break;
                }
            }
            return ng;
        }

        /// <summary>
        /// スキル効果の使用対象生成
        /// </summary>
        private List<Engine.SelectTargetAction> CreateSelectTargetActions(Fighter you, Card card, Data.Effect[] effects, Data.Effect.Type block, out Engine.CancelType cancel)
        {
            cancel = Engine.CancelType.NOP;
            if(effects == null) return null;
            Fighter another = this.GetFighter(you.anotherFighterID);
            List<Engine.SelectTargetAction> result = new List<Engine.SelectTargetAction>();
            bool skip = block != Data.Effect.Type.NOP;

            foreach(Data.Effect effect in effects)
            {
                Fighter target = (effect.fighter == Data.Effect.Fighter.You) ? you : another;
                skip = this.CheckSkipEffect(skip, effect, block);
                if(skip)
                {
                    continue;
                }
                Engine.SelectTargetAction action = null;
                switch(effect.type)
                {
                    case Data.Effect.Type.SelectPayGaugesN:
                        // Example: SelectPayGaugesN 2 with one gauge card cancels with
                        // NotEnoughCards; with no gauge cards, NoCards.
                        if(target.gauge.Count < effect.intParam)
                        {
                            cancel = (target.gauge.Count <= 0) ? Engine.CancelType.NoCards : Engine.CancelType.NotEnoughCards;
                            return null;
                        }
                        action = new Engine.SelectTargetAction();
                        action.type = Engine.SelectTargetAction.Type.PayGauges;
                        action.targetID = effect.targetID;
                        action.num = effect.intParam;
                        // The choices are the target's gauge cards, read when the prompt is built.
                        action.selectableCards = target.gauge.cards;
                        break;
                    case Data.Effect.Type.SelectCardN:
                    case Data.Effect.Type.SelectCardGreaterEqualN:
                    case Data.Effect.Type.SelectCardLessEqualN:
                        action = new Engine.SelectTargetAction();
                        action.type = Engine.SelectTargetAction.Type.TargetCards;
                        action.targetID = effect.targetID;
                        action.num = effect.intParam;
                        // Equal by default; the GreaterEqual and LessEqual variants change how
                        // MoveToDecided compares the selected count with num.
                        action.numType = Engine.SelectTargetAction.NumType.Equal;
                        if(effect.type == Data.Effect.Type.SelectCardGreaterEqualN) action.numType = Engine.SelectTargetAction.NumType.GreaterEqual;
                        if(effect.type == Data.Effect.Type.SelectCardLessEqualN) action.numType = Engine.SelectTargetAction.NumType.LessEqual;
                        action.selectableCards = new List<Card>();
                        action.refines = effect.refines;
                        // The choices are the union of all refine results; a card reached by two
                        // refines is listed twice.
                        foreach(Data.CardRefineContainer crc in effect.refines)
                        {
                            List<Card> selectables = this.RefineCards(card, crc.data);
                            if(selectables == null || selectables.Count <= 0) continue;
                            action.selectableCards.AddRange(selectables);
                        }
                        break;
                    case Data.Effect.Type.SelectCallCardN:
                    case Data.Effect.Type.SelectCallCardGreaterEqualN:
                    case Data.Effect.Type.SelectCallCardLessEqualN:
                        action = new Engine.SelectTargetAction();
                        action.type = Engine.SelectTargetAction.Type.CallCards;
                        action.targetID = effect.targetID;
                        action.num = effect.intParam;
                        action.numType = Engine.SelectTargetAction.NumType.Equal;
                        if(effect.type == Data.Effect.Type.SelectCallCardGreaterEqualN) action.numType = Engine.SelectTargetAction.NumType.GreaterEqual;
                        if(effect.type == Data.Effect.Type.SelectCallCardLessEqualN) action.numType = Engine.SelectTargetAction.NumType.LessEqual;
                        action.selectableCards = new List<Card>();
                        action.refines = effect.refines;
                        foreach(Data.CardRefineContainer crc in effect.refines)
                        {
                            List<Card> selectables = this.RefineCards(card, crc.data);
                            if(selectables == null || selectables.Count <= 0) continue;
                            action.selectableCards.AddRange(selectables);
                        }
                        break;
                    case Data.Effect.Type.SelectCallCardAndPosN:
                    case Data.Effect.Type.SelectCallCardAndPosGreaterEqualN:
                    case Data.Effect.Type.SelectCallCardAndPosLessEqualN:
                        action = new Engine.SelectTargetAction();
                        action.type = Engine.SelectTargetAction.Type.CallCardsAndPositions;
                        action.targetID = effect.targetID;
                        action.num = effect.intParam;
                        action.numType = Engine.SelectTargetAction.NumType.Equal;
                        if(effect.type == Data.Effect.Type.SelectCallCardAndPosGreaterEqualN) action.numType = Engine.SelectTargetAction.NumType.GreaterEqual;
                        if(effect.type == Data.Effect.Type.SelectCallCardAndPosLessEqualN) action.numType = Engine.SelectTargetAction.NumType.LessEqual;
                        action.selectableCards = new List<Card>();
                        action.refines = effect.refines;
                        foreach(Data.CardRefineContainer crc in effect.refines)
                        {
                            List<Card> selectables = this.RefineCards(card, crc.data);
                            if(selectables == null || selectables.Count <= 0) continue;
                            action.selectableCards.AddRange(selectables);
                        }
                        break;
                }
                if(action != null)
                {
                    result.Add(action);
                }
            }
            return result;
        }

        /// <summary>
        /// スキルの発動結果を作る
        /// </summary>
        public Engine.EffectWork CreateSkillWork(Fighter fighter, Fighter.EvokedSkill evoked, out Engine.CancelType cancel)
        {
            cancel = Engine.CancelType.NOP;
            Data.Effect[] effects = evoked.skill.data.declareEffects;
            return new Engine.EffectWork(evoked.ev, evoked.card, evoked.skill) { selectTargetActions = this.CreateSelectTargetActions(fighter, evoked.card, effects, Data.Effect.Type.NOP, out cancel) };
        }

        /// <summary>
        /// カード効果の発動結果を作る
        /// </summary>
        private Engine.EffectWork CreateCardWork(Fighter fighter, Card card, Data.Skill.Usage usage, out Engine.CancelType cancel)
        {
            cancel = Engine.CancelType.NOP;
            if(card == null) return null;
            Skill skill = null;
            switch(usage)
            {
                case Data.Skill.Usage.Call:
                    skill = this.GetCallSkill(card);
                    break;
                case Data.Skill.Usage.Cast:
                    skill = this.GetCastSkill(card);
                    break;
                case Data.Skill.Usage.Equip:
                    skill = this.GetEquipSkill(card);
                    break;
            }
            Engine.EffectWork result = new Engine.EffectWork(null, card, skill);
            if(result == null)
                Engine.DebugError("[Engine] unity bug???");
            if(skill != null && skill.data.declareEffects != null)
            {
                result.selectTargetActions = this.CreateSelectTargetActions(fighter, card, skill.data.declareEffects, Data.Effect.Type.NOP, out cancel);
            }
            return result;
        }

        /// <summary>
        /// カードコール効果の発動結果を作る
        /// </summary>
        public Engine.EffectWork CreateCallWork(Fighter fighter, Card card, out Engine.CancelType cancel)
        {
            return this.CreateCardWork(fighter, card, Data.Skill.Usage.Call, out cancel);
        }

        public Engine.EffectWork CreateEquipWork(Fighter fighter, Card card, out Engine.CancelType cancel)
        {
            return this.CreateCardWork(fighter, card, Data.Skill.Usage.Equip, out cancel);
        }

        /// <summary>
        /// スキル効果の使用対象選択完了
        /// </summary>
        public void EndSelectEffectActionAndTargets(Engine.EffectWork work)
        {
            Engine.DebugLog("EndSelectEffectActionAndTargets");
            if(work != null) work.MoveToDecided(this);
            this.DiscardCurrentCommand();
            this.ExecCommand();
        }

        //==============================================================================================================
        /// <summary>
        /// スキル効果の発動命令
        /// </summary>
        private void PushEffect(Engine.Command parent, Fighter you, Data.Effect[] effects, Engine.EffectWork work, bool skipRootCheck)
        {
            this.PushCommand(parent, new Engine.DelegateCommand("PushEffect-Root", delegate (Engine e, Engine.Command c)
            {
                // rootDone is cleared when this step runs, not when it is queued, and the root's
                // exec step sets it again as a child before the Need sibling runs. If the root's
                // conditions fail it stays false, and the three later steps do nothing.
                work.rootDone = false;
                this.PushEffect(c, you, effects, null, work, skipRootCheck);
                return true;
            }));
            this.PushCommand(parent, new Engine.DelegateCommand("PushEffect-Need", delegate (Engine e, Engine.Command c)
            {
                if(work.rootDone)
                {
                    // needDone starts true in EffectWork, so lists without a BeginNeed block count
                    // as done; it is false only between queuing such a block and its exec step.
                    work.needDone = true;
                    if(effects != null)
                    {
                        foreach(Data.Effect effect in effects)
                        {
                            if(effect.type == Data.Effect.Type.BeginNeed)
                            {
                                work.needDone = false;
                                this.PushEffect(c, you, effects, effect, work);
                                break;
                            }
                        }
                    }
                }
                return true;
            }));
            this.PushCommand(parent, new Engine.DelegateCommand("PushEffect-Select", delegate (Engine e, Engine.Command c)
            {
                if(work.rootDone)
                {
                    // The same rule as the need block: true unless a BeginSelect block is queued
                    // and not yet executed.
                    work.selectDone = true;
                    if(effects != null)
                    {
                        foreach(Data.Effect effect in effects)
                        {
                            if(effect.type == Data.Effect.Type.BeginSelect)
                            {
                                work.selectDone = false;
                                this.PushEffect(c, you, effects, effect, work);
                                break;
                            }
                        }
                    }
                }
                return true;
            }));
            this.PushCommand(parent, new Engine.DelegateCommand("PushEffect-IfDone", delegate (Engine e, Engine.Command c)
            {
                if(work.rootDone && work.needDone && work.selectDone)
                {
                    if(effects != null)
                    {
                        foreach(Data.Effect effect in effects)
                        {
                            // One block PushEffect is queued for each IfDone marker found in the
                            // list.
                            if(effect.type == Data.Effect.Type.IfDone)
                            {
                                this.PushEffect(c, you, effects, effect, work);
                            }
                        }
                    }
                }
                return true;
            }));
        }

        /// <summary>
        /// Queues one block: a command that, when run, checks the block's conditions (unless
        /// skipCheck) and builds its choices, pausing for the player when there is something to
        /// choose or the block is BeginSelect, then an exec step that runs the effects and marks
        /// the block done. A failed check or a cancel skips the whole block, exec step included.
        /// </summary>
        private void PushEffect(Engine.Command parent, Fighter you, Data.Effect[] effects, Data.Effect blockTop, Engine.EffectWork work, bool skipCheck = false)
        {
            Data.Effect.Type block = blockTop == null ? Data.Effect.Type.NOP : blockTop.type;
            this.PushCommand(parent, new Engine.DelegateCommand("PushEffect" + block, delegate (Engine engine, Engine.Command cmd)
            {
                if(!skipCheck)
                {
                    // The check reads work.ev, so event conditions of skills see the event that
                    // evoked them.
                    CardSelectNG ng = this.CheckEffect(work, work.ev, you, work.card, work.skill, effects, block, CardSelectNG.Type.Effect);
                    if(ng != null && ng.IsFatal())
                    {
                        Engine.DebugLog("skip PushEffect" + block + " because check failed");
                        return true;
                    }

                    Engine.CancelType cancel;
                    var actions = this.CreateSelectTargetActions(you, work.card, effects, block, out cancel);
                    // A cancel here means a required gauge payment cannot be met; the block ends
                    // quietly.
                    if(cancel != Engine.CancelType.NOP) // コスト不足等
                    {
                        return true;
                    }
                    // A BeginSelect block prompts even when it has no choices, and it clears
                    // work.selected; its exec step runs only if work.selected is true by then.
                    if(block == Data.Effect.Type.BeginSelect || (actions != null && actions.Count > 0))
                    {
                        // The block marker's strParam reaches the prompt through
                        // work.selectableStr.
                        work.selectableStr = (blockTop == null) ? null : blockTop.strParam;
                        work.selectTargetActions = actions;
                        if(block == Data.Effect.Type.BeginSelect)
                        {
                            work.selected = false;
                        }
                        Log log = this.CreateLog(Log.Type.SelectEffectActionAndTargets).AddSkill(Log.FighterLog.Type.Target, you.fighterID, work.skill).SetEffectWork(Log.FighterLog.Type.Target, you.fighterID, work);
                        // The prompt returns false without discarding itself, so the engine waits
                        // here until EndSelectEffectActionAndTargets.
                        this.PushCommand(cmd, new Engine.DelegateCommand("SelectEffectActionAndTargets", log, delegate (Engine e, Engine.Command c)
                        {
                            return false;
                        }));
                    }
                }
                // Pushed after the prompt under the same command, so it runs once the prompt is
                // discarded.
                this.PushCommand(cmd, new Engine.DelegateCommand("PushEffect-Exec", delegate (Engine e, Engine.Command c)
                {
                    if(block == Data.Effect.Type.BeginSelect && !work.selected)
                    {
                        Engine.DebugLog("skip PushEffect-Exec because not selected");
                        return true;
                    }
                    this.PushEffectCore(c, you, effects, block, work);
                    switch(block)
                    {
                        case Data.Effect.Type.NOP:
                            work.rootDone = true;
                            Engine.DebugLog("rootDone.");
                            break;
                        case Data.Effect.Type.BeginNeed:
                            work.needDone = true;
                            Engine.DebugLog("needDone.");
                            break;
                        case Data.Effect.Type.BeginSelect:
                            work.selectDone = true;
                            Engine.DebugLog("selectDone.");
                            break;
                    }
                    return true;
                }));
                return true;
            }));
        }

        /// <summary>
        /// Pushes one command per effect of the block, in list order, so each effect does its work
        /// when run, not when queued. Effects that act on chosen cards look up the decided
        /// selection with the effect's targetID at that moment, so a RefineCardsTarget earlier in
        /// the list can supply targets for later effects. Effect types with no case here are not
        /// acted on.
        /// </summary>
        private void PushEffectCore(Engine.Command parent, Fighter you, Data.Effect[] effects, Data.Effect.Type block, Engine.EffectWork work)
        {
            if(effects == null || work == null)
                return;
            // The opponent is found once from you; each effect picks between the two by its
            // fighter field.
            Fighter another = this.GetFighter(you.anotherFighterID);
            bool skip = block != Data.Effect.Type.NOP;
            foreach(Data.Effect effect in effects)
            {
                Fighter target = (effect.fighter == Data.Effect.Fighter.You) ? you : another;
                skip = this.CheckSkipEffect(skip, effect, block);
                if(skip)
                {
                    continue;
                }
                switch(effect.type)
                {
                    case Data.Effect.Type.SoulInFromDeckN:
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // 山札の上から指定枚数ソウル送り
                            List<Card> drawn = work.card.fighter.deck.Draw(effect.intParam);
                            // The reason compares the owner of the work's card with you.
                            DropReason dropReason = (work.card.fighter.fighterID == you.fighterID) ? DropReason.MyEffect : DropReason.EnemyEffect;
                            this.PushCommand(cmd, new Engine.MoveCardCommand(null, drawn, Stage.Position.Soul, dropReason, work.card));
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.DamageFighterN:
                    case Data.Effect.Type.DamageFighterNoReduceN:
                    case Data.Effect.Type.PayLifeN:
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // ライフ減少
                            target.life -= effect.intParam;
                            Log.Type logType = (effect.type == Data.Effect.Type.PayLifeN) ? Log.Type.PayLife : Log.Type.DamageFighter;
                            Log log = this.PushLog(cmd.commandLog, logType).AddFighterDamage(target.fighterID, effect.intParam);
                            // The skill's asset is attached to the log only when the effect asks
                            // for it.
                            if(effect.playEffect > 0 && work.skill != null && work.skill.data != null)
                            {
                                log.playEffect = work.skill.data.asset;
                            }
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.HealFighterN:
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // ライフ回復
                            target.life += effect.intParam;
                            this.PushLog(cmd.commandLog, Log.Type.HealFighter).AddFighterDamage(target.fighterID, effect.intParam);
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.DamageFighterRefineNum:
                    case Data.Effect.Type.HealFighterRefineNum:
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // The damage or heal equals the number of cards matched by all
                            // refines. Example: refines matching 3 drop cards and 2 gauge cards
                            // heal 5.
                            List<Card> selectables = new List<Card>();
                            foreach(Data.CardRefineContainer crc in effect.refines)
                            {
                                List<Card> refined = this.RefineCards(work.card, crc.data);
                                if(refined == null || refined.Count <= 0) continue;
                                selectables.AddRange(refined);
                            }
                            if(effect.type == Data.Effect.Type.DamageFighterRefineNum)
                            {
                                // 指定カードの枚数分ダメージ
                                target.life -= selectables.Count;
                                this.PushLog(cmd.commandLog, Log.Type.DamageFighter).AddFighterDamage(target.fighterID, selectables.Count);
                            }
                            else if(effect.type == Data.Effect.Type.HealFighterRefineNum)
                            {
                                // 指定カードの枚数分ライフ回復
                                target.life += selectables.Count;
                                this.PushLog(cmd.commandLog, Log.Type.HealFighter).AddFighterDamage(target.fighterID, selectables.Count);
                            }
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.CountUpUse:
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // このカードの効果を使用済みを記録
                            target.turnState.CountUpUsedSkill(work.skill);
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.BoostInThisBattle:
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // Sets how long boosts made later by the same work last; new enchants
                            // copy work.enchantCondition when they are created.
                            work.enchantCondition = Skill.Enchant.KeepCondition.InThisBattle;
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.BoostInThisTurn:
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            work.enchantCondition = Skill.Enchant.KeepCondition.InThisTurn;
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.RefineCardsTarget:
                        // 使用対象
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // Selects every matching card automatically as a decided TargetCards
                            // action with this effect's targetID, so later effects act on them.
                            // When nothing matches, a NoEffectCards log is added, but the empty
                            // action is still recorded.
                            List<Card> selectables = new List<Card>();
                            foreach(Data.CardRefineContainer crc in effect.refines)
                            {
                                List<Card> refined = this.RefineCards(work.card, crc.data);
                                if(refined == null || refined.Count <= 0) continue;
                                selectables.AddRange(refined);
                            }
                            Engine.SelectTargetAction action = new Engine.SelectTargetAction();
                            action.type = Engine.SelectTargetAction.Type.TargetCards;
                            action.targetID = effect.targetID;
                            action.selected = new List<Engine.SelectTargetAction.Selected>();
                            foreach(Card card in selectables)
                            {
                                Engine.SelectTargetAction.Selected selected = new Engine.SelectTargetAction.Selected();
                                selected.card = card;
                                action.selected.Add(selected);
                            }
                            if(work.selectTargetActionsDecided == null)
                                work.selectTargetActionsDecided = new List<Engine.SelectTargetAction>();

                            work.selectTargetActionsDecided.Add(action);
                            if(action.selected.Count <= 0)
                            {
                                this.PushLog(cmd.commandLog, Log.Type.NoEffectCards).AddSkill(Log.FighterLog.Type.Target, target.fighterID, work.skill);
                            }
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.BoostOffense:
                    case Data.Effect.Type.BoostDefense:
                    case Data.Effect.Type.BoostStrike:
                    case Data.Effect.Type.BoostSize:
                    case Data.Effect.Type.DisableDestroyByCardEffect:
                    case Data.Effect.Type.AddSkill:
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // The decided selection is read when this runs, after any earlier
                            // RefineCardsTarget in the list.
                            Engine.SelectTargetAction action = work.selectTargetActionsDecided == null ? null : work.selectTargetActionsDecided.Find(a => a.type == Engine.SelectTargetAction.Type.TargetCards && a.targetID == effect.targetID);
                            if(action == null)
                            {
                                return true;
                            }
                            bool isAddSkill = (effect.type == Data.Effect.Type.AddSkill);
                            foreach(Engine.SelectTargetAction.Selected selected in action.selected)
                            {
                                Card card = selected.card;
                                // Cards no longer on the field are skipped.
                                if(!Stage.fieldPositions.Contains(card.state.position))
                                    continue;
                                // Reuses the enchant this work's skill already placed on the card,
                                // keeping stat enchants (no data) apart from AddSkill enchants
                                // (with data), so repeated refreshes update one entry instead of
                                // adding more.
                                var boost = (card.skills == null) ? null : card.skills.Find(a => a.enchant != null && a.enchant.skill == work.skill && ((a.data != null) == isAddSkill));
                                if(boost == null)
                                {
                                    boost = new Skill();
                                    boost.enchant = new Skill.Enchant();
                                    boost.enchant.isNew = true;
                                    boost.enchant.condition = work.enchantCondition;
                                    boost.enchant.skill = work.skill;
                                    boost.enchant.skillReason = work.skill;
                                    if(card.skills == null) card.skills = new List<Skill>();
                                    card.skills.Add(boost);
                                }
                                // Clearing removeFlag keeps the enchant through the current
                                // UpdatePersistantSkills pass.
                                boost.enchant.removeFlag = false;
                                boost.enchant.turnID = this.turnID;
                                boost.owner = card;
                                switch(effect.type)
                                {
                                    case Data.Effect.Type.BoostOffense:
                                        // The value replaces the earlier one rather than adding to
                                        // it, so running a persistent effect again does not stack.
                                        // Example: BoostOffense 1000 applied twice still adds 1000
                                        // once in ApplyBoost.
                                        boost.boost.offense = effect.intParam;
                                        break;
                                    case Data.Effect.Type.BoostDefense:
                                        boost.boost.defense = effect.intParam;
                                        break;
                                    case Data.Effect.Type.BoostStrike:
                                        boost.boost.strike = effect.intParam;
                                        break;
                                    case Data.Effect.Type.BoostSize:
                                        boost.boost.size = effect.intParam;
                                        break;
                                    case Data.Effect.Type.DisableDestroyByCardEffect:
                                        boost.boost.disableDestroyByCardEffect = true;
                                        break;
                                    case Data.Effect.Type.AddSkill:
                                        if(effect.skills != null && effect.skills.Length > 0)
                                        {
                                            boost.data = effect.skills[0].data;
                                        }
                                        break;
                                }
                            }
                            // Marking dirty makes later refreshes see the changed enchants.
                            engine.isPersistantSkillsDirty = true;
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.AddFighterSkill:
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // The same reuse rule on the target fighter's skill list, keyed only
                            // by the source skill; the owner recorded is the work's card.
                            var boost = (target.skills == null) ? null : target.skills.Find(a => a.enchant != null && a.enchant.skill == work.skill);
                            if(boost == null)
                            {
                                boost = new Skill();
                                boost.enchant = new Skill.Enchant();
                                boost.enchant.isNew = true;
                                boost.enchant.condition = work.enchantCondition;
                                boost.enchant.skill = work.skill;
                                boost.enchant.skillReason = work.skill;
                                target.skills.Add(boost);
                            }
                            boost.enchant.removeFlag = false;
                            boost.enchant.turnID = this.turnID;
                            boost.owner = work.card;
                            switch(effect.type)
                            {
                                case Data.Effect.Type.AddFighterSkill:
                                    if(effect.skills != null && effect.skills.Length > 0)
                                    {
                                        boost.data = effect.skills[0].data;
                                    }
                                    break;
                            }
                            engine.isPersistantSkillsDirty = true;
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.ChargeFromDeckN:
                        // 山札の上から指定枚数ゲージに置く
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // The drawn cards are placed by a MoveCardCommand child, so they get
                            // the same logging and bookkeeping as other moves.
                            List<Card> drawn = target.deck.Draw(effect.intParam);
                            DropReason dropReason = (target.fighterID == you.fighterID) ? DropReason.MyEffect : DropReason.EnemyEffect;
                            this.PushCommand(cmd, new Engine.MoveCardCommand(null, drawn, Stage.Position.Gauge, dropReason, null));
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.DrawN:
                        // 指定枚数ドロー
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            engine.DrawFromDeck(cmd.commandLog, target, effect.intParam);
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.StandToRest:
                    case Data.Effect.Type.RestToStand:
                        // 陣ならレスト化or陣ならスタンド化
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // Only field cards change; the log type follows the direction of the
                            // change.
                            Engine.SelectTargetAction action = work.selectTargetActionsDecided == null ? null : work.selectTargetActionsDecided.Find(a => a.type == Engine.SelectTargetAction.Type.TargetCards && a.targetID == effect.targetID);
                            if(action == null)
                            {
                                return true;
                            }
                            foreach(Engine.SelectTargetAction.Selected selected in action.selected)
                            {
                                Card card = selected.card;
                                if(!Stage.fieldPositions.Contains(card.state.position))
                                    continue;
                                if(effect.type == Data.Effect.Type.StandToRest)
                                {
                                    card.state.isStand = false;
                                    this.PushLog(cmd.commandLog, Log.Type.Rest).AddCard(Log.FighterLog.Type.Target, card.fighter.fighterID, card);
                                }
                                else
                                {
                                    card.state.isStand = true;
                                    this.PushLog(cmd.commandLog, Log.Type.Stand).AddCard(Log.FighterLog.Type.Target, card.fighter.fighterID, card);
                                }
                            }
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.Destroy:
                    case Data.Effect.Type.Drop:
                        // ドロップかモンスター破壊
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            Engine.SelectTargetAction action = work.selectTargetActionsDecided == null ? null : work.selectTargetActionsDecided.Find(a => a.type == Engine.SelectTargetAction.Type.TargetCards && a.targetID == effect.targetID);
                            if(action == null || action.selected == null)
                            {
                                return true;
                            }
                            Log dropFailureLog = null;
                            foreach(Engine.SelectTargetAction.Selected selected in action.selected)
                            {
                                Card card = selected.card;

                                // Destroy honours disableDestroyByCardEffect and groups every
                                // protected card in one FailedDestroy log; Drop ignores that
                                // protection.
                                if(effect.type == Data.Effect.Type.Destroy && card.param.disableDestroyByCardEffect)
                                {
                                    if(dropFailureLog == null)
                                        dropFailureLog = this.PushLog(cmd.commandLog, Log.Type.FailedDestroy);
                                    dropFailureLog.AddCard(Log.FighterLog.Type.Target, card.fighter.fighterID, card, Stage.Position.Free);
                                    continue;
                                }

                                // ドロップ済みのカードは無視
                                if(card.state.position == Stage.Position.Drop) continue;

                                // The reason compares the card's owner with you, so destroying an
                                // opposing card counts as an enemy effect for that card.
                                DropReason dropReason = (you.fighterID == card.fighter.fighterID) ? DropReason.MyEffect : DropReason.EnemyEffect;
                                if(effect.type == Data.Effect.Type.Drop)
                                {
                                    this.PushCommand(cmd, new Engine.MoveCardCommand(null, card, Stage.Position.Drop, dropReason, null));
                                }
                                else
                                {
                                    this.PushDestroyMonster(cmd, null, card, null, dropReason);
                                }
                            }
                            this.isPersistantSkillsDirty = true;
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.BackToHand:
                        // 手札に戻す
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            Engine.SelectTargetAction action = work.selectTargetActionsDecided == null ? null : work.selectTargetActionsDecided.Find(a => a.type == Engine.SelectTargetAction.Type.TargetCards && a.targetID == effect.targetID);
                            if(action == null || action.selected == null)
                            {
                                return true;
                            }
                            // The cards go back as one MoveCardCommand, which merges them into one
                            // BackToHand log.
                            List<Card> list = new List<Card>();
                            foreach(Engine.SelectTargetAction.Selected selected in action.selected)
                            {
                                // 手札は無視
                                if(selected.card.state.position == Stage.Position.Hand) continue;

                                list.Add(selected.card);
                            }
                            if(list.Count > 0)
                            {
                                DropReason dropReason = (work.card.fighter.fighterID == you.fighterID) ? DropReason.MyEffect : DropReason.EnemyEffect;
                                this.PushCommand(cmd, new Engine.MoveCardCommand(null, list, Stage.Position.Hand, dropReason, null));
                            }
                            this.isPersistantSkillsDirty = true;
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.SoulIn:
                        // ソウル送り
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            Engine.SelectTargetAction action = work.selectTargetActionsDecided == null ? null : work.selectTargetActionsDecided.Find(a => a.type == Engine.SelectTargetAction.Type.TargetCards && a.targetID == effect.targetID);
                            if(action == null || action.selected == null)
                            {
                                return true;
                            }
                            List<Card> list = new List<Card>();
                            foreach(Engine.SelectTargetAction.Selected selected in action.selected)
                            {
                                // Every selected card is sent wherever it is; MoveCardCommand
                                // leaves a card alone that is already a soul of the same master.
                                list.Add(selected.card);
                            }
                            if(list.Count > 0)
                            {
                                DropReason dropReason = (work.card.fighter.fighterID == you.fighterID) ? DropReason.MyEffect : DropReason.EnemyEffect;
                                this.PushCommand(cmd, new Engine.MoveCardCommand(null, list, Stage.Position.Soul, dropReason, work.card));
                            }
                            this.isPersistantSkillsDirty = true;
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.PayGauges:
                        // ゲージ破壊
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // Only the PayGauges selection with this targetID is used, so a
                            // TargetCards choice with the same ID is not paid.
                            Engine.SelectTargetAction action = work.selectTargetActionsDecided == null ? null : work.selectTargetActionsDecided.Find(a => a.type == Engine.SelectTargetAction.Type.PayGauges && a.targetID == effect.targetID);
                            if(action == null || action.selected == null)
                            {
                                return true;
                            }
                            List<Card> list = new List<Card>();
                            foreach(Engine.SelectTargetAction.Selected selected in action.selected)
                            {
                                // ゲージに置かれたカード以外は無視
                                if(selected.card.state.position != Stage.Position.Gauge)
                                    continue;
                                list.Add(selected.card);
                            }
                            if(list.Count > 0)
                            {
                                DropReason dropReason = (work.card.fighter.fighterID == you.fighterID) ? DropReason.MyEffect : DropReason.EnemyEffect;
                                this.PushCommand(cmd, new Engine.MoveCardCommand(null, list, Stage.Position.Drop, dropReason, null));
                            }
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.InvalidateAttack:
                        // バトル無効
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // DoAttack reads invalidated and skips damage and destruction, and
                            // CounterAttack stops offering counters.
                            if(this.attackState != null)
                            {
                                this.attackState.invalidated = true;
                                this.PushLog(cmd.commandLog, Log.Type.AttackInvalidated).AddCards(Log.FighterLog.Type.Attack, engine.turnFighter.fighterID, engine.attackState.attackers).AddCards(Log.FighterLog.Type.Defence, engine.anotherFighter.fighterID, engine.attackState.defenders);
                            }
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.CallOnMeWithNoCost:
                        // 陣にコール
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            // Each chosen card is called free of cost into the position of the
                            // effect's own card, read when this runs, and the effect's card then
                            // goes into the soul of the card actually called. A rules pass follows
                            // each call; cards failing CanCall are skipped.
                            Engine.SelectTargetAction action = work.selectTargetActionsDecided == null ? null : work.selectTargetActionsDecided.Find(s => s.type == Engine.SelectTargetAction.Type.CallCards && s.targetID == effect.targetID);
                            if(action == null || action.selected == null)
                            {
                                return true; // 処理対象に指定されなかった場合は処理を行わない
                            }
                            ExecType execType = ExecType.SkillEffect;
                            var position = work.card.state.position;
                            for(int i = 0 ; i < action.selected.Count ; i++)
                            {
                                Card card = action.selected[i].card;
                                bool buddy = action.selected[i].buddy;
                                // needCost is false and the exec type is SkillEffect, so the
                                // timing and cost rules of a normal call do not apply.
                                CardSelectNG ng = this.CanCall(target, card, buddy, execType, position, false);
                                if(ng != null && ng.IsFatal())
                                {
                                    continue; // 除外
                                }
                                // For a buddy call the master is the card now in the buddy area,
                                // which PrepareBuddyCall swaps out and calls.
                                Card soulMaster = buddy ? target.buddy.cards[0] : card;
                                Engine.CancelType cancel = Engine.CancelType.NOP;
                                Engine.EffectWork childWork = this.CreateCallWork(target, card, out cancel);
                                // CallAction's constructor runs now and queues its logs and
                                // effects onto this command, ahead of its own Exec.
                                this.PushCommand(cmd, new Engine.CallAction(this, null, target, card, buddy, position, null, childWork, execType, work.skill, effect.playEffect));
                                DropReason dropReason = (work.card.fighter.fighterID == you.fighterID) ? DropReason.MyEffect : DropReason.EnemyEffect;
                                this.PushCommand(cmd, new Engine.MoveCardCommand(null, work.card, Stage.Position.Soul, dropReason, soulMaster));
                                this.PushExecRules(cmd);
                            }
                            this.isPersistantSkillsDirty = true;
                            return true;
                        }));
                        break;
                    case Data.Effect.Type.Move:
                        // 移動
                        this.PushCommand(parent, new Engine.DelegateCommand(effect.type.ToString(), delegate (Engine engine, Engine.Command cmd)
                        {
                            Engine.SelectTargetAction action = work.selectTargetActionsDecided == null ? null : work.selectTargetActionsDecided.Find(s => s.type == Engine.SelectTargetAction.Type.TargetCards && s.targetID == effect.targetID);
                            if(action == null || action.selected == null)
                            {
                                return true; // 処理対象に指定されなかった場合は処理を行わない
                            }
                            // Only selected cards still in a monster position can move.
                            List<Card> movables = new List<Card>();
                            foreach(Engine.SelectTargetAction.Selected selected in action.selected)
                            {
                                if(!Stage.monsterPositions.Contains(selected.card.state.position))
                                    continue;
                                movables.Add(selected.card);
                            }
                            // The count allows one move per card; the target fighter places each
                            // of them through EndSelectMonsterMove.
                            this.PushCommand(cmd, new Engine.MonsterMove(target, movables, movables.Count));
                            return true;
                        }));
                        break;
                }
            }
        }

        //==============================================================================================================
        //==============================================================================================================
        //==============================================================================================================
        /// <summary>
        /// EquipSkillを探す
        /// </summary>
        public Skill GetEquipSkill(Card card)
        {
            if(card == null || card.skills == null) return null;
            foreach(Skill skill in card.skills)
            {
                if(skill.data != null && skill.data.usage == Data.Skill.Usage.Equip)
                    return skill;
            }
            return null;
        }

        /// <summary>
        /// Equipを行えるかを判定
        /// </summary>
        /// <returns>処理不能ならnGを返す</returns>
        public CardSelectNG CanEquip(Fighter fighter, Card card, bool buddy, ExecType execType, CardSelectNG ng = null)
        {
            if(!card.canUse)
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Equip, CardSelectNG.Result.FlagNotMatch);

            switch(execType)
            {
                case ExecType.MainPhaseAction:
                    if(card.type != Data.Card.Type.Item && card.FindSkillOfType(Data.Skill.Type.ChangeToItem, true) == null)
                        return CardSelectNG.Create(ng, card, CardSelectNG.Type.Equip, CardSelectNG.Result.NotItem);
                    break;
                case ExecType.FinalPhaseAction:
                    if(card.FindSkillOfType(Data.Skill.Type.FinalChangeToItem, true) == null)
                        return CardSelectNG.Create(ng, card, CardSelectNG.Type.Equip, CardSelectNG.Result.NotItem);
                    break;
                default:
                    return CardSelectNG.Create(ng, card, CardSelectNG.Type.Equip, CardSelectNG.Result.TimingNotMatch);
            }
            if(card.fighter != fighter || card.state.position != Stage.Position.Hand)
            {
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Equip, CardSelectNG.Result.NotInHand);
            }
            ng = this.CanPayCost(fighter, card, Data.Card.Cost.Type.Equip, CardSelectNG.Type.Equip, ng);
            if(ng != null && ng.IsFatal())
            {
                return ng;
            }

            if(buddy)
            {
                if(fighter.buddyCallDone)
                {
                    return CardSelectNG.Create(ng, card, CardSelectNG.Type.Equip, CardSelectNG.Result.BuddyCallAlreadyDone);
                }
                if(!card.isBuddyMonster)
                {
                    return CardSelectNG.Create(ng, card, CardSelectNG.Type.Equip, CardSelectNG.Result.NotBuddy);
                }
            }

            // An existing item only adds AlreadyEquip and does not return; ChangeEquip deals with
            // the old item after the new one is placed.
            if(fighter.item.Count > 0)
            {
                ng = CardSelectNG.Create(ng, card, CardSelectNG.Type.Equip, CardSelectNG.Result.AlreadyEquip, false);
            }

            Skill skill = this.GetEquipSkill(card);
            if(skill != null)
            {
                ng = this.CheckEffect(null, null, fighter, card, skill, skill.data.declareEffects, Data.Effect.Type.NOP, CardSelectNG.Type.Equip, ng);
                if(ng != null && ng.IsFatal())
                {
                    return ng;
                }
            }
            return ng;
        }

        /// <summary>
        /// Entry point for equipping during a play timing, checked the same way as Call, with NGs
        /// fatal for Equip stopping it. An EquipAction is built on the paused PlayTiming and the
        /// timing moves to its counter step.
        /// </summary>
        public void Equip(
            Fighter fighter,
            Card card,
            bool buddy,
            Engine.EffectWork payCosts,
            Engine.EffectWork work)
        {
            Engine.DebugLog("Equip uniqueID:" + card.uniqueID);
            if(this.GetCurrentPlayTimingFighter() != fighter)
            {
                Engine.DebugError("equip sequence error:" + this.GetCurrentPlayTimingFighter()?.fighterID + " vs " + fighter.fighterID);
                this.state = Engine.State.Error;
                return;
            }
            ExecType execType = this.GetCurrentExecType();
            CardSelectNG conditionNG = this.CanEquip(fighter, card, buddy, execType, null);
            if(conditionNG != null && conditionNG.IsFatal(CardSelectNG.Type.Equip))
            {
                Engine.DebugError("equip error:" + conditionNG.Dump());
                this.state = Engine.State.Error;
                return;
            }
            // equip actual
            if(payCosts != null) payCosts.MoveToDecided(this);
            work.MoveToDecided(this);
            Engine.PlayTiming playTiming = this.GetCurrentCommand<Engine.PlayTiming>();
            this.NextPlayTimingStep(new Engine.EquipAction(this, playTiming, fighter, card, buddy, payCosts, work, null), false);
        }

        /// <summary>
        /// 装備の着け替えを行うかを選択
        /// </summary>
        public void SelectChangeEquip(bool use)
        {
            Engine.ChangeEquip cmd = this.GetCurrentCommand<Engine.ChangeEquip>();
            if(cmd == null)
            {
                Engine.DebugError("SelectChangeEquip error");
                this.state = Engine.State.Error;
                return;
            }
            cmd.Do(this, use);
            this.ExecCommand();
        }

        /// <summary>
        /// Stores an event for the rest of the current play timing and at once evokes Auto skills
        /// on every field card of both fighters; Auto skills with no trigger match only the Always
        /// event. Cast and Launch skills are matched against the stored events later, in
        /// EvokePlayTimingSkills.
        /// </summary>
        private void CreateEvokeEvent(Data.Skill.EvokeEvent ev, Fighter fighter = null, Card card = null, Stage.Position position = Stage.Position.Free, Skill execSkill = null)
        {
            Engine.DebugLog("Event:" + ev);
            Engine.EvokeEvent evokeEvent = new Engine.EvokeEvent();
            evokeEvent.ev = ev;
            evokeEvent.fighter = fighter;
            evokeEvent.card = card;
            evokeEvent.position = position;
            evokeEvent.execSkill = execSkill;
            this.evokeEvents.Add(evokeEvent);
            foreach(Fighter owner in this.fighters)
            {
                foreach(Card fieldCard in owner.GetFieldCards())
                {
                    this.EvokeSkills(evokeEvent, owner, fieldCard, Data.Skill.Usage.Auto);
                }
            }
        }

        /// <summary>
        /// プレイタイミングの発動可能スキルを収集する
        /// </summary>
        private void EvokePlayTimingSkills()
        {
            Engine.DebugLog("EvokePlayTimingSkills");
            foreach(Fighter fighter in this.fighters)
            {
                // Auto entries are kept, since they came from events that may have passed.
                fighter.evokedSkills.RemoveAll(s => s.skill != null && s.skill.data != null && s.skill.data.usage != Data.Skill.Usage.Auto);
            }
            this.CreateEvokeEvent(Data.Skill.EvokeEvent.Always, null, null, Stage.Position.Free, null);
            foreach(Fighter fighter in this.fighters)
            {
                foreach(Card card in fighter.GetCardList(Stage.Position.Hand).cards)
                {
                    foreach(Engine.EvokeEvent ev in this.evokeEvents)
                    {
                        this.EvokeSkills(ev, fighter, card, Data.Skill.Usage.Cast);
                        this.EvokeSkills(ev, fighter, card, Data.Skill.Usage.CounterCast);
                    }
                }
                foreach(Card fieldCard in fighter.GetFieldCards())
                {
                    foreach(Engine.EvokeEvent ev in this.evokeEvents)
                    {
                        this.EvokeSkills(ev, fighter, fieldCard, Data.Skill.Usage.Launch);
                        this.EvokeSkills(ev, fighter, fieldCard, Data.Skill.Usage.CounterLaunch);
                    }
                }
            }
            this.evokeEvents.RemoveAll(e => e.ev == Data.Skill.EvokeEvent.Always); // AlwaysだけPlayTiming中のみ残す
        }

        /// <summary>
        /// スキルを収集し発動可能化する
        /// </summary>
        private void EvokeSkills(Engine.EvokeEvent ev, Fighter fighter, Card card, Data.Skill.Usage usage)
        {
            foreach(Skill skill in card.skills)
            {
                if(!skill.isValid)
                    continue;
                Data.Skill data = skill.data;
                if(data == null)
                    continue;
                if(data.usage != usage)
                    continue;
                // A skill with no trigger list is usable at every step through the Always event.
                if(data.evokeEvents == null) // イベントに起因するスキルでなければ
                {
                    // Skills with no trigger match the Always event of each PlayTiming step.
                    if(ev.ev != Data.Skill.EvokeEvent.Always)
                        continue;
                }
                else
                {
                    bool find = false;
                    foreach(Data.Skill.EvokeEvent e in data.evokeEvents) // イベントに起因するスキルであれば、該当するイベントかどうか
                    {
                        if(e == ev.ev)
                        {
                            find = true;
                            break;
                        }
                    }
                    if(!find)
                        continue;
                }
                CardSelectNG ng = this.CheckEffect(null, ev, fighter, card, skill, data.evokeEffects, Data.Effect.Type.NOP, CardSelectNG.Type.Evoke);
                if(ng != null)
                    continue;
                Fighter.EvokedSkill evokedSkill = new Fighter.EvokedSkill();
                evokedSkill.fighter = fighter;
                evokedSkill.card = card;
                evokedSkill.skill = skill;
                evokedSkill.ev = ev;
                fighter.evokedSkills.Add(evokedSkill);
                Engine.DebugLog("Evoke:" + skill.data.label);
            }
        }

        /// <summary>
        /// Queues one rules pass under parent: CheckFightEnd, an over-capacity check, a monster
        /// size check, each check under its own LogCommand, and a boost refresh. Both checks may
        /// pause for the player to pick drops, and their Finish methods queue a fresh check under
        /// the same LogCommand.
        /// </summary>
        private void PushExecRules(Engine.Command parent)
        {
            parent = this.PushCommand(parent, new Engine.LogCommand(this.CreateLog(Log.Type.ExecRules)));
            // The loss check runs first, so a fight that has just ended stops before any drop
            // prompt.
            this.PushCommand(parent, new Engine.CheckFightEnd());
            Engine.Command capacityCommand = new Engine.LogCommand(this.CreateLog(Log.Type.CheckAreaCapacity));
            this.PushCommand(parent, capacityCommand);
            this.PushCommand(capacityCommand, new Engine.CheckAreaCapacity(this));
            Engine.Command sizeCommand = new Engine.LogCommand(this.CreateLog(Log.Type.CheckMonsterSize));
            this.PushCommand(parent, sizeCommand);
            this.PushCommand(sizeCommand, new Engine.CheckMonsterSize(this));
            this.PushCommand(parent, new Engine.UpdatePersistantSkills(this));
        }

        /// <summary>
        /// エリアサイズチェック
        /// </summary>
        public void SelectDropsByAreaCapacityOver(Fighter fighter, Stage.Position position, List<Card> drops)
        {
            Engine.DebugLog("SelectDropsByAreaCapacityOver");
            Engine.SelectDropsByAreaCapacityOverCommand cmd = this.GetCurrentCommand<Engine.SelectDropsByAreaCapacityOverCommand>();
            if(cmd == null)
            {
                Engine.DebugError("state error.");
                this.state = Engine.State.Error;
                return;
            }
            cmd.Drop(this, fighter, position, drops);
        }

        /// <summary>
        /// ドロップ選択完了
        /// </summary>
        public void EndSelectDropsByAreaCapacityOver()
        {
            Engine.DebugLog("EndSelectDropsByAreaCapacityOver");
            Engine.SelectDropsByAreaCapacityOverCommand cmd = this.GetCurrentCommand<Engine.SelectDropsByAreaCapacityOverCommand>();
            if(cmd == null)
            {
                Engine.DebugError("state error.");
                this.state = Engine.State.Error;
                return;
            }
            cmd.Finish(this);
            this.ExecCommand();
        }

        /// <summary>
        /// モンスターサイズ合計チェック
        /// </summary>
        public void SelectDropsByMonsterSizeOver(Fighter fighter, List<Card> drops)
        {
            Engine.DebugLog("SelectDropsByMonsterSizeOver");
            Engine.SelectDropsByMonsterSizeOverCommand cmd = this.GetCurrentCommand<Engine.SelectDropsByMonsterSizeOverCommand>();
            if(cmd == null)
            {
                Engine.DebugError("state error.");
                this.state = Engine.State.Error;
                return;
            }
            cmd.Drop(this, fighter, drops);
        }

        /// <summary>
        /// Queues a new size check and resumes, so a total still over the limit prompts again.
        /// </summary>
        public void EndSelectDropsByMonsterSizeOver()
        {
            Engine.DebugLog("EndSelectDropsByMonsterSizeOver");
            Engine.SelectDropsByMonsterSizeOverCommand cmd = this.GetCurrentCommand<Engine.SelectDropsByMonsterSizeOverCommand>();
            if(cmd == null)
            {
                Engine.DebugError("state error.");
                this.state = Engine.State.Error;
                return;
            }
            cmd.Finish(this);
            this.ExecCommand();
        }

        /// <summary>
        /// 終焉フェイズ
        /// </summary>
        private void PushFinalPhase(bool fromFinalPhase = false)
        {
            if(fromFinalPhase)
            {
                this.PushCommand(null, new Engine.DelegateCommand("FinalPhaseRestart", delegate (Engine engine, Engine.Command cmd)
                {
                    this.state = Engine.State.FinalPhase;
                    this.phase = Engine.Phase.Final;
                    return true;
                }));
            }
            else
            {
                this.PushCommand(null, new Engine.DelegateCommand("FinalPhase", delegate (Engine engine, Engine.Command cmd)
                {
                    this.state = Engine.State.FinalPhase;
                    this.phase = Engine.Phase.Final;
                    this.PushLog(cmd.commandLog, Log.Type.FinalPhase);
                    this.CreateEvokeEvent(Data.Skill.EvokeEvent.AttackPhaseEnd, null, null, Stage.Position.Free, null);
                    this.CreateEvokeEvent(Data.Skill.EvokeEvent.FinalPhaseStart, null, null, Stage.Position.Free, null);
                    this.isPersistantSkillsDirty = true;
                    this.PushCommand(cmd, new Engine.UpdatePersistantSkills(engine));
                    return true;
                }));
            }
            this.PushPlayTiming(null, Engine.PlayTiming.Type.FinalPhase);
            this.PushExecRules(null);
            this.PushCommand(null, new Engine.DelegateCommand("FinalPhaseAttack", delegate (Engine engine, Engine.Command cmd)
            {
                if(isFirstTurn && this.turnFighter.turnState.attackCount > 0)
                {
                    // The extra log only reports that an attack would otherwise be possible.
                    if(this.ExistCanAttack(true))
                    {
                        this.PushLog(cmd.commandLog, Log.Type.FirstTurnAttackOnlyOnce);
                    }
                    this.PushForceEndFinalPhase();
                    return true;
                }
                // The same discard-then-pause pattern as the attack prompt; Attack or EndAttack
                // continues from here.
                this.state = Engine.State.FinalPhase_Attack;
                this.PushLog(cmd.commandLog, Log.Type.FinalPhaseAttack);
                this.DiscardCurrentCommand();
                return false;
            }));
        }

        /// <summary>
        /// 終焉フェイズ攻撃終了
        /// </summary>
        private void EndFinalPhaseAttack()
        {
            if(this.state != Engine.State.FinalPhase_Attack)
            {
                Engine.DebugError("state error");
                return;
            }
            this.PushPlayTiming(null, Engine.PlayTiming.Type.AfterTurnPlayerAttackEnd);
            this.PushExecRules(null);
            this.PushCommand(null, new Engine.DelegateCommand("FinalPhaseConfirmEnd", delegate (Engine engine, Engine.Command cmd)
            {
                if(!this.ExistCanAttack(true))
                {
                    this.PushTurnEnd();
                    return true;
                }
                this.state = Engine.State.ConfirmEndFinalPhase;
                this.PushLog(cmd.commandLog, Log.Type.ConfirmEndFinalPhase);
                this.DiscardCurrentCommand();
                return false;
            }));
            this.ExecCommand();
        }

        /// <summary>
        /// Answer to the final-phase confirmation. Outside ConfirmEndFinalPhase it sets Error;
        /// false returns to the final attack prompt without running commands; true ends the turn.
        /// </summary>
        public void EndFinalPhase(bool endFlag)
        {
            if(this.state != Engine.State.ConfirmEndFinalPhase)
            {
                Engine.DebugError("EndFinalPhase error");
                this.state = Engine.State.Error;
                return;
            }
            if(!endFlag)
            {
                this.state = Engine.State.FinalPhase_Attack;
                this.PushLog(Log.Type.FinalPhaseAttack);
                return;
            }
            this.PushTurnEnd();
            this.ExecCommand();
        }

        /// <summary>
        /// Ends the final phase without asking, after the first turn's single attack.
        /// </summary>
        private void PushForceEndFinalPhase()
        {
            this.PushPlayTiming(null, Engine.PlayTiming.Type.AfterTurnPlayerAttackEnd);
            this.PushExecRules(null);
            this.PushTurnEnd();
        }

        /// <summary>
        /// Queues the end of the turn: the EndTurn log, the TurnEnd event, its play timing, a rules
        /// pass, and the next turn's start phase, so turns chain without another call.
        /// </summary>
        private void PushTurnEnd()
        {
            this.PushCommand(null, new Engine.LogCommand(this.CreateLog(Log.Type.EndTurn).AddFighterID(Log.FighterLog.Type.Target, this.turnFighterID)));
            this.PushCommand(null, new Engine.DelegateCommand("EvokeTurnEnd", delegate (Engine engine, Engine.Command cmd)
            {
                this.CreateEvokeEvent(Data.Skill.EvokeEvent.TurnEnd, null, null, Stage.Position.Free, null);
                return true;
            }));
            this.PushPlayTiming(null, Engine.PlayTiming.Type.TurnEnd);
            this.PushExecRules(null);
            this.PushStartPhase();
        }

        /// <summary>
        /// A final-phase battle comes back through the restart branch, which skips the phase's
        /// start log and events.
        /// </summary>
        private void PushFinalPhaseAfterBattle() => this.PushFinalPhase(true);

        /// <summary>
        /// Checks whether card's skill may be launched now: CounterLaunch from the field in any
        /// action or counter timing, Launch from the field only in the main phase action, Auto only
        /// during a ReadySkill step. The declare conditions are checked last with ev.
        /// </summary>
        private CardSelectNG CanLaunch(Fighter fighter, Card card, Skill skill, ExecType execType, Engine.EvokeEvent ev, CardSelectNG ng = null)
        {
            if(!card.canUse)
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Launch, CardSelectNG.Result.FlagNotMatch);

            if(card.fighter != fighter)
            {
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Cast, CardSelectNG.Result.NotInHand);
            }
            if(skill.data == null)
            {
                return CardSelectNG.Create(ng, card, CardSelectNG.Type.Launch, CardSelectNG.Result.Invalid);
            }
            switch(skill.data.usage)
            {
                case Data.Skill.Usage.CounterLaunch:
                    // フラッグ、モンスターにおいているかどうか
                    if(!Stage.fieldPositions.Contains(card.state.position))
                        return CardSelectNG.Create(ng, card, CardSelectNG.Type.Launch, CardSelectNG.Result.NotInField);
                    switch(execType)
                    {
                        case ExecType.MainPhaseAction:
                        case ExecType.FinalPhaseAction:
                        case ExecType.Counter:
                        case ExecType.Action:
                        case ExecType.ActionCounter:
                            break;
                        case ExecType.BattleAction:
                        case ExecType.BattleActionCounter:
                        case ExecType.BattleCounter:
                            break;
                        default:
                            return CardSelectNG.Create(ng, card, CardSelectNG.Type.Launch, CardSelectNG.Result.TimingNotMatch);
                    }
                    break;
                case Data.Skill.Usage.Launch:
                    // フラッグ、モンスターにおいているかどうか
                    if(!Stage.fieldPositions.Contains(card.state.position))
                        return CardSelectNG.Create(ng, card, CardSelectNG.Type.Launch, CardSelectNG.Result.NotInField);
                    if(execType != ExecType.MainPhaseAction)
                    {
                        return CardSelectNG.Create(ng, card, CardSelectNG.Type.Launch, CardSelectNG.Result.TimingNotMatch);
                    }
                    break;
                case Data.Skill.Usage.Auto:
                    if(execType != ExecType.AutoSkill)
                    {
                        return CardSelectNG.Create(ng, card, CardSelectNG.Type.Launch, CardSelectNG.Result.TimingNotMatch);
                    }
                    break;
                default:
                    return CardSelectNG.Create(ng, card, CardSelectNG.Type.Launch, CardSelectNG.Result.TimingNotMatch);
            }

            ng = this.CheckEffect(null, ev, fighter, card, skill, skill.data.declareEffects, Data.Effect.Type.NOP, CardSelectNG.Type.Launch);
            if(ng == null || !ng.IsFatal())
            {
                return ng;
            }

            return ng;
        }

        /// <summary>
        /// Also requires the fighter to be the one acting now and evoked to still be in its evoked
        /// list.
        /// </summary>
        public CardSelectNG CanLaunch(Fighter fighter, Fighter.EvokedSkill evoked, CardSelectNG ng = null)
        {
            if(this.GetCurrentPlayTimingFighter() != fighter)
            {
                return CardSelectNG.Create(ng, evoked.card, CardSelectNG.Type.Launch, CardSelectNG.Result.TimingNotMatch);
            }
            if(!fighter.evokedSkills.Contains(evoked))
            {
                return CardSelectNG.Create(ng, evoked.card, CardSelectNG.Type.Launch, CardSelectNG.Result.Invalid);
            }
            return this.CanLaunch(fighter, evoked.card, evoked.skill, this.GetCurrentExecType(), evoked.ev, ng);
        }

        /// <summary>
        /// Entry point for launching an evoked skill. Auto entries are removed from the evoked list
        /// so each offer is used once; Launch and CounterLaunch entries stay. The work is decided
        /// and a LaunchAction is built on the paused PlayTiming.
        /// </summary>
        public void Launch(
            Fighter fighter,
            Fighter.EvokedSkill evoked,
            Engine.EffectWork work)
        {
            Engine.DebugLog("Launch uniqueID:" + evoked.card.uniqueID);
            CardSelectNG conditionNG = this.CanLaunch(fighter, evoked, null);
            if(conditionNG != null && conditionNG.IsFatal())
            {
                Engine.DebugError("launch error:" + conditionNG.Dump());
                this.state = Engine.State.Error;
                return;
            }
            if(evoked.skill.data.usage == Data.Skill.Usage.Auto)
            {
                if(!evoked.fighter.evokedSkills.Remove(evoked))
                {
                    Engine.DebugError("launch sequence error");
                    this.state = Engine.State.Error;
                    return;
                }
            }
            // A CounterLaunch is reported as a counter, so in the Battle timing's action step it
            // raises counterCount.
            bool isCounter = evoked.skill.data.usage == Data.Skill.Usage.CounterLaunch;

            // launch actual
            work.MoveToDecided(this);
            Engine.PlayTiming playTiming = this.GetCurrentCommand<Engine.PlayTiming>();
            this.NextPlayTimingStep(new Engine.LaunchAction(this, playTiming, fighter, evoked, work), isCounter);
        }

        //==============================================================================================================
        /// <summary>
        /// メインフェイズ
        /// </summary>
        private void PushMainPhase()
        {
            this.PushCommand(null, new Engine.DelegateCommand("MainPhase", delegate (Engine engine, Engine.Command cmd)
            {
                this.state = Engine.State.MainPhase;
                this.phase = Engine.Phase.Main;
                this.PushLog(cmd.commandLog, Log.Type.MainPhase);
                if(this.startFromMainPhase)
                {
                    this.startFromMainPhase = false;
                    this.isPersistantSkillsDirty = true;
                }
                this.CreateEvokeEvent(Data.Skill.EvokeEvent.MainPhaseStart, null, null, Stage.Position.Free, null);
                this.PushCommand(cmd, new Engine.UpdatePersistantSkills(engine));
                return true;
            }));
            this.PushPlayTiming(null, Engine.PlayTiming.Type.MainPhase);
            this.PushExecRules(null);
            this.PushAttackPhase();
        }

        /// <summary>
        /// Resume point for MonsterMove: card goes to position, or null ends that fighter's moves.
        /// </summary>
        public void EndSelectMonsterMove(Card card, Stage.Position position)
        {
            Engine.DebugLog("EndSelectMonsterMove");
            Engine.MonsterMove monsterMove = this.GetCurrentCommand<Engine.MonsterMove>();
            if(monsterMove == null)
            {
                Engine.DebugError("EndSelectMonsterMove error");
                return;
            }
            monsterMove.Move(this, card, position);
            this.ExecCommand();
        }

        /// <summary>
        /// モンスター移動フェイズ
        /// </summary>
        private void PushMonsterMove(Engine.Command parent)
        {
            this.PushCommand(parent, new Engine.MonsterMove(this.turnFighter));
            this.PushCommand(parent, new Engine.MonsterMove(this.anotherFighter));
        }

        /// <summary>
        /// Resume point for a paused MultiAttack: skill is the one to use for another attack.
        /// </summary>
        public void EndSelectMultiAttack(Skill skill)
        {
            Engine.DebugLog("EndSelectMultiAttack");
            Engine.MultiAttack cmd = this.GetCurrentCommand<Engine.MultiAttack>();
            if(cmd == null)
            {
                Engine.DebugError("EndSelectMultiAttack error");
                return;
            }
            cmd.Launch(this, skill);
            this.ExecCommand();
        }

        /// <summary>
        /// 貫通攻撃対象を選択完了
        /// </summary>
        public void EndSelectPenetrate(Skill skill)
        {
            Engine.DebugLog("EndSelectPenetrate");
            Engine.Penetrate cmd = this.GetCurrentCommand<Engine.Penetrate>();
            if(cmd == null)
            {
                Engine.DebugError("EndSelectPenetrate error");
                return;
            }
            cmd.Launch(this, skill);
            this.ExecCommand();
        }

        /// <summary>
        /// Opens a play timing under parent: a LogCommand carrying the PlayTiming log becomes the
        /// parent of a rules pass, a start marker and the first PlayTiming in state
        /// TurnFighterReadySkill. Every later step of this timing is appended to the same
        /// LogCommand.
        /// </summary>
        private void PushPlayTiming(Engine.Command parent, Engine.PlayTiming.Type type)
        {
            Log log = this.CreateLog(Log.Type.PlayTiming).SetPlayTiming(type, Engine.PlayTiming.State.TurnFighterReadySkill, Engine.PlayTiming.Step.Action);
            parent = this.PushCommand(parent, new Engine.LogCommand(log));
            this.PushExecRules(parent);
            this.PushCommand(parent, new Engine.DelegateCommand("PlayTiming", delegate (Engine engine, Engine.Command cmd)
            {
                Engine.DebugLog("PlayTiming start.");
                return true;
            }));
            this.PushCommand(parent, new Engine.PlayTiming(type, Engine.PlayTiming.State.TurnFighterReadySkill, Engine.PlayTiming.Step.Action));
        }

        /// <summary>
        /// Forgets every evoked skill and stored event, so events from this timing cannot trigger
        /// Cast or Launch skills in the next one.
        /// </summary>
        private void EndPlayTiming()
        {
            foreach(Fighter fighter in this.fighters)
            {
                fighter.evokedSkills.Clear();
            }
            this.evokeEvents.Clear();
            this.playTiming = null;
            Engine.DebugLog("PlayTiming End.");
        }

        /// <summary>
        /// Handles the acting fighter's choice in an Action step. With an action, a Counter step
        /// for the same state is queued with the action as its target, so the other side may answer
        /// before it resolves. Passing moves to the next state in the order TurnFighterReadySkill,
        /// AnotherFighterReadySkill, TurnFighterAction, AnotherFighterAction, and passing in the
        /// last one ends the timing. A rules pass is queued first.
        /// </summary>
        private void SelectPlayTimingAction(Engine.PlayTiming cmd, Engine.PlayTimingAction action, bool isCounter)
        {
            Engine.DebugLog("SelectPlayTimingAction:" + (action != null));
            this.PushExecRules(cmd.parent);
            if(action != null)
            {
                // Only a counter-type action in the Battle timing counts toward the acting
                // fighter's counterCount.
                if(cmd.type == Engine.PlayTiming.Type.Battle && isCounter)
                {
                    Fighter fighter = this.GetCurrentPlayTimingFighter();
                    ++fighter.battleState.counterCount;
                }
                Engine.PlayTiming playTiming = new Engine.PlayTiming(cmd.type, cmd.state, Engine.PlayTiming.Step.Counter);
                playTiming.SetCounterTarget(action);
                this.PushCommand(cmd.parent, playTiming);
            }
            else if(cmd.state != Engine.PlayTiming.State.AnotherFighterAction)
            {
                // state + 1 depends on the declaration order of PlayTiming.State.
                Engine.PlayTiming nextPlayTiming = new Engine.PlayTiming(cmd.type, cmd.state + 1, Engine.PlayTiming.Step.Action);
                this.PushCommand(cmd.parent, nextPlayTiming);
            }
            else
            {
                this.EndPlayTiming();
            }
            // Discarding the paused PlayTiming first runs the cost and effect commands that the
            // action's constructor pushed onto it, then reaches the queued step.
            this.DiscardCurrentCommand();
            this.ExecCommand();
        }

        /// <summary>
        /// Handles the reply in a Counter step. A counter action is logged and queued first, then
        /// the original action, so the counter resolves before what it answered; each is followed
        /// by rules. The timing then restarts from TurnFighterReadySkill, so both fighters get new
        /// chances after every action. A pass queues only the original action and the restart.
        /// </summary>
        private void SelectPlayTimingCounter(Engine.PlayTiming cmd, Engine.PlayTimingAction action)
        {
            Engine.DebugLog("SelectPlayTimingCounter:" + (action != null));
            this.PushExecRules(cmd.parent);
            if(action != null)
            {
                if(cmd.type == Engine.PlayTiming.Type.Battle)
                {
                    Fighter fighter = this.GetCurrentPlayTimingFighter();
                    ++fighter.battleState.counterCount;
                }
                Log log = this.CreateLog(Log.Type.DoCounter).AddFighterID(Log.FighterLog.Type.Target, this.GetCurrentPlayTimingFighter().fighterID).SetAction(action).SetPlayTiming(cmd.type, cmd.state, cmd.step);
                this.PushCommand(cmd.parent, new Engine.LogCommand(log));
                this.PushCommand(cmd.parent, action);
                this.PushExecRules(cmd.parent);
            }
            // counterTarget is the action chosen in the Action step; it is executed only now,
            // after any counter.
            this.PushCommand(cmd.parent, cmd.counterTarget);
            this.PushExecRules(cmd.parent);
            this.PushCommand(cmd.parent, new Engine.PlayTiming(cmd.type, Engine.PlayTiming.State.TurnFighterReadySkill, Engine.PlayTiming.Step.Action));
            this.DiscardCurrentCommand();
            this.ExecCommand();
        }

        /// <summary>
        /// Pass: the acting fighter declines, which advances the step like an empty action. A call
        /// from the wrong fighter only logs an error.
        /// </summary>
        public void EndPlayTimingStep(Fighter fighter)
        {
            if(this.GetCurrentPlayTimingFighter() != fighter)
            {
                Engine.DebugError("EndPlayTimingStep error.");
                return;
            }
            this.NextPlayTimingStep(null, false);
        }

        /// <summary>
        /// During a Counter step, tells the kind of action being answered; NOP otherwise.
        /// </summary>
        public Engine.PlayTimingAction.Type GetPlayTimingActionType()
        {
            Engine.PlayTiming playTiming = this.GetCurrentCommand<Engine.PlayTiming>();
            if(playTiming == null || playTiming.counterTarget == null)
            {
                return Engine.PlayTimingAction.Type.NOP;
            }
            return playTiming.counterTarget.type;
        }

        /// <summary>
        /// Routes a choice to the handler for the paused step. With no PlayTiming paused, or an
        /// unknown step, the state becomes Error.
        /// </summary>
        private void NextPlayTimingStep(Engine.PlayTimingAction action, bool isCounter)
        {
            Engine.PlayTiming playTiming = this.GetCurrentCommand<Engine.PlayTiming>();
            if(playTiming == null)
            {
                Engine.DebugError("NextPlayTimingStep error.");
                this.state = Engine.State.Error;
                return;
            }
            if(playTiming.step == Engine.PlayTiming.Step.Action)
            {
                this.SelectPlayTimingAction(playTiming, action, isCounter);
                return;
            }
            if(playTiming.step == Engine.PlayTiming.Step.Counter)
            {
                this.SelectPlayTimingCounter(playTiming, action);
                return;
            }
            Engine.DebugError("NextPlayTimingStep error.");
            this.state = Engine.State.Error;
        }

        /// <summary>
        /// Queues the start of a turn: StartPhase (turn hand-off), a TurnStart timing, stand, a
        /// timing, the draw, a timing, and the charge-and-draw prompt, with rules after each
        /// timing.
        /// </summary>
        private void PushStartPhase()
        {
            Engine.DebugLog("Command:" + this.commands.Count + " log:" + this.logs.Count);
            this.PushCommand(null, new Engine.StartPhase());
            this.PushPlayTiming(null, Engine.PlayTiming.Type.TurnStart);
            this.PushExecRules(null);
            this.PushCommand(null, new Engine.StartPhaseStand());
            this.PushPlayTiming(null, Engine.PlayTiming.Type.StartPhase_AfterStand);
            this.PushExecRules(null);
            this.PushCommand(null, new Engine.StartPhaseDraw());
            this.PushPlayTiming(null, Engine.PlayTiming.Type.StartPhase_AfterDraw);
            this.PushExecRules(null);
            this.PushChargeAndDraw();
        }

        /// <summary>
        /// チャージとドロー
        /// </summary>
        private void PushChargeAndDraw()
        {
            this.PushCommand(null, new Engine.DelegateCommand("ChargeAndDraw", delegate (Engine engine, Engine.Command cmd)
            {
                this.state = Engine.State.ChargeAndDraw;
                this.PushLog(cmd.commandLog, Log.Type.ChargeAndDraw);
                this.DiscardCurrentCommand();
                return false;
            }));
        }

        /// <summary>
        /// Needs the card in the turn fighter's hand and at least one card in the deck to draw.
        /// </summary>
        public CardSelectNG CanChargeAndDraw(Card card, CardSelectNG ng = null)
        {
            if(!this.turnFighter.hand.cards.Contains(card))
            {
                ng = CardSelectNG.Create(ng, card, CardSelectNG.Type.ChargeAndDraw, CardSelectNG.Result.NotInHand);
            }
            if(this.turnFighter.deck.cards.Count <= 0)
            {
                ng = CardSelectNG.Create(ng, card, CardSelectNG.Type.ChargeAndDraw, CardSelectNG.Result.NotEnoughDeck);
            }
            return ng;
        }

        /// <summary>
        /// Answers the prompt: null skips, otherwise the hand card goes to the gauge and one card
        /// is drawn. Then it queues a timing, rules and the main phase and runs them. Outside
        /// ChargeAndDraw state this sets Error.
        /// </summary>
        public void ChargeAndDraw(Card card)
        {
            Engine.DebugLog("ChargeAndDraw");
            if(this.state != Engine.State.ChargeAndDraw)
            {
                Engine.DebugError("sequence error");
                this.state = Engine.State.Error;
                return;
            }
            Log rootLog = null;
            if(card == null)
            {
                rootLog = this.PushLog(Log.Type.SkipChargeAndDraw);
            }
            else
            {
                CardSelectNG conditionNG = this.CanChargeAndDraw(card, null);
                // Only NGs fatal for the ChargeAndDraw type stop the step.
                if(conditionNG != null && conditionNG.IsFatal(CardSelectNG.Type.ChargeAndDraw))
                {
                    Engine.DebugError("sequence error");
                    this.state = Engine.State.Error;
                    return;
                }
                rootLog = this.PushLog(Log.Type.DoChargeAndDraw).AddFighterID(Log.FighterLog.Type.Target, this.turnFighterID);
                this.PushLog(rootLog, Log.Type.ChargeFromHand).AddCard(Log.FighterLog.Type.Target, this.turnFighter.fighterID, card, Stage.Position.Free);
                this.turnFighter.hand.MoveTo(this.turnFighter.gauge, card, true);
                this.DrawFromDeck(rootLog, this.turnFighter, 1);
            }
            this.PushPlayTiming(null, Engine.PlayTiming.Type.StartPhase_AfterChargeAndDraw);
            this.PushExecRules(null);
            this.PushMainPhase();
            this.ExecCommand();
        }

        //==============================================================================================================
        /// <summary>
        /// 実行順付き命令の、命令
        /// </summary>
        public class Command
        {
            /// <summary>
            /// Makes sure commandLog is attached only once, even when a paused command runs again
            /// on the next ExecCommand.
            /// </summary>
            private bool pushFlag;
            public string debugInfo;
            public Engine.Command parent;
            public List<Engine.Command> children;
            public Log commandLog { get; protected set; }
            /// <summary>
            /// Returns the first child unless ignoreChildren, else the next sibling, else climbs to
            /// the parent and repeats with children ignored. Example: A with children B and C, B
            /// with child D: from A gives B, from B gives D, from D gives C, from C gives A's next
            /// sibling, or null at the top level.
            /// </summary>
            public Engine.Command GetNext(bool ignoreChildren = false)
            {
                if(!ignoreChildren && this.children != null && this.children.Count > 0)
                {
                    return this.children[0];
                }
                if(this.parent == null)
                {
                    return null;
                }
                int index = this.parent.children.FindIndex(l => l == this);
                if(index + 1 < this.parent.children.Count)
                {
                    return this.parent.children[index + 1];
                }
                return this.parent.GetNext(true);
            }
            public virtual bool Exec(Engine engine)
            {
                return true;
            }
            /// <summary>
            /// Creates a CommandRoot log when none was given, attaches it once under the parent's
            /// log (or the top-level queue), then runs Exec.
            /// </summary>
            public bool CallExec(Engine engine)
            {
                if(this.commandLog == null)
                {
                    this.commandLog = engine.CreateLog(Log.Type.CommandRoot);
                }
                if(!this.pushFlag)
                {
                    this.pushFlag = true;
                    engine.PushLog(this.parent == null ? null : this.parent.commandLog, this.commandLog);
                }
                Engine.DebugLog("CallExec:" + this.GetType() + "(" + this.debugInfo + ") parent:" + ((this.parent == null) ? "null" : (this.parent.GetType() + "(" + this.parent.debugInfo + ")")));
                return this.Exec(engine);
            }
        }

        /// <summary>
        /// Does nothing when run; it attaches a prebuilt log and groups child commands under it.
        /// </summary>
        private class LogCommand : Engine.Command
        {
            public LogCommand(Log log)
            {
                this.debugInfo = log.type.ToString();
                this.commandLog = log;
            }
        }

        /// <summary>
        /// A command whose Exec is a callback; most phase steps are written this way. The callback
        /// gets the command so it can push children or log under cmd.commandLog.
        /// </summary>
        private class DelegateCommand : Engine.Command
        {
            public delegate bool OnExec(Engine engine, Engine.Command cmd);
            private Engine.DelegateCommand.OnExec callback;
            public DelegateCommand(string debugInfo, Engine.DelegateCommand.OnExec callback)
            {
                this.debugInfo = debugInfo;
                this.callback = callback;
            }
            public DelegateCommand(string debugInfo, Log log, Engine.DelegateCommand.OnExec callback)
            {
                this.debugInfo = debugInfo;
                this.commandLog = log;
                this.callback = callback;
            }
            public override bool Exec(Engine engine)
            {
                return this.callback(engine, this);
            }
        }

        /// <summary>
        /// doneSkills holds the Penetrate and CounterAttack skills already used in this battle so
        /// they are not offered again.
        /// </summary>
        public class AttackState
        {
            public List<Card> attackers;
            public List<Card> defenders;
            public bool invalidated;
            public List<Skill> doneSkills;
        }

        /// <summary>
        /// Pauses a card's move off the field so its owner can spend one of the card's souls
        /// instead. The prompt log lists the card and the souls that point at it.
        /// </summary>
        private class SoulGuardCommand : Engine.Command
        {
            private Card card;
            private Stage.Position position;
            private DropReason dropReason;
            private Card soulMaster;
            public SoulGuardCommand(Engine engine, Card card, Stage.Position position, DropReason dropReason, Card soulMaster)
            {
                this.card = card;
                this.position = position;
                this.dropReason = dropReason;
                this.soulMaster = soulMaster;
                Fighter fighter = card.fighter;
                this.commandLog = engine.CreateLog(Log.Type.SelectSoulGuard).AddCard(Log.FighterLog.Type.Target, fighter.fighterID, card, Stage.Position.Free);
                this.commandLog.dropReason = dropReason;
                foreach(Card soulCard in fighter.soul.cards)
                {
                    if(soulCard.state.soulMasterUniqueID != card.uniqueID)
                        continue;
                    this.commandLog.AddCard(Log.FighterLog.Type.Soul, fighter.fighterID, soulCard, Stage.Position.Free);
                }
            }
            public override bool Exec(Engine engine)
            {
                return false;
            }
            /// <summary>
            /// A soul whose master is another card sets Error. Null queues the original move again
            /// with soul guard turned off; a soul sends that soul to the drop and the card stays.
            /// The new move is a child, so it runs as soon as this prompt is discarded.
            /// </summary>
            public void Do(Engine engine, Card soul)
            {
                if(soul != null && soul.state.soulMasterUniqueID != this.card.uniqueID)
                {
                    Dbg.Error("[Engine] not soul");
                    engine.state = Engine.State.Error;
                    return;
                }
                Fighter fighter = this.card.fighter;
                if(soul == null)
                {
                    Log rootLog = engine.CreateLog(Log.Type.CancelSoulGuard).AddCard(Log.FighterLog.Type.Target, fighter.fighterID, this.card, Stage.Position.Free);
                    engine.PushCommand(this, new Engine.MoveCardCommand(rootLog, this.card, this.position, this.dropReason, this.soulMaster, true));
                }
                else
                {
                    Log rootLog = engine.CreateLog(Log.Type.DoSoulGuard).AddCard(Log.FighterLog.Type.Target, fighter.fighterID, soul, Stage.Position.Free);
                    rootLog.soulMaster = this.card;
                    engine.PushCommand(this, new Engine.MoveCardCommand(rootLog, soul, Stage.Position.Drop, DropReason.SoulGuard, null, true));
                }
                engine.DiscardCurrentCommand();
            }
        }

        /// <summary>
        /// Moves cards to one position, writing a log per kind of move, keeping souls and
        /// attackState up to date, and marking persistent skills dirty when a card crosses the
        /// field boundary. Consecutive cards with the same kind of move share one log entry.
        /// </summary>
        private class MoveCardCommand : Engine.Command
        {
            private List<Card> cards;
            private Stage.Position position;
            private DropReason dropReason;
            private Card soulMaster;
            private bool ignoreSoulGuard;
            public MoveCardCommand(Log rootLog, Card card, Stage.Position position, DropReason dropReason, Card soulMaster = null, bool ignoreSoulGuard = false)
            {
                this.commandLog = rootLog;
                this.cards = new List<Card>();
                this.cards.Add(card);
                this.position = position;
                this.dropReason = dropReason;
                this.soulMaster = soulMaster;
                this.ignoreSoulGuard = ignoreSoulGuard;
            }
            public MoveCardCommand(Log rootLog, List<Card> cards, Stage.Position position, DropReason dropReason, Card soulMaster = null, bool ignoreSoulGuard = false)
            {
                this.commandLog = rootLog;
                this.cards = cards;
                this.position = position;
                this.dropReason = dropReason;
                this.soulMaster = soulMaster;
                this.ignoreSoulGuard = ignoreSoulGuard;
            }
            public override bool Exec(Engine engine)
            {
                Log lastLog = null;
                foreach(Card card in this.cards)
                {
                    Fighter fighter = card.fighter;
                    Stage.Position from = card.state.position;
                    // A card already in the target position is skipped, except that a soul card
                    // may be given a different master.
                    if(from == this.position)
                    {
                        // 動かない
                        if(from == Stage.Position.Soul)
                        {
                            // A move into the soul without a master sets Error and pauses the
                            // engine.
                            if(this.soulMaster == null)
                            {
                                Dbg.Error("[Engine] soul master is null");
                                engine.state = Engine.State.Error;
                                return false;
                            }
                            if(card.state.soulMasterUniqueID == this.soulMaster.uniqueID)
                            {
                                Dbg.Log("[Engine] MoveCardCommand not moved(soul)." + from + " to:" + this.position);
                                continue;
                            }
                        }
                        else
                        {
                            Dbg.Log("[Engine] MoveCardCommand not moved." + from + " to:" + this.position);
                            continue;
                        }
                    }
                    bool fromField = Stage.fieldPositions.Contains(from);
                    bool toField = Stage.fieldPositions.Contains(this.position);
                    // A card leaving the field for a non-field position, with a SoulGuard skill
                    // and at least one soul, defers its move to a child SoulGuardCommand, which
                    // runs after the remaining cards have moved.
                    if(!this.ignoreSoulGuard && fromField && !toField)
                    {
                        Skill skill = card.FindSkillOfType(Data.Skill.Type.SoulGuard, true);
                        if(skill != null && fighter.soul.cards.Find(s => s.state.soulMasterUniqueID == card.uniqueID) != null)
                        {
                            engine.PushCommand(this, new Engine.SoulGuardCommand(engine, card, this.position, this.dropReason, this.soulMaster));
                            continue; // このカードの移動は保留
                        }
                    }

                    Log log;
                    if(this.position == Stage.Position.Drop)
                    {
                        // Drops merge into the previous log only when the reason is the same.
                        if(lastLog != null && lastLog.type == Log.Type.DropCard && lastLog.dropReason == this.dropReason)
                        {
                            log = lastLog;
                        }
                        else
                        {
                            log = engine.PushLog(this.commandLog, Log.Type.DropCard);
                            log.dropReason = this.dropReason;
                        }
                    }
                    else if(this.position == Stage.Position.Hand && from != Stage.Position.Deck && from != Stage.Position.Free)
                    {
                        if(lastLog != null && lastLog.type == Log.Type.BackToHand)
                        {
                            log = lastLog;
                        }
                        else
                        {
                            log = engine.PushLog(this.commandLog, Log.Type.BackToHand);
                        }
                    }
                    else if(this.position == Stage.Position.Hand && (from == Stage.Position.Free || from == Stage.Position.Deck))
                    {
                        if(lastLog != null && lastLog.type == Log.Type.DrawFromDeck)
                        {
                            log = lastLog;
                        }
                        else
                        {
                            log = engine.PushLog(this.commandLog, Log.Type.DrawFromDeck);
                        }
                    }
                    else if(this.position == Stage.Position.Gauge && from == Stage.Position.Free)
                    {
                        if(lastLog != null && lastLog.type == Log.Type.ChargeFromDeck)
                        {
                            log = lastLog;
                        }
                        else
                        {
                            log = engine.PushLog(this.commandLog, Log.Type.ChargeFromDeck);
                        }
                    }
                    else if(this.position == Stage.Position.Gauge && from == Stage.Position.Hand)
                    {
                        if(lastLog != null && lastLog.type == Log.Type.ChargeFromHand)
                        {
                            log = lastLog;
                        }
                        else
                        {
                            log = engine.PushLog(this.commandLog, Log.Type.ChargeFromHand);
                        }
                    }
                    else if(this.position == Stage.Position.Gauge && Stage.fieldPositions.Contains(from))
                    {
                        if(lastLog != null && lastLog.type == Log.Type.ChargeFromField)
                        {
                            log = lastLog;
                        }
                        else
                        {
                            log = engine.PushLog(this.commandLog, Log.Type.ChargeFromField);
                        }
                    }
                    else if(this.position == Stage.Position.Soul)
                    {
                        if(lastLog != null && lastLog.type == Log.Type.SoulIn && lastLog.soulMaster == this.soulMaster)
                        {
                            log = lastLog;
                        }
                        else
                        {
                            log = engine.PushLog(this.commandLog, Log.Type.SoulIn);
                            log.soulMaster = this.soulMaster;
                        }
                    }
                    else if(Stage.monsterPositions.Contains(from) && Stage.monsterPositions.Contains(this.position))
                    {
                        // Moves between monster positions get a new log per card.
                        log = engine.PushLog(this.commandLog, Log.Type.DoMonsterMove);
                    }
                    else
                    {
                        // Any other route sets Error and returns false, which also stops
                        // ExecCommand.
                        Dbg.Error("[Engine] this card move not implemented from:" + from + " to:" + this.position);
                        engine.state = Engine.State.Error;
                        return false;
                    }
                    if(from == Stage.Position.Free)
                    {
                        // 新しく出現させる
                        fighter.GetCardList(this.position).Add(card, true);
                    }
                    else
                    {
                        // 移動
                        CardList cardList = fighter.GetCardList(from);
                        bool isStand = card.state.isStand;
                        cardList.MoveTo(fighter.GetCardList(this.position), card, true);
                        if(log.type == Log.Type.DoMonsterMove)
                        {
                            // Restores the stand state read before the move, so a moved monster
                            // stays rested or standing.
                            card.state.isStand = isStand; // モンスター移動ではスタンド状態を維持する
                        }
                    }
                    log.AddCard(Log.FighterLog.Type.Target, fighter.fighterID, card, Stage.Position.Free);

                    // Souls travel with their master: cards that were souls of the moved card now
                    // point to the new master and are logged under this move.
                    if(this.position == Stage.Position.Soul)
                    {
                        // ソウルインする場合 は、ソウル送り先のカードを記録しておく
                        card.SetSoulMaster(this.soulMaster);
                        Log soulInLog = null;
                        foreach(Card soulCard in fighter.soul.cards)
                        {
                            if(soulCard.state.soulMasterUniqueID != card.uniqueID)
                                continue;
                            soulCard.SetSoulMaster(this.soulMaster);
                            if(soulInLog == null)
                            {
                                soulInLog = engine.PushLog(log, Log.Type.SoulIn);
                                soulInLog.soulMaster = this.soulMaster;
                            }
                            soulInLog.AddCard(Log.FighterLog.Type.Target, fighter.fighterID, soulCard, Stage.Position.Free);
                        }
                    }
                    // フィールドから外の場合、自分のソウルで自分を指定している仲魔達はドロップ送り
                    else if(fromField && !toField)
                    {
                        List<Card> souls = fighter.soul.cards.FindAll(s => s.state.soulMasterUniqueID == card.uniqueID);
                        if(souls != null && souls.Count > 0)
                        {
                            log = engine.PushLog(log, Log.Type.DropCard);
                            foreach(Card soulCard in souls)
                            {
                                fighter.soul.MoveTo(fighter.drop, soulCard, true);
                            }
                            log.AddCards(Log.FighterLog.Type.Target, fighter.fighterID, souls);
                        }
                    }
                    // 攻撃対象
                    if(engine.attackState != null && fromField && !toField)
                    {
                        if(engine.attackState.attackers != null)
                        {
                            engine.attackState.attackers.Remove(card);
                        }
                        if(engine.attackState.defenders != null)
                        {
                            engine.attackState.defenders.Remove(card);
                        }
                    }
                    // Only a change of field membership marks skills dirty; moves within the field
                    // or within off-field areas do not.
                    if((fromField && !toField) || (!fromField && toField))
                    {
                        engine.isPersistantSkillsDirty = true;
                    }
                    lastLog = log;
                }
                return true;
            }
        }

        /// <summary>
        /// Resolves the hit. When GetAttackFailedReason reports nothing, the total offense is
        /// compared with each defender's CalcDefense; equal or more destroys a monster, or on the
        /// flag deals the total strike to that fighter. Example: 5000 + 3000 against 7000 destroys;
        /// against 9000 it misses. A destroyed center queues Penetrate offers, and CounterAttack
        /// offers follow.
        /// </summary>
        private class DoAttack : Engine.Command
        {
            public DoAttack(Engine engine)
            {
                this.commandLog = engine.CreateLog(Log.Type.DoAttack);
            }
            public override bool Exec(Engine engine)
            {
                this.commandLog.AddCards(Log.FighterLog.Type.Attack, engine.turnFighter.fighterID, engine.attackState.attackers);
                this.commandLog.AddCards(Log.FighterLog.Type.Defence, engine.anotherFighter.fighterID, engine.attackState.defenders);
                Log.AttackFailedReason attackFailedReason = engine.GetAttackFailedReason();
                if(attackFailedReason != Log.AttackFailedReason.NOP)
                {
                    Engine.DebugWarning("battle invalidated");
                    engine.PushLog(this.commandLog, Log.Type.AttackFailed).AddCards(Log.FighterLog.Type.Attack, engine.turnFighter.fighterID, engine.attackState.attackers).AddCards(Log.FighterLog.Type.Defence, engine.anotherFighter.fighterID, engine.attackState.defenders).attackFailedReason = attackFailedReason;
                    return true;
                }
                int offense = engine.CalcOffense(engine.attackState.attackers);
                int strike = engine.CalcStrike(engine.attackState.attackers);
                bool centerDestroyed = false;
                Log log = engine.PushLog(this.commandLog, Log.Type.AttackHit).AddCards(Log.FighterLog.Type.Attack, engine.turnFighter.fighterID, engine.attackState.attackers).AddCards(Log.FighterLog.Type.Defence, engine.anotherFighter.fighterID, engine.attackState.defenders);
                // Offense and strike are totalled once before the loop and used for every
                // defender.
                for(int i = 0 ; i < engine.attackState.defenders.Count ; i++)
                {
                    Card card = engine.attackState.defenders[i];
                    int defense = engine.CalcDefense(card);
                    if(offense >= defense)
                    {
                        if(engine.anotherFighter.flag.cards.Contains(card))
                        {
                            // フラッグへの攻撃は、ダメージ
                            engine.DamageFighter(log, engine.turnFighter, engine.attackState.attackers, engine.anotherFighter, strike);
                        }
                        else
                        {
                            if(card.state.position == Stage.Position.Center)
                            {
                                centerDestroyed = true;
                            }
                            engine.PushDestroyMonster(this, null, card, engine.attackState.attackers, DropReason.Attacked);
                        }
                        engine.isPersistantSkillsDirty = true;
                    }
                    else
                    {
                        engine.PushLog(log, Log.Type.AttackMiss).AddCards(Log.FighterLog.Type.Attack, engine.turnFighter.fighterID, engine.attackState.attackers).AddCard(Log.FighterLog.Type.Defence, engine.anotherFighter.fighterID, card);
                    }
                }
                // The refresh is queued before Penetrate and CounterAttack, so they see the
                // parameters after the destruction.
                engine.PushCommand(this, new Engine.UpdatePersistantSkills(engine));
                if(centerDestroyed)
                {
                    engine.PushCommand(this, new Engine.Penetrate());
                }
                engine.PushCommand(this, new Engine.CounterAttack());
                return true;
            }
        }

        /// <summary>
        /// Play timing action for a call. Its constructor runs when the action is chosen: it logs
        /// the call under the current command, swaps in the buddy card for a buddy call, and queues
        /// the cost and declare effects on the current command, so they resolve before the counter
        /// step. Exec runs when the action resolves and puts the card in place.
        /// </summary>
        private class CallAction : Engine.PlayTimingAction
        {
            private Stage.Position position;
            private bool buddy;
            private ExecType execType;
            public CallAction(Engine engine, Engine.PlayTiming playTiming, Fighter fighter, Card card, bool buddy, Stage.Position position, Engine.EffectWork payCosts, Engine.EffectWork work, ExecType execType, Skill execSkill = null, int playEffect = 0) : base(Engine.PlayTimingAction.Type.Call, fighter, card, execSkill, payCosts, work)
            {
                this.position = position;
                this.buddy = buddy;
                this.execType = execType;
                Log log = engine.PushLog(engine.currentCommand.commandLog, Log.Type.Call).AddCard(Log.FighterLog.Type.Target, fighter.fighterID, card, position);
                log.buddy = buddy;
                if(playTiming != null)
                {
                    log.SetPlayTiming(playTiming.type, playTiming.state, playTiming.step);
                }
                if(buddy)
                {
                    card = engine.PrepareBuddyCall(fighter, card, log);
                    if(card == null)
                    {
                        Dbg.Error("[Engine]buddy call error.");
                        engine.state = Engine.State.Error;
                        return;
                    }
                    // After a buddy swap, the action and both works refer to the card actually
                    // called.
                    this.card = card;
                    if(payCosts != null) payCosts.card = card;
                    if(work != null) work.card = card;
                }
                if(payCosts != null)
                {
                    engine.PushPayCost(engine.currentCommand, fighter, card, Data.Card.Cost.Type.Call, payCosts);
                }
                Skill callSkill = engine.GetCallSkill(card);
                if(callSkill != null)
                {
                    engine.PushEffect(engine.currentCommand, fighter, callSkill.data.declareEffects, work, true);
                }
                Log doCallLog = engine.CreateLog(Log.Type.DoCall).AddCard(Log.FighterLog.Type.Target, fighter.fighterID, card, position);
                doCallLog.buddy = this.buddy;
                if(execSkill != null)
                {
                    doCallLog.AddSkill(Log.FighterLog.Type.Skill, fighter.fighterID, execSkill);
                    if(playEffect > 0 && execSkill.data != null)
                    {
                        doCallLog.playEffect = execSkill.data.asset;
                    }
                }
                // commandLog is replaced with DoCall, which is attached when the action executes
                // rather than when it is chosen.
                this.commandLog = doCallLog;
                if(playTiming != null)
                {
                    this.commandLog.SetPlayTiming(playTiming.type, playTiming.state, playTiming.step);
                }
            }
            /// <summary>
            /// Moves the card, heals by Data.Instance.buddyGiftHeal for a buddy call, and counts a
            /// special monster called in the final phase action toward the one-per-turn limit.
            /// lastCall is the card CheckMonsterSize offers for dropping.
            /// </summary>
            public override bool Exec(Engine engine)
            {
                // 移動
                CardList cardList = this.fighter.GetCardList(this.card.state.position);
                cardList.MoveTo(this.fighter.GetCardList(this.position), this.card, true);
                Log log = engine.PushLog(this.commandLog, Log.Type.SetCard).AddCard(Log.FighterLog.Type.Target, this.fighter.fighterID, this.card, this.position);
                log.buddy = this.buddy;
                this.fighter.lastCall = this.card;
                if(this.buddy)
                {
                    // 供物
                    Log giftLog = engine.PushLog(this.commandLog, Log.Type.BuddyGift);
                    this.fighter.life += Data.Instance.buddyGiftHeal;
                    engine.PushLog(giftLog, Log.Type.HealFighter).AddFighterDamage(this.fighter.fighterID, Data.Instance.buddyGiftHeal);
                }
                if(this.card.type == Data.Card.Type.SpecialMonster)
                {
                    if(this.execType == ExecType.FinalPhaseAction)
                    {
                        this.fighter.turnState.finalCallCount++;
                    }
                }
                engine.isPersistantSkillsDirty = true;
                // The call events are raised by a child command, after this move has finished.
                engine.PushCommand(this, new Engine.DelegateCommand("CallEvent", delegate (Engine e, Engine.Command cmd)
                {
                    engine.CreateEvokeEvent(Data.Skill.EvokeEvent.CardCall, this.fighter, this.card, this.position, this.skill);
                    engine.CreateEvokeEvent(Data.Skill.EvokeEvent.CardAppear, this.fighter, this.card, this.position, this.skill);
                    return true;
                }));
                return true;
            }
        }

        /// <summary>
        /// Play timing action for a cast. The constructor logs, queues the cast cost and the
        /// declare effects on the current command; Exec either installs the card in the magic area
        /// or runs the resolve effects and then drops the card.
        /// </summary>
        private class CastAction : Engine.PlayTimingAction
        {
            public CastAction(Engine engine, Engine.PlayTiming playTiming, Fighter fighter, Fighter.EvokedSkill evoked, Engine.EffectWork payCosts, Engine.EffectWork work, Skill execSkill = null) : base(Engine.PlayTimingAction.Type.Cast, fighter, evoked.card, evoked.skill, payCosts, work)
            {
                this.evoked = evoked;
                Log log = engine.PushLog(engine.currentCommand.commandLog, Log.Type.Cast).AddCard(Log.FighterLog.Type.Target, fighter.fighterID, this.card, Stage.Position.Free);
                if(playTiming != null)
                {
                    log.SetPlayTiming(playTiming.type, playTiming.state, playTiming.step);
                }
                if(payCosts != null)
                {
                    engine.PushPayCost(engine.currentCommand, fighter, this.card, Data.Card.Cost.Type.Cast, payCosts);
                }
                engine.PushEffect(engine.currentCommand, fighter, this.skill.data.declareEffects, work, true);
                this.commandLog = engine.CreateLog(Log.Type.DoCast).AddCard(Log.FighterLog.Type.Target, fighter.fighterID, this.card, Stage.Position.Free);
                if(execSkill != null)
                {
                    this.commandLog.AddSkill(Log.FighterLog.Type.Skill, fighter.fighterID, execSkill);
                }
                if(playTiming != null)
                {
                    this.commandLog.SetPlayTiming(playTiming.type, playTiming.state, playTiming.step);
                }
            }
            public override bool Exec(Engine engine)
            {
                // An Install skill keeps the card in the magic area and raises the install events
                // instead of resolving.
                if(this.skill.data.type == Data.Skill.Type.Install)
                {
                    // インストール効果
                    this.fighter.hand.MoveTo(this.fighter.magic, this.card, true);
                    engine.PushLog(this.commandLog, Log.Type.SetCard).AddCard(Log.FighterLog.Type.Target, this.fighter.fighterID, this.card, Stage.Position.Magic);
                    engine.isPersistantSkillsDirty = true;
                    engine.PushCommand(this, new Engine.DelegateCommand("InstallEvent", delegate (Engine e, Engine.Command cmd)
                    {
                        engine.CreateEvokeEvent(Data.Skill.EvokeEvent.CardInstall, this.fighter, this.card, Stage.Position.Magic, null);
                        engine.CreateEvokeEvent(Data.Skill.EvokeEvent.CardAppear, this.fighter, this.card, Stage.Position.Magic, null);
                        return true;
                    }));
                    return true;
                }
                else
                {
                    // The resolve effects are queued before the drop, so they run while the card
                    // is still in hand.
                    engine.PushEffect(this, this.fighter, this.skill.data.resolveEffects, this.work, false);
                    engine.PushCommand(this, new Engine.MoveCardCommand(null, this.evoked.card, Stage.Position.Drop, DropReason.System, null));
                }
                engine.PushCommand(this, new Engine.UpdatePersistantSkills(engine));
                return true;
            }
        }

        /// <summary>
        /// Offers the defenders' CounterAttack skills after a hit. targets are the attackers still
        /// in monster positions, gathered once and handed to follow-up instances. Exec pauses while
        /// any unused counter skill exists; Launch resolves one and queues another CounterAttack to
        /// offer the rest.
        /// </summary>
        private class CounterAttack : Engine.Command
        {
            private List<Card> targets;
            public void Launch(Engine engine, Skill skill, Card target)
            {
                Card owner = skill.owner;
                Fighter fighter = owner.fighter;
                if(engine.attackState.doneSkills == null) engine.attackState.doneSkills = new List<Skill>();
                engine.attackState.doneSkills.Add(skill);
                Log log = engine.CreateLog(Log.Type.DoCounterAttack).AddSkill(Log.FighterLog.Type.Target, fighter.fighterID, skill);
                // Destroys target when the skill owner's offense reaches target's defense, unless
                // one of target's skills carries the destroy-protection boost. Example: 3000
                // against 3000 destroys.
                if(owner.param.offense >= target.param.defense)
                {
                    bool destroyable = true;
                    if(target.skills != null)
                    {
                        foreach(Skill a in target.skills)
                        {
                            if(a.boost.disableDestroyByCardEffect)
                            {
                                destroyable = false;
                                break;
                            }
                        }
                    }
                    if(destroyable)
                    {
                        engine.PushDestroyMonster(this, log, target, new List<Card>
                        {
                            owner
                        }, DropReason.EnemyEffect);
                    }
                }
                // The follow-up instance reuses targets, so attackers are not gathered again after
                // the destruction.
                engine.PushCommand(this, new Engine.CounterAttack
                {
                    targets = this.targets
                });
                engine.DiscardCurrentCommand();
            }
            public override bool Exec(Engine engine)
            {
                if(engine.attackState.invalidated)
                {
                    return true;
                }
                // Items are left out of targets, since only monster positions are collected.
                if(this.targets == null)
                {
                    foreach(Card card in engine.attackState.attackers)
                    {
                        if(!Stage.monsterPositions.Contains(card.state.position))
                            continue;
                        if(this.targets == null)
                            this.targets = new List<Card>();
                        this.targets.Add(card);
                    }
                }
                if(this.targets == null)
                {
                    return true;
                }
                Log log = null;
                foreach(Card defender in engine.attackState.defenders)
                {
                    if(defender.skills == null || !Stage.defenderPositions.Contains(defender.state.position))
                        continue;
                    foreach(Skill skill in defender.skills)
                    {
                        if(skill.data == null || !skill.isValid || skill.data.type != Data.Skill.Type.CounterAttack)
                        {
                            continue;
                        }
                        if(engine.attackState.doneSkills != null && engine.attackState.doneSkills.Contains(skill))
                        {
                            continue;
                        }
                        if(log == null)
                        {
                            log = engine.PushLog(this.commandLog, Log.Type.SelectCounterAttack);
                            foreach(Card target in this.targets)
                            {
                                log.AddCard(Log.FighterLog.Type.Attack, target.fighter.fighterID, target, Stage.Position.Free);
                            }
                        }
                        log.AddSkill(Log.FighterLog.Type.Target, defender.fighter.fighterID, skill);
                    }
                }
                // Returns false to pause only when at least one skill was offered.
                return log == null;
            }
        }

        /// <summary>
        /// One choice the player must make. num and numType give the count rule, selectableCards
        /// the choices, and selected the answer that MoveToDecided checks. targetID links the
        /// choice to the effects that act on it.
        /// </summary>
        public class SelectTargetAction
        {
            public Engine.SelectTargetAction.Type type;
            public int targetID;
            public Engine.SelectTargetAction.NumType numType;
            public int num;
            public List<Card> selectableCards;
            public Data.CardRefineContainer[] refines;
            public List<Engine.SelectTargetAction.Selected> selected;

            public enum NumType
            {
                Equal,
                LessEqual,
                GreaterEqual
            }
            public enum Type
            {
                PayGauges,  // コスト
                TargetCards,
                CallCards,
                CallCardsAndPositions
            }
            public class Selected
            {
                public Card card;
                public Stage.Position position;
                public bool buddy;
            }
        }

        /// <summary>
        /// State of one effect list as it runs: pending and decided selections, block progress
        /// flags, and the source event, card and skill. enchantCondition starts as EnchantSkill,
        /// meaning boosts last only while the source skill keeps placing them again.
        /// </summary>
        public class EffectWork
        {
            public bool needDone = true;
            public bool selectDone = true;
            public string selectableStr;
            public bool selected;
            public List<Engine.SelectTargetAction> selectTargetActions;
            public List<Engine.SelectTargetAction> selectTargetActionsDecided;
            public bool rootDone;
            public Engine.EvokeEvent ev;
            public Card card;
            public Skill skill;
            public Skill.Enchant.KeepCondition enchantCondition;

            public EffectWork(Engine.EvokeEvent ev, Card card, Skill skill)
            {
                this.ev = ev;
                this.card = card;
                this.skill = skill;
                this.enchantCondition = Skill.Enchant.KeepCondition.EnchantSkill;
            }
            /// <summary>
            /// Promotes pending selections to decided. Decided entries with the same type and
            /// targetID are removed first. Empty LessEqual choices and choices with nothing
            /// selectable only add a log. If any count breaks its rule, every pending selection is
            /// dropped and nothing is added; otherwise all are appended. Example: Equal 2 with one
            /// card is rejected; LessEqual 2 with none is accepted.
            /// </summary>
            public void MoveToDecided(Engine engine)
            {
                if(this.selectTargetActions == null)
                    return;
                if(this.selectTargetActionsDecided != null)
                {
                    foreach(Engine.SelectTargetAction action in this.selectTargetActions)
                    {
                        this.selectTargetActionsDecided.RemoveAll(a => a.type == action.type && a.targetID == action.targetID);
                    }
                }
                foreach(Engine.SelectTargetAction action in this.selectTargetActions)
                {
                    if(action.selected == null || action.selected.Count <= 0)
                    {
                        if(action.numType == Engine.SelectTargetAction.NumType.LessEqual)
                        {
                            Log log = engine.CreateLog(Log.Type.ZeroCardSelected).SetEffectWork(Log.FighterLog.Type.Target, this.card.fighter.fighterID, this);
                            engine.PushCommand(engine.currentCommand, new Engine.LogCommand(log));
                            continue;
                        }
                    }
                    if(action.selectableCards == null || action.selectableCards.Count <= 0)
                    {
                        Log log = engine.CreateLog(Log.Type.NoEffectCards).SetEffectWork(Log.FighterLog.Type.Target, this.card.fighter.fighterID, this);
                        engine.PushCommand(engine.currentCommand, new Engine.LogCommand(log));
                        continue;
                    }
                }
                foreach(Engine.SelectTargetAction action in this.selectTargetActions)
                {
                    int selectedNum = (action.selected == null) ? 0 : action.selected.Count;
                    bool ok = false;
                    switch(action.numType)
                    {
                        case Engine.SelectTargetAction.NumType.Equal:
                            ok = selectedNum == action.num;
                            break;
                        case Engine.SelectTargetAction.NumType.GreaterEqual:
                            ok = selectedNum >= action.num;
                            break;
                        case Engine.SelectTargetAction.NumType.LessEqual:
                            ok = selectedNum <= action.num;
                            break;
                    }
                    if(!ok)
                    {
                        this.selectTargetActions = null;
                        return;
                    }
                }
                if(this.selectTargetActionsDecided == null)
                {
                    this.selectTargetActionsDecided = this.selectTargetActions;
                }
                else
                {
                    this.selectTargetActionsDecided.AddRange(this.selectTargetActions);
                }
                this.selectTargetActions = null;
            }
            // カウンター系統か
            public bool isCounter
            {
                get
                {
                    if(this.skill == null || this.skill.data == null)
                    {
                        return false;
                    }
                    bool result = false;
                    switch(this.skill.data.usage)
                    {
                        case Data.Skill.Usage.CounterCast:
                        case Data.Skill.Usage.CounterLaunch:
                            result = true;
                            break;
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Play timing action for an equip, built like CallAction: the constructor logs, handles
        /// the buddy swap and queues cost and declare effects; Exec turns the card into a size-0
        /// item, moves it to the item area, then lets ChangeEquip deal with older items.
        /// </summary>
        private class EquipAction : Engine.PlayTimingAction
        {
            private bool buddy;
            public EquipAction(Engine engine, Engine.PlayTiming playTiming, Fighter fighter, Card card, bool buddy, Engine.EffectWork payCosts, Engine.EffectWork work, Skill execSkill = null) : base(Engine.PlayTimingAction.Type.Equip, fighter, card, execSkill, payCosts, work)
            {
                this.buddy = buddy;
                Log log = engine.PushLog(engine.currentCommand.commandLog, Log.Type.Equip).AddCard(Log.FighterLog.Type.Target, fighter.fighterID, card, Stage.Position.Free);
                log.buddy = buddy;
                if(playTiming != null)
                {
                    log.SetPlayTiming(playTiming.type, playTiming.state, playTiming.step);
                }
                if(buddy)
                {
                    card = engine.PrepareBuddyCall(fighter, card, log);
                    if(card == null)
                    {
                        Engine.DebugError("buddy call error.");
                        engine.state = Engine.State.Error;
                        return;
                    }
                    this.card = card;
                    if(payCosts != null) payCosts.card = card;
                    if(work != null) work.card = card;
                }
                if(payCosts != null)
                {
                    engine.PushPayCost(engine.currentCommand, fighter, card, Data.Card.Cost.Type.Equip, payCosts);
                }
                Skill equipSkill = engine.GetEquipSkill(card);
                if(equipSkill != null)
                {
                    engine.PushEffect(engine.currentCommand, fighter, equipSkill.data.declareEffects, work, true);
                }
                Log doEquipLog = engine.CreateLog(Log.Type.DoEquip).AddCard(Log.FighterLog.Type.Target, fighter.fighterID, card, Stage.Position.Free);
                doEquipLog.buddy = this.buddy;
                if(execSkill != null)
                {
                    doEquipLog.AddSkill(Log.FighterLog.Type.Skill, fighter.fighterID, execSkill);
                }
                this.commandLog = doEquipLog;
                if(playTiming != null)
                {
                    this.commandLog.SetPlayTiming(playTiming.type, playTiming.state, playTiming.step);
                }
            }
            public override bool Exec(Engine engine)
            {
                // The card becomes an item of size 0, so it no longer counts toward the monster
                // size total.
                this.card.type = Data.Card.Type.Item;
                this.card.param.size = 0;
                CardList cardList = this.fighter.GetCardList(this.card.state.position);
                cardList.MoveTo(this.fighter.item, this.card, true);
                engine.PushLog(this.commandLog, Log.Type.SetCard).AddCard(Log.FighterLog.Type.Target, this.fighter.fighterID, this.card, Stage.Position.Item);
                if(this.buddy)
                {
                    // 供物
                    Log log = engine.PushLog(this.commandLog, Log.Type.BuddyGift);
                    this.fighter.life += Data.Instance.buddyGiftHeal;
                    engine.PushLog(log, Log.Type.HealFighter).AddFighterDamage(this.fighter.fighterID, Data.Instance.buddyGiftHeal);
                }
                engine.PushCommand(this, new Engine.ChangeEquip(this.fighter, this.card));
                engine.isPersistantSkillsDirty = true;
                engine.PushCommand(this, new Engine.DelegateCommand("InstallEvent", delegate (Engine e, Engine.Command cmd)
                {
                    engine.CreateEvokeEvent(Data.Skill.EvokeEvent.CardEquip, this.fighter, this.card, Stage.Position.Item, this.skill);
                    engine.CreateEvokeEvent(Data.Skill.EvokeEvent.CardAppear, this.fighter, this.card, Stage.Position.Item, this.skill);
                    return true;
                }));
                return true;
            }
        }

        /// <summary>
        /// Runs after a new item is placed. With one item nothing happens. If the fighter already
        /// changed equipment this turn, or the new card lacks a ChangeEquip skill, every item but
        /// the last in the list is dropped; otherwise the engine pauses for SelectChangeEquip.
        /// </summary>
        private class ChangeEquip : Engine.Command
        {
            private Fighter fighter;
            private Card card;
            public ChangeEquip(Fighter fighter, Card card)
            {
                this.fighter = fighter;
                this.card = card;
            }
            public override bool Exec(Engine engine)
            {
                if(this.fighter.item.Count <= 1)
                {
                    return true;
                }
                if(this.fighter.turnState.changeEquipCount > 0 || this.card.FindSkillOfType(Data.Skill.Type.ChangeEquip, true) == null)
                {
                    // ターンで着け替え/ライブラリ不所持で、旧装備を捨てる
                    for(int i = 0 ; i < this.fighter.item.Count - 1 ; i++)
                    {
                        Card card = this.fighter.item.cards[i];
                        engine.PushCommand(this, new Engine.MoveCardCommand(null, card, Stage.Position.Drop, DropReason.System, null));
                    }
                    return true;
                }
                engine.PushLog(this.commandLog, Log.Type.SelectChangeEquip).AddCard(Log.FighterLog.Type.Target, this.fighter.fighterID, this.card, Stage.Position.Free);
                return false;
            }
            /// <summary>
            /// false drops the old items; true returns them to hand and counts the change for the
            /// turn. The moves are children, so they run once this prompt is discarded.
            /// </summary>
            public void Do(Engine engine, bool use)
            {
                if(!use)
                {
                    // 着け替え効果を使わなかったら捨てる
                    for(int i = 0 ; i < this.fighter.item.Count - 1 ; i++)
                    {
                        Card card = this.fighter.item.cards[i];
                        engine.PushCommand(this, new Engine.MoveCardCommand(null, card, Stage.Position.Drop, DropReason.System, null));
                    }
                }
                else
                {
                    Log rootLog = engine.CreateLog(Log.Type.DoChangeEquip);
                    for(int i = 0 ; i < this.fighter.item.Count - 1 ; i++)
                    {
                        Card card = this.fighter.item.cards[i];
                        engine.PushCommand(this, new Engine.MoveCardCommand(rootLog, card, Stage.Position.Hand, DropReason.MyEffect, null));
                    }
                    this.fighter.turnState.changeEquipCount++;
                }
                engine.DiscardCurrentCommand();
            }
        }

        /// <summary>
        /// Recomputes boosts when the dirty flag is set. Every enchant is marked for removal unless
        /// its battle or turn condition still holds; persistent and sharing skills then run again,
        /// clearing the mark on enchants they place again; the Boost step removes what is still
        /// marked, and ApplyBoost rebuilds parameters.
        /// </summary>
        private class UpdatePersistantSkills : Engine.Command
        {
            public UpdatePersistantSkills(Engine engine)
            {
                this.commandLog = engine.CreateLog(Log.Type.UpdatePersistantSkills);
            }

            /// <param name="enchantSkill">Persistantスキル本体</param>
            private void ResetEnchantedSkillsRemoveFlag(Engine engine, Skill enchantSkill)
            {
                if(enchantSkill.data.usage != Data.Skill.Usage.Persistant)
                    return;
                CardSelectNG ng = engine.CheckEffect(null, null, enchantSkill.owner.fighter, enchantSkill.owner, enchantSkill, enchantSkill.data.evokeEffects, Data.Effect.Type.NOP, CardSelectNG.Type.Evoke);
                if(ng != null && ng.IsFatal())
                    return;
                foreach(Fighter fighter in engine.fighters)
                {
                    foreach(Card card in fighter.GetFieldCards())
                    {
                        if(card.skills == null)
                            continue;
                        foreach(Skill skill in card.skills)
                        {
                            if(skill.enchant == null || skill.enchant.skill != enchantSkill)
                                continue;
                            if(skill.enchant.condition != Skill.Enchant.KeepCondition.EnchantSkill)
                                continue;
                            skill.enchant.removeFlag = false;
                        }
                    }
                }
            }

            /// <summary>
            /// Gives each of the owner's field cards that holds a valid DShare skill, the owner
            /// included, a copy of the first skill listed in dshare's data, one enchant per card.
            /// An existing copy is kept and its own enchants are protected from removal.
            /// </summary>
            private void PushDShare(Engine engine, Engine.Command parent, Skill dshare)
            {
                if(dshare.data == null
                    || dshare.data.skills == null || dshare.data.skills.Length <= 0 || dshare.data.skills[0].data == null)
                    return;
                engine.PushCommand(parent, new Engine.DelegateCommand("DShare", delegate (Engine e, Engine.Command cmd)
                {
                    // DShare、共有する
                    var cards = dshare.owner.fighter.GetFieldCards();
                    foreach(var card in cards)
                    {
                        if(card.skills == null || card.skills.Find(a => a.isValid && a.data != null && a.data.type == Data.Skill.Type.DShare) == null)
                        {
                            // DShareスキルを持っていない
                            continue;
                        }
                        var boost = (card.skills == null) ? null : card.skills.Find(a => a.enchant != null && a.enchant.skill == dshare);
                        if(boost != null) // 既にブースト化済みであれば
                        {
                            boost.enchant.removeFlag = false;
                            ResetEnchantedSkillsRemoveFlag(engine, boost);
                            continue;
                        }
                        boost = new Skill();
                        boost.owner = card;
                        boost.enchant = new Skill.Enchant();
                        boost.enchant.isNew = true;
                        boost.enchant.condition = Skill.Enchant.KeepCondition.EnchantSkill;
                        boost.enchant.skill = dshare;
                        boost.enchant.skillReason = dshare;
                        boost.enchant.turnID = engine.turnID;
                        if(card.skills == null) card.skills = new List<Skill>();
                        card.skills.Add(boost);
                        boost.data = dshare.data.skills[0].data;
                    }
                    return true;
                }));
            }
            /// <summary>
            /// The owner gains the shared skill of every valid DShare skill held by cards in its
            /// soul, one enchant per soul skill.
            /// </summary>
            private void PushSpiralDShare(Engine engine, Engine.Command parent, Skill sdshare)
            {
                engine.PushCommand(parent, new Engine.DelegateCommand("SpriralDShare", delegate (Engine e, Engine.Command cmd)
                {
                    // このカードがソウル送りしている仲魔の全部のDShareスキルの効果を、自分も受ける
                    var cards = sdshare.owner.fighter.GetCardList(Stage.Position.Soul).cards;
                    foreach(var card in cards)
                    {
                        if(sdshare.owner.uniqueID != card.state.soulMasterUniqueID)
                            continue;
                        if(card.skills == null)
                            continue;
                        foreach(var soulSkill in card.skills)
                        {
                            if(!soulSkill.isValid
                                || soulSkill.data == null || soulSkill.data.type != Data.Skill.Type.DShare
                                || soulSkill.data.skills == null || soulSkill.data.skills.Length <= 0 || soulSkill.data.skills[0].data == null)
                                continue;
                            var boost = (sdshare.owner.skills == null) ? null : sdshare.owner.skills.Find(a => a.enchant != null && a.enchant.skill == soulSkill);
                            if(boost != null) // 既にブースト化済みであれば
                            {
                                boost.enchant.removeFlag = false;
                                ResetEnchantedSkillsRemoveFlag(engine, boost);
                                continue;
                            }
                            boost = new Skill();
                            boost.owner = sdshare.owner;
                            boost.enchant = new Skill.Enchant();
                            boost.enchant.isNew = true;
                            boost.enchant.condition = Skill.Enchant.KeepCondition.EnchantSkill;
                            boost.enchant.skill = soulSkill;
                            boost.enchant.skillReason = sdshare;
                            boost.enchant.turnID = engine.turnID;
                            if(sdshare.owner.skills == null) sdshare.owner.skills = new List<Skill>();
                            sdshare.owner.skills.Add(boost);
                            boost.data = soulSkill.data.skills[0].data;
                        }
                    }
                    return true;
                }));
            }
            public override bool Exec(Engine engine)
            {
                // Nothing is done unless something marked the skills dirty since the last
                // ApplyBoost.
                if(!engine.isPersistantSkillsDirty)
                {
                    return true;
                }
                // ブースト解除対象スキル:クリア
                foreach(Fighter fighter in engine.fighters)
                {
                    foreach(Card card in fighter.GetFieldCards())
                    {
                        if(card.skills == null)
                            continue;
                        foreach(Skill skill in card.skills)
                        {
                            if(skill.enchant == null)
                                continue;
                            skill.enchant.removeFlag = false;
                            switch(skill.enchant.condition)
                            {
                                // InThisBattle enchants survive while a battle runs and InThisTurn
                                // ones within the turn they were made; EnchantSkill enchants are
                                // always marked and must be placed again. Example: an InThisTurn
                                // enchant made on turn 3 survives every refresh on turn 3 and is
                                // removed at the first refresh of turn 4.
                                case Skill.Enchant.KeepCondition.InThisBattle:
                                    if(engine.isInBattle)
                                        continue;
                                    break;
                                case Skill.Enchant.KeepCondition.InThisTurn:
                                    if(skill.enchant.turnID == engine.turnID)
                                        continue;
                                    break;
                                case Skill.Enchant.KeepCondition.EnchantSkill:
                                    break;
                            }
                            skill.enchant.removeFlag = true;
                        }
                    }
                }
                foreach(Fighter fighter in engine.fighters)
                {
                    foreach(Skill skill in fighter.skills)
                    {
                        if(skill.enchant == null)
                            continue;
                        skill.enchant.removeFlag = false;
                        switch(skill.enchant.condition)
                        {
                            case Skill.Enchant.KeepCondition.InThisBattle:
                                if(engine.isInBattle)
                                    continue;
                                break;
                            case Skill.Enchant.KeepCondition.InThisTurn:
                                if(skill.enchant.turnID == engine.turnID)
                                    continue;
                                break;
                            case Skill.Enchant.KeepCondition.EnchantSkill:
                                break;
                        }
                        skill.enchant.removeFlag = true;
                    }
                }
                // カードのスキル
                foreach(Fighter fighter in engine.fighters)
                {
                    foreach(Card card in fighter.GetFieldCards())
                    {
                        if(card.skills == null)
                            continue;
                        // Enchants are skipped here; only the card's own skills are run again.
                        foreach(Skill skill in card.skills)
                        {
                            if(skill.enchant != null)
                                continue;
                            if(skill.data == null || !skill.isValid)
                                continue;
                            CardSelectNG ng = engine.CheckEffect(null, null, fighter, card, skill, skill.data.evokeEffects, Data.Effect.Type.NOP, CardSelectNG.Type.Evoke);
                            if(ng != null && ng.IsFatal())
                                continue;
                            switch(skill.data.usage)
                            {
                                case Data.Skill.Usage.Persistant:
                                    Engine.EffectWork work = new Engine.EffectWork(null, card, skill);
                                    engine.PushEffect(this, fighter, skill.data.resolveEffects, work, false);
                                    break;
                                case Data.Skill.Usage.Special:
                                    switch(skill.data.type)
                                    {
                                        case Data.Skill.Type.DShare:
                                            this.PushDShare(engine, this, skill);
                                            break;
                                        case Data.Skill.Type.SpiralDShare:
                                            this.PushSpiralDShare(engine, this, skill);
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                }
                // ファイターのスキル
                foreach(Fighter fighter in engine.fighters)
                {
                    foreach(Skill skill in fighter.skills)
                    {
                        if(skill.data == null || !skill.isValid)
                            continue;
                        CardSelectNG ng = engine.CheckEffect(null, null, fighter, skill.owner, skill, skill.data.evokeEffects, Data.Effect.Type.NOP, CardSelectNG.Type.Evoke);
                        if(ng != null && ng.IsFatal())
                            continue;
                        switch(skill.data.usage)
                        {
                            case Data.Skill.Usage.Persistant:
                                Engine.EffectWork work = new Engine.EffectWork(null, skill.owner, skill);
                                engine.PushEffect(this, fighter, skill.data.resolveEffects, work, false);
                                break;
                        }
                    }
                }
                // Boost and ApplyBoost are pushed after the commands queued above, so they run
                // once those have finished.
                engine.PushCommand(this, new Engine.UpdatePersistantSkills_Boost());
                engine.PushCommand(this, new Engine.UpdatePersistantSkills_ApplyBoost());
                return true;
            }
        }

        /// <summary>
        /// Deletes enchants still marked, records how many per card in removedSkillNum, marks
        /// duplicates by exclusive group, then runs the persistent resolve effects of the remaining
        /// enchant skills, such as skills added by AddSkill or DShare.
        /// </summary>
        private class UpdatePersistantSkills_Boost : Engine.Command
        {
            public override bool Exec(Engine engine)
            {
                foreach(Fighter fighter in engine.fighters)
                {
                    foreach(Card card in fighter.GetFieldCards())
                    {
                        if(card.skills == null)
                            continue;
                        card.removedSkillNum = card.skills.RemoveAll(s => s.enchant != null && s.enchant.removeFlag);
                        for(int i = 0 ; i < card.skills.Count ; i++)
                        {
                            card.skills[i].duplicated = false;
                        }
                        // For each skill with exclusiveGroups, later skills whose group is in that
                        // list are marked duplicated and the earlier skill is kept. Example: skill
                        // 0 has groups x and y, skill 2 has group x, so skill 2 becomes
                        // duplicated.
                        for(int i = 0 ; i < card.skills.Count ; i++)
                        {
                            if(card.skills[i].duplicated)
                                continue;
                            Data.Skill dataI = card.skills[i].data;
                            if(dataI == null || dataI.exclusiveGroups == null || dataI.exclusiveGroups.Length == 0)
                                continue;
                            for(int n = i + 1 ; n < card.skills.Count ; n++)
                            {
                                if(card.skills[n].duplicated)
                                    continue;
                                Data.Skill dataN = card.skills[n].data;
                                if(dataN == null || dataN.exclusiveGroups == null)
                                    continue;
                                foreach(string groupI in dataI.exclusiveGroups)
                                {
                                    if(dataN.group != null && dataN.group.Equals(groupI))
                                    {
                                        card.skills[n].duplicated = true;
                                        break;
                                    }
                                }
                            }
                        }
                        foreach(Skill skill in card.skills)
                        {
                            if(skill.enchant == null || !skill.isValid || skill.data == null)
                                continue;
                            CardSelectNG ng = engine.CheckEffect(null, null, fighter, card, skill, skill.data.evokeEffects, Data.Effect.Type.NOP, CardSelectNG.Type.Evoke);
                            if(ng != null && ng.IsFatal())
                                continue;
                            switch(skill.data.usage)
                            {
                                case Data.Skill.Usage.Persistant:
                                    Engine.EffectWork work = new Engine.EffectWork(null, card, skill);
                                    engine.PushEffect(this, fighter, skill.data.resolveEffects, work, false);
                                    break;
                            }
                        }
                    }
                }
                // The fighters' own skill lists go through the same removal and duplicate marking.
                foreach(Fighter fighter in engine.fighters)
                {
                    fighter.skills.RemoveAll(s => s.enchant != null && s.enchant.removeFlag);
                    for(int i = 0 ; i < fighter.skills.Count ; i++)
                    {
                        fighter.skills[i].duplicated = false;
                    }
                    for(int i = 0 ; i < fighter.skills.Count ; i++)
                    {
                        if(fighter.skills[i].duplicated)
                            continue;
                        Data.Skill dataI = fighter.skills[i].data;
                        if(dataI == null || dataI.exclusiveGroups == null || dataI.exclusiveGroups.Length == 0)
                            continue;
                        for(int n = i + 1 ; n < fighter.skills.Count ; n++)
                        {
                            if(fighter.skills[n].duplicated)
                                continue;
                            Data.Skill dataN = fighter.skills[n].data;
                            if(dataN == null || dataN.exclusiveGroups == null)
                                continue;
                            foreach(string groupI in dataI.exclusiveGroups)
                            {
                                if(dataN.group != null && dataN.group.Equals(groupI))
                                {
                                    fighter.skills[n].duplicated = true;
                                    break;
                                }
                            }
                        }
                    }
                    foreach(Skill skill in fighter.skills)
                    {
                        if(skill.enchant == null || !skill.isValid || skill.data == null)
                            continue;
                        CardSelectNG ng = engine.CheckEffect(null, null, fighter, skill.owner, skill, skill.data.evokeEffects, Data.Effect.Type.NOP, CardSelectNG.Type.Evoke);
                        if(ng != null && ng.IsFatal())
                            continue;
                        switch(skill.data.usage)
                        {
                            case Data.Skill.Usage.Persistant:
                                Engine.EffectWork work = new Engine.EffectWork(null, skill.owner, skill);
                                engine.PushEffect(this, fighter, skill.data.resolveEffects, work, false);
                                break;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Rebuilds each field card's param from its data plus the boosts of valid enchants,
        /// clearing isNew. Cards whose param changed, which gained an enchant, or which lost one
        /// are logged in one UpdateBoost entry with their new enchants. Example: base offense 5000
        /// with enchants of +1000 and +2000 gives 8000.
        /// </summary>
        private class UpdatePersistantSkills_ApplyBoost : Engine.Command
        {
            public override bool Exec(Engine engine)
            {
                // Cleared before the rebuild, so changes made by later commands set it again.
                engine.isPersistantSkillsDirty = false;

                Log log = null;
                foreach(Fighter fighter in engine.fighters)
                {
                    foreach(Card card in fighter.GetFieldCards())
                    {
                        SBoostParam newParam = card.GetData().param;
                        bool skillChanged = false;
                        List<Skill> doneSkills = null;
                        if(card.skills != null)
                        {
                            foreach(Skill skill in card.skills)
                            {
                                if(skill.enchant == null || !skill.isValid)
                                {
                                    continue;
                                }
                                if(skill.enchant.isNew)
                                {
                                    if(doneSkills == null) doneSkills = new List<Skill>();
                                    doneSkills.Add(skill);
                                }
                                skillChanged |= skill.enchant.isNew;
                                skill.enchant.isNew = false;
                                newParam.offense += skill.boost.offense;
                                newParam.defense += skill.boost.defense;
                                newParam.strike += skill.boost.strike;
                                newParam.size += skill.boost.size;
                                newParam.disableDestroyByCardEffect |= skill.boost.disableDestroyByCardEffect;
                            }
                        }
                        if(skillChanged || card.removedSkillNum > 0 || !newParam.Equals(card.param))
                        {
                            if(log == null)
                            {
                                log = engine.PushLog(this.commandLog, Log.Type.UpdateBoost);
                            }
                            card.param = newParam;
                            log.AddCard(Log.FighterLog.Type.Target, fighter.fighterID, card);
                            if(doneSkills != null)
                            {
                                foreach(Skill skill in doneSkills)
                                {
                                    log.AddSkill(Log.FighterLog.Type.Skill, fighter.fighterID, skill);
                                }
                            }
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// An event for skill triggers; fighter, card, position and execSkill are optional and read
        /// by the event conditions in CheckEffect.
        /// </summary>
        public class EvokeEvent
        {
            public Data.Skill.EvokeEvent ev;
            public Fighter fighter;
            public Card card;
            public Stage.Position position;
            public Skill execSkill;
        }

        /// <summary>
        /// A fighter with life at or below zero, or an empty deck, loses; both may lose, which
        /// leaves the Win log with no winner. On a loss the state becomes End and false is
        /// returned, so the engine stops.
        /// </summary>
        private class CheckFightEnd : Engine.Command
        {
            public override bool Exec(Engine engine)
            {
                engine.state = Engine.State.ExecRules;
                int loseNum = 0;
                foreach(Fighter fighter in engine.fighters)
                {
                    if(fighter.life <= 0)
                    {
                        engine.PushLog(this.commandLog, Log.Type.LifeZero).AddFighterID(Log.FighterLog.Type.Target, fighter.fighterID);
                    }
                    else if(fighter.deck.Count <= 0)
                    {
                        engine.PushLog(this.commandLog, Log.Type.DeckOver).AddFighterID(Log.FighterLog.Type.Target, fighter.fighterID);
                    }
                    else
                    {
                        continue;
                    }
                    fighter.isLose = true;
                    loseNum++;
                }
                if(loseNum <= 0)
                {
                    return true;
                }
                engine.state = Engine.State.End;
                Log log = engine.PushLog(this.commandLog, Log.Type.Win);
                foreach(Fighter fighter in engine.fighters)
                {
                    if(fighter.isLose)
                    {
                        continue;
                    }
                    log.AddFighterID(Log.FighterLog.Type.Winner, fighter.fighterID);
                }
                return false;
            }
        }

        /// <summary>
        /// Checks each attacker position of both fighters. At double capacity or more, the first
        /// capacity cards are dropped automatically and a new check is queued; otherwise the owner
        /// is asked to drop the excess. Example: capacity 1 with 2 cards drops card 0 at once;
        /// capacity 2 with 3 cards prompts for 1 drop.
        /// </summary>
        private class CheckAreaCapacity : Engine.Command
        {
            public CheckAreaCapacity(Engine engine)
            {
                this.commandLog = engine.CreateLog(Log.Type.CheckAreaCapacity);
            }
            public override bool Exec(Engine engine)
            {
                engine.state = Engine.State.ExecRules;

                Log log = null;
                // エリアのドロップ数チェック
                foreach(Fighter fighter in engine.fighters)
                {
                    foreach(Stage.Position position in Stage.attackerPositions)
                    {
                        CardList cardList = fighter.GetCardList(position);
                        while(cardList.Count > cardList.capacity)
                        {
                            if(cardList.Count >= (cardList.capacity * 2))
                            {
                                for(int i = 0 ; i < cardList.capacity ; i++)
                                {
                                    Card card = cardList.cards[i];
                                    engine.PushCommand(this, new Engine.MoveCardCommand(null, card, Stage.Position.Drop, DropReason.System));
                                }
                                // The new check is a later sibling under the capacity LogCommand,
                                // so it runs after these drops.
                                engine.PushCommand(this.parent, new Engine.CheckAreaCapacity(engine));
                                return true;
                            }
                            else
                            {
                                log = (log != null) ? log : engine.CreateLog(Log.Type.SelectDropsByAreaCapacityOver);
                                log.SetCardNum(Log.FighterLog.Type.Target, fighter.fighterID, cardList.Count - cardList.capacity, position);
                                for(int i = 0 ; i < cardList.capacity ; i++)
                                {
                                    log.AddCard(Log.FighterLog.Type.Target, fighter.fighterID, cardList.cards[i], position);
                                }
                                break;
                            }
                        }
                    }
                }
                if(log != null)
                {
                    engine.PushCommand(this, new Engine.SelectDropsByAreaCapacityOverCommand(log));
                }
                return true;
            }
        }

        private class SelectDropsByAreaCapacityOverCommand : Engine.Command
        {
            public SelectDropsByAreaCapacityOverCommand(Log log)
            {
                this.commandLog = log;
            }
            public override bool Exec(Engine engine)
            {
                return false;
            }
            public void Drop(Engine engine, Fighter fighter, Stage.Position position, List<Card> drops)
            {
                foreach(Card card in drops)
                {
                    engine.PushCommand(this, new Engine.MoveCardCommand(null, card, Stage.Position.Drop, DropReason.System));
                }
            }
            public void Finish(Engine engine)
            { // もう一度再帰的にチェックする
                engine.PushCommand(this.parent.parent, new Engine.CheckAreaCapacity(engine));
                engine.DiscardCurrentCommand();
            }
        }

        /// <summary>
        /// Prompts every fighter whose monster size total exceeds its limit, logging the limit and
        /// offering the last called card.
        /// </summary>
        private class CheckMonsterSize : Engine.Command
        {
            public CheckMonsterSize(Engine engine)
            {
                this.commandLog = engine.CreateLog(Log.Type.CheckMonsterSize);
            }
            public override bool Exec(Engine engine)
            {
                engine.state = Engine.State.ExecRules;

                Log log = null;
                foreach(Fighter fighter in engine.fighters)
                {
                    int limit = fighter.monsterSizeLimit;
                    int size = engine.CalcMonsterSize(fighter, null, null);
                    if(size <= limit)
                    {
                        continue;
                    }
                    log = log != null ? log : engine.CreateLog(Log.Type.SelectDropsByMonsterSizeOver);
                    log.SetLimitSize(Log.FighterLog.Type.Target, fighter.fighterID, limit);
                    if(fighter.lastCall != null)
                    {
                        log.AddCard(Log.FighterLog.Type.Target, fighter.fighterID, fighter.lastCall, Stage.Position.Free);
                    }
                }
                if(log != null)
                {
                    engine.PushCommand(this, new Engine.SelectDropsByMonsterSizeOverCommand(log));
                }
                return true;
            }
        }

        private class SelectDropsByMonsterSizeOverCommand : Engine.Command
        {
            public SelectDropsByMonsterSizeOverCommand(Log log)
            {
                this.commandLog = log;
            }
            public override bool Exec(Engine engine)
            {
                return false;
            }
            public void Drop(Engine engine, Fighter fighter, List<Card> drops)
            {
                foreach(Card card in drops)
                {
                    engine.PushCommand(this, new Engine.MoveCardCommand(null, card, Stage.Position.Drop, DropReason.System));
                }
            }
            public void Finish(Engine engine)
            { // もう一度再帰的にチェックする
                engine.PushCommand(this.parent.parent, new Engine.CheckMonsterSize(engine));
                engine.DiscardCurrentCommand();
            }
        }

        /// <summary>
        /// Play timing action for a skill launch: the constructor logs and queues the declare
        /// effects on the current command, and Exec queues the resolve effects.
        /// </summary>
        private class LaunchAction : Engine.PlayTimingAction
        {
            public LaunchAction(Engine engine, Engine.PlayTiming playTiming, Fighter fighter, Fighter.EvokedSkill evoked, Engine.EffectWork work) : base(Engine.PlayTimingAction.Type.Skill, fighter, evoked.card, evoked.skill, null, work)
            {
                this.evoked = evoked;
                Log log = engine.PushLog(engine.currentCommand.commandLog, Log.Type.Launch).AddSkill(Log.FighterLog.Type.Target, evoked.fighter.fighterID, evoked.skill);
                if(playTiming != null)
                {
                    log.SetPlayTiming(playTiming.type, playTiming.state, playTiming.step);
                }
                engine.PushEffect(engine.currentCommand, fighter, evoked.skill.data.declareEffects, work, true);
                this.commandLog = engine.CreateLog(Log.Type.DoLaunch).AddSkill(Log.FighterLog.Type.Target, evoked.fighter.fighterID, evoked.skill);
                if(playTiming != null)
                {
                    this.commandLog.SetPlayTiming(playTiming.type, playTiming.state, playTiming.step);
                }
            }
            public override bool Exec(Engine engine)
            {
                engine.PushEffect(this, this.fighter, this.skill.data.resolveEffects, this.work, false);
                return true;
            }
        }

        /// <summary>
        /// Lets a fighter move monsters that have a Move skill, one at a time. The plain
        /// constructor searches when it runs; the list constructor carries the cards still to move
        /// and the number of moves left. Each Move queues the move and a new MonsterMove with one
        /// move fewer; a null card ends the sequence.
        /// </summary>
        private class MonsterMove : Engine.Command
        {
            private Fighter fighter;
            private List<Card> cards;
            private int num;
            private bool listCreated;
            public MonsterMove(Fighter fighter, List<Card> cards, int num)
            {
                this.fighter = fighter;
                // The list is copied so removing moved cards does not change the caller's list.
                this.cards = new List<Card>(cards);
                this.num = num;
                this.listCreated = true;
            }
            public MonsterMove(Fighter fighter)
            {
                this.fighter = fighter;
            }
            public override bool Exec(Engine engine)
            {
                if(!this.listCreated)
                {
                    this.listCreated = true;
                    this.cards = this.SearchMovableMonsters(this.fighter);
                    this.num = (this.cards == null) ? 0 : this.cards.Count;
                    if(this.num <= 0)
                    {
                        return true;
                    }
                    engine.PushLog(this.commandLog, Log.Type.StartMonsterMove).AddFighterID(Log.FighterLog.Type.Target, this.fighter.fighterID);
                }
                return this.PushLog(engine);
            }
            private bool PushLog(Engine engine)
            {
                // Returns true with an end log once no moves remain, so the sequence closes
                // without a prompt.
                if(this.cards == null || this.cards.Count <= 0 || this.num <= 0)
                {
                    engine.PushLog(this.commandLog, Log.Type.EndMonsterMove).AddFighterID(Log.FighterLog.Type.Target, this.fighter.fighterID);
                    return true;
                }
                engine.PushLog(this.commandLog, Log.Type.SelectMonsterMove).AddCards(Log.FighterLog.Type.Target, this.fighter.fighterID, this.cards, Stage.Position.Free);
                return false;
            }
            private List<Card> SearchMovableMonsters(Fighter fighter)
            {
                List<Card> list = null;
                foreach(Stage.Position pos in Stage.monsterPositions)
                {
                    foreach(Card card in fighter.GetCardList(pos).cards)
                    {
                        Skill skill = card.FindSkillOfType(Data.Skill.Type.Move, true);
                        if(skill == null)
                        {
                            continue;
                        }
                        if(list == null)
                        {
                            list = new List<Card>();
                        }
                        list.Add(card);
                    }
                }
                return list;
            }
            public void Move(Engine engine, Card card, Stage.Position position)
            {
                if(card == null)
                {
                    Log log = engine.CreateLog(Log.Type.EndMonsterMove).AddFighterID(Log.FighterLog.Type.Target, this.fighter.fighterID);
                    engine.PushCommand(this, new Engine.LogCommand(log));
                    engine.DiscardCurrentCommand();
                    return;
                }
                this.cards.Remove(card);
                this.num--;
                // A card placed back in its own position costs a move but queues no
                // MoveCardCommand.
                if(card.state.position != position)
                {
                    engine.PushCommand(this, new Engine.MoveCardCommand(null, card, position, DropReason.System));
                }
                engine.PushCommand(this, new Engine.MonsterMove(this.fighter, this.cards, this.num));
                engine.DiscardCurrentCommand();
            }
        }

        /// <summary>
        /// After a battle, offers MultiAttack skills of rested attackers still in an attacker
        /// position. A skill with intParams[0] = 3 is offered while it has been used fewer than 2
        /// times this turn, which allows three attacks. Launch counts the use, stands the owner,
        /// and queues another offer.
        /// </summary>
        private class MultiAttack : Engine.Command
        {
            public void Launch(Engine engine, Skill skill)
            {
                Card owner = skill.owner;
                Fighter fighter = owner.fighter;
                fighter.turnState.CountUpUsedSkill(skill);
                owner.state.isStand = true;
                Log log = engine.PushLog(this.commandLog, Log.Type.DoMultiAttack).AddSkill(Log.FighterLog.Type.Target, fighter.fighterID, skill);
                engine.PushLog(log, Log.Type.Stand).AddCard(Log.FighterLog.Type.Target, fighter.fighterID, owner, Stage.Position.Free);
                engine.PushCommand(this, new Engine.MultiAttack());
                engine.DiscardCurrentCommand();
            }
            public override bool Exec(Engine engine)
            {
                Log log = null;
                foreach(Card card in engine.attackState.attackers)
                {
                    if(card.state.isStand || card.skills == null)
                        continue;
                    if(!Stage.attackerPositions.Contains(card.state.position))
                        continue;
                    foreach(Skill skill in card.skills)
                    {
                        if(!skill.isValid || skill.data == null || skill.data.type != Data.Skill.Type.MultiAttack || skill.data.intParams == null || skill.data.intParams.Length <= 0)
                        {
                            continue; // 複数回攻撃スキル以外は無視
                        }
                        Fighter f = card.fighter;
                        List<Fighter.TurnState.UsedSkill> usedSkills = f.turnState.usedSkills;
                        if(usedSkills != null)
                        {
                            Fighter.TurnState.UsedSkill used = usedSkills.Find(u => u.skill == skill);
                            if(used != null && used.count >= skill.data.intParams[0] - 1) // このターンの使用回数が上限に達している
                            {
                                continue;
                            }
                        }
                        if(log == null)
                        {
                            log = engine.PushLog(this.commandLog, Log.Type.SelectMultiAttack);
                        }
                        log.AddSkill(Log.FighterLog.Type.Target, f.fighterID, skill);
                    }
                }
                return log == null;
            }
        }

        /// <summary>
        /// After the center is destroyed, offers unused Penetrate skills of attackers still in an
        /// attacker position; Launch deals the owner's strike to the opposing fighter and offers
        /// the rest.
        /// </summary>
        private class Penetrate : Engine.Command
        {
            public void Launch(Engine engine, Skill skill)
            {
                Card owner = skill.owner;
                Fighter fighter = owner.fighter;
                Log log = engine.PushLog(this.commandLog, Log.Type.DoPenetrate).AddSkill(Log.FighterLog.Type.Target, fighter.fighterID, skill);
                int strike = owner.param.strike;
                Fighter anotherFighter = engine.GetFighter(Fighter.GetAnotherFighterID(fighter.fighterID));
                engine.DamageFighter(log, fighter, new List<Card>
                {
                    owner
                }, anotherFighter, strike);
                if(engine.attackState.doneSkills == null) engine.attackState.doneSkills = new List<Skill>();
                engine.attackState.doneSkills.Add(skill);
                engine.PushCommand(this, new Engine.Penetrate());
                engine.DiscardCurrentCommand();
            }
            public override bool Exec(Engine engine)
            {
                Log log = null;
                foreach(Card card in engine.attackState.attackers)
                {
                    if(card.skills == null || !Stage.attackerPositions.Contains(card.state.position))
                        continue;
                    foreach(Skill skill in card.skills)
                    {
                        if(!skill.isValid || skill.data == null || skill.data.type != Data.Skill.Type.Penetrate) // 貫通攻撃
                        {
                            continue;
                        }
                        if(engine.attackState.doneSkills != null && engine.attackState.doneSkills.Contains(skill)) // 使用済み
                        {
                            continue;
                        }
                        if(log == null)
                        {
                            log = engine.PushLog(this.commandLog, Log.Type.SelectPenetrate);
                        }
                        log.AddSkill(Log.FighterLog.Type.Target, card.fighter.fighterID, skill);
                    }
                }
                return log == null;
            }
        }

        /// <summary>
        /// Base for actions chosen in a play timing: call, cast, equip and launch. The object waits
        /// in the counter step as counterTarget and runs as a command when that step ends.
        /// </summary>
        public class PlayTimingAction : Engine.Command
        {
            public enum Type
            {
                NOP,
                Skill,
                Call,
                Cast,
                Equip,
            }
            public PlayTimingAction(Engine.PlayTimingAction.Type type, Fighter fighter, Card card, Skill skill, Engine.EffectWork payCosts, Engine.EffectWork work)
            {
                this.debugInfo = type.GetType().ToString();
                this.type = type;
                this.fighter = fighter;
                this.card = card;
                this.skill = skill;
                this.payCosts = payCosts;
                this.work = work;
            }
            public Engine.PlayTimingAction.Type type { get; protected set; }
            public Fighter fighter { get; protected set; }
            public Card card { get; protected set; }
            public Skill skill { get; protected set; }
            public Fighter.EvokedSkill evoked { get; protected set; }
            public Engine.EffectWork payCosts { get; protected set; }
            public Engine.EffectWork work { get; protected set; }
            public bool skipResolve { get; set; }
        }

        /// <summary>
        /// One step of a play timing. Exec always pauses: it records itself as the current timing,
        /// rebuilds evoked skills in Action steps, and logs who must choose. The engine resumes
        /// through Call, Cast, Equip, Launch or EndPlayTimingStep, which all go through
        /// NextPlayTimingStep.
        /// </summary>
        public class PlayTiming : Engine.Command
        {
            /// <summary>
            /// Order matters: SelectPlayTimingAction moves to the next value with state + 1.
            /// </summary>
            public enum State
            {
                TurnFighterReadySkill,
                AnotherFighterReadySkill,
                TurnFighterAction,
                AnotherFighterAction
            }
            public enum Step
            {
                Action,
                Counter
            }
            public enum Type
            {
                NOP,
                MainPhase,
                FinalPhase,
                Battle,
                TurnStart,
                StartPhase_AfterStand, // スタンド後
                StartPhase_AfterDraw,  // ドロー後
                StartPhase_AfterChargeAndDraw,  // チャージとドロー後
                AttackPhase,
                AfterBattle,
                AfterBattleMultiAttack,
                AfterTurnPlayerAttackEnd,   // 終焉フェイズを出すとき
                TurnEnd
            }
            public PlayTiming(Engine.PlayTiming.Type type, Engine.PlayTiming.State state, Engine.PlayTiming.Step step)
            {
                this.debugInfo = type.ToString() + "/" + state.ToString() + "/" + step.ToString();
                this.type = type;
                this.state = state;
                this.step = step;
            }
            public Engine.PlayTiming.Type type { get; private set; }
            public Engine.PlayTiming.State state { get; private set; }
            public Engine.PlayTiming.Step step { get; private set; }
            public Engine.PlayTimingAction counterTarget { get; private set; }
            public void SetCounterTarget(Engine.PlayTimingAction action)
            {
                this.counterTarget = action;
            }
            public override bool Exec(Engine engine)
            {
                engine.state = Engine.State.PlayTiming;
                engine.playTiming = this;
                switch(this.step)
                {
                    case Engine.PlayTiming.Step.Action:
                        {
                            Engine.DebugLog("StartPlayTimingAction:" + this.state);
                            switch(this.state)
                            {
                                case Engine.PlayTiming.State.TurnFighterReadySkill:
                                    engine.EvokePlayTimingSkills();
                                    engine.PushLog(this.commandLog, Log.Type.SelectEvokedAutoSkill).AddFighterID(Log.FighterLog.Type.Target, engine.turnFighterID).SetPlayTiming(this.type, this.state, this.step);
                                    break;
                                case Engine.PlayTiming.State.AnotherFighterReadySkill:
                                    engine.EvokePlayTimingSkills();
                                    engine.PushLog(this.commandLog, Log.Type.SelectEvokedAutoSkill).AddFighterID(Log.FighterLog.Type.Target, engine.anotherFighterID).SetPlayTiming(this.type, this.state, this.step);
                                    break;
                                case Engine.PlayTiming.State.TurnFighterAction:
                                    foreach(Fighter fighter in engine.fighters)
                                    {
                                        // Offers left over from the ReadySkill steps are dropped
                                        // before the action step rebuilds its list.
                                        fighter.evokedSkills.Clear(); // Readyから引き継ぐと履行出来ないスキルが引き継がれる可能性がある
                                    }
                                    engine.EvokePlayTimingSkills();
                                    engine.PushLog(this.commandLog, Log.Type.SelectAction).AddFighterID(Log.FighterLog.Type.Target, engine.turnFighterID).SetPlayTiming(this.type, this.state, this.step);
                                    break;
                                case Engine.PlayTiming.State.AnotherFighterAction:
                                    engine.EvokePlayTimingSkills();
                                    engine.PushLog(this.commandLog, Log.Type.SelectAction).AddFighterID(Log.FighterLog.Type.Target, engine.anotherFighterID).SetPlayTiming(this.type, this.state, this.step);
                                    break;
                            }
                        }
                        break;
                    case Engine.PlayTiming.Step.Counter:
                        // In a Counter step the fighter who did not act is asked.
                        switch(this.state)
                        {
                            case Engine.PlayTiming.State.TurnFighterReadySkill:
                            case Engine.PlayTiming.State.TurnFighterAction:
                                engine.PushLog(this.commandLog, Log.Type.SelectCounter).AddFighterID(Log.FighterLog.Type.Target, engine.anotherFighterID).SetAction(this.counterTarget).SetPlayTiming(this.type, this.state, this.step);
                                break;
                            case Engine.PlayTiming.State.AnotherFighterReadySkill:
                            case Engine.PlayTiming.State.AnotherFighterAction:
                                engine.PushLog(this.commandLog, Log.Type.SelectCounter).AddFighterID(Log.FighterLog.Type.Target, engine.turnFighterID).SetAction(this.counterTarget).SetPlayTiming(this.type, this.state, this.step);
                                break;
                        }
                        break;
                    default:
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Starts a new turn: increments turnID, hands the turn to nextFighter and points
        /// nextFighter at the other fighter, resets the new turn fighter's turn state, logs, raises
        /// TurnStart and refreshes boosts.
        /// </summary>
        private class StartPhase : Engine.Command
        {
            public override bool Exec(Engine engine)
            {
                engine.turnID++;
                engine.turnFighter = engine.nextFighter;
                engine.nextFighter = engine.anotherFighter;
                engine.turnFighter.turnState.Reset();
                engine.PushLog(Log.Type.StartTurn).SetTurnID(engine.turnID).AddFighterID(Log.FighterLog.Type.Target, engine.turnFighter.fighterID);
                Engine.DebugLog("turnFighter:" + engine.turnFighterID + " another:" + engine.anotherFighterID);
                engine.phase = Engine.Phase.Start;
                engine.PushLog(Log.Type.StartPhase);
                engine.CreateEvokeEvent(Data.Skill.EvokeEvent.TurnStart, null, null, Stage.Position.Free, null);
                engine.isPersistantSkillsDirty = true;
                engine.PushCommand(this, new Engine.UpdatePersistantSkills(engine));
                return true;
            }
        }

        /// <summary>
        /// Stands every field card of the turn fighter and logs them as one group.
        /// </summary>
        private class StartPhaseStand : Engine.Command
        {
            public override bool Exec(Engine engine)
            {
                Log log = engine.PushLog(this.commandLog, Log.Type.StandUpAll).AddFighterID(Log.FighterLog.Type.Target, engine.turnFighter.fighterID);
                List<Card> list = engine.turnFighter.GetFieldCards();
                foreach(Card card in list)
                {
                    card.state.isStand = true;
                }
                engine.PushLog(log, Log.Type.Stand).AddCards(Log.FighterLog.Type.Target, engine.turnFighter.fighterID, list, Stage.Position.Free);
                return true;
            }
        }

        /// <summary>
        /// The turn's single draw for the turn fighter, logged at the top level.
        /// </summary>
        private class StartPhaseDraw : Engine.Command
        {
            public override bool Exec(Engine engine)
            {
                engine.DrawFromDeck(null, engine.turnFighter, 1);
                return true;
            }
        }

        public enum CancelType
        {
            NOP,
            NoCards,
            NotEnoughCards,
            SelectZero
        }

        private delegate void OnDebugAction(Log rootLog);

        public enum Phase
        {
            Setup,
            Start,
            Main,
            Attack,
            Final,
        }

        /// <summary>
        /// Engine states in the order a turn moves through them; ExecRules and PlayTiming are set
        /// while rules passes and play timings run.
        /// </summary>
        public enum State
        {
            NOP,
            Error,
            Janken,
            ChargeAndDraw,
            MainPhase,
            AttackPhase,
            ConfirmEndAttackPhase,
            FinalPhase,
            FinalPhase_Attack,
            ConfirmEndFinalPhase,
            End,
            ExecRules,
            PlayTiming,
        }
    }
}
