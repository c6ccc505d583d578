using System.Collections.Generic;

namespace BF
{
    /// <summary>
    /// One player of a fight: the zones, life, and what the fighter did this turn and this battle.
    /// </summary>
    public class Fighter
    {
        public enum ID
        {
            F1 = 0,
            F2 = 1,
            ALPHA = F1,
            BRAVO = F2,
        }

        public static readonly List<Fighter.ID> IDs = new List<Fighter.ID> { Fighter.ID.F1, Fighter.ID.F2 };

        public static Fighter.ID GetAnotherFighterID(Fighter.ID fighterID)=> fighterID == Fighter.ID.F1 ? Fighter.ID.F2 : Fighter.ID.F1;

        /// <summary>
        /// A skill the fighter may use now, with the event that offered it.
        /// </summary>
        public class EvokedSkill
        {
            public Fighter fighter;
            public Card card;
            public Skill skill;
            public Engine.EvokeEvent ev;
        }

        public class TurnState
        {
            public class UsedSkill
            {
                public Skill skill;
                public string label;
                public int count;
            }

            public int attackCount;
            public int finalCallCount;
            public int changeEquipCount;
            public List<Fighter.TurnState.UsedSkill> usedSkills = new List<Fighter.TurnState.UsedSkill>();

            public void Reset()
            {
                this.attackCount = 0;
                this.finalCallCount = 0;
                this.changeEquipCount = 0;
                this.usedSkills.Clear();
            }

            /// <summary>
            /// One entry per skill, counting its uses this turn.
            /// </summary>
            public void CountUpUsedSkill(Skill skill)
            {
                Fighter.TurnState.UsedSkill used = this.usedSkills.Find(u => u.skill == skill);
                if(used == null)
                {
                    used = new Fighter.TurnState.UsedSkill { skill = skill, label = skill.data == null ? null : skill.data.label };
                    this.usedSkills.Add(used);
                }
                used.count++;
            }
        }

        public class BattleState
        {
            public int counterCount;

            public void Reset()
            {
                this.counterCount = 0;
            }
        }

        public Engine engine { get; private set; }
        public Fighter.ID fighterID { get; private set; }
        public Fighter.ID anotherFighterID => Fighter.GetAnotherFighterID(this.fighterID);

        public CardList flag;
        public CardList buddy;
        public CardList deck;
        public CardList hand;
        public CardList gauge;
        public CardList drop;
        /// <summary>
        /// Every soul card of the fighter; each names the card it lies under.
        /// </summary>
        public CardList soul;
        public CardList center;
        public CardList left;
        public CardList right;
        public CardList item;
        public CardList magic;
        /// <summary>
        /// Stands for "no zone": always empty.
        /// </summary>
        private CardList free;

        public int life;
        /// <summary>
        /// The most the sizes of the fighter's monsters may add up to.
        /// </summary>
        public int monsterSizeLimit;
        public int startDrawNum;
        public int startChargeNum;
        public bool disableShuffle;
        public bool buddyCallDone;
        public bool isLose;
        public Card lastCall;
        /// <summary>
        /// Skills put on the fighter by cards.
        /// </summary>
        public List<Skill> skills = new List<Skill>();
        public List<Fighter.EvokedSkill> evokedSkills = new List<Fighter.EvokedSkill>();
        public Fighter.TurnState turnState = new Fighter.TurnState();
        public Fighter.BattleState battleState = new Fighter.BattleState();

        /// <summary>
        /// Takes the deck's cards, allCards[offset] onward: the flag and the buddy face down in their
        /// zones, the rest into the deck. Life and the starting hand and gauge come from master data,
        /// the size limit from the flag.
        /// </summary>
        public void Setup(Engine engine, Fighter.ID fighterID, DeckInfo deck, List<Card> allCards, int offset)
        {
            this.engine = engine;
            this.fighterID = fighterID;
            this.flag = new CardList(this, Stage.Position.Flag, 1);
            this.buddy = new CardList(this, Stage.Position.Buddy, 1);
            this.deck = new CardList(this, Stage.Position.Deck, int.MaxValue);
            this.hand = new CardList(this, Stage.Position.Hand, int.MaxValue);
            this.gauge = new CardList(this, Stage.Position.Gauge, int.MaxValue);
            this.drop = new CardList(this, Stage.Position.Drop, int.MaxValue);
            this.soul = new CardList(this, Stage.Position.Soul, int.MaxValue);
            this.center = new CardList(this, Stage.Position.Center, 1);
            this.left = new CardList(this, Stage.Position.Left, 1);
            this.right = new CardList(this, Stage.Position.Right, 1);
            this.item = new CardList(this, Stage.Position.Item, 1);
            this.magic = new CardList(this, Stage.Position.Magic, int.MaxValue);
            this.free = new CardList(this, Stage.Position.Free, int.MaxValue);

            for(int i = 0 ; i < deck.cardDataIDs.Length ; i++)
            {
                Card card = allCards[offset + i];
                card.fighter = this;
                CardList list = i == 0 ? this.flag : (i == 1 ? this.buddy : this.deck);
                list.Add(card, true);
                card.state.isFront = false;
            }
            this.life = Data.Instance.life;
            this.monsterSizeLimit = this.flag.cards[0].GetData().monsterSizeLimit;
            this.startDrawNum = Data.Instance.startDrawNum;
            this.startChargeNum = Data.Instance.startChargeNum;
        }

        /// <summary>
        /// Turns the flag and the buddy face up.
        /// </summary>
        public void OpenTheFlag()
        {
            foreach(Card card in this.flag.cards) card.state.isFront = true;
            foreach(Card card in this.buddy.cards) card.state.isFront = true;
        }

        /// <summary>
        /// The zone's list; Free, None and MagicStash give an empty list.
        /// </summary>
        public CardList GetCardList(Stage.Position position)
        {
            switch(position)
            {
                case Stage.Position.Flag: return this.flag;
                case Stage.Position.Buddy: return this.buddy;
                case Stage.Position.Center: return this.center;
                case Stage.Position.Left: return this.left;
                case Stage.Position.Right: return this.right;
                case Stage.Position.Item: return this.item;
                case Stage.Position.Magic: return this.magic;
                case Stage.Position.Hand: return this.hand;
                case Stage.Position.Deck: return this.deck;
                case Stage.Position.Gauge: return this.gauge;
                case Stage.Position.Drop: return this.drop;
                case Stage.Position.Soul: return this.soul;
            }
            return this.free;
        }

        /// <summary>
        /// A new list of the cards in the given zones, zone by zone.
        /// </summary>
        public List<Card> GetCards(IEnumerable<Stage.Position> positions)
        {
            List<Card> result = new List<Card>();
            foreach(Stage.Position position in positions)
            {
                result.AddRange(this.GetCardList(position).cards);
            }
            return result;
        }

        public List<Card> GetFieldCards()=> this.GetCards(Stage.fieldPositions);

        public Fighter GetAnotherFighter()=> this.engine.GetFighter(this.anotherFighterID);
    }
}
