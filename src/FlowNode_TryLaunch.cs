/*
 * Launches one of the player's evoked skills: the first with a given skill ID, the one whose index
 * is stored in a player variable, or the first usable one that fits the current AI mode. TryLaunch
 * asks CanLaunch, builds the skill work, sets up targets from the node's fields, then launches and
 * finishes the player. Auto-usage skills go ahead even when the skill work reports a cancel or
 * target setup fails. Whenever nothing is launched, the NG pin fires.
 */
using System.Collections.Generic;
using BF;
using Engine = BF.Engine;
using CancelType = BF.Engine.CancelType;
using EvokedSkill = BF.Fighter.EvokedSkill;
using Skill = BF.Data.Skill;

[FlowNode.NodeType("FightAI/Action/Try/Launch", 16728128)]
[FlowNode.Pin(FlowNode_TryLaunch.PIN_INPUT, "Input", FlowNode.PinTypes.Input, FlowNode_TryLaunch.PIN_INPUT)]
[FlowNode.Pin(FlowNode_TryLaunch.PIN_NG, "NG", FlowNode.PinTypes.Output, FlowNode_TryLaunch.PIN_NG)]
public class FlowNode_TryLaunch : FlowNode
{
	public const int PIN_INPUT = 1;
	public const int PIN_NG = 11;

	public enum Type
	{
		SkillID,
		EvokedSkill,
		Any,
	}
	public Type type = Type.Any;
	public int skillID;
	public string evokedSkillVariableName;

	public FlowNode_FightAI.EffectTargetType targetType;

	public int[] targetCardIDs;
	/// <summary>
	/// Passed to SetupEffectWork along with targetCardIDs, which is copied into a new list on each
	/// launch.
	/// </summary>
	public bool limitedIDs = false;

	public BF.Stage.Position callPosition = BF.Stage.Position.Center;

	public override string[] GetInfoLines()
	{
		var infoLines = new string[]
		{
			null,
			"TargetType:" + targetType,
			"TargetCardIDs:",
			"CallPosition:" + callPosition,
		};

		switch( type )
		{
			case Type.SkillID:
				infoLines[0] = "SkillID:" + skillID;
				break;
			case Type.EvokedSkill:
				infoLines[0] = "EvokedSkill:@" + evokedSkillVariableName;
				break;
			default:
				infoLines[0] = "EvokedSkill:Any";
				break;
		}

		// Joins the IDs with commas onto the third info line, so IDs 3 and 7 give
		// "TargetCardIDs:3,7".
		if( targetCardIDs != null )
		{
			for( int i=0; i<targetCardIDs.Length; i++ )
			{
				if( i > 0 )
				{
					infoLines[2] += ",";
				}
				infoLines[2] += targetCardIDs[i].ToString();
			}
		}

		return infoLines;
	}

	protected override void Awake()
	{
		base.Awake();

		// Only the EvokedSkill mode reads a variable, so the name is checked for that mode alone.
		if( type == Type.EvokedSkill )
		{
			if( string.IsNullOrEmpty( evokedSkillVariableName ) )
			{
				Dbg.Error( "FlowNode_TryLaunch no evokedSkill:" + gameObject.name );
			}
		}
	}

	public override void OnActivate( int pinID )
	{
		var player = GetPlayer();

		bool doLaunch = false;

		switch( type )
		{
			case Type.SkillID:
				if( player.evokedSkills != null )
				{
					foreach( var skill in player.evokedSkills )
					{	//	最初に見つけた回数残りのスキルが対象
						if( skill.skill.data.id == skillID )
						{	//	未使用のことに注意
							doLaunch = TryLaunch( player, skill );
							break;
						}
					}
				}
				break;
			case Type.EvokedSkill:
				if( player.evokedSkills != null )
				{
					// The variable's int value is used as an index into player.evokedSkills.
					int index = player.Get( evokedSkillVariableName ).intValue;
					var evokedSkill = player.evokedSkills[index];
					doLaunch = TryLaunch( player, evokedSkill );
				}
				break;
			case Type.Any:
				if( player.evokedSkills != null && player.evokedSkills.Count > 0 )
				{
					foreach( var evokedSkill in player.evokedSkills )
					{
						// In SelectEvokedAutoSkill mode only Auto skills are tried; in any other
						// mode only Launch and CounterLaunch skills are.
						if( player.currentAIType == FlowNode_FightAI.Type.SelectEvokedAutoSkill )
						{	//	Autoのみ
							if( evokedSkill.skill.data.usage != Skill.Usage.Auto )
							{
								continue;
							}
						}
						else
						{	//	Launch/CounterLaunch
							switch( evokedSkill.skill.data.usage )
							{
								case Skill.Usage.Launch:
								case Skill.Usage.CounterLaunch:
									break;
								default:
									continue;
							}
						}

						doLaunch = TryLaunch( player, evokedSkill );

						if( doLaunch )
						{
							break;
						}
					}
				}
				break;
		}

		if( !doLaunch )
		{
			ActivateOutputLinks( FlowNode_TryLaunch.PIN_NG );
		}
	}

	private bool TryLaunch( FlowNodePlayer player, EvokedSkill evokedSkill )
	{
		// Evoke終了してるのに呼んでると死ぬ
		var ng = player.engine.CanLaunch( player.fighter, evokedSkill, null );
		if( ng != null )
		{
			return false;
		}

		CancelType cancelType = CancelType.NOP;

		//　スキルを使用
		Engine.EffectWork skillLaunch = player.engine.CreateSkillWork( player.fighter, evokedSkill, out cancelType );
		//	スキルを使用しないと裏向きにしない
		if( cancelType != CancelType.NOP && evokedSkill.skill.data.usage != Skill.Usage.Auto )
		{	//	使用不可
			return false;
		}

		//　効果対象を登録
		if( !FlowNode_FightAI.SetupEffectWork( player, skillLaunch, targetType, callPosition,
			( targetCardIDs != null ) ? new List<int>( targetCardIDs ) : null, null, 0, false, limitedIDs ) && evokedSkill.skill.data.usage != Skill.Usage.Auto )
		{	//　効果対象が無い
			return false;
		}

		player.engine.Launch( player.fighter, evokedSkill, skillLaunch );

		player.Finish();
		return true;
	}
}
