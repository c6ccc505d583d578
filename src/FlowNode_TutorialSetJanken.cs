/*
 * Sets the engine's jankenWinnerIsAI: pin 1 makes it true, and any other pin, WinnerIsPlayer (2)
 * included, makes it false. Output 10 then fires.
 */
using BF;

[FlowNode.NodeType("Tutorial/SetJanken", 0x7FE5)] [FlowNode.Pin(1, "WinnerIsAI", FlowNode.PinTypes.Input, 1)] [FlowNode.Pin(2, "WinnerIsPlayer", FlowNode.PinTypes.Input, 2)] [FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_TutorialSetJanken : FlowNode
{
	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = this.GetPlayer();
		player.engine.jankenWinnerIsAI = (pinID == 1);
		base.ActivateOutputLinks(10);
	}
}
