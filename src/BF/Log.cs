/*
 * Builds the replay tree that the screen reads and walks it in reading order. Every builder method
 * returns the entry itself so that calls can be chained, and all per-fighter data passes through
 * GetFighterLog. GetNext turns the tree into a depth-first sequence, and the Fight states step
 * through it one entry at a time. The screen's move states treat fighters[0] of a
 * SelectMonsterMove entry as the list of cards that may move.
 */
using System.Collections.Generic;

namespace BF
{
    /// <summary>
    /// The replay tree the engine writes for the screen. Each entry lists, per fighter and role, the
    /// cards, skills and numbers it concerns; builders add to the entry of that role and fighter,
    /// creating it on first use. The tree keeps growing under entries already read.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Names what an entry records. The screen compares against it, as the move states do with
        /// SelectMonsterMove, and FindParent matches ancestors by it.
        /// </summary>
        public enum Type
        {
            CommandRoot,
            Attack,
            AttackFailed,
            AttackHit,
            AttackInvalidated,
            AttackMiss,
            AttackPhase,
            AttackPhaseAttack,
            BackToHand,
            BuddyGift,
            Call,
            CancelSoulGuard,
            Cast,
            ChargeAndDraw,
            ChargeFromDeck,
            ChargeFromField,
            ChargeFromHand,
            CheckAreaCapacity,
            CheckMonsterSize,
            ConfirmEndAttackPhase,
            ConfirmEndFinalPhase,
            DamageFighter,
            Debug,
            DeckOver,
            Destroy,
            DoAttack,
            DoCall,
            DoCast,
            DoChangeEquip,
            DoChargeAndDraw,
            DoCounter,
            DoCounterAttack,
            DoEquip,
            DoLaunch,
            DoMonsterMove,
            DoMultiAttack,
            DoPenetrate,
            DoSoulGuard,
            DrawFromDeck,
            DropCard,
            EndMonsterMove,
            EndTurn,
            Equip,
            ExecRules,
            FailedDestroy,
            FightStart,
            FinalPhase,
            FinalPhaseAttack,
            FirstTurnAttack,
            FirstTurnAttackOnlyOnce,
            HealFighter,
            Janken,
            JankenResult,
            Launch,
            LifeZero,
            MainPhase,
            MoveToBuddy,
            NoEffectCards,
            OpenTheFlag,
            PayLife,
            PlayTiming,
            Rest,
            SelectAction,
            SelectChangeEquip,
            SelectCounter,
            SelectCounterAttack,
            SelectDropsByAreaCapacityOver,
            SelectDropsByMonsterSizeOver,
            SelectEffectActionAndTargets,
            SelectEvokedAutoSkill,
            SelectMonsterMove,
            SelectMultiAttack,
            SelectPenetrate,
            SelectSoulGuard,
            SetCard,
            SetCardFront,
            Setup,
            ShuffleDeck,
            SkipChargeAndDraw,
            SkipFirstTurnDraw,
            SoulIn,
            Stand,
            StandUpAll,
            StartMonsterMove,
            StartPhase,
            StartTurn,
            UpdateBoost,
            UpdatePersistantSkills,
            Win,
            ZeroCardSelected,
        }

        /// <summary>
        /// Kept in attackFailedReason on an attack entry.
        /// </summary>
        public enum AttackFailedReason
        {
            NOP,
            Invalidated,
            NoAttackers,
            NoDefenders,
        }

        /// <summary>
        /// A card as it was when the entry was written, with the live card beside it.
        /// </summary>
        public class CardLog
        {
            /// <summary>
            /// The live card itself. The fields below are read from it once, in the constructor,
            /// and are never refreshed here.
            /// </summary>
            public Card card;
            public int uniqueID;
            public Card.State state;
            public SBoostParam param;
            public Data.Card.Type type;

            /// <summary>
            /// Needs a non-null card, because every field is read from it.
            /// </summary>
            public CardLog(Card card)
            {
                this.card = card;
                this.uniqueID = card.uniqueID;
                this.state = card.state;
                this.param = card.param;
                this.type = card.type;
            }
        }

        public class FighterLog
        {
            /// <summary>
            /// The role of the fighter's entry. Target is also read as None and Default.
            /// </summary>
            public enum Type
            {
                /// <summary>
                /// Since all three share 0, a record written under any one of them is found under
                /// the others. AddFighterSetup, AddFighterJanken and AddFighterDamage all use
                /// Target, so on one entry they fill a single record.
                /// </summary>
                Target = 0,
                None = 0,
                Default = 0,
                Flag,
                Buddy,
                Deck,
                Winner,
                Attack,
                Defence,
                Soul,
                Skill,
            }

