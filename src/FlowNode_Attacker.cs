/*
 * Builds the attacking group one card at a time in player.attackers. AddCard adds the card named
 * by a variable and asks the engine whether the group can attack the defender, passing whether the
 * engine is in its Final phase. On a fatal reason it removes the card again and fires NG;
 * otherwise it writes the group's offense and strike into variables and fires OK. RemoveCard and
 * Clear shrink the group, rewrite both totals and always fire OK.
 */
using UnityEngine;
using System.Collections.Generic;
using BF;

/// <summary>
/// アタッカーを１体ずつ受け入れる
/// </summary>
[FlowNode.NodeType("FightAI/SelectAttacker", 0x7fe5)]
[FlowNode.Pin(1, "OK", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "NG", FlowNode.PinTypes.Output, 2)]
[FlowNode.Pin(10, "AddCard", FlowNode.PinTypes.Input, 10)]
[FlowNode.Pin(11, "RemoveCard", FlowNode.PinTypes.Input, 11)]
[FlowNode.Pin(12, "Clear", FlowNode.PinTypes.Input, 12)]
public class FlowNode_Attacker : FlowNode {
	/// <summary>
	/// The first two names are read as card unique ids; the last two are written with the group's
	/// totals.
	/// </summary>
	public string attackerCardVariableName;		//	アタッカーカード変数
	public string defenderCardVariableName;		//	防御カード変数
	public string offenseVariableName;			//	攻撃力変数
	public string strikeVariableName;			//	戦女力変数

	public override string[] GetInfoLines() {
		var ret = new string[4];
		ret[0] = "Attacker:@" + attackerCardVariableName;
		ret[1] = "Defender:@" + defenderCardVariableName;
		ret[2] = "ResultOffense:@" + offenseVariableName;
		ret[3] = "ResultStrike:@" + strikeVariableName;
		return ret;
	}

	protected override void Awake()
	{
		base.Awake();
		// Each missing name is logged on its own; the node is not disabled.
		if (string.IsNullOrEmpty(attackerCardVariableName)) {
			Dbg.Error("FlowNode_Attacker no attacker:" + gameObject.name);
		}
		if (string.IsNullOrEmpty(defenderCardVariableName)) {
			Dbg.Error("FlowNode_Attacker no defender:" + gameObject.name);
		}
		if (string.IsNullOrEmpty(offenseVariableName)) {
			Dbg.Error("FlowNode_Attacker no offense:" + gameObject.name);
		}
		if (string.IsNullOrEmpty(strikeVariableName)) {
			Dbg.Error("FlowNode_Attacker no strike:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		var player = GetPlayer();
		switch (pinID) {
			case 10: {  //  追加
				var id = player.Get(attackerCardVariableName).intValue;
				var card = player.engine.GetCard(id);
				// The list is created lazily because ResetVariables leaves it null.
				if (player.attackers == null) {
					player.attackers = new List<Card>();
				}
				// The card is added before the check so CanAttack judges the whole group with the
				// candidate in it.
				player.attackers.Add(card);

				var did = player.Get(defenderCardVariableName).intValue;
				var defenderCard = player.engine.GetCard(did);
				var isFinal = (player.engine.phase == Engine.Phase.Final);	//	最終攻撃かどうか
				var reason = player.engine.CanAttack(player.attackers, defenderCard, isFinal);
				// A null or non-fatal reason counts as success. On a fatal one the card is taken
				// out again and the offense and strike variables keep their previous totals.
				if (reason != null && reason.IsFatal()) {
					player.attackers.Remove(card);
					ActivateOutputLinks(2);
				} else {
					var offense = player.engine.CalcOffense(player.attackers);
					var strike = player.engine.CalcStrike(player.attackers);
					player.Set(offenseVariableName, offense);
					player.Set(strikeVariableName, strike);
					ActivateOutputLinks(1);
				}
				break;
			}
			case 11: {	//	削除
				var id = player.Get(attackerCardVariableName).intValue;
				var card = player.engine.GetCard(id);
				if (player.attackers != null) {
					player.attackers.Remove(card);
				}
				// A null list gives totals of 0 without calling the engine; an existing but empty
				// list is still passed to CalcOffense and CalcStrike.
				var offense = player.attackers != null ? player.engine.CalcOffense(player.attackers) : 0;
				var strike = player.attackers != null ? player.engine.CalcStrike(player.attackers) : 0;
				player.Set(offenseVariableName, offense);
				player.Set(strikeVariableName, strike);
				ActivateOutputLinks(1);
				break;
			}
			case 12: {  //  全削除
				// Clear keeps the list object, so later adds reuse it; the totals are zeroed
				// directly instead of being recalculated.
				if (player.attackers != null) {
					player.attackers.Clear();
				}
				player.Set(offenseVariableName, 0);
				player.Set(strikeVariableName, 0);
				ActivateOutputLinks(1);
				break;
			}
		}
	}

}
