using System.Collections.Generic;

namespace BF
{
    /// <summary>
    /// One physical card of a fight. uniqueID is its index among the fight's cards; dataID is the index
    /// of its master record. Decks shown outside a fight make cards with no engine and uniqueID 0.
    /// </summary>
    public class Card
    {
        public struct State
        {
            public Stage.Position position;
            public bool isStand;
            public bool isFront;
            /// <summary>
            /// The card this soul card lies under, or -1.
            /// </summary>
            public int soulMasterUniqueID;
        }

        public int uniqueID { get; protected set; }
        public int dataID { get; protected set; }
        public Fighter fighter;
        public Card.State state;
        /// <summary>
        /// Stats with the boosts on the card added.
        /// </summary>
        public SBoostParam param;
        public Data.Card.Type type;
        /// <summary>
        /// The printed skills, then the skills and boosts enchanted onto the card.
        /// </summary>
        public List<Skill> skills;
        public int removedSkillNum;

        public Card(Engine engine, int uniqueID, int dataID)
        {
            this.uniqueID = uniqueID;
            this.dataID = dataID;
            this.state.position = Stage.Position.Free;
            this.state.isStand = true;
            this.state.isFront = false;
            this.state.soulMasterUniqueID = -1;
            this.ResetToPrinted();
        }

        public Data.Card GetData()=> Data.Instance.cards[this.dataID];

        public string name => this.GetData().name;

        /// <summary>
        /// Back to the printed type, stats and skills, dropping what was enchanted or equipped.
        /// </summary>
        public void ResetToPrinted()
        {
            Data.Card data = this.GetData();
            this.type = data.type;
            this.param = data.param;
            this.removedSkillNum = 0;
            this.skills = new List<Skill>();
            if(data.skills == null) return;
            foreach(Data.SkillContainer sc in data.skills)
            {
                this.skills.Add(new Skill { data = sc.data, owner = this });
            }
        }

        /// <summary>
        /// A card can be used when it shares a world with its fighter's flag. Cards or flags of no
        /// world match everything.
        /// </summary>
        public bool canUse
        {
            get {
                if(this.fighter == null || this.fighter.flag.Count <= 0) return true;
                int[] flagWorlds = this.fighter.flag.cards[0].GetData().worldIDs;
                int[] worlds = this.GetData().worldIDs;
                if(flagWorlds == null || flagWorlds.Length <= 0 || worlds == null || worlds.Length <= 0) return true;
                foreach(int worldID in worlds)
                {
                    if(flagWorlds.Contains(worldID)) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The same card as the one in its fighter's buddy zone.
        /// </summary>
        public bool isBuddyMonster
        {
            get {
                if(this.fighter == null || this.fighter.buddy.Count <= 0) return false;
                return this.fighter.buddy.cards[0].dataID == this.dataID;
            }
        }

        /// <summary>
        /// The cost of the given kind, or null when it is free.
        /// </summary>
        public Data.Card.Cost GetCost(Data.Card.Cost.Type type)
        {
            Data.Card.Cost[] costs = this.GetData().costs;
            if(costs == null) return null;
            foreach(Data.Card.Cost cost in costs)
            {
                if(cost.type == type) return cost;
            }
            return null;
        }

        public Skill FindSkillOfType(Data.Skill.Type type, bool onlyValid)
        {
            if(this.skills == null) return null;
            return this.skills.Find(s => s.data != null && s.data.type == type && (!onlyValid || s.isValid));
        }

        public void SetSoulMaster(Card master)
        {
            this.state.soulMasterUniqueID = master == null ? -1 : master.uniqueID;
        }

        public List<AIPoint> GetAIPoints()=> AIPoint.Parse(this.GetData().AIpoints);

        /// <summary>
        /// The AI point for the zone the card is in: the first entry that is "all" or names that zone
        /// (center, left, right, item or magic).
        /// </summary>
        public int GetPositionAIPoint()
        {
            List<AIPoint> points = this.GetAIPoints();
            if(points == null) return 0;
            Stage.Position pos = this.state.position;
            bool named = Stage.monsterPositions.Contains(pos) || pos == Stage.Position.Item || pos == Stage.Position.Magic;
            string zone = pos.ToString().ToLower();
            foreach(AIPoint point in points)
            {
                if(point.name == "all" || (named && point.name == zone)) return point.intParam;
            }
            return 0;
        }
    }
}
