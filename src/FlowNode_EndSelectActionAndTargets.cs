/*
 * Closes the AI's choice of effect action and targets. In AutoSetupEffectWork mode it first fills
 * the player's work through FlowNode_FightAI.SetupEffectWork with the configured target type and
 * call position, and marks it selected according to selectActionDo; ActionOnly skips that step.
 * Either way the engine's end call and Finish follow.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.NodeType("FightAI/Action/EndSelectActionAndTargets", 0xff0080)]
public class FlowNode_EndSelectActionAndTargets : FlowNode
{
	public enum Type
	{
		ActionOnly,
		AutoSetupEffectWork,
	}

	public Type type = Type.AutoSetupEffectWork;
	public FlowNode_FightAI.EffectTargetType targetType;
	public Stage.Position callPosition = Stage.Position.Center;
	public bool selectActionDo = true;

	#region Editor

	public override string[] GetInfoLines()
	{
		string[] result = null;
		// Only AutoSetupEffectWork lists the setup fields, since ActionOnly does not use them.
		switch(type){
		case Type.ActionOnly:
			result = new string[] {
				"Type:" + type,
			};
			break;
		case Type.AutoSetupEffectWork:
			result = new string[] {
				"Type:" + type,
				"TargetType:" + targetType,
				"CallPosition:" + callPosition,
				"SelectActionDo:" + selectActionDo,
			};
			break;
		}
		return result;
	}

	#endregion

	#region MonoBehaviour

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		switch(pinID){
		case 1:
			switch(type){
			case Type.AutoSetupEffectWork:
				// With no work object the setup is skipped, and the engine then receives the null
				// work.
				if(player.work != null){
					FlowNode_FightAI.SetupEffectWork(
							player,
							player.work,
							targetType,
							callPosition,
							null,
							null,
							0,
							false,
							false
							);
					player.work.selected = selectActionDo;
				}
				break;
			}
			player.engine.EndSelectEffectActionAndTargets(player.work);
			player.Finish();
			break;
		}
	}

	#endregion
}
