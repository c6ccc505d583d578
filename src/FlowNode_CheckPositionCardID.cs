/*
 * Fires Yes as soon as any card at the configured position on the AI fighter's side has data ID
 * cardID, and No when none does, including when the position is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using BF;

[FlowNode.Pin(100, "Input", FlowNode.PinTypes.Input, 100)]
[FlowNode.Pin(1, "Yes", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "No", FlowNode.PinTypes.Output, 2)]
[FlowNode.NodeType("FightAI/Check/PositionCard/id", 0x7FE5)]
public class FlowNode_CheckPositionCardID : FlowNode
{
	public int cardID = 0;
	public Stage.Position position = Stage.Position.Center;

	#region Editor

	public override string[] GetInfoLines()
	{
		return new string[2] {
			"Position:" + position,
			"CardID:" + cardID,
		};
	}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		switch(pinID){
		case 100:
			{
				// Only the AI fighter's own cards are searched; there is no option for the
				// opposing side.
				List<Card> cards = player.fighter.GetCardList(position).cards;
				foreach(Card card in cards){
					if(card.GetData().id == cardID){
						ActivateOutputLinks(1);
						// Returning on the first match stops No from firing as well.
						return;
					}
				}
				ActivateOutputLinks(2);
			}
			break;
		}
	}

	#endregion
}
