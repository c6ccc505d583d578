using System.Collections.Generic;

/// <summary>
/// The battle board: BF.Stage's zones, the two fighters' fields, and a board card for each card of
/// the fight.
/// </summary>
public class Stage : BF.Stage {
	/// <summary>
	/// The board's cards, indexed by the engine card's uniqueID.
	/// </summary>
	public List<Stage.Card> cards = new List<Stage.Card>();

	/// <summary>
	/// The fighters' fields, indexed by Fighter.ID.
	/// </summary>
	private StageFighterField[] fighterFields = new StageFighterField[BF.Fighter.IDs.Count];

	/// <summary>
	/// A length in centimetres in world units (metres).
	/// </summary>
	public static float CENTI(float cm) {
		return cm * 0.01f;
	}

	/// <summary>
	/// A card's width on the board.
	/// </summary>
	public static float CardWidth {
		get { return CENTI(6.3f); }
	}

	/// <summary>
	/// A card's thickness: the rise per card of a stack.
	/// </summary>
	public static float CardDepth {
		get { return CENTI(0.03f); }
	}

	public StageFighterField GetFighterField(BF.Fighter.ID fighterID) {
		return fighterFields[(int)fighterID];
	}

	/// <summary>
	/// Builds the fighter's field on this board; null when its prefab can't be loaded.
	/// </summary>
	public StageFighterField CreateFighterField(BF.Fighter fighter, bool isEnemy) {
		StageFighterField field = StageFighterField.Create(this, gameObject, fighter, isEnemy);
		fighterFields[(int)fighter.fighterID] = field;
		return field;
	}

	/// <summary>
	/// Makes the board's copy of each logged card, as the setup log lists them.
	/// </summary>
	public void SetCards(List<BF.Log.CardLog> cardLogs) {
		cards.Clear();
		foreach (BF.Log.CardLog cardLog in cardLogs) {
			while (cards.Count <= cardLog.uniqueID) {
				cards.Add(null);
			}
			Card card = new Card(cardLog.card);
			card.Apply(cardLog);
			cards[cardLog.uniqueID] = card;
		}
	}

	/// <summary>
	/// The board's copy of an engine card. It follows the card through the log's snapshots, so the
	/// board shows the card as the log being played shows it, behind the engine.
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
			this.fighter = card.fighter;
		}

		/// <summary>
		/// Takes the card's position, stand and face, stats and type from a log snapshot.
		/// </summary>
		public void Apply(BF.Log.CardLog cardLog) {
			state = cardLog.state;
			param = cardLog.param;
			type = cardLog.type;
		}
	}
}
