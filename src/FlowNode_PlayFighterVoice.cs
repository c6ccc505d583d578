/*
 * Plays a labelled voice for either the local fighter or the opponent, chosen by isMe. It then
 * fires Output; pins other than 1 are ignored.
 */
using UnityEngine;
using BF;

[FlowNode.NodeType("Sound/PlayFighterVoice", 32741)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_PlayFighterVoice : FlowNode {

	public bool isMe;
	public string label;

	public override string[] GetInfoLines()
	{
		return new string[]{
			"isMe:" + isMe,
			"Label:" + label
		};
	}

	public override void OnActivate(int pinID)
	{
		if(pinID != 1 )
			return;

		FlowNodePlayer player = GetPlayer();
		if(isMe)
		{
			player.fight.PlayFighterVoice(player.fight.myFighterID, label);
		}
		else
		{
			// The opponent's ID is derived from the local fighter's ID.
			player.fight.PlayFighterVoice(Fighter.GetAnotherFighterID(player.fight.myFighterID), label);
		}
		ActivateOutputLinks(10);
	}
}
