/*
 * Plays a fighter voice chosen by character name instead of by fighter ID, on pin 1 only, then
 * fires Output.
 */
using UnityEngine;
using BF;

[FlowNode.NodeType("Sound/PlayFighterVoice2", 32741)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_PlayFighterVoice2 : FlowNode {

	public string charaName = "yuga";
	public string label = "Special";

	public override string[] GetInfoLines()
	{
		return new string[]{
			"charaName:" + charaName,
			"Label:" + label
		};
	}

	public override void OnActivate(int pinID)
	{
		if(pinID != 1 )
			return;

		FlowNodePlayer player = GetPlayer();
		// The voice name gets a prefix: the default charaName yuga gives Voice_yuga.
		player.fight.PlayFighterVoice("Voice_" + charaName,label);
		ActivateOutputLinks(10);
	}
}
