/*
 * Routes to Yes (10) or No (11) according to the player's isBuddyCall flag.
 */
using UnityEngine;

/// <summary>
/// チェック：バディコール
/// （StartSetCardAnim/CalledMonster後に使用する）
/// </summary>
[FlowNode.NodeType("IsBuddyCall", 0x7fe5)]
[FlowNode.Pin(1, "Check", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Yes", FlowNode.PinTypes.Output, 10)]
[FlowNode.Pin(11, "No", FlowNode.PinTypes.Output, 11)]
public class FlowNode_IsBuddyCall : FlowNode {
	public override void OnActivate(int pinID)
	{
		switch (pinID) {
			case 1: {
				var player = GetPlayer();
				// isBuddyCall is never reset by ResetVariables, so it keeps the value from the
				// last time it was set.
				ActivateOutputLinks(player.isBuddyCall ? 10 : 11);
				break;
			}
		}
	}
}
