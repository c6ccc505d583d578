using System.Collections.Generic;

namespace BF
{
    /// <summary>
    /// A deck as the engine takes it: master table indexes of the flag, the buddy, then the deck's
    /// cards.
    /// </summary>
    public class DeckInfo
    {
        public int[] cardDataIDs;

        /// <summary>
        /// Every index names a card, the first one a flag.
        /// </summary>
        public bool IsValid()
        {
            if(this.cardDataIDs == null || this.cardDataIDs.Length < 2) return false;
            foreach(int dataID in this.cardDataIDs)
            {
                if(dataID < 0 || dataID >= Data.Instance.cards.Count) return false;
            }
            return Data.Instance.cards[this.cardDataIDs[0]].type == Data.Card.Type.Flag;
        }

        public static DeckInfo FromDeck(Data.Deck deck)
        {
            List<int> ids = new List<int> { deck.flagDataID, deck.buddyDataID };
            foreach(Data.CardContainer cc in deck.cards)
            {
                for(int i = 0 ; i < cc.num ; i++) ids.Add(cc.index);
            }
            return new DeckInfo { cardDataIDs = ids.ToArray() };
        }
    }
}
