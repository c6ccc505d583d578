/*
 * Sorts a card, read from the ID in a player variable, by owner: Me when its fighter's ID equals
 * the AI fighter's ID, Enemy for any other.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(100, "Check", FlowNode.PinTypes.Input, 100)]
[FlowNode.Pin(1, "Me", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "Enemy", FlowNode.PinTypes.Output, 2)]
[FlowNode.NodeType("FightAI/Check/Card/Owner", 0x7FE5)]
public class FlowNode_CheckCardOwner : FlowNode
{
	public string cardVariableName;

	#region Editor

	public override string[] GetInfoLines()
	{
		return new string[1] {
				"Card:@" + cardVariableName,
			};
	}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();
		if(string.IsNullOrEmpty(cardVariableName)){
			Dbg.Error("FlowNode_CheckCardOwner no card:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		switch(pinID){
		case 100:
			{
				int cardID = player.Get(cardVariableName).intValue;
				BF.Card card = player.engine.GetCard(cardID);
				// Owners are compared by fighterID, so any fighter with a different ID lands on
				// Enemy.
				ActivateOutputLinks(card.fighter.fighterID == player.fighter.fighterID ? 1 : 2);
			}
			break;
		}
	}

	#endregion
}
