/*
 * Plays a voice cue from a named sheet on pin 1. Output fires right away, without waiting for
 * playback to end.
 */
using UnityEngine;

[FlowNode.NodeType("Sound/PlayVoice", 32741)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_PlayVoice : FlowNode {
	
	public string sheetName;
	public string cueName;

	#region abstract method override
	
	public override string[] GetInfoLines()
	{
		return new string[]{
			sheetName,
			cueName
		};
	}
	
	protected override void Awake()
	{
		base.Awake();
		// An empty sheet or cue only logs an error here; the node still runs and passes the empty
		// values to the voice manager.
		if(string.IsNullOrEmpty(sheetName) || string.IsNullOrEmpty(cueName))
		{
			Dbg.Error("FlowNode_PlayVoice no se:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		if(pinID != 1 )
			return;

		VoiceManager.Instance.Play(sheetName, cueName);
		ActivateOutputLinks(10);
	}
	
	#endregion	// abstract method override
}
