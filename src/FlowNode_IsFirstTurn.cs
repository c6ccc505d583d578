/*
 * Fires Yes (10) when the engine's first-turn flag is set and No (11) otherwise, acting only on
 * pin 1.
 */
using UnityEngine;
using UnityEngine.Serialization;

[FlowNode.NodeType("FightAI/IsFirstTurn", 0x007FE5)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Yes", FlowNode.PinTypes.Output, 10)]
[FlowNode.Pin(11, "No", FlowNode.PinTypes.Output, 11)]
public class FlowNode_IsFirstTurn : FlowNode
{
	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = base.GetPlayer();
		// Other pins return without firing either branch.
		if (pinID != 1)
		{
			return;
		}
		base.ActivateOutputLinks(player.engine.isFirstTurn ? 10 : 11);
	}
}
