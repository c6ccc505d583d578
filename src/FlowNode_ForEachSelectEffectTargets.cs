using BF;

[FlowNode.Pin(200, "Completed", FlowNode.PinTypes.Output, 200), FlowNode.Pin(100, "EachSelectTargetAction", FlowNode.PinTypes.Output, 100), FlowNode.Pin(999, "CanNotSelect", FlowNode.PinTypes.Output, 999), FlowNode.Pin(8, "SelectActionAndTargets", FlowNode.PinTypes.Input, 8), FlowNode.NodeType("FightAI/ForEach/SelectEffectTargets", 0xFFA0A0)]
public class FlowNode_ForEachSelectEffectTargets : FlowNode
{
    public string selectTargetActionVariableName;
    public string selectTargetActionSelectNumVariableName;

    protected override void Awake()
    {
        base.Awake();
        if (string.IsNullOrEmpty(this.selectTargetActionVariableName))
        {
            Dbg.Error("FlowNode_ForEachSelectEffectTargets no action:" + base.gameObject.name);
        }
        if (string.IsNullOrEmpty(this.selectTargetActionSelectNumVariableName))
        {
            Dbg.Error("FlowNode_ForEachSelectEffectTargets no selectNum:" + base.gameObject.name);
        }
    }

    private void CallEach(FlowNodePlayer player, Engine.EffectWork work)
    {
        if ((work != null) && (work.selectTargetActions != null))
        {
            for (int i = 0; i < work.selectTargetActions.Count; i++)
            {
                Engine.SelectTargetAction action = work.selectTargetActions[i];
                // Each action's index and its required count are set before Each fires, so nodes
                // downstream can read both.
                player.Set(this.selectTargetActionVariableName, i);
                player.Set(this.selectTargetActionSelectNumVariableName, action.num);
                base.ActivateOutputLinks(100);
                if (player.isFinish)
                {
                    return;
                }
            }
        }
        base.ActivateOutputLinks(200);
    }

    public override string[] GetInfoLines()
    {
        return new string[] { "LoopSelectTargetAction:@" + this.selectTargetActionVariableName, "LoopSelectTargetActionSelectNum:@" + this.selectTargetActionSelectNumVariableName };
    }

    public override void OnActivate(int pinID)
    {
        FlowNodePlayer player = base.GetPlayer();
        if (pinID == 8)
        {
            this.CallEach(player, player.work);
        }
    }
}
