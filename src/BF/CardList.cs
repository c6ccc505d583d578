using System.Collections.Generic;

namespace BF
{
    /// <summary>
    /// One zone of a fighter. Cards are kept oldest first; a zone's capacity is not enforced here, the
    /// rules step settles any excess.
    /// </summary>
    public class CardList
    {
        public Fighter fighter;
        public Stage.Position position;
        public int capacity;
        public List<Card> cards = new List<Card>();

        public CardList(Fighter fighter, Stage.Position position, int capacity)
        {
            this.fighter = fighter;
            this.position = position;
            this.capacity = capacity;
        }

        public int Count => this.cards.Count;

        /// <summary>
        /// True when a card in the list does not belong to it: another fighter's card, or a card whose
        /// state names another zone.
        /// </summary>
        public bool isError
        {
            get {
                foreach(Card card in this.cards)
                {
                    if(card.fighter != this.fighter || card.state.position != this.position)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Appends the card. With resetState the card stands, shows its face (not in the deck or the
        /// gauge), leaves any soul master, and outside the field returns to its printed values.
        /// </summary>
        public void Add(Card card, bool resetState)
        {
            this.cards.Add(card);
            card.state.position = this.position;
            if(!resetState) return;
            card.state.isStand = true;
            card.state.isFront = this.position != Stage.Position.Deck && this.position != Stage.Position.Gauge;
            card.state.soulMasterUniqueID = -1;
            if(!Stage.fieldPositions.Contains(this.position))
            {
                card.ResetToPrinted();
            }
        }

        public void Add(List<Card> cards, bool resetState)
        {
            foreach(Card card in cards)
            {
                this.Add(card, resetState);
            }
        }

        /// <summary>
        /// False when the card is not in this list.
        /// </summary>
        public bool MoveTo(CardList dest, Card card, bool resetState)
        {
            if(!this.Remove(card)) return false;
            dest.Add(card, resetState);
            return true;
        }

        public bool Remove(Card card)
        {
            return this.cards.Remove(card);
        }

        /// <summary>
        /// Takes up to num cards from the top. They are in no zone (Free) until added to one.
        /// </summary>
        public List<Card> Draw(int num)
        {
            int n = System.Math.Min(System.Math.Max(num, 0), this.cards.Count);
            List<Card> result = this.cards.GetRange(0, n);
            this.cards.RemoveRange(0, n);
            foreach(Card card in result)
            {
                card.state.position = Stage.Position.Free;
            }
            return result;
        }

        public void Shuffle(Random rnd)
        {
            for(int i = this.cards.Count - 1 ; i > 0 ; i--)
            {
                int j = rnd.Exec(0, i + 1);
                Card card = this.cards[i];
                this.cards[i] = this.cards[j];
                this.cards[j] = card;
            }
        }

        /// <summary>
        /// Puts the cards of the given card ids on top, in that order (one card per id).
        /// </summary>
        public void SetCardOrder(int[] cardIDs)
        {
            List<Card> top = new List<Card>();
            foreach(int id in cardIDs)
            {
                Card card = this.cards.Find(c => c.GetData().id == id);
                if(card == null) continue;
                this.cards.Remove(card);
                top.Add(card);
            }
            this.cards.InsertRange(0, top);
        }
    }
}
