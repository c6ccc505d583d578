/*
 * When its input pin fires, shakes the camera through the shared CameraShake instance, then
 * continues the flow on the output pin; any other pin ID is ignored.
 */
using BF;

[FlowNode.NodeType("Camera/Shake", 32741)]
[FlowNode.Pin(FlowNode_CameraShake.PIN_INPUT, "Input", FlowNode.PinTypes.Input, 0)]
[FlowNode.Pin(FlowNode_CameraShake.PIN_OUTPUT, "Output", FlowNode.PinTypes.Output, FlowNode_CameraShake.PIN_OUTPUT)]
public class FlowNode_CameraShake : FlowNode
{
	public const int PIN_INPUT = 10;
	public const int PIN_OUTPUT = 1;

	public override void OnActivate( int pinID )
	{
		switch( pinID )
		{
			case PIN_INPUT:
				CameraShake.Instance.Shake();
				ActivateOutputLinks( PIN_OUTPUT );
				break;
		}
	}
}
