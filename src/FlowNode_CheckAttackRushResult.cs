using UnityEngine;
using BF;

/// <summary>
/// あまり役に立たない
/// </summary>
[FlowNode.NodeType("FightAI/Check/AttackRushResult", 0x7fe5)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Normal", FlowNode.PinTypes.Output, 10)]
[FlowNode.Pin(11, "UnderBorder", FlowNode.PinTypes.Output, 11)]
[FlowNode.Pin(12, "Zero", FlowNode.PinTypes.Output, 12)]
public class FlowNode_CheckAttackRushResult : FlowNode {
	/// <summary>
	/// Life threshold for the UnderBorder split.
	/// </summary>
	public int borderLife = 4;

	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// ライフが規定値以下の状態でチェック？
	/// </summary>
	private void ToResult(int life, int damage) {
		if (life - damage <= 0) {
			ActivateOutputLinks(12);
		} else if (life > borderLife && life - damage <= borderLife) {
			ActivateOutputLinks(11);
		} else {
			ActivateOutputLinks(10);
		}
	}

	public override void OnActivate(int pinID)
	{
		var player = GetPlayer();
		var turnFighter = player.engine.turnFighter;
		var enemyFighter = turnFighter.GetAnotherFighter();
		//	フィールドを全部攻撃した場合のダメージ総和
		var attackRush = FlowNode_FightAI.CalcAttackRush(player);

		// No strike damage goes to Normal.
		if (attackRush.strike <= 0) {
			//	戦女体力ダメージ無し
			ActivateOutputLinks(10);
			return;
		}
		// With a center card left, only Zero or Normal is possible. Otherwise, with borderLife 4:
		// life 6 and strike 3 leaves 3, crossing the border, so UnderBorder. Life 4 and strike 1 is
		// already at the border, so Normal. Strike 6 or more gives Zero.
		if (attackRush.centerAlive) {
			//	奥にカードが残っている
			if (enemyFighter.life - attackRush.strike <= 0) {
				ActivateOutputLinks(12);
			} else {
				ActivateOutputLinks(10);
			}
			return;
		} else {
			//	奥にカードが無い
			if (enemyFighter.life - attackRush.strike <= 0) {
				//	0
				ActivateOutputLinks(12);
			} else if (enemyFighter.life > borderLife && enemyFighter.life - attackRush.strike <= borderLife) {
				//	危険
				ActivateOutputLinks(11);
			} else {
				//	大丈夫
				ActivateOutputLinks(10);
			}
		}
	}
}
