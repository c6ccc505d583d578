/*
 * Casts one of the player's evoked skills, chosen by skill ID, by an index stored in a flow
 * variable, or by trying each Cast or CounterCast skill in turn. TryCast requires CanCast to
 * return null and checks AI points. It then prepares the cost work and the skill work, the latter
 * targeted by this node's settings, before Engine.Cast and Finish. If nothing is cast, output pin
 * 11 fires.
 */
using UnityEngine;
using System.Collections.Generic;
using BF;

[FlowNode.NodeType("FightAI/Action/Try/Cast", 0xFF4040)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(11, "NG", FlowNode.PinTypes.Output, 11)]
public class FlowNode_TryCast : FlowNode
{
	public enum Type
	{
		SkillID,
		EvokedSkill,
		Any,
	}
	public Type							type	  = Type.Any;
	public int							skillID;
	public string						evokedSkillVariableName;
	public FlowNode_FightAI.EffectTargetType
										targetType;
	public string						targetCardVariableName;
	public int							targetCardMinAIPoint;
	public bool							targetOnlyBattle;
	public int[]						targetCardIDs;
	/// <summary>
	/// Position passed to SetupEffectWork for the skill work.
	/// </summary>
	public Stage.Position				callPosition = Stage.Position.Center;
	
	public override string[] GetInfoLines()
	{
		string	type_str;
		switch (type)
		{
		case Type.SkillID:		type_str = "SkillID:"+skillID;break;
		case Type.EvokedSkill:	type_str = "EvokedSkill:@"+evokedSkillVariableName;break;
		default:				type_str = "EvokedSkill:Any";break;
		}
		return new string[]{ 
			type_str,
			"TargetType:"+targetType,
			"TargetCard:@"+targetCardVariableName,
			"CallPosition:"+callPosition,
		};
	}
	/// <summary>
	/// Logs a Dbg.Error when EvokedSkill is chosen without a variable name; the node still runs.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		if (type == Type.EvokedSkill && string.IsNullOrEmpty(evokedSkillVariableName))
		{
			Dbg.Error("FlowNode_TryCast no evokedSkill:"+gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer	player = GetPlayer();
		bool			casted = false;
		switch (type)
		{
		case Type.SkillID:
			if (player.evokedSkills != null)
			{
				foreach (Fighter.EvokedSkill evokedSkill in player.evokedSkills)
				{
					// Only the first skill with skillID is tried.
					if (evokedSkill.skill.data.id == skillID)
					{
						casted = TryCast(player, evokedSkill);
						break;
					}
				}
			}
			break;
			
		case Type.EvokedSkill:
			if (player.evokedSkills != null)
			{
				// The variable holds an index into player.evokedSkills.
				int					idx		= player.Get(evokedSkillVariableName).intValue;
				Fighter.EvokedSkill	es		= player.evokedSkills[idx];
				casted		 = TryCast(player, es);
			}
			break;

		case Type.Any:
			if (player.evokedSkills != null &&
				player.evokedSkills.Count > 0)
			{
				foreach (Fighter.EvokedSkill evokedSkill in player.evokedSkills)
				{
					// Skills of any other usage are passed over.
					switch (evokedSkill.skill.data.usage)
					{
					case Data.Skill.Usage.Cast:
					case Data.Skill.Usage.CounterCast:
						break;
					default:
						continue;
					}
					casted		 = TryCast(player, evokedSkill);
					if (casted)
					{
						break;
					}
				}
			}
			break;
		}

		if (casted == false)
		{
			ActivateOutputLinks(11);
		}
	}

	bool TryCast(FlowNodePlayer player, Fighter.EvokedSkill evokedSkill)
	{
		// Any non-null result refuses the cast, whether fatal or not.
		CardSelectNG	cast_ng = player.engine.CanCast(player.fighter, evokedSkill, null);
		if (cast_ng != null)
		{
			return false;
		}

		List<AIPoint>		ai_points = evokedSkill.card.GetAIPoints();
		if (ai_points != null)
		{
			foreach (AIPoint i in ai_points)
			{
				// E.g. disableCastIfLifeIsUnder with intParam 2 blocks the cast at life 2 or less;
				// the deck rule works the same way.
				if (i.name.Equals("disableCastIfDeckIsUnder"))
				{
					if (player.fighter.deck.Count <= i.intParam)
					{
						return false;
					}
				}
				else if (i.name.Equals("disableCastIfLifeIsUnder"))
				{
					if (player.fighter.life <= i.intParam)
					{
						return false;
					}
				}
			}
		}
		
		Engine.CancelType	cancelType;
		Engine.EffectWork	ew_cost = player.engine.CreatePayCostWork(player.fighter, evokedSkill.card, Data.Card.Cost.Type.Cast, out cancelType);
		if (cancelType != Engine.CancelType.NOP)
		{
			return false;
		}
		// The cost work uses Any targets at Center, while the skill work below uses targetType,
		// callPosition, a copy of targetCardIDs, targetCardMinAIPoint and targetOnlyBattle.
		if (FlowNode_FightAI.SetupEffectWork(player, ew_cost, FlowNode_FightAI.EffectTargetType.Any, Stage.Position.Center, null, null, 0, false, false) == false)
		{
			return false;
		}
		Engine.EffectWork	ew    = player.engine.CreateSkillWork(player.fighter, evokedSkill, out cancelType);
		if (cancelType != Engine.CancelType.NOP)
		{
			return false;
		}
		if (FlowNode_FightAI.SetupEffectWork(player, ew, targetType, callPosition, (targetCardIDs != null) ? new List<int>(targetCardIDs) : null, null, targetCardMinAIPoint, targetOnlyBattle, false) == false)
		{
			return false;
		}
		player.engine.Cast(player.fighter, evokedSkill, ew_cost, ew);
		player.Finish();
		return true;
	}
}
