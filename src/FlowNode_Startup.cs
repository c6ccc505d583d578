using UnityEngine;

/// <summary>
/// アセット開始
/// </summary>
[FlowNode.NodeType("Event/Startup", 0xe57f)]
[FlowNode.Pin(1, "Output", FlowNode.PinTypes.Output, 0)]
public class FlowNode_Startup : FlowNode {
	/// <summary>
	/// Start()よりも前に起動する
	/// </summary>
	void Awake() {
		base.Awake();
		// 初期化だけはAwakeで行う
		enabled = true;
	}

	// Use this for initialization
	void Start () {
		enabled = false;
		// 各フローの初期化
		ActivateOutputLinks(1);
	}
	
}
