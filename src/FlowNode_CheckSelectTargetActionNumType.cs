/*
 * Reads an index from a named player variable, picks that entry of the current work's
 * selectTargetActions, and fires an output by its count rule: exact count to 20, at most to 21, at
 * least to 22.
 */
using UnityEngine;
using BF;

[FlowNode.Pin(1, "Check", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(20, "JustN", FlowNode.PinTypes.Output, 20)]
[FlowNode.Pin(21, "LessEqualN", FlowNode.PinTypes.Output, 21)]
[FlowNode.Pin(22, "GreaterEqualN", FlowNode.PinTypes.Output, 22)]
[FlowNode.NodeType("FightAI/Check/SelectTargetAction/NumType", 0x7FE5)]
public class FlowNode_CheckSelectTargetActionNumType : FlowNode
{
	public string actionVariableName;

	#region Editor

	public override string[] GetInfoLines()
	{
		return new string[1] {
				"SelectTargetAction:@" + actionVariableName,
			};
	}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();
		if(string.IsNullOrEmpty(actionVariableName)){
			Dbg.Error("FlowNode_CheckSelectTargetActionNumType no action:" + gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer();

		switch(pinID){
		case 1:
			{
				// The variable holds a position in player.work.selectTargetActions, so work must
				// be set and the index valid before this node runs.
				int actionIndex = player.Get(actionVariableName).intValue;
				var action = player.work.selectTargetActions[actionIndex];
				// A numType other than these three fires none of the outputs 20 to 22.
				switch(action.numType){
				case Engine.SelectTargetAction.NumType.Equal:
					ActivateOutputLinks(20);
					break;
				case Engine.SelectTargetAction.NumType.LessEqual:
					ActivateOutputLinks(21);
					break;
				case Engine.SelectTargetAction.NumType.GreaterEqual:
					ActivateOutputLinks(22);
					break;
				}
			}
			break;
		}
		ActivateOutputLinks(1);
	}

	#endregion
}
