/*
 * Makes the acting fighter attack one card of the opposing fighter at defenderPosition, using its
 * own cards from attackerPositions. On success it calls Engine.Attack and Finish; otherwise it
 * fires output pin 11. OnActivate tries up to three strategies in turn. With autoSort on, TrySolo
 * first looks for one card that beats the defense alone. Next, a greedy search grows a group of
 * attackers until their combined offense is enough, and last, TryDestroy uses skills that destroy
 * a monster before attacking. All three share one attacker list, which TrySolo and the autoSort
 * step reorder in place, and all three apply the same deck and life AI point checks.
 */
using UnityEngine;
using System.Collections.Generic;
using BF;

[FlowNode.NodeType("FightAI/Action/Try/Attack", 0xFF4040)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(11, "NG", FlowNode.PinTypes.Output, 11)]
public class FlowNode_TryAttack : FlowNode
{
	/// <summary>
	/// Where the target cards are read from on the opposing fighter; Awake checks it against
	/// Stage.defenderPositions.
	/// </summary>
	public Stage.Position	defenderPosition;
	/// <summary>
	/// Own positions whose cards are gathered, in this order, into the attacker list; with autoSort
	/// off this is also the order in which cards are tried.
	/// </summary>
	public Stage.Position[]	attackerPositions = new Stage.Position[]{ Stage.Position.Left, Stage.Position.Right, Stage.Position.Center, Stage.Position.Item };
	public bool				autoSort = true;
	/// <summary>
	/// Bonus added to the computed offense when a card listed in additionalConditionAttackerCardIDs
	/// takes part; it only changes which attack the node picks.
	/// </summary>
	public int				additionalOffense;
	public int[]			additionalConditionAttackerCardIDs;
	
	/// <summary>
	/// Builds the editor display lines; the bonus and ID lines appear only when the ID array is
	/// set, e.g. IDs {3,7} give "additionalConditionsAttackerCardIDs:3,7".
	/// </summary>
	public override string[] GetInfoLines()
	{
		if (additionalConditionAttackerCardIDs == null)
		{
			return new string[]{ 
				"Defender:"+defenderPosition,
			};
		}
		else
		{
			string	id_str = "additionalConditionsAttackerCardIDs:";
			for (int i = 0; i < additionalConditionAttackerCardIDs.Length; i++)
			{
				if (i > 0)
				{
					id_str += ",";
				}
				id_str += additionalConditionAttackerCardIDs[i].ToString();
			}
			return new string[]{ 
				"Defender:"+defenderPosition,
				"additionalOffense:"+additionalOffense,
				id_str,
			};
		}
	}
	
