/*
 * Runs a sub-flow and then continues. Pin 0 fires Sub, and fires Next only if the player has not
 * finished by the time the Sub chain returns.
 */
using UnityEngine;

/// <summary>
/// サブフロー呼び出し
/// </summary>
[AddComponentMenu("")]
[FlowNode.NodeType("Event/CallSub", 0xffff)]
[FlowNode.Pin(0, "Call", FlowNode.PinTypes.Input, 0)]	//入力
[FlowNode.Pin(100, "Sub", FlowNode.PinTypes.Output, 100)]	//サブ
[FlowNode.Pin(101, "Next", FlowNode.PinTypes.Output, 101)]	//次
public class FlowNode_CallSub : FlowNode {
	public override void OnActivate(int pinID)
	{
		if (pinID == 0) {
			FlowNodePlayer.Log("CallSub Sub");
			ActivateOutputLinks(100);
			var player = GetPlayer();
			// If the Sub chain called Finish, Next is skipped so no further nodes run on a reset
			// player.
			if (player.isFinish) {
				return;
			}
			FlowNodePlayer.Log("CallSub Next");
			ActivateOutputLinks(101);
		}
	}
}
