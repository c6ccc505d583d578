/*
 * Ends the attack phase, or the final phase when the engine is in it, passing true for EndAttack
 * and false for Reselect, then finishes the AI player.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(1, "EndAttack", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(2, "Reselect", FlowNode.PinTypes.Input, 2)]
[FlowNode.NodeType("FightAI/Action/ConfirmEndAttack", 0xff0080)]
public class FlowNode_ConfirmEndAttack : FlowNode
{
	#region MonoBehaviour

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		bool isFinalPhase = player.engine.phase == Engine.Phase.Final;

		switch(pinID){
		case 1:
		case 2:
			if(isFinalPhase){
				player.engine.EndFinalPhase(pinID == 1);
			}else{
				player.engine.EndAttackPhase(pinID == 1);
			}
			player.Finish();
			break;
		}
	}

	#endregion
}
