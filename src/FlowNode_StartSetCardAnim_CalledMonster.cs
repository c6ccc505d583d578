/*
 * Plays the field animation for a called card. Start plays the appear animation for
 * player.cardUniqueID at player.pos, and CreateStayEffect adds the lasting effect for that card;
 * both then fire Output.
 */
using UnityEngine;
using BF;

/// <summary>
/// フィールド手順：カードコール時演出
/// </summary>
[FlowNode.NodeType("StartSetCardAnim/CalledMonster", 0x7fe5)]
[FlowNode.Pin(1, "Start", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(2, "CreateStayEffect", FlowNode.PinTypes.Input, 2)]
[FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_StartSetCardAnim_CalledMonster : FlowNode {
	[ShowInInfo]
	public StageCard.AppearType type; 

	public override void OnActivate(int pinID)
	{
		var player = GetPlayer();
		var field = player.stage.GetFighterField(player.fighter.fighterID);
		var manager = field.GetStageCardManager(player.pos);

		switch (pinID) {
			case 1: {
				// The flag passed to the animation is true only when the player's fighter is the
				// engine's turn fighter.
				bool applyFlag = (player.engine.turnFighterID == player.fighter.fighterID);
				field.StartSetCardAnim(player.pos, player.cardUniqueID, type, null, applyFlag);
				ActivateOutputLinks(10);
				break;
			}
			case 2: {
				// Uses the same card id as Start, so player.cardUniqueID must still hold the
				// called card.
				manager.CreateStayEffect(player.cardUniqueID);
				ActivateOutputLinks(10);
				break;
			}
		}
	}

}
