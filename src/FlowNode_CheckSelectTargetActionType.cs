/*
 * Reads an index from a named player variable, takes that select-target action from the current
 * work and branches on its kind: calling cards goes to 20, calling cards with positions to 21,
 * targeting cards to 22, and paying gauges to 23.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(1, "Check", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(20, "CallCards", FlowNode.PinTypes.Output, 20)]
[FlowNode.Pin(21, "CallCardsAndPositions", FlowNode.PinTypes.Output, 21)]
[FlowNode.Pin(22, "TargetCards", FlowNode.PinTypes.Output, 22)]
[FlowNode.Pin(23, "PayGauges", FlowNode.PinTypes.Output, 23)]
[FlowNode.NodeType("FightAI/Check/SelectTargetAction/TargetType", 0x7FE5)]
public class FlowNode_CheckSelectTargetActionType : FlowNode
{
	public string actionVariableName;

	#region Editor

	public override string[] GetInfoLines()
	{
		return new string[1] {
				"SelectTargetAction:@" + actionVariableName,
			};
	}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();
		if(string.IsNullOrEmpty(actionVariableName)){
			// The object's name is logged so the node with no variable set can be found in the
			// graph.
			Dbg.Error("FlowNode_CheckSelectTargetActionType no action:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		switch(pinID){
		case 1:
			{
				// The index must point into player.work.selectTargetActions, so work has to exist
				// when pin 1 fires.
				int actionIndex = player.Get(actionVariableName).intValue;
				var action = player.work.selectTargetActions[actionIndex];
				// Types beyond the four listed reach none of the outputs 20 to 23.
				switch(action.type){
				case Engine.SelectTargetAction.Type.CallCards:
					ActivateOutputLinks(20);
					break;
				case Engine.SelectTargetAction.Type.CallCardsAndPositions:
					ActivateOutputLinks(21);
					break;
				case Engine.SelectTargetAction.Type.TargetCards:
					ActivateOutputLinks(22);
					break;
				case Engine.SelectTargetAction.Type.PayGauges:
					ActivateOutputLinks(23);
					break;
				}
			}
			break;
		}
		ActivateOutputLinks(1);
	}

	#endregion
}
