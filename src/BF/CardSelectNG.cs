using System.Collections.Generic;
using System.Text;

namespace BF
{
    /// <summary>
    /// Reasons an action is refused. A fatal entry forbids the action; a non-fatal one is a warning
    /// that the rules step settles afterwards (a full zone, a size sum over the limit, a second item).
    /// No CardSelectNG at all means the action is allowed.
    /// </summary>
    public class CardSelectNG
    {
        public enum Type
        {
            Attacker,
            Defender,
            Attack,
            Call,
            Cast,
            Equip,
            Launch,
            Effect,
            Evoke,
            ChargeAndDraw,
        }

        public enum Result
        {
            AlreadyCalledToPosition,
            AlreadyEquip,
            AttackAtFinalPhase,
            BuddyCallAlreadyDone,
            CardNumNotMatch,
            CardTypeNotMatch,
            FighterOverCenter,
            FinalCallOnlyOncePerTurn,
            FirstTurnAttackNoCollaboration,
            FirstTurnAttackOnlyOnce,
            FlagNotMatch,
            Invalid,
            ItemAttackOverCenter,
            MonsterSizeOver,
            MonsterSizeOverSum,
            NotBuddy,
            NotEnoughDeck,
            NotEnoughLife,
            NotInField,
            NotInHand,
            NotItem,
            NotMonster,
            NotSpecialMonster,
            NotStand,
            TimingNotMatch,
            TooManyLife,
            TooManyUseNum,
        }

        public class SResult
        {
            public Card card;
            public CardSelectNG.Type type;
            public CardSelectNG.Result result;
            public bool fatal;
        }

        public List<CardSelectNG.SResult> results = new List<CardSelectNG.SResult>();

        /// <summary>
        /// Adds a reason to ng, creating it when null, and returns it.
        /// </summary>
        public static CardSelectNG Create(CardSelectNG ng, Card card, CardSelectNG.Type type, CardSelectNG.Result result, bool fatal = true)
        {
            if(ng == null) ng = new CardSelectNG();
            ng.results.Add(new CardSelectNG.SResult { card = card, type = type, result = result, fatal = fatal });
            return ng;
        }

        public bool IsFatal()
        {
            return this.results.Exists(r => r.fatal);
        }

        public bool IsFatal(CardSelectNG.Type type)
        {
            return this.results.Exists(r => r.fatal && r.type == type);
        }

        public string Dump()
        {
            StringBuilder sb = new StringBuilder();
            foreach(CardSelectNG.SResult r in this.results)
            {
                sb.Append("[" + r.type + ":" + r.result + (r.fatal ? "" : "(warning)") + (r.card == null ? "" : " uniqueID:" + r.card.uniqueID) + "]");
            }
            return sb.ToString();
        }
    }
}
