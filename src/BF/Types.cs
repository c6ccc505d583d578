using System.Collections.Generic;

namespace BF
{
    /// <summary>
    /// The order is a rule: each hand beats the next one (Gu beats Choki, Choki beats Pa, Pa beats Gu).
    /// </summary>
    public enum JankenHand
    {
        Gu,
        Choki,
        Pa,
    }

    /// <summary>
    /// Why a card left its zone.
    /// </summary>
    public enum DropReason
    {
        System,
        MyEffect,
        EnemyEffect,
        Attacked,
        SoulGuard,
    }

    /// <summary>
    /// The kind of timing an action is taken in; see Engine.GetCurrentExecType.
    /// </summary>
    public enum ExecType
    {
        SkillEffect,
        MainPhaseAction,
        FinalPhaseAction,
        Action,
        BattleAction,
        Counter,
        ActionCounter,
        BattleActionCounter,
        BattleCounter,
        AutoSkill,
    }

    /// <summary>
    /// Card stats, and the change a boost makes to them. A value type, so copies of master data can be
    /// changed freely.
    /// </summary>
    public struct SBoostParam
    {
        public int offense;
        public int defense;
        public int strike;
        public int size;
        public bool disableDestroyByCardEffect;
    }

    /// <summary>
    /// An AI hint of a card or skill, written "name:value" in master data.
    /// </summary>
    public class AIPoint
    {
        public string name;
        public int intParam;

        /// <summary>
        /// Entries without a colon or with a value that is not an integer are skipped.
        /// </summary>
        public static List<AIPoint> Parse(string[] points)
        {
            if(points == null) return null;
            List<AIPoint> result = new List<AIPoint>();
            foreach(string point in points)
            {
                string[] sp = point.Split(':');
                int value;
                if(sp.Length < 2 || !int.TryParse(sp[1], out value)) continue;
                result.Add(new AIPoint { name = sp[0], intParam = value });
            }
            return result;
        }
    }

    /// <summary>
    /// Seeded generator, so both players of a versus match, given one seed, make the same draws.
    /// </summary>
    public class Random
    {
        private uint state = 1;

        public void Seed(int seed)
        {
            // xorshift must not start from 0.
            this.state = (uint)seed ^ 0x9E3779B9u;
            if(this.state == 0) this.state = 1;
        }

        /// <summary>
        /// A number from min up to, not including, max.
        /// </summary>
        public int Exec(int min, int max)
        {
            this.state ^= this.state << 13;
            this.state ^= this.state >> 17;
            this.state ^= this.state << 5;
            if(max <= min) return min;
            return min + (int)(this.state % (uint)(max - min));
        }
    }
}
