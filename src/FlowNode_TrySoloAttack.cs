/*
 * Looks for a single card of the player's own that can attack one of the opponent's cards at
 * defenderPosition, and orders that attack. Attackers are gathered from attackerPositions in array
 * order and sorted by SortCompare, then each defender is tried in turn against each attacker. The
 * first attacker not barred by its AI points that passes CanAttack and reaches the defense, or
 * passes CanAttack with forceAttack set, attacks and finishes the player. If no pair qualifies or
 * the position is empty, NG fires.
 */
using System.Collections.Generic;
using System.Linq;
using BF;
using Engine = BF.Engine;
using Skill = BF.Data.Skill;

[FlowNode.NodeType("FightAI/Action/Try/SoloAttack", 16728128)]
[FlowNode.Pin(FlowNode_TrySoloAttack.PIN_INPUT, "Input", FlowNode.PinTypes.Input, FlowNode_TrySoloAttack.PIN_INPUT)]
[FlowNode.Pin(FlowNode_TrySoloAttack.PIN_NG, "NG", FlowNode.PinTypes.Output, FlowNode_TrySoloAttack.PIN_NG)]
public class FlowNode_TrySoloAttack : FlowNode
{
	public const int PIN_INPUT = 1;
	public const int PIN_NG = 11;

	public enum Priority
	{
		Array,
		HighStrike,
		LowStrike,
		HighOffense,
		LowOffense,
	}

	public Stage.Position defenderPosition;
	/// <summary>
	/// Attacker sources in the order kept when the priority ties, as it always does under
	/// Priority.Array.
	/// </summary>
	public Stage.Position[] attackerPositions = new Stage.Position[]
	{
		Stage.Position.Left,
		Stage.Position.Right,
		Stage.Position.Center,
		Stage.Position.Item,
	};
	public bool primaryPenetrate = true;

	/// <summary>
	/// Bonus added to the calculated offense only for attackers whose card ID is in
	/// additionalConditionAttackerCardIDs.
	/// </summary>
	public int additionalOffense;
	public int[] additionalConditionAttackerCardIDs;

	public bool forceAttack = false;

	public Priority priority;

	public override string[] GetInfoLines()
	{
		string[] info = null;

		if( additionalConditionAttackerCardIDs == null )
		{
			info = new string[2];
			info[0] = "Defender:" + defenderPosition;
			info[1] = "Prioirty:" + priority;
		}
		else
		{
			info = new string[4];
			info[0] = "Defender:" + defenderPosition;
			info[1] = "Priority:" + priority;
			info[2] = "additionalOffense:" + additionalOffense;
			info[3] = "additionalConditionsAttackerCardIDs:";
			for( int i=0; i<additionalConditionAttackerCardIDs.Length; i++ )
			{
				if( i > 0 )
				{
					info[3] += ",";
				}
				info[3] += additionalConditionAttackerCardIDs[i].ToString();
			}
		}

		return info;
	}

	protected override void Awake()
	{
		base.Awake();

		// Validation only logs errors; the node still runs with the configured positions.
		if( !Stage.defenderPositions.Contains( defenderPosition ) )
		{
			Dbg.Error( "FlowNode_TryAttack illigal defender position:" + gameObject.name );
		}
		if( attackerPositions == null || attackerPositions.Length <= 0 )
		{
			Dbg.Error( "FlowNode_TryAttack no attacker positions:" + gameObject.name );
		}
		else
		{
			foreach( var p in attackerPositions )
			{
				if( !Stage.attackerPositions.Contains( p ) )
				{
					Dbg.Error( "FlowNode_TryAttack illigal attacker position:" + gameObject.name );
				}
			}
		}
	}