            public Log.FighterLog.Type type;
            public Fighter.ID fighterID;
            public List<Log.CardLog> cards = new List<Log.CardLog>();
            public List<Skill> skills = new List<Skill>();
            /// <summary>
            /// Life at setup; otherwise the damage or healing amount.
            /// </summary>
            public int life;
            /// <summary>
            /// Written only by SetCardNum, together with position.
            /// </summary>
            public int num;
            /// <summary>
            /// Holds the fighter's monsterSizeLimit at setup, or the value given to SetLimitSize.
            /// </summary>
            public int limitSize;
            /// <summary>
            /// Keeps its default until SetCardNum, or an AddCard or AddCards call with a position
            /// other than Free, writes it. Each later write overwrites the earlier one.
            /// </summary>
            public Stage.Position position;
            public JankenHand janken;
            /// <summary>
            /// Written only by SetEffectWork.
            /// </summary>
            public Engine.EffectWork effectWork;
        }

        public Log.Type type;
        /// <summary>
        /// Written only by SetTurnID.
        /// </summary>
        public int turnID;
        /// <summary>
        /// Null for a top-level entry. This is where GetNext's climb stops.
        /// </summary>
        public Log parent;
        /// <summary>
        /// Never created here. GetNext treats a null list and an empty one alike.
        /// </summary>
        public List<Log> children;
        /// <summary>
        /// Kept in order of first use, so fighters[0] is the record of the first builder call on
        /// this entry.
        /// </summary>
        public List<Log.FighterLog> fighters = new List<Log.FighterLog>();
        /// <summary>
        /// Setup only: every card of the fight.
        /// </summary>
        public List<Log.CardLog> cards;
        /// <summary>
        /// SetPlayTiming sets this field and the next two together.
        /// </summary>
        public Engine.PlayTiming.Type playTimingType;
        public Engine.PlayTiming.State playTimingState;
        public Engine.PlayTiming.Step playTimingStep;
        /// <summary>
        /// The action a counter answers.
        /// </summary>
        public Engine.PlayTimingAction action;
        public DropReason dropReason;
        public Card soulMaster;
        public bool buddy;
        /// <summary>
        /// An effect to play, when not null.
        /// </summary>
        public Data.AssetData playEffect;
        public Log.AttackFailedReason attackFailedReason;

        /// <summary>
        /// The entry after this one in reading order: the first child, else the next sibling of this
        /// entry or of the nearest ancestor that has one. Null at the end of a top-level tree.
        /// </summary>
        public Log GetNext()
        {
            // The walk is depth-first: it goes down to a child before moving sideways.
            if(this.children != null && this.children.Count > 0)
                return this.children[0];
            // Climbs until some level still has a later sibling. For example, for the last child
            // of the second of three top-level children, the loop returns the third child.
            for(Log log = this ; log.parent != null ; log = log.parent)
            {
                List<Log> siblings = log.parent.children;
                // IndexOf searches the list linearly, so each step through a wide level rescans
                // it. Every parent's children list must hold the entry being looked up.
                int index = siblings.IndexOf(log);
                if(index + 1 < siblings.Count)
                    return siblings[index + 1];
            }
            // Reached only when the climb hits a root without finding a later sibling.
            return null;
        }

        /// <summary>
        /// The nearest ancestor of the given type, or null.
        /// </summary>
        public Log FindParent(Log.Type type)
        {
            // Starts at the parent, so the entry itself never matches, even when its own type is
            // the one asked for.
            for(Log log = this.parent ; log != null ; log = log.parent)
            {
                if(log.type == type) return log;
            }
            return null;
        }

        /// <summary>
        /// Searches linearly by role and fighter and creates the record only when none matches.
        /// Because every builder goes through here, at most one record exists for each pair.
        /// </summary>
        private Log.FighterLog GetFighterLog(Log.FighterLog.Type type, Fighter.ID fighterID)
        {
            Log.FighterLog fighterLog = this.fighters.Find(f => f.type == type && f.fighterID == fighterID);
            if(fighterLog == null)
            {
                fighterLog = new Log.FighterLog { type = type, fighterID = fighterID };
                this.fighters.Add(fighterLog);
            }
            return fighterLog;
        }

