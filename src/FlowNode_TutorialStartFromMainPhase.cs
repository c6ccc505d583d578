/*
 * On any input pin, sets the engine's startFromMainPhase flag to true and fires output 10; nothing
 * here clears the flag.
 */
using BF;

[FlowNode.NodeType("Tutorial/StartFromMainPhase", 0x7FE5)] [FlowNode.Pin(1, "Set", FlowNode.PinTypes.Input, 1)] [FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_TutorialStartFromMainPhase : FlowNode
{
	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = this.GetPlayer();
		player.engine.startFromMainPhase = true;
		base.ActivateOutputLinks(10);
	}
}
