using System.Collections.Generic;

namespace BF
{
    /// <summary>
    /// A skill on a card or fighter: a printed one (enchant null), or one put there by another skill,
    /// which may carry only a stat boost (data null).
    /// </summary>
    public class Skill
    {
        public class Enchant
        {
            /// <summary>
            /// How long the enchant stays: while its source skill applies, for this battle or for this
            /// turn.
            /// </summary>
            public enum KeepCondition
            {
                EnchantSkill,
                InThisBattle,
                InThisTurn,
            }

            public bool isNew;
            public Skill.Enchant.KeepCondition condition;
            /// <summary>
            /// The skill that put it here; an enchant is found again by this skill.
            /// </summary>
            public Skill skill;
            public Skill skillReason;
            public bool removeFlag;
            public int turnID;
        }

        public Data.Skill data;
        public Card owner;
        public Skill.Enchant enchant;
        public SBoostParam boost;
        /// <summary>
        /// Set when an earlier skill of the same exclusive group is on the card.
        /// </summary>
        public bool duplicated;

        public bool isValid => !this.duplicated;

        public List<AIPoint> GetAIPoints()=> this.data == null ? null : AIPoint.Parse(this.data.AIpoints);
    }
}
