/*
 * Turns touch on a Tutorial on or off: Instance2 when top is set, else Instance. Pin 1 enables
 * touch, any other pin (Disable, 2, included) disables it, and output 10 fires after.
 */
using BF;

[FlowNode.NodeType("Tutorial/Touch", 0x7FE5)][FlowNode.Pin(1, "Enable", FlowNode.PinTypes.Input, 1)][FlowNode.Pin(2, "Disable", FlowNode.PinTypes.Input, 2)][FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_TutorialTouch : FlowNode
{
	[FlowNode.ShowInInfo]
	public bool top;

	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnActivate(int pinID)
	{
		Tutorial tutorial = this.top ? Tutorial.Instance2 : Tutorial.Instance;
		if (pinID == 1)
		{
			tutorial.EnableTouch(true);
		}
		else
		{
			tutorial.EnableTouch(false);
		}
		base.ActivateOutputLinks(10);
	}
}
