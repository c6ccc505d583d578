/*
 * Pin 10 logs value and pin 11 dumps the player's variables. Any activation, even on an unknown
 * pin, then fires Output.
 */
using UnityEngine;

[FlowNode.NodeType("Debug/Log", 32741)]
[FlowNode.Pin(10, "Input", FlowNode.PinTypes.Input, 10)]
[FlowNode.Pin(11, "DumpVaribales", FlowNode.PinTypes.Input, 11)]
[FlowNode.Pin(1, "Output", FlowNode.PinTypes.Output, 1)]
public class FlowNode_Log : FlowNode {

	[ShowInInfo]
	public string value;

	public override void OnActivate(int pinID)
	{
		switch(pinID)
		{
		case 10:
			FlowNodePlayer.Log(value);
			break;
		case 11:
			GetPlayer().DumpVariables();
			break;
		}
		ActivateOutputLinks(1);
	}
}
