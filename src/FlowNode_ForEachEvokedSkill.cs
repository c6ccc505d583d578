using System.Collections.Generic;
using BF;

[FlowNode.Pin(100, "Each", FlowNode.PinTypes.Output, 100), FlowNode.NodeType("FightAI/ForEach/EvokedSkill", 65535), FlowNode.Pin(1, "Start", FlowNode.PinTypes.Input, 1), FlowNode.Pin(101, "Completed", FlowNode.PinTypes.Output, 101)]
public class FlowNode_ForEachEvokedSkill : FlowNode
{
    public string evokedSkillVariableName;

    public override string[] GetInfoLines()
    {
        return new string[] { "LoopEvokedSkill:@" + this.evokedSkillVariableName };
    }

    protected override void Awake()
    {
        base.Awake();
        if (string.IsNullOrEmpty(this.evokedSkillVariableName))
        {
            Dbg.Error("FlowNode_ForEachEvokedSkill no evokedSkill:" + base.gameObject.name);
        }
    }

    public override void OnActivate(int pinID)
    {
        if (pinID == 1)
        {
            FlowNodePlayer player = base.GetPlayer();
            List<Fighter.EvokedSkill> evokedSkills = player.evokedSkills;
            if (evokedSkills != null)
            {
                for (int i = 0; i < evokedSkills.Count; i++)
                {
                    // The loop variable holds the list index, not a skill, so later nodes must
                    // look it up in the same list.
                    player.Set(this.evokedSkillVariableName, i);
                    base.ActivateOutputLinks(100);
                    if (player.isFinish)
                    {
                        return;
                    }
                }
            }
            base.ActivateOutputLinks(101);
        }
    }
}
