/*
 * Classifies an evoked skill by its usage. A named player variable holds an index into the
 * player's evokedSkills, and the skill data's usage selects Cast 1, CounterCast 2, Launch 3,
 * CounterLaunch 4, or Others 0 for anything else.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(100, "Check", FlowNode.PinTypes.Input, 100)]
[FlowNode.Pin(0, "Others", FlowNode.PinTypes.Output, 0)]
[FlowNode.Pin(1, "Cast", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "CounterCast", FlowNode.PinTypes.Output, 2)]
[FlowNode.Pin(3, "Launch", FlowNode.PinTypes.Output, 3)]
[FlowNode.Pin(4, "CounterLaunch", FlowNode.PinTypes.Output, 4)]
[FlowNode.NodeType("FightAI/Check/EvokedSkill/Usage", 0x7FE5)]
public class FlowNode_CheckEvokedSkillUsage : FlowNode
{
	public string evokedSkillVariableName;

	#region Editor

	public override string[] GetInfoLines()
	{
		return new string[1] {
				"EvokedSkill:@" + evokedSkillVariableName,
			};
	}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();
		if(string.IsNullOrEmpty(evokedSkillVariableName)){
			Dbg.Error("FlowNode_CheckEvokedSkillUsage no evokedSkill:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		switch(pinID){
		case 100:
			{
				// The variable stores a position in evokedSkills, not a card or skill ID, so it
				// must be a valid position there when this runs.
				int index = player.Get(evokedSkillVariableName).intValue;
				var evokedSkill = player.evokedSkills[index];
				switch(evokedSkill.skill.data.usage){
				case Data.Skill.Usage.Cast:
					ActivateOutputLinks(1);
					break;
				case Data.Skill.Usage.CounterCast:
					ActivateOutputLinks(2);
					break;
				case Data.Skill.Usage.Launch:
					ActivateOutputLinks(3);
					break;
				case Data.Skill.Usage.CounterLaunch:
					ActivateOutputLinks(4);
					break;
				// Usages other than the four listed go to output 0.
				default:
					ActivateOutputLinks(0);
					break;
				}
			}
			break;
		}
	}

	#endregion
}
