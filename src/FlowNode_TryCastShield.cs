/*
 * Decides, for the defending fighter in a battle, whether to cast one of a listed set of shield
 * skills against the current attack, and casts it if so. OnActivate checks the timing and attack
 * state, keeps the player's evoked skills that are in skillIDs and pass the dry-run CanCast, sorts
 * them by their index in skillIDs, and estimates incoming damage from this attack and the enemy's
 * possible follow-up attacks. A cast is chosen when the damage reaches the fighter's life, or by
 * one of three randomised rules driven by the tunable fields. TryCast then casts the first skill
 * that sets up and finishes the player; every refusal leaves through NG.
 */
using System.Collections.Generic;
using System;
using BF;
using Engine = BF.Engine;
using CancelType = BF.Engine.CancelType;
using EvokedSkill = BF.Fighter.EvokedSkill;
using Skill = BF.Data.Skill;

[FlowNode.NodeType("FightAI/Action/Try/CastShield", 16728128)]
[FlowNode.Pin(FlowNode_TryCastShield.PIN_INPUT, "Input", FlowNode.PinTypes.Input, FlowNode_TryCastShield.PIN_INPUT)]
[FlowNode.Pin(FlowNode_TryCastShield.PIN_NG, "NG", FlowNode.PinTypes.Output, FlowNode_TryCastShield.PIN_NG)]
public class FlowNode_TryCastShield : FlowNode
{
	public const int PIN_INPUT = 1;
	public const int PIN_NG = 11;

	public enum ShieldType
	{
		Shield,
		DestroyAttacker,
	}

	/// <summary>
	/// A skill's index in this array is its priority, lower first; a null array makes OnActivate
	/// return without firing any pin.
	/// </summary>
	public int[] skillIDs; //	Skill.id
	public ShieldType type;
	public int[] targetCardIDs;

	/// <summary>
	/// Tuning for the random rules in OnActivate: each ratio is tested as Random.Range(0,100) &lt;=
	/// ratio, which draws 0 to 99, so 50 passes on 51 of the 100 values and 100 always passes.
	/// </summary>
	public int bigDamage = 3;
	public int bigDamageRatio = 50;
	public int borderRatio = 80;
	public int borderLife = 4;
	public int borderEnemyGauge = 2;

	public int monsterRatio = 50;

	/// <summary>
	/// 同時呼び出し時の優先度
	/// </summary>
	int GetEvokedSkillOrder( EvokedSkill evokedSkill )
	{
		// Linear search of skillIDs; a skill not in the array gets 0, the same order as the first
		// entry. OnActivate sorts only skills already filtered by skillIDs, so each gets its real
		// index.
		for( int i=0; i<skillIDs.Length; i++ )
		{
			if( skillIDs[i] == evokedSkill.skill.data.id )
			{
				return i;
			}
		}

		return 0;
	}

	int GetPenetrateDamage( FlowNodePlayer player, Engine.AttackState state )
	{
		// Penetrating strike only counts when one of the defenders stands at Center; with no such
		// defender the result is 0.
		var targetCard = state.defenders.Find( d => d.state.position == Stage.Position.Center );
		if( targetCard == null )
		{	//	ターゲットになってないならダメージ無し
			return 0;
		}
		
		int damage = 0;

		// Sums the strike of every attacker carrying a Penetrate skill; two penetrating attackers
		// with strike 2 and 1 give 3.
		foreach( var card in state.attackers )
		{
			if( card.FindSkillOfType( Skill.Type.Penetrate, true ) == null )
			{
				continue;
			}

			damage += card.param.strike;
		}

		return damage;
	}

	bool CanCast( FlowNodePlayer player, EvokedSkill evokedSkill )
	{
		// Dry run: checks the engine's cast rule and the card's AI point limits (a deck limit of 3
		// refuses with 3 or fewer cards in the deck), then builds the cost and skill works without
		// casting, so listed skills have already passed the checks TryCast repeats.
		var ng = player.engine.CanCast( player.fighter, evokedSkill, null );
		if( ng != null )
		{
			return false;
		}

		//	discardとかで弾く
		var aiPoints = evokedSkill.card.GetAIPoints();
		if( aiPoints != null )
		{
			foreach( var p in aiPoints )
			{
				if( p.name.Equals("disableCastIfDeckIsUnder") )
				{
					if( player.fighter.deck.Count <= p.intParam )
					{
						return false;
					}
				}
				else if( p.name.Equals("disableCastIfLifeIsUnder") )
				{
					if( player.fighter.life <= p.intParam )
					{
						return false;
					}
				}
			}
		}

		CancelType cancelType = CancelType.NOP;

		Engine.EffectWork costEffect = player.engine.CreatePayCostWork( player.fighter, evokedSkill.card, BF.Data.Card.Cost.Type.Cast, out cancelType );
		if( cancelType != CancelType.NOP )
		{
			return false;
		}
		if( !FlowNode_FightAI.SetupEffectWork( player, costEffect,
			FlowNode_FightAI.EffectTargetType.Any, Stage.Position.Center, null, null, 0, false, false ) )
		{
			return false;
		}

		player.engine.CreateSkillWork( player.fighter, evokedSkill, out cancelType );
		if( cancelType != CancelType.NOP )
		{
			return false;
		}

		return true;
	}

