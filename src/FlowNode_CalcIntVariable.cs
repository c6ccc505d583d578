/*
 * Flow-graph node that combines integers A and B into player variable C. Each operand is the fixed
 * value, or the player variable of that name when a variable name is set. The input pin that fires
 * picks the operation, then the result is stored in C and output 100 fires.
 */
using BF;

[FlowNode.NodeType("Variable/CalcInt", 0x7FE5)][FlowNode.Pin(1, "A+B->C", FlowNode.PinTypes.Input, 1)][FlowNode.Pin(2, "A-B->C", FlowNode.PinTypes.Input, 2)][FlowNode.Pin(3, "AxB->C", FlowNode.PinTypes.Input, 3)][FlowNode.Pin(4, "A/B->C", FlowNode.PinTypes.Input, 4)][FlowNode.Pin(5, "A%B->C", FlowNode.PinTypes.Input, 5)][FlowNode.Pin(100, "Output", FlowNode.PinTypes.Output, 100)]
public class FlowNode_CalcIntVariable : FlowNode
{
	public string variableNameA;

	public int valueA;

	public string variableNameB;

	public int valueB;

	public string variableNameC;

	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"A:" + (string.IsNullOrEmpty(this.variableNameA) ? this.valueA.ToString() : ("@" + this.variableNameA)),
			"B:" + (string.IsNullOrEmpty(this.variableNameB) ? this.valueB.ToString() : ("@" + this.variableNameB)),
			"C:" + this.variableNameC
		};
	}

	protected override void Awake()
	{
		base.Awake();
		if (string.IsNullOrEmpty(this.variableNameC))
		{
			Dbg.Error("FlowNode_CalcIntVariable no C:" + base.gameObject.name);
		}
	}

	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = this.GetPlayer();
		int a = string.IsNullOrEmpty(this.variableNameA) ? this.valueA : player.Get(this.variableNameA).intValue;
		int b = string.IsNullOrEmpty(this.variableNameB) ? this.valueB : player.Get(this.variableNameB).intValue;
		// Any pin outside 1 to 5 leaves value at 0, and that 0 is still stored in C.
		int value = 0;
		switch (pinID)
		{
		case 1:
			value = a + b;
			break;
		case 2:
			value = a - b;
			break;
		case 3:
			value = a * b;
			break;
		case 4:
			// Integer division truncates toward zero: 7 / 2 gives 3 and -7 / 2 gives -3.
			value = a / b;
			break;
		case 5:
			value = a % b;
			break;
		}
		player.Set(this.variableNameC, value);
		base.ActivateOutputLinks(100);
	}
}
