/*
 * Counts how many cards in the AI fighter's hand share the data ID cardID, then compares that
 * count with A: pin 1 tests for at least A, pin 2 for more than A.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(1, "cardNum >= A", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(2, "cardNum > A", FlowNode.PinTypes.Input, 2)]
[FlowNode.Pin(10, "Yes", FlowNode.PinTypes.Output, 10)]
[FlowNode.Pin(11, "No", FlowNode.PinTypes.Output, 11)]
[FlowNode.NodeType("FightAI/Check/CardNumInHand", 0x7FE5)]
public class FlowNode_CheckCardNumInHand : FlowNode
{
	public int cardID = 0;
	public int A = 0;

	#region Editor

	public override string[] GetInfoLines()
	{
		return new string[] {
			"CardID:" + cardID,
			"A:" + A,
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

		// Counted on every activation; with A = 0, pin 1 always gives Yes while pin 2 needs at
		// least one copy in hand.
		int cardNum = 0;
		foreach(BF.Card card in player.fighter.hand.cards){
			if(card.GetData().id == cardID){
				++cardNum;
			}
		}

		switch(pinID){
		case 1:
			ActivateOutputLinks(cardNum >= A ? 10 : 11);
			break;
		case 2:
			ActivateOutputLinks(cardNum > A ? 10 : 11);
			break;
		}
	}

	#endregion
}
