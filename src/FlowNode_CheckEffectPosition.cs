/*
 * Fires True when the AI player's current position equals the configured stage position, else
 * False.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(100, "Input", FlowNode.PinTypes.Input, 100)]
[FlowNode.Pin(1, "True", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "False", FlowNode.PinTypes.Output, 2)]
[FlowNode.NodeType("FightAI/Check/EffectPosition", 0x7FE5)]
public class FlowNode_CheckEffectPosition : FlowNode
{
	[FlowNode.ShowInInfo]
	public Stage.Position position = Stage.Position.Center;

	#region MonoBehaviour

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		switch(pinID){
		case 100:
			if(player.pos == position){
				ActivateOutputLinks(1);
				// Returning here keeps the False output below from also firing after a match.
				return;
			}
			ActivateOutputLinks(2);
			break;
		}
	}

	#endregion
}
