/*
 * Creates the monster for player.cardUniqueID at player.pos on the current fighter's field, in 3D
 * if player.is3D is set, then fires Output.
 */
using UnityEngine;

/// <summary>
/// フィールドにモンスターカードを作成
/// （StartSetCardAnim/CalledMonster後に使用する）
/// </summary>
[FlowNode.NodeType("StartSetCardAnim/CreateMonster", 0x7fe5)]
[FlowNode.Pin(1, "Start", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_CreateFieldMonster : FlowNode {
	public override void OnActivate(int pinID)
	{
		var player = GetPlayer();
		// The field and card manager are looked up on every activation, so fighter and pos must
		// already be set.
		var field = player.stage.GetFighterField(player.fighter.fighterID);
		var manager = field.GetStageCardManager(player.pos);

		switch (pinID) {
			case 1: {
				manager.CreateMonster(player.cardUniqueID, player.is3D);
				ActivateOutputLinks(10);
				break;
			}
		}
	}
}
