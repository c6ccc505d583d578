/*
 * StartPlay restarts the flow player, marks Tutorial.Instance busy, then fires output pin 1; the
 * node declares no input pins.
 */
using BF;

[FlowNode.NodeType("Tutorial/Start", 0xFF4040)] [FlowNode.Pin(1, "Start", FlowNode.PinTypes.Output, 1)]
public class FlowNode_TutorialStart : FlowNode
{
	public void StartPlay()
	{
		FlowNodePlayer player = this.GetPlayer();
		player.Restart();
		Tutorial.Instance.isBusy = true;
		base.ActivateOutputLinks(1);
	}
}
