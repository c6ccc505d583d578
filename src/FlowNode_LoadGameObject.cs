/*
 * Loads a GameObject prefab by path and instantiates it. Pin 10 loads it as a built-in resource
 * and pin 11 loads it from an asset bundle. The node can store the instance in a player variable,
 * then fires Output.
 */
using UnityEngine;

[FlowNode.NodeType("GameObject/Load", 32741)]
[FlowNode.Pin(10, "BuiltIn", FlowNode.PinTypes.Input, 10)]
[FlowNode.Pin(11, "AssetBundle", FlowNode.PinTypes.Input, 11)]
[FlowNode.Pin(1, "Output", FlowNode.PinTypes.Output, 1)]
public class FlowNode_LoadGameObject : FlowNode {

	public GameObject parent;
	[ShowInInfo]
	public string path;
	public string targetVariableName;

	public override void OnActivate(int pinID)
	{
		switch(pinID)
		{
		case 10:
		case 11:
			{
				GameObject prefab = pinID == 11? ResourceManager.Instance.LoadABAsset<GameObject>(path):ResourceManager.Instance.Load<GameObject>(path);
				GameObject go = prefab == null? null:GameObject.Instantiate(prefab) as GameObject;
				// If the load or the instantiate fails, the node logs an error and returns without
				// firing Output, so the flow stops here.
				if(null==go)
				{
					Dbg.Error("can't instantiate prefab:" + path);
					return;
				}
				// With no parent set, the object goes under this node's own transform; false keeps
				// the prefab's local pose.
				go.transform.SetParent(parent == null? transform:parent.transform, false);
				if( !string.IsNullOrEmpty(targetVariableName) )
				{
					FlowNodePlayer player = GetPlayer();
					player.Set(targetVariableName, go);
				}
				ActivateOutputLinks(1);
			}
			break;
		}
	}
}
