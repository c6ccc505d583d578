/*
 * Fires Yes when the card named by a player variable is flagged as not destroyable by card
 * effects, otherwise No.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(100, "Input", FlowNode.PinTypes.Input, 100)]
[FlowNode.Pin(1, "Yes", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "No", FlowNode.PinTypes.Output, 2)]
[FlowNode.NodeType("FightAI/Check/Card/DisabledDestroyByEffect", 0x7FE5)]
public class FlowNode_CheckCardDisabledDestroyByEffect : FlowNode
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
		// The object's name is logged with the error so the node with no variable set can be
		// found.
		if(string.IsNullOrEmpty(cardVariableName)){
			Dbg.Error("FlowNode_CheckCardDisabledDestroyByEffect no card:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		switch(pinID){
		case 100:
			{
				// The variable holds the card's engine ID, which GetCard turns into the card whose
				// param flag decides the branch.
				int cardID = player.Get(cardVariableName).intValue;
				BF.Card card = player.engine.GetCard(cardID);
				ActivateOutputLinks(card.param.disableDestroyByCardEffect ? 1 : 2);
			}
			break;
		}
	}

	#endregion
}
