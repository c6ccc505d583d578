/*
 * Flow-graph node that copies A into player variable B on pin 1. A is strValueA when that is
 * non-empty, else the variable named by variableNameA, else valueA.
 */
using BF;

[FlowNode.NodeType("Variable/Set", 0x7FE5)] [FlowNode.Pin(1, "A->B", FlowNode.PinTypes.Input, 1)] [FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_SetVariable : FlowNode
{
	public string variableNameA;

	public int valueA;

	public string strValueA;

	public string variableNameB;

	public override string[] GetInfoLines()
	{
		string text = null;
		if (!string.IsNullOrEmpty(this.strValueA))
		{
			text = "\"" + this.strValueA + "\"";
		}
		else
		{
			text = (string.IsNullOrEmpty(this.variableNameA) ? this.valueA.ToString() : ("@" + this.variableNameA));
		}
		return new string[]
		{
			"A:" + text,
			"B:@" + this.variableNameB
		};
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.variableNameB))
		{
			Dbg.Error("FlowNode_SetVariable no B:" + base.gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		if (pinID == 1)
		{
			FlowNodePlayer player = this.GetPlayer();
			// A non-empty strValueA wins over both integer sources, so B is given the string.
			if (!string.IsNullOrEmpty(this.strValueA))
			{
				player.Set(this.variableNameB, this.strValueA);
			}
			else
			{
				int value = string.IsNullOrEmpty(this.variableNameA) ? this.valueA : player.Get(this.variableNameA).intValue;
				player.Set(this.variableNameB, value);
			}
		}
		// Output 10 fires for every pin, including pins that skip the copy.
		base.ActivateOutputLinks(10);
	}
}
