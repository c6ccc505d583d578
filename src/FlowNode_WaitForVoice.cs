/*
 * Waits for voice playback to end. Pin 1 enables the component, and Update fires Output and
 * disables itself on the first frame when no voice is playing.
 */
using UnityEngine;

[FlowNode.NodeType("Sound/WaitForVoice", 32741)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_WaitForVoice : FlowNode {

	#region abstract method override
	
	public override void OnActivate(int pinID)
	{
		if(pinID != 1 )
			return;

		enabled = true;
	}

	void Update()
	{
		if (VoiceManager.Instance.IsPlaying()) {
			return;
		}

		enabled = false;
		ActivateOutputLinks(10);
	}

	#endregion	// abstract method override

}
