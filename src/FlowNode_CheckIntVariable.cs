/*
 * Flow-graph node that compares integers A and B and branches on the result. Each operand is the
 * fixed value, or the player variable of that name when a variable name is set. The input pin
 * picks the comparison, and output 100 (Yes) or 101 (No) fires.
 */
using BF;

[FlowNode.NodeType("Variable/CheckInt", 0x7FE5)][FlowNode.Pin(1, "A==B", FlowNode.PinTypes.Input, 1)][FlowNode.Pin(2, "A<B", FlowNode.PinTypes.Input, 2)][FlowNode.Pin(3, "A<=B", FlowNode.PinTypes.Input, 3)][FlowNode.Pin(4, "A>B", FlowNode.PinTypes.Input, 4)][FlowNode.Pin(5, "A>=B", FlowNode.PinTypes.Input, 5)][FlowNode.Pin(6, "A!=B", FlowNode.PinTypes.Input, 6)][FlowNode.Pin(100, "Yes", FlowNode.PinTypes.Output, 100)][FlowNode.Pin(101, "No", FlowNode.PinTypes.Output, 101)]
public class FlowNode_CheckIntVariable : FlowNode
{
	public string variableNameA;

	public int valueA;

	public string variableNameB;

	public int valueB;

	public override string[] GetInfoLines()
	{
		return new string[]
		{
			"A:" + (string.IsNullOrEmpty(this.variableNameA) ? this.valueA.ToString() : ("@" + this.variableNameA)),
			"B:" + (string.IsNullOrEmpty(this.variableNameB) ? this.valueB.ToString() : ("@" + this.variableNameB))
		};
	}

	protected override void Awake()
	{
		base.Awake();
		// Logged only when both operands are fixed values; one named variable is enough to pass.
		if (string.IsNullOrEmpty(this.variableNameA) && string.IsNullOrEmpty(this.variableNameB))
		{
			Dbg.Error("FlowNode_CheckIntVariable no variables:" + base.gameObject.name);
		}
	}

	/// <summary>
	/// An unknown pin leaves yes false, so it takes the No output.
	/// </summary>
	public override void OnActivate(int pinID)
	{
		bool yes = false;
		FlowNodePlayer player = this.GetPlayer();
		// Example: variableNameA is empty with valueA 3, and variableNameB names a variable
		// holding 5. Pin 2 tests 3 < 5, so Yes fires.
		int a = string.IsNullOrEmpty(this.variableNameA) ? this.valueA : player.Get(this.variableNameA).intValue;
		int b = string.IsNullOrEmpty(this.variableNameB) ? this.valueB : player.Get(this.variableNameB).intValue;
		switch (pinID)
		{
		case 1:
			yes = (a == b);
			break;
		case 2:
			yes = (a < b);
			break;
		case 3:
			yes = (a <= b);
			break;
		case 4:
			yes = (a > b);
			break;
		case 5:
			yes = (a >= b);
			break;
		case 6:
			yes = !(a == b);
			break;
		}
		base.ActivateOutputLinks(yes ? 100 : 101);
	}
}
