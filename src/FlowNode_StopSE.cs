/*
 * Stops the named sound effect on pin 1 and fires Output; an empty name is reported once at Awake.
 */
using UnityEngine;

[FlowNode.NodeType("Sound/StopSE", 32741)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_StopSE : FlowNode {

	[ShowInInfo]
	public string SEName;

	#region abstract method override
		
	protected override void Awake()
	{
		base.Awake();
		if(string.IsNullOrEmpty(SEName))
		{
			Dbg.Error("FlowNode_StopSE no se:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		if(pinID != 1 )
			return;

		// Output fires right after the stop call, without waiting for the sound to fade.
		SEManager.Instance.Stop(SEName);       
		ActivateOutputLinks(10);
	}
	
	#endregion	// abstract method override
}
