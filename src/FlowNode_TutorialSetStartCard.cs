/*
 * Moves chosen cards from a fighter's deck to the list at position, then fires output 10. With
 * isSoul set, the cards go to the Soul list instead, under the first card at position.
 */
using System.Collections.Generic;
using BF;

[FlowNode.NodeType("Tutorial/SetStartCard", 0x7FE5)] [FlowNode.Pin(1, "Set", FlowNode.PinTypes.Input, 1)] [FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_TutorialSetStartCard : FlowNode
{
	public Fighter.ID fighterID;

	public Stage.Position position;

	public int[] cardIDs;

	public bool isSoul;

	public override string[] GetInfoLines()
	{
		string[] array = new string[4];
		array[0] = "Fighter:" + this.fighterID;
		array[1] = "Pos:" + this.position;
		array[2] = "CardIDs:" + CreateInfoString(this.cardIDs);
		array[3] = "isSoul:" + this.isSoul;
		return array;
	}

	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = this.GetPlayer();
		Fighter fighter = player.engine.GetFighter(this.fighterID);
		CardList deck = fighter.deck;
		CardList cardList = fighter.GetCardList(this.position);
		foreach (int cardID in this.cardIDs)
		{
			foreach (Card card in deck.cards)
			{
				// Breaking right after Remove ends the deck scan, so each ID moves one matching
				// card. A repeated ID moves another copy, and an ID not in the deck moves nothing.
				if (card.GetData().id == cardID)
				{
					deck.Remove(card);
					if (this.isSoul)
					{
						fighter.GetCardList(Stage.Position.Soul).Add(card, true);
						card.SetSoulMaster(cardList.cards[0]);
						break;
					}
					cardList.Add(card, true);
					break;
				}
			}
		}
		base.ActivateOutputLinks(10);
	}
}
