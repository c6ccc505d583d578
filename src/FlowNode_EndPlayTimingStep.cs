/*
 * Ends the AI fighter's play timing step in the engine, then finishes the AI player.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.NodeType("FightAI/Action/EndPlayTimingStep", 0xff0080)]
public class FlowNode_EndPlayTimingStep : FlowNode
{
	#region MonoBehaviour

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		switch(pinID){
		case 1:
			{
				player.engine.EndPlayTimingStep(player.fighter);
				player.Finish();
			}
			break;
		}
	}

	#endregion
}
