/*
 * Completes the engine's pending effect-selection step for one skill: when the player's current
 * work belongs to skillID, it sets targets from the node's fields, records whether the action is
 * chosen, hands the work back to the engine and finishes the player; any other state fires NG.
 */
using System.Collections.Generic;
using BF;

[FlowNode.NodeType("FightAI/Action/Try/SelectActionAndTargets", 16728128)]
[FlowNode.Pin(FlowNode_TrySelectActionAndTargets.PIN_INPUT, "Input", FlowNode.PinTypes.Input, FlowNode_TrySelectActionAndTargets.PIN_INPUT)]
[FlowNode.Pin(FlowNode_TrySelectActionAndTargets.PIN_NG, "NG", FlowNode.PinTypes.Output, FlowNode_TrySelectActionAndTargets.PIN_NG)]
public class FlowNode_TrySelectActionAndTargets : FlowNode
{
	public const int PIN_INPUT = 1;
	public const int PIN_NG = 11;

	public int skillID;

	public FlowNode_FightAI.EffectTargetType targetType;

	public int[] targetCardIDs;
	
	public Stage.Position callPosition = Stage.Position.Center;
	
	public bool selectActionDo = true;

	public override string[] GetInfoLines()
	{
		string[] info = null;

		info = new string[]
		{
			"SkillID:" + skillID,
			"TargetType:" + targetType,
			"CallPosition:" + callPosition,
			"SelectActionDo:" + selectActionDo,
			"TargetCardIDs:",
		};

		if( targetCardIDs != null )
		{
			for( int i=0; i<targetCardIDs.Length; i++ )
			{
				if( i > 0 )
				{
					info[4] += ",";
				}
				info[4] += targetCardIDs[i].ToString();
			}
		}

		return info;
	}

	public override void OnActivate( int pinID )
	{
		var player = GetPlayer();

		switch( pinID )
		{
			case PIN_INPUT:
				// Every link in the chain is null-checked, so a missing work, skill or skill data
				// falls through to NG instead of throwing.
				if( player.work != null && player.work.skill != null &&
					player.work.skill.data != null && player.work.skill.data.id == skillID )
				{
					// The result of the target setup is not checked; the selection is ended either
					// way.
					FlowNode_FightAI.SetupEffectWork( player, player.work,
						targetType, callPosition, ( targetCardIDs != null ) ? new List<int>( targetCardIDs ) : null, null, 0, false, false );
					player.work.selected = selectActionDo;
					player.engine.EndSelectEffectActionAndTargets( player.work );
					player.Finish();
				}
				else
				{
					ActivateOutputLinks( PIN_NG );
				}
				break;
		}
	}
}
