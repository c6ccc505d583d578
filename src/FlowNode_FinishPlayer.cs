/*
 * On its only input pin, tells the owning player to finish; the node has no output pin, so the
 * flow ends here.
 */
using BF;

[FlowNode.NodeType("FinishPlayer", 32741)]
[FlowNode.Pin(FlowNode_FinishPlayer.PIN_INPUT, "Finish", FlowNode.PinTypes.Input, FlowNode_FinishPlayer.PIN_INPUT)]
public class FlowNode_FinishPlayer : FlowNode
{
	public const int PIN_INPUT = 1;

	public override void OnActivate( int pinID )
	{
		switch( pinID )
		{
			case PIN_INPUT:
				var player = GetPlayer();
				player.Finish();
				break;
		}
	}
}