	bool TryCast( FlowNodePlayer player, List<EvokedSkill> evokedSkills )
	{
		// Skills arrive sorted by priority; the first whose cost, skill work and targeting all set
		// up is cast, and a failure moves on to the next skill instead of aborting.
		foreach( var evokedSkill in evokedSkills )
		{
			var cancelType = CancelType.NOP;

			var costEffect = player.engine.CreatePayCostWork( player.fighter, evokedSkill.card, BF.Data.Card.Cost.Type.Cast, out cancelType );
			if( cancelType != CancelType.NOP )
			{
				continue;
			}
			if( !FlowNode_FightAI.SetupEffectWork( player, costEffect,
				FlowNode_FightAI.EffectTargetType.Any, Stage.Position.Center, null, null, 0, false, false ) )
			{
				continue;
			}

			var skillEffect = player.engine.CreateSkillWork( player.fighter, evokedSkill, out cancelType );
			if( cancelType != CancelType.NOP )
			{
				continue;
			}

			switch( type )
			{
				case ShieldType.DestroyAttacker:
					if( !FlowNode_FightAI.SetupEffectWork( player, skillEffect,
						FlowNode_FightAI.EffectTargetType.EnemyToDestroy, Stage.Position.Center, null, null, 0, true, false ) )
					{
						continue;
					}
					break;
				default:
					if( !FlowNode_FightAI.SetupEffectWork( player, skillEffect,
						FlowNode_FightAI.EffectTargetType.Any, Stage.Position.Center, ( targetCardIDs != null ) ? new List<int>( targetCardIDs ) : null, null, 0, false, false ) )
					{
						continue;
					}
					break;
			}

			player.engine.Cast( player.fighter, evokedSkill, costEffect, skillEffect );

			player.Finish();
			return true;
		}

		return false;
	}

	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnActivate( int pinID )
	{
		var player = GetPlayer();

		if( skillIDs == null )
		{	//	ターゲティング系
			return;
		}

		if( player.evokedSkills == null )
		{
			ActivateOutputLinks( PIN_NG );
			return;
		}

		// Shields are only considered in the Battle timing and when it is not this fighter's own
		// turn, that is, while it is defending.
		if( player.playTiming != Engine.PlayTiming.Type.Battle ||
			player.engine.turnFighterID == player.fighter.fighterID )
		{	//	エンゲージ 攻撃側 必殺はシールドを張らない
			ActivateOutputLinks( PIN_NG );
			return;
		}

		var state = player.engine.attackState;
		if( state == null || state.attackers == null || state.defenders == null ||
			state.attackers.Count <= 0 || state.defenders.Count <= 0 || state.invalidated )
		{	
			ActivateOutputLinks( PIN_NG );
			return;
		}

		var offense = player.engine.CalcOffense( state.attackers );
		var defense = player.engine.CalcDefense( state.defenders[0] );

		if( offense < defense )
		{	//	ターゲットにならないので防がない
			ActivateOutputLinks( PIN_NG );
			return;
		}

		var evokedSkills = new List<EvokedSkill>();

		//	発動可能なスキルを取得
		foreach( var evokedSkill in player.evokedSkills )
		{
			if( !skillIDs.Contains( evokedSkill.skill.data.id ) )
			{
				continue;
			}

			if( !CanCast( player, evokedSkill ) )
			{
				continue;
			}

			evokedSkills.Add( evokedSkill );
		}

		if( evokedSkills.Count <= 0 )
		{
			ActivateOutputLinks( PIN_NG );
			return;
		}

		//	優先度高い順に並び替え
		evokedSkills.Sort( (EvokedSkill a,EvokedSkill b) => GetEvokedSkillOrder(a)-GetEvokedSkillOrder(b) );

		//	こちらに向かってくる総ダメージ
		int strike = 0;

		//	ターゲットがプレイヤーの場合はダメージ計算
		if( state.defenders.Find(d => d.state.position==Stage.Position.Flag) != null )
		{
			// Strike only counts against the fighter's life when a defender is at the Flag
			// position; penetrate damage through a Center defender is added next.
			strike += player.engine.CalcStrike( state.attackers );
		}

		//	貫通効果のダメージ
		//	貫通効果持ち以外は無効
		strike += GetPenetrateDamage( player, state );

		Dbg.Warning("shield:" + evokedSkills.Count + " strike:" + strike);

		bool doCast = false;

		// Example: life 3 and strike 3 gives 3 <= 3, so the shield is cast without any random
		// roll.
		if( player.fighter.life <= strike )
		{	//	ライフ減る場合のみシールドはる
			doCast = true;
			Dbg.Warning("WillDie!");
		}
		else
		{
			//	こちらが受けるダメージのリスト
			var damages = new List<int>();

			//	相手側の非攻撃側カード
			Fighter enemy = player.fighter.GetAnotherFighter();
			var cards = enemy.GetFieldCards();

			//	スルー攻撃で攻撃するカードを決める
			Card slipthrough = null;

			//	転生カードが場札にある場合向こうが攻撃してくる
			if( player.fighter.center.Count > 0 )
			{
				// Picks the enemy card assumed to attack past this fighter's center card: among
				// cards with attacks left and offense at least the first center card's defense, a
				// penetrating pick is replaced by a non-penetrating one, and a higher-strike pick
				// by a lower-strike one.
				foreach( var c in cards )
				{
					int attackCount = FlowNode_FightAI.GetRestAttackCount( c );
					if( attackCount <= 0 )
					{
						continue;
					}
					if( c.param.offense < player.fighter.center.cards[0].param.defense )
					{	//	攻撃力が及ばない場合は外す
						continue;
					}

					if( slipthrough == null )
					{
						slipthrough = c;
						continue;
					}

					bool thisPenetrate = slipthrough.FindSkillOfType( Skill.Type.Penetrate, true ) != null;
					bool targetPenetrate = c.FindSkillOfType( Skill.Type.Penetrate, true ) != null;

					//	貫通効果を優先する
					if( thisPenetrate && !targetPenetrate )
					{
						slipthrough = c;
						continue;
					}

					if( slipthrough.param.strike > c.param.strike )
					{
						slipthrough = c;
						continue;
					}

					//	攻撃力は互角だったらどっちでもいい
				}
			}

			//	可能性として記録
			foreach( var c in player.fighter.GetAnotherFighter().GetFieldCards() )
			{
				// Each remaining attack of a card adds its strike once, so a card with strike 2
				// and two attacks left adds 2 and 2; the chosen slipthrough card is left out
				// unless it penetrates.
				if( c.param.strike <= 0 )
				{
					continue;
				}

				int attackCount = FlowNode_FightAI.GetRestAttackCount( c );
				if( attackCount <= 0 )
				{
					continue;
				}

				if( player.fighter.center.Count > 0 && c.param.offense < player.fighter.center.cards[0].param.defense )
				{	//	攻撃力が及ばない場合は外す
					continue;
				}

				if( c == slipthrough && c.FindSkillOfType( Skill.Type.Penetrate, true ) == null )
				{	//	貫通攻撃はかわす必要はないので外す
					continue;
				}

				for( int i = 0; i < attackCount; i++ )
				{
					damages.Add( c.param.strike );
				}
			}

			// The current attack's strike is always added, so damages is never empty and its count
			// includes this attack.
			damages.Add( strike );

			//	ダメージ大きい順に並び替え
			damages.Sort( (int a,int b)=>b-a );

			string str = "Strikes(" + damages.Count + "):";
			foreach( var s in damages )
			{
				str += s.ToString() + ",";
			}

			Dbg.Warning( str );

			//	総ダメージ
			int totalStrike = 0;
			foreach( var s in damages )
			{
				totalStrike += s;
			}

			//	ボーダーライン越え
			if( strike > 0 && player.fighter.life > borderLife && player.fighter.life - strike <= borderLife &&
				evokedSkills.Count >= damages.Count && enemy.gauge.Count >= borderEnemyGauge &&
				UnityEngine.Random.Range( 0, 100 ) <= borderRatio )
			{
				// Border rule with borderLife 4: life 6 and strike 3 leaves 3, which crosses the
				// border; it also needs at least one castable shield per entry in damages and at
				// least borderEnemyGauge cards in the enemy gauge.
				Dbg.Warning("cast shield for border");
				doCast = true;
			}
			else
			{
				//	ビッグダメージ
				if( bigDamage > 0 &&
					strike >= bigDamage &&
					UnityEngine.Random.Range( 0, 100 ) <= bigDamageRatio )
				{
					// Big-damage rule: with bigDamage 3, a strike of 3 or more qualifies before
					// the roll; a bigDamage of 0 or below turns the rule off.
					Dbg.Warning("BigDamage!");
					doCast = true;
				}
				else
				{
					//	モンスターが防御側
					if( player.fighter.life > borderLife && UnityEngine.Random.Range( 0, 100 ) <= monsterRatio )
					{
						// Reached only when life is above borderLife and the roll passes; it then
						// needs a defender with no soul guard that is at Center or has a positive
						// position AI point, and at least as many castable shields as entries in
						// damages.
						var monster = state.defenders.Find( d => FlowNode_FightAI.GetSoulGuardCount( d ) <= 0 &&
							(d.state.position==Stage.Position.Center || d.GetPositionAIPoint() > 0) );

						if( monster != null && evokedSkills.Count >= damages.Count )
						{
							Dbg.Warning("enough shield for monster");
							doCast = true;
						}
					}
				}
			}
		}

		//	防がない
		if( !doCast )
		{
			ActivateOutputLinks( PIN_NG );
			return;
		}

		if( TryCast( player, evokedSkills ) )
		{
			return;
		}

		ActivateOutputLinks( PIN_NG );
	}
}
