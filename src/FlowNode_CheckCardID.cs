/*
 * Compares the data ID of a card, found through the engine by the ID stored in a player variable,
 * with a configured ID and fires Yes on equality, No otherwise.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(10, "IsEqual", FlowNode.PinTypes.Input, 10)]
[FlowNode.Pin(1, "Yes", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "No", FlowNode.PinTypes.Output, 2)]
[FlowNode.NodeType("FightAI/Check/Card/id", 0x7FE5)]
public class FlowNode_CheckCardID : FlowNode
{
	public string cardVariableName;
	public int id;

	#region Editor

	public override string[] GetInfoLines()
	{
		return new string[2] {
			"Card:@" + cardVariableName,
			"id:" + id,
		};
	}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();
		if(string.IsNullOrEmpty(cardVariableName)){
			Dbg.Error("FlowNode_CheckCardID no card:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();
		int cardID = player.Get(cardVariableName).intValue;
		BF.Card card = player.engine.GetCard(cardID);

		switch(pinID){
		case 10:
			// This compares the card's data ID, the same ID the hand-count node matches, not the
			// engine ID held in the variable.
			ActivateOutputLinks(card.GetData().id == id ? 1 : 2);
			break;
		}
	}

	#endregion
}
