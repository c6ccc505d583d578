/*
 * Shows or hides a monster on the current fighter's field, at player.pos, then fires Output. The
 * card is either the player's current card or the owner of the current skill.
 */
using UnityEngine;

/// <summary>
/// モンスターの可視状態変換
/// </summary>
[FlowNode.NodeType("SetMonsterVisible", 0x7fe5)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_SetMonsterVisible : FlowNode {
	[ShowInInfo]
	public bool visible;
	public enum Target {
		TargetCard,
		SkillOwner,
	};
	public Target target;

	public override void OnActivate(int pinID)
	{
		switch (pinID) {
			case 1: {
				var player = GetPlayer();
				var field = player.stage.GetFighterField(player.fighter.fighterID);
				var manager = field.GetStageCardManager(player.pos);
				// Starts at -1, but both enum values replace it below.
				var cardUniqueID = -1;
				switch (target) {
					case Target.SkillOwner: {
						// SkillOwner needs player.skill, which ResetVariables sets to null, so it
						// must be set for the current action.
						cardUniqueID = player.skill.owner.uniqueID;
						break;
					}
					case Target.TargetCard: {
						cardUniqueID = player.cardUniqueID;
						break;
					}
				}
				// The visible flag is applied as configured on the node; the card it targets is
				// chosen above.
				manager.SetMonsterVisible(visible, cardUniqueID);
				ActivateOutputLinks(10);
				break;
			}
		}
	}

}
