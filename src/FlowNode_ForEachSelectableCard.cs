using BF;

[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1), FlowNode.Pin(100, "Each", FlowNode.PinTypes.Output, 100), FlowNode.NodeType("FightAI/ForEach/SelectableCard", 65535), FlowNode.Pin(101, "Completed", FlowNode.PinTypes.Output, 101)]
public class FlowNode_ForEachSelectableCard : FlowNode
{
    public string selectTargetActionVariableName;
    public string cardVariableName;

    public override string[] GetInfoLines()
    {
        return new string[] { "SelectTargetAction:@" + this.selectTargetActionVariableName, "LoopCard:@" + this.cardVariableName };
    }

    protected override void Awake()
    {
        base.Awake();
        if (string.IsNullOrEmpty(this.cardVariableName))
        {
            Dbg.Error("FlowNode_ForEachSelectableCard no card:" + base.gameObject.name);
        }
    }

    public override void OnActivate(int pinID)
    {
        if (pinID == 1)
        {
            FlowNodePlayer player = base.GetPlayer();
            int intValue = player.Get(this.selectTargetActionVariableName).intValue;
            // The action variable is used as an index into the work's action list, so it has to
            // hold a valid index when work is present.
            Engine.SelectTargetAction action = ((player.work == null) || (player.work.selectTargetActions == null)) ? null : player.work.selectTargetActions[intValue];
            if (action != null)
            {
                foreach (Card card in action.selectableCards)
                {
                    player.Set(this.cardVariableName, card.uniqueID);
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
