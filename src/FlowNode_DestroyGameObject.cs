/*
 * On input, destroys either this node's own GameObject or one stored in a player variable, then
 * continues on the output pin.
 */
using BF;
using UnityEngine;

[FlowNode.NodeType("GameObject/Destroy", 32741)]
[FlowNode.Pin(FlowNode_DestroyGameObject.PIN_INPUT, "Input", FlowNode.PinTypes.Input, 0)]
[FlowNode.Pin(FlowNode_DestroyGameObject.PIN_OUTPUT, "Output", FlowNode.PinTypes.Output, FlowNode_DestroyGameObject.PIN_OUTPUT)]
public class FlowNode_DestroyGameObject : FlowNode
{
	public const int PIN_INPUT = 10;
	public const int PIN_OUTPUT = 1;

	[FlowNode.ShowInInfo]
	public string variableName;

	public override void OnActivate( int pinID )
	{
		switch( pinID )
		{
			case PIN_INPUT:
				if( string.IsNullOrEmpty( variableName ) )
				{
					Destroy( gameObject );
				}
				else
				{
					var player = GetPlayer();
					var rec = player.Get( variableName );
					Destroy( rec.go );
				}
				// Unity's Destroy takes effect at the end of the frame, so the output links still
				// fire even when the node destroyed its own GameObject.
				ActivateOutputLinks( PIN_OUTPUT );
				break;
		}
	}
}
