/*
 * On pin 1, plays cueName from the TitleCall sheet, then fires Output.
 */
using UnityEngine;

[FlowNode.NodeType("Sound/PlayTitleCall", 32741)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_PlayTitleCall : FlowNode {
	
	/// <summary>
	/// Static, so setting it changes the cue for every instance.
	/// </summary>
	public static string cueName = "TitleCall";
	
	public override void OnActivate(int pinID)
	{
		if(pinID != 1 )
			return;

		VoiceManager.Instance.Play("TitleCall", cueName);
		ActivateOutputLinks(10);
	}
}
