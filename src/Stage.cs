using System.Collections.Generic;

/// <summary>
/// The battle board: BF.Stage's zones, and a board card for each card of the fight.
/// </summary>
public class Stage : BF.Stage {
	/// <summary>
	/// The board's cards, indexed by the engine card's uniqueID.
	/// </summary>
	public List<Stage.Card> cards = new List<Stage.Card>();

	/// <summary>
	/// The board's copy of an engine card.
	/// </summary>
	public class Card : BF.Card {
		/// <summary>
		/// Scratch values the AI flow graphs keep per card while they decide.
		/// </summary>
		public class Work {
			public int point;
			public BF.Stage.Position position;

			public void Reset() {
				point = 0;
				position = BF.Stage.Position.Free;
			}
		}

		/// <summary>
		/// The engine's card.
		/// </summary>
		public BF.Card card;
		public Work work = new Work();

		public Card(BF.Card card) : base(null, card.uniqueID, card.dataID) {
			this.card = card;
		}
	}
}
