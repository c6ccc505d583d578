/*
 * Routes to Yes (10) or No (11) according to the player's is3D flag.
 */
using UnityEngine;

/// <summary>
/// 3Dモンスターチェック
/// （StartSetCardAnim/CalledMonster後に使用する）
/// </summary>
[FlowNode.NodeType("Is3DMonster", 0x7fe5)]
[FlowNode.Pin(1, "Check", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Yes", FlowNode.PinTypes.Output, 10)]
[FlowNode.Pin(11, "No", FlowNode.PinTypes.Output, 11)]
public class FlowNode_Is3DMonster : FlowNode {
	public override void OnActivate(int pinID)
	{
		switch (pinID) {
			case 1: {
				var player = GetPlayer();
				// is3D is whatever the caller stored on the player; this node only reads it.
				ActivateOutputLinks(player.is3D ? 10 : 11);
				break;
			}
		}
	}
}
