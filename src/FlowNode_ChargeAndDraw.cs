/*
 * Ends the charge-and-draw step for the AI and finishes the player. Skip charges nothing.
 * ChargeMinPoint charges the card with the lowest point value in the fighter's hand.
 */
using UnityEngine;
using BF;

/// <summary>
/// チャージor見学
/// </summary>
[FlowNode.NodeType("FightAI/Action/ChargeAndDraw", 0xff4040)]
[FlowNode.Pin(1, "Skip", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(2, "ChargeMinPoint", FlowNode.PinTypes.Input, 2)]
public class FlowNode_ChargeAndDraw : FlowNode {
	public override void OnActivate(int pinID)
	{
		var player = GetPlayer();
		switch (pinID) {
			case 1: {
				player.engine.ChargeAndDraw(null);
				player.Finish();
				break;
			}
			case 2: {
				Stage.Card minPointCard = null;
				var cards = player.fighter.GetCardList(BF.Stage.Position.Hand).cards;
				foreach (var card in cards) {
					var stageCard = player.stage.cards[card.uniqueID];
					// The strict comparison keeps the first of equal cards: for hand points 3, 1,
					// 1 the first card with 1 is chosen.
					if (minPointCard == null || stageCard.work.point < minPointCard.work.point) {
						minPointCard = stageCard;
					}
				}
				// With an empty hand the choice stays null, which is the same call as Skip.
				var engineCard = minPointCard != null ? player.engine.GetCard(minPointCard.uniqueID) : null;
				player.engine.ChargeAndDraw(engineCard);
				player.Finish();
				break;
			}
		}
	}
}