	/// <summary>
	/// Misconfigured positions are only reported through Dbg.Error; the node is not disabled.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		if (Stage.defenderPositions.Contains(defenderPosition) == false)
		{
			Dbg.Error("FlowNode_TryAttack illigal defender position:"+gameObject.name);
		}
		if (attackerPositions == null ||
			attackerPositions.Length <= 0)
		{
			Dbg.Error("FlowNode_TryAttack no attacker positions:"+gameObject.name);
		}
		else
		{
			foreach (Stage.Position position in attackerPositions)
			{
				if (Stage.attackerPositions.Contains(position) == false)
				{
					Dbg.Error("FlowNode_TryAttack illigal attacker position:"+gameObject.name);
				}
			}
		}
	}

	/// <summary>
	/// Walks the attacker's valid skills that have evoke events and takes the first AI point tagged
	/// destroyMonsterBeforeAttack whose evoke effect passes CheckEffect. It returns the joined
	/// refine results of that skill's first SelectCardN declare effect, or null when no tag
	/// qualifies or every refine is empty. Once a tag passes the check, later skills are not looked
	/// at.
	/// </summary>
	List<Card> GetDestroyableBeforeAttack(Engine engine, Card attacker)
	{
		if (attacker.skills != null)
		{
			foreach (Skill skill in attacker.skills)
			{
				if (skill.isValid == false ||
					skill.data == null ||
					skill.data.evokeEvents == null)
				{
					continue;
				}
				List<AIPoint>	ai_points = skill.GetAIPoints();
				if (ai_points != null)
				{
					foreach (AIPoint i in ai_points)
					{
						if (i.name.Equals("destroyMonsterBeforeAttack") == false)
						{
							continue;
						}
						
						CardSelectNG	evokeNG = engine.CheckEffect(null, null, attacker.fighter, attacker, skill, skill.data.evokeEffects, BF.Data.Effect.Type.NOP, CardSelectNG.Type.Evoke, null);
						// A non-null result from CheckEffect means the evoke effect cannot apply
						// now, so this tag is skipped.
						if (evokeNG != null)
						{
							continue;
						}

						foreach (Data.Effect effect in skill.data.declareEffects)
						{
							if (effect.type == BF.Data.Effect.Type.SelectCardN)
							{
								List<Card>	refined = null;
								foreach (Data.CardRefineContainer refine in effect.refines)
								{
									List<Card>	refined_i = engine.RefineCards(attacker, refine.data);
									if (refined_i == null ||
										refined_i.Count <= 0)
									{
										continue;
									}
									if (refined == null)
									{
										refined = refined_i;
									}
									else
									{
										// Lists are joined without removing repeats; TrySolo ranks
										// attackers by the resulting Count.
										refined.AddRange(refined_i);
									}
								}
								return refined;
							}
						}
						return null;
					}
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Sorts attackerList in place for this defender, then attacks with the first card that passes
	/// the AI point checks and CanAttack and either reaches the defense or can destroy the defender
	/// before attacking.
	/// </summary>
	bool TrySolo(FlowNodePlayer player, Card defender, List<Card> attackerList, bool final)
	{
		int	defense = player.engine.CalcDefense(defender);
		// Cards that can destroy more other cards come first (the defender itself is not counted).
		// If both cards reach the defense, the lowest strike goes first against Flag, penetrating
		// cards first against Center, and otherwise the weakest sufficient offense first. A card
		// that reaches the defense beats one that does not, and if neither does, the lower strike
		// goes first.
		attackerList.Sort((a,b)=>{
			List<Card>	a_destroyable = GetDestroyableBeforeAttack(player.engine, a);
			int			a_destroyable_size = (a_destroyable == null) ? 0 : a_destroyable.Count;
			if (a_destroyable != null && a_destroyable.Contains(defender))
			{
				a_destroyable_size--;
			}
			List<Card>	b_destroyable = GetDestroyableBeforeAttack(player.engine, b);
			int			b_destroyable_size = (b_destroyable == null) ? 0 : b_destroyable.Count;
			if (b_destroyable != null && b_destroyable.Contains(defender))
			{
				b_destroyable_size--;
			}
			if (a_destroyable_size != b_destroyable_size)
			{
				return b_destroyable_size - a_destroyable_size;
			}

			int	a_offense = a.param.offense;
			int	b_offense = b.param.offense;
			// The bonus here is added to raw param.offense, while the attack check below uses
			// engine.CalcOffense.
			if (additionalConditionAttackerCardIDs != null)
			{
				int	a_id = a.GetData().id;
				foreach (int id in additionalConditionAttackerCardIDs)
				{
					if (id == a_id)
					{
						a_offense += additionalOffense;
						break;
					}
				}
				int	b_id = b.GetData().id;
				foreach (int id in additionalConditionAttackerCardIDs)
				{
					if (id == b_id)
					{
						b_offense += additionalOffense;
						break;
					}
				}
			}
			if (a_offense >= defense && b_offense >= defense)
			{
				if (defenderPosition == Stage.Position.Flag)
				{
					return a.param.strike - b.param.strike;
				}
				if (defenderPosition == Stage.Position.Center)
				{
					bool	a_penetrate = (a.FindSkillOfType(Data.Skill.Type.Penetrate, true) != null);
					bool	b_penetrate = (b.FindSkillOfType(Data.Skill.Type.Penetrate, true) != null);
					if (a_penetrate != b_penetrate)
					{
						return (a_penetrate ? -1 : 1);
					}
				}
				return a_offense - b_offense;
			}
			else if (a_offense >= defense)
			{
				return -1;
			}
			else if (b_offense >= defense)
			{
				return 1;
			}
			return a.param.strike - b.param.strike;
		});
		foreach (Card attacker in attackerList)
		{
			// With disableAttackIfDeckIsUnder and intParam 3, a deck of 3 or fewer cards skips
			// this card; the life rule works the same way.
			List<AIPoint>	ai_points = attacker.GetAIPoints();
			if (ai_points != null)
			{
				bool	skip = false;
				foreach (AIPoint i in ai_points)
				{
					if (i.name.Equals("disableAttackIfDeckIsUnder"))
					{
						if (player.fighter.deck.Count <= i.intParam)
						{
							skip = true;
							break;
						}
					}
					else if (i.name.Equals("disableAttackIfLifeIsUnder"))
					{
						if (player.fighter.life <= i.intParam)
						{
							skip = true;
							break;
						}
					}
				}
				if (skip == true)
				{
					continue;
				}
			}
			List<Card>	attackers	  = new List<Card>();
			attackers.Add(attacker);
			CardSelectNG	attack_ng = player.engine.CanAttack(attackers, defender, final, null);
			if (attack_ng == null)
			{
				bool	addOffense = false;
				if (additionalConditionAttackerCardIDs != null)
				{
					int	a_id = attacker.GetData().id;
					foreach (int id in additionalConditionAttackerCardIDs)
					{
						if (id == a_id)
						{
							addOffense = true;
							break;
						}
					}
				}
				int	attack = player.engine.CalcOffense(attackers);
				if (addOffense)
				{
					attack += additionalOffense;
				}
				
				List<Card>	destroyable = GetDestroyableBeforeAttack(player.engine, attacker);
				// A card able to destroy the defender before attacking is used even when its
				// offense falls short.
				if (attack >= defense ||
					(destroyable != null && destroyable.Contains(defender)))
				{
					player.engine.Attack(attackers, defender);
					player.Finish();
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Ignores offense and attacks with the first allowed card whose destroy-before-attack targets
	/// include the defender, going through defenders in order and, for each, attackers in list
	/// order.
	/// </summary>
	bool TryDestroy(FlowNodePlayer player, List<Card> defenders, List<Card> attackerList, bool final)
	{
		foreach (Card defender in defenders)
		{
			foreach (Card attacker in attackerList)
			{
				List<AIPoint>	ai_points = attacker.GetAIPoints();
				if (ai_points != null)
				{
					bool	skip = false;
					foreach (AIPoint i in ai_points)
					{
						if (i.name.Equals("disableAttackIfDeckIsUnder"))
						{
							if (player.fighter.deck.Count <= i.intParam)
							{
								skip = true;
								break;
							}
						}
						else if (i.name.Equals("disableAttackIfLifeIsUnder"))
						{
							if (player.fighter.life <= i.intParam)
							{
								skip = true;
								break;
							}
						}
					}
					if (skip == true)
					{
						continue;
					}
				}
				
				List<Card>	destroyable = GetDestroyableBeforeAttack(player.engine, attacker);
				if (destroyable == null ||
					destroyable.Contains(defender) == false)
				{
					continue;
				}
				
				List<Card>	attackers	  = new List<Card>();
				attackers.Add(attacker);
				CardSelectNG	attack_ng = player.engine.CanAttack(attackers, defender, final, null);
				if (attack_ng == null)
				{
					player.engine.Attack(attackers, defender);
					player.Finish();
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Only pin 1 is handled; any other pin does nothing and fires no output.
	/// </summary>
	public override void OnActivate(int pinID)
	{
		FlowNodePlayer	player = GetPlayer();

		switch (pinID)
		{
		case 1:
			{
				Fighter			to_player = player.fighter.GetAnotherFighter();
				List<Card>		defenders = to_player.GetCardList(defenderPosition).cards;
				if (defenders == null || defenders.Count <= 0)
				{
					ActivateOutputLinks(11);
					return;
				}
				bool			final     = (player.engine.phase == Engine.Phase.Final);
				List<Card>		attacker_list = new List<Card>();
				foreach (Stage.Position position in attackerPositions)
				{
					List<Card>	cards	  = player.fighter.GetCardList(position).cards;
					attacker_list.AddRange(cards);
				}
				
				if (autoSort)
				{
					foreach (Card defender_i in defenders)
					{
						// TrySolo re-sorts attacker_list for each defender it is tried against.
						if (TrySolo(player, defender_i, attacker_list, final) == true)
						{
							return;
						}
					}
					// Orders the group search: penetrating cards first against Center, then cards
					// with more remaining attacks, then lowest strike against Flag or lowest
					// offense otherwise.
					attacker_list.Sort((a,b)=>{
						if (defenderPosition == Stage.Position.Center)
						{
							bool	a_penetrate = (a.FindSkillOfType(Data.Skill.Type.Penetrate, true) != null);
							bool	b_penetrate = (b.FindSkillOfType(Data.Skill.Type.Penetrate, true) != null);
							if (a_penetrate != b_penetrate)
							{
								return (a_penetrate ? -1 : 1);
							}
						}

						int	a_restAttackCount = FlowNode_FightAI.GetRestAttackCount(a);
						int	b_restAttackCount = FlowNode_FightAI.GetRestAttackCount(b);
						if (a_restAttackCount != b_restAttackCount)
						{
							return b_restAttackCount - a_restAttackCount;
						}
						if (defenderPosition == Stage.Position.Flag)
						{
							return a.param.strike - b.param.strike;
						}
						return a.param.offense - b.param.offense;
					});
				}

				// Set for each tried group: the bonus applies while the group holds a listed card.
				bool		addOffense = false;
				// Each pass adds every unused, allowed card in turn to the current group and
				// attacks if the group reaches the defense. Otherwise, the first card CanAttack
				// accepted becomes a fixed member and the pass repeats. E.g. with defense 5 and
				// offenses 2 and 3, {2} and {3} fail, 2 is fixed, then {2,3} gives 5 and attacks.
				// A pass with no accepted card ends the search, and each pass fixes a new card.
				foreach (Card defender in defenders)
				{
					int			defense  = player.engine.CalcDefense(defender);
					List<Card>	attackers = new List<Card>();
					for ( ; ; )
					{
						Card		candidate = null;
						foreach (Card attacker_i in attacker_list)
						{
							if (attackers.Contains(attacker_i))
							{
								continue;
							}
							
							List<AIPoint>	ai_points = attacker_i.GetAIPoints();
							if (ai_points != null)
							{
								bool	skip = false;
								foreach (AIPoint i in ai_points)
								{
									if (i.name.Equals("disableAttackIfDeckIsUnder"))
									{
										if (player.fighter.deck.Count <= i.intParam)
										{
											skip = true;
											break;
										}
									}
									else if (i.name.Equals("disableAttackIfLifeIsUnder"))
									{
										if (player.fighter.life <= i.intParam)
										{
											skip = true;
											break;
										}
									}
								}
								if (skip == true)
								{
									continue;
								}
							}
							
							attackers.Add(attacker_i);
							CardSelectNG	attack_ng = player.engine.CanAttack(attackers, defender, final, null);
							// A rejected card is taken back out so the group stays unchanged for
							// the next card.
							if (attack_ng != null)
							{
								attackers.Remove(attacker_i);
								continue;
							}
							if (candidate == null)
							{
								candidate = attacker_i;
							}
							addOffense = false;
							if (additionalConditionAttackerCardIDs != null)
							{
								foreach (Card member in attackers)
								{
									if (additionalConditionAttackerCardIDs.Contains(member.GetData().id))
									{
										addOffense = true;
									}
								}
							}
							int	attack	  = player.engine.CalcOffense(attackers);
							if (addOffense)
							{
								attack += additionalOffense;
							}
							if (attack >= defense)
							{
								player.engine.Attack(attackers, defender);
								player.Finish();
								return;
							}
							else
							{
								// Removed again so the later cards of this pass are tried against
								// the same fixed group.
								attackers.Remove(attacker_i);
							}
						}
						if (candidate == null)
						{
							break;
						}
						else
						{
							attackers.Add(candidate);
						}
					}
				}
				if (TryDestroy(player, defenders, attacker_list, final) == true)
				{
					return;
				}
				ActivateOutputLinks(11);
			}
			break;
		}
	}
}
