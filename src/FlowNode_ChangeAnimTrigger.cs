/*
 * On input, fires a named trigger on the Animator found under the object the player stores as
 * "anim", then continues on the OnEnd pin.
 */
using BF;
using UnityEngine;

[FlowNode.NodeType("SetAnimTrigger", 32741)]
[FlowNode.Pin(FlowNode_ChangeAnimTrigger.PIN_INPUT, "Input", FlowNode.PinTypes.Input, FlowNode_ChangeAnimTrigger.PIN_INPUT)]
[FlowNode.Pin(FlowNode_ChangeAnimTrigger.PIN_OUTPUT, "OnEnd", FlowNode.PinTypes.Output, FlowNode_ChangeAnimTrigger.PIN_OUTPUT)]
public class FlowNode_ChangeAnimTrigger : FlowNode
{
	public const int PIN_INPUT = 1;
	public const int PIN_OUTPUT = 10;

	public string triggerName;

	public override void OnActivate( int pinID )
	{
		switch( pinID )
		{
			case PIN_INPUT:
				var player = GetPlayer();
				var rec = player.Get( "anim" );
				// Searches the stored object and its children, so the Animator may sit on a child
				// object rather than the object itself.
				var anim = rec.go.GetComponentInChildren<Animator>();
				anim.SetTrigger( triggerName );
				ActivateOutputLinks( PIN_OUTPUT );
				break;
		}
	}

	void Start()
	{
	}
	
	void Update()
	{
	}
}
