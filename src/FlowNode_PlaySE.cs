/*
 * Plays a sound effect on pin 1 after blocking each listed effect for the current frame. It
 * remembers whether a looping sound was started, so that destroying the node stops that sound.
 */
using UnityEngine;

[FlowNode.NodeType("Sound/PlaySE", 32741)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)]
public class FlowNode_PlaySE : FlowNode {

	public string SEName;
	public bool loop;
	/// <summary>
	/// Set only when a looping play starts; OnDestroy reads it to decide whether to stop SEName.
	/// </summary>
	private bool stopOnDestroy = false;
	public string[] disableSENames;
	
	#region abstract method override

	public override string[] GetInfoLines()
	{
		return new string[]{
			"CueName:" + SEName,
			"Loop:" + loop
		};
	}
	
	protected override void Awake()
	{
		base.Awake();
		if(string.IsNullOrEmpty(SEName))
		{
			Dbg.Error("FlowNode_PlaySE no se:" + gameObject.name);
		}
	}

	void OnDestroy()
	{
		if(stopOnDestroy)
		{
			SEManager.Instance.Stop(SEName);
		}
		base.OnDestroy();
	}

	public override void OnActivate(int pinID)
	{
		if(pinID != 1 )
			return;

		if(disableSENames != null)
		{
			foreach( string name in disableSENames ){
				SEManager.Instance.DisablePlayThisFrame(name);
			}
		}
		
		// イントロ付きループSE対応
		bool isLoop = SEManager.Instance.isLoop(SEName);
		// A cue the manager reports as looping goes through Play rather than PlayLoop and takes
		// priority over the loop field; either loop path marks the sound to stop on destroy.
		if (isLoop)
		{
			stopOnDestroy = true;
			SEManager.Instance.Play(SEName, true, 0f);   
		} 
		else if (loop)
		{
			stopOnDestroy = true;
			SEManager.Instance.PlayLoop(SEName);
		}
		else
		{
			SEManager.Instance.Play(SEName, true, 0f);
		}
		
		ActivateOutputLinks(10);
	}
	
	#endregion	// abstract method override
}
