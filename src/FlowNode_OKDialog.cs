/// <summary>
/// 	OKダイアログ
/// </summary>
[FlowNode.NodeType("Dialog/OK", 0x7fe5)]
[FlowNode.Pin(10, "Input", FlowNode.PinTypes.Input, 0)]
[FlowNode.Pin(1, "Output", FlowNode.PinTypes.Output, 1)]
public class FlowNode_OKDialog : FlowNode {
	[ShowInInfo]
	public string message;
	public UIRoot.Layer layer;
	private OKDialog dialog;

	public override void OnActivate(int pinID) {
		dialog = OKDialog.Open(layer, message,
			() => {
				// Cleared on answer, so OnDestroy only closes a dialog that is still waiting.
				dialog = null;
				ActivateOutputLinks(1);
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
