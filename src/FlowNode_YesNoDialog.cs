/// <summary>
/// 	Yes/Noダイアログ
/// </summary>
[FlowNode.NodeType("Dialog/YesNo", 0x7fe5)]
[FlowNode.Pin(10, "Input", FlowNode.PinTypes.Input, 0)]
[FlowNode.Pin(1, "Yes", FlowNode.PinTypes.Output, 1)]
[FlowNode.Pin(2, "No", FlowNode.PinTypes.Output, 2)]
public class FlowNode_YesNoDialog : FlowNode {
	[ShowInInfo]
	public string message;
	public UIRoot.Layer layer;
	private YesNoDialog dialog;

	public override void OnActivate(int pinID) {
		dialog = YesNoDialog.Open(layer, message,
			(flag) => {
				// Cleared on answer, so OnDestroy only closes a dialog that is still waiting.
				dialog = null;
				ActivateOutputLinks(flag ? 1 : 2);
			});
	}

	void OnDestroy() {
		if (dialog != null) {
			dialog.Close();
			dialog = null;
		}
		base.OnDestroy();
	}
}