	int SortCompare( Priority prio, Stage.Position target, Card a, Card b )
	{
		// Against Center with primaryPenetrate set, a penetrating card sorts before a
		// non-penetrating one regardless of priority.
		if( primaryPenetrate && target == Stage.Position.Center )
		{
			bool aPenetrate = a.FindSkillOfType( Skill.Type.Penetrate, true ) != null;
			bool bPenetrate = b.FindSkillOfType( Skill.Type.Penetrate, true ) != null;

			if( aPenetrate != bPenetrate )
			{
				return aPenetrate ? -1 : 1;
			}
		}

		int c = 0;

		// Switches on the priority field; Array returns 0, leaving the gathered order. HighStrike
		// example: strikes 2 and 5 give 5 - 2 = 3 > 0, so the card with strike 5 comes first.
		switch( priority )
		{
			case Priority.HighStrike:
				c = b.param.strike - a.param.strike;
				break;
			case Priority.LowStrike:
				c = a.param.strike - b.param.strike;
				break;
			case Priority.HighOffense:
				c = b.param.offense - a.param.offense;
				break;
			case Priority.LowOffense:
				c = a.param.offense - b.param.offense;
				break;
		}

		return c;
	}

	public override void OnActivate( int pinID )
	{
		var player = GetPlayer();

		switch( pinID )
		{
			case FlowNode_TrySoloAttack.PIN_INPUT:
				var opponent = player.fighter.GetAnotherFighter();
				var defenders = opponent.GetCardList( defenderPosition ).cards;
				if( defenders == null || defenders.Count <= 0 )
				{
					ActivateOutputLinks( FlowNode_TrySoloAttack.PIN_NG );
					break;
				}

				bool isFinal = player.engine.phase == Engine.Phase.Final;

				var attackers = new List<Card>();
				foreach( var p in attackerPositions )
				{
					attackers.AddRange( player.fighter.GetCardList( p ).cards );
				}

				// OrderBy is stable, so cards that compare equal keep their position order.
				attackers = attackers.OrderBy( c => c, Comparer<Card>.Create( (Card a,Card b)=>SortCompare(priority,defenderPosition,a,b) ) ).ToList();

				foreach( var d in defenders )
				{
					var defense = player.engine.CalcDefense( d );

					foreach( var a in attackers )
					{
						var aiPoints = a.GetAIPoints();
						if( aiPoints != null )
						{
							bool disable = false;
							foreach( var p in aiPoints )
							{
								if( p.name.Equals("disableAttackIfDeckIsUnder") )
								{
									// A limit of 2 bars this attacker while the deck holds 2 or
									// fewer cards; the life rule compares life the same way.
									if( player.fighter.deck.Count <= p.intParam )
									{
										disable = true;
										break;
									}
								}
								else if( p.name.Equals("disableAttackIfLifeIsUnder") )
								{
									if( player.fighter.life <= p.intParam )
									{
										disable = true;
										break;
									}
								}
							}

							if( disable )
							{
								continue;
							}
						}

						// The check, the offense calculation and the attack all use a one-card
						// list, so only solo attacks are considered.
						var list = new List<Card>();
						list.Add( a );
						var attackNG = player.engine.CanAttack( list, d, isFinal, null );
						if( attackNG != null )
						{	//	おかしい
							continue;
						}

						bool addOffense = false;
						if( additionalConditionAttackerCardIDs != null )
						{
							int cardID = a.GetData().id;
							foreach( var p in additionalConditionAttackerCardIDs )
							{
								if( p == cardID )
								{
									addOffense = true;
									break;
								}
							}
						}

						// Example: defense 5, offense 4 and additionalOffense 1 for a listed card
						// gives 5 >= 5, so it attacks.
						int totalOffence = player.engine.CalcOffense( list );
						if( addOffense )
						{
							totalOffence += additionalOffense;
						}

						// forceAttack skips only the offense check; the AI point limits and
						// CanAttack still apply.
						if( forceAttack || totalOffence >= defense )
						{
							player.engine.Attack( list, d );
							player.Finish();
							return;
						}
					}
				}

				ActivateOutputLinks( FlowNode_TrySoloAttack.PIN_NG );
				break;
		}
	}
}
