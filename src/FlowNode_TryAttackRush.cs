/*
 * Uses FlowNode_FightAI.CalcAttackRush to make one rushing attack. A center breaker against the
 * opponent's first Center card is preferred, and otherwise a striker attacks the first Flag card.
 * With no rush strike, no matching cards or a CanAttack rejection, it fires output pin 11.
 */
using UnityEngine;
using System.Collections.Generic;
using BF;

[FlowNode.NodeType("FightAI/Action/Try/AttackRush", 0xFF4040)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(11, "NG", FlowNode.PinTypes.Output, 11)]
public class FlowNode_TryAttackRush : FlowNode
{
	public override void OnActivate(int pinID)
	{
		FlowNodePlayer	player			 = GetPlayer();
		// The opponent is taken from the engine's turn fighter, not from player.fighter.
		Fighter			turn_fighter	 = player.engine.turnFighter;
		Fighter			to_player		 = turn_fighter.GetAnotherFighter();
		bool			final			 = (player.engine.phase == Engine.Phase.Final);
		FlowNode_FightAI.AttackRush attackRush = FlowNode_FightAI.CalcAttackRush(player);
		
		if (attackRush.strike <= 0)
		{
			ActivateOutputLinks(11);
			return;
		}
		
		// Only the first listed breaker or striker is tried, and a rejection goes straight to NG
		// without trying the Flag option.
		if (attackRush.centerBreakers.Count > 0 &&
			to_player.center.Count > 0)
		{
			List<Card>	attackers = new List<Card>();
			attackers.Add(attackRush.centerBreakers[0]);
			Card		defender  = to_player.center.cards[0];
			CardSelectNG	attack_ng = player.engine.CanAttack(attackers, defender, final, null);
			if (attack_ng != null)
			{
				ActivateOutputLinks(11);
				return;
			}
			player.engine.Attack(attackers, defender);
			player.Finish();
		}
		else if (attackRush.strikers.Count > 0 &&
				 to_player.flag.Count > 0)
		{
			List<Card>	attackers = new List<Card>();
			attackers.Add(attackRush.strikers[0]);
			Card		defender  = to_player.flag.cards[0];
			CardSelectNG	attack_ng = player.engine.CanAttack(attackers, defender, final, null);
			if (attack_ng != null)
			{
				ActivateOutputLinks(11);
				return;
			}
			player.engine.Attack(attackers, defender);
			player.Finish();
		}
		else
		{
			ActivateOutputLinks(11);
		}
	}
}
