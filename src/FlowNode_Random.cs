/*
 * Random branch: pin 10 fires OK with a chance of percent in 100, otherwise NG.
 */
using UnityEngine;

[FlowNode.NodeType("Random", 32741)]
[FlowNode.Pin(10, "Input", FlowNode.PinTypes.Input, 0)]
[FlowNode.Pin(1, "OK", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "NG", FlowNode.PinTypes.Output, 2)]
public class FlowNode_Random : FlowNode {

	[ShowInInfo]
	public int percent;
	public override void OnActivate(int pinID)
	{
		switch(pinID)
		{
		case 10:
			// Range(0, 100) gives 0 to 99, so percent 0 always goes to NG and 100 or more always
			// goes to OK.
			ActivateOutputLinks( Random.Range(0, 100) < percent? 1:2 );
			break;
		}
	}
}