        /// <summary>
        /// Writes life and the size limit into each fighter's Target record. A later
        /// AddFighterDamage on the same entry would add to this starting life.
        /// </summary>
        public Log AddFighterSetup(Fighter[] fighters)
        {
            foreach(Fighter fighter in fighters)
            {
                Log.FighterLog fighterLog = this.GetFighterLog(Log.FighterLog.Type.Target, fighter.fighterID);
                fighterLog.life = fighter.life;
                fighterLog.limitSize = fighter.monsterSizeLimit;
            }
            return this;
        }

        /// <summary>
        /// Appends one CardLog per card in list order. An empty list still creates the record. The
        /// default Free leaves the stored position as it was, so Free is never written through this
        /// method.
        /// </summary>
        public Log AddCards(Log.FighterLog.Type type, Fighter.ID fighterID, List<Card> cards, Stage.Position position = Stage.Position.Free)
        {
            Log.FighterLog fighterLog = this.GetFighterLog(type, fighterID);
            foreach(Card card in cards)
            {
                fighterLog.cards.Add(new Log.CardLog(card));
            }
            if(position != Stage.Position.Free) fighterLog.position = position;
            return this;
        }

        /// <summary>
        /// Works like AddCards for a single card, with the same handling of Free.
        /// </summary>
        public Log AddCard(Log.FighterLog.Type type, Fighter.ID fighterID, Card card, Stage.Position position = Stage.Position.Free)
        {
            Log.FighterLog fighterLog = this.GetFighterLog(type, fighterID);
            fighterLog.cards.Add(new Log.CardLog(card));
            if(position != Stage.Position.Free) fighterLog.position = position;
            return this;
        }

        /// <summary>
        /// Only makes sure the record exists, so a role with no cards or numbers still appears in
        /// fighters.
        /// </summary>
        public Log AddFighterID(Log.FighterLog.Type type, Fighter.ID fighterID)
        {
            this.GetFighterLog(type, fighterID);
            return this;
        }

        public Log AddFighterJanken(Fighter.ID fighterID, JankenHand hand)
        {
            // Stored on the Target record, which AddFighterSetup and AddFighterDamage also use.
            this.GetFighterLog(Log.FighterLog.Type.Target, fighterID).janken = hand;
            return this;
        }

        /// <summary>
        /// Records an amount of damage or healing; amounts for one fighter add up.
        /// </summary>
        public Log AddFighterDamage(Fighter.ID fighterID, int num)
        {
            // A new record starts at 0, so two calls with 3 and 2 leave life at 5.
            this.GetFighterLog(Log.FighterLog.Type.Target, fighterID).life += num;
            return this;
        }

        public Log AddSkill(Log.FighterLog.Type type, Fighter.ID fighterID, Skill skill)
        {
            // Duplicates are kept; adding the same skill twice lists it twice.
            this.GetFighterLog(type, fighterID).skills.Add(skill);
            return this;
        }

        public Log SetEffectWork(Log.FighterLog.Type type, Fighter.ID fighterID, Engine.EffectWork work)
        {
            this.GetFighterLog(type, fighterID).effectWork = work;
            return this;
        }

        /// <summary>
        /// Unlike AddCard, this always writes the position, Free included.
        /// </summary>
        public Log SetCardNum(Log.FighterLog.Type type, Fighter.ID fighterID, int num, Stage.Position position)
        {
            Log.FighterLog fighterLog = this.GetFighterLog(type, fighterID);
            fighterLog.num = num;
            fighterLog.position = position;
            return this;
        }

        public Log SetLimitSize(Log.FighterLog.Type type, Fighter.ID fighterID, int limitSize)
        {
            this.GetFighterLog(type, fighterID).limitSize = limitSize;
            return this;
        }

        /// <summary>
        /// Overwrites all three timing fields at once. Nothing here clears them on its own.
        /// </summary>
        public Log SetPlayTiming(Engine.PlayTiming.Type type, Engine.PlayTiming.State state, Engine.PlayTiming.Step step)
        {
            this.playTimingType = type;
            this.playTimingState = state;
            this.playTimingStep = step;
            return this;
        }

        public Log SetAction(Engine.PlayTimingAction action)
        {
            this.action = action;
            return this;
        }

        public Log SetTurnID(int turnID)
        {
            this.turnID = turnID;
            return this;
        }
    }
}
