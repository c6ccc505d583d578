/*
 * Looks up a select-target action of player.work by the index in the action variable and writes
 * one of its figures into the dest variable. Pin 20 gives the action's num and pin 21 the number
 * of selectable cards. Output then fires.
 */
using UnityEngine;
using UnityEngine.Serialization;

[FlowNode.NodeType("FightAI/Get/SelectTargetAction/Param", 0x007FE5)]
[FlowNode.Pin(1, "Output", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(20, "GetSelectNum", FlowNode.PinTypes.Input, 20)]
[FlowNode.Pin(21, "GetSelectableNum", FlowNode.PinTypes.Input, 21)]
public class FlowNode_GetSelectTargetActionParam : FlowNode
{
	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"SelectTargetAction:@" + this.actionVariableName,
			"Dest:@" + this.getVariableName
		};
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.actionVariableName))
		{
			Dbg.Error("FlowNode_GetSelectTargetActionParam no action:" + base.gameObject.name);
		}
		if (string.IsNullOrEmpty(this.getVariableName))
		{
			Dbg.Error("FlowNode_GetCardParam no dest:" + base.gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = base.GetPlayer();
		// The action is resolved for every pin and only from player.work, using the index that the
		// ForEach nodes write.
		int actionIndex = player.Get(this.actionVariableName).intValue;
		BF.Engine.SelectTargetAction selectTargetAction = player.work.selectTargetActions[actionIndex];
		if (pinID == 20)
		{
			player.Set(this.getVariableName, selectTargetAction.num);
		}
		else if (pinID == 21)
		{
			// A null selectable list counts as 0.
			int selectableNum = (selectTargetAction.selectableCards == null) ? 0 : selectTargetAction.selectableCards.Count;
			player.Set(this.getVariableName, selectableNum);
		}
		// Output fires for every pin; pins other than 20 and 21 write nothing.
		base.ActivateOutputLinks(1);
	}

	public string actionVariableName;

	public string getVariableName;
}
