/*
 * Dims the normal and navigation UI layers and the stage to draw the eye to a chosen UI object, a
 * chosen 3D object and, optionally, a highlighted board area. Pin 1 enables the component, and
 * LateUpdate then reapplies the dimming every frame, which catches renderers that appear or change
 * colour. Any other pin undoes the dimming and disables the component. Each dictionary keeps, per
 * instance ID, the dimmed colour it last wrote, not the original. Restoring divides by fadeRate
 * only where the current colour still equals that record.
 */
using System.Collections.Generic;
        using UnityEngine;

[FlowNode.NodeType("Tutorial/Emphasis", 32741)]
[FlowNode.Pin(1, "On", FlowNode.PinTypes.Input, 1)]
[FlowNode.Pin(2, "Off", FlowNode.PinTypes.Input, 2)]
[FlowNode.Pin(10, "TurnedOn", FlowNode.PinTypes.Output, 10)]
[FlowNode.Pin(11, "TurnedOff", FlowNode.PinTypes.Output, 11)]
public class FlowNode_TutorialEmphasis : FlowNode {

	#region Inspector
	public string emphasysUIGameObjectName;
	public string emphasys3DGameObjectName;
	/// <summary>
	/// Multiplies RGB when dimming and divides RGB when restoring, so it must be non-zero. With
	/// 0.3, a channel of 0.8 becomes 0.24 and then returns to 0.8.
	/// </summary>
	public float fadeRate = 0.3f;
	public string boardGameObjectName = "board 1";
	/// <summary>
	/// Board highlight rectangles indexed by the integer value of Stage.Position. Each one holds
	/// base X, range X, base Z and range Z for the board material.
	/// </summary>
	public Vector4[] stagePositions = new Vector4[]{
		new Vector4(0.0f, 0.0f, 0.0f, 0.0f),			// NONE
		new Vector4(0.0f, 0.1f, -0.23f, 0.12f),		// C
		new Vector4(-0.215f, 0.1f, -0.3f, 0.12f),	// CL
		new Vector4( 0.215f, 0.1f, -0.3f, 0.12f),	// CR
		new Vector4(-0.16f, 0.1f, -0.65f, 0.12f),	// BL
		new Vector4( 0.0f , 0.1f, -0.55f, 0.12f),	// B
		new Vector4( 0.16f, 0.1f, -0.65f, 0.12f),	// BR
		new Vector4( 0.48f, 0.1f, -0.64f, 0.12f),	// CORNER_BR
		new Vector4( 0.48f, 0.1f, -0.40f, 0.12f),	// CORNER_TR
		new Vector4( 0.0f, 0.0f, 0.0f, 0.0f),		// GOAL
		new Vector4(-0.48f, 0.1f, -0.45f, 0.30f),	// TRAP
		new Vector4( 0.0f , 0.1f, -0.55f, 0.12f),	// CROSS	// same as B
		new Vector4( 0.0f, 0.0f, 0.0f, 0.0f),		// FREE
	};
	#endregion
	public BF.Stage.Position emphasysPosition;
	
	/// <summary>
	/// The dimmed colours last written, keyed by instance ID, for the UI layer, the navigation
	/// layer and stage materials. Each starts null and is created on the first LateUpdate.
	/// </summary>
	Dictionary<int,Color> uiColors;
	Dictionary<int,Color> naviColors;
	Dictionary<int,Color> meshColors;

	public override string[] GetInfoLines() {
		string[] info;
		info = new string[3];
		info[0] = "UI:" + emphasysUIGameObjectName;
		info[1] = "3D:" + emphasys3DGameObjectName;
		info[2] = "StagePosition:" + emphasysPosition;
		return info;
	}
	
	#region abstract method override
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	public override void OnActivate(int pinID)
	{
		FlowNodePlayer player = GetPlayer ();
                        
		GameObject uiRoot = UIRoot.Instance.GetLayerRoot(UIRoot.Layer.Normal);
		GameObject naviRoot = UIRoot.Instance.GetLayerRoot(UIRoot.Layer.Navigation);
		var stageRoot = GameObject.Find("StageRoot");
		
		switch(pinID)	// turned on
		{
		// Pin 1 only enables the component; the dimming itself happens in LateUpdate.
		case 1:
			enabled = true;
			ActivateOutputLinks(10);
			break;
		// Restores both UI layers and the stage from their records, then disables the component so
		// LateUpdate stops dimming again.
		default:
			SetUIOff( player, uiRoot, uiColors );
			SetUIOff( player, naviRoot, naviColors );
			SetStageOff( player, stageRoot);
			enabled = false;
			ActivateOutputLinks(11);
			break;
		}
	}

	/// <summary>
	/// Runs only while the component is enabled. Roots are found again each frame, so a replaced
	/// stage or UI is picked up.
	/// </summary>
	void LateUpdate(){	// apply while turned on
		FlowNodePlayer player = GetPlayer ();
                        
		GameObject uiRoot = UIRoot.Instance.GetLayerRoot(UIRoot.Layer.Normal);
		GameObject naviRoot = UIRoot.Instance.GetLayerRoot(UIRoot.Layer.Navigation);

		var stageRoot = GameObject.Find("StageRoot");
		
		uiColors = SetUIOn( player, uiRoot, uiColors );
		naviColors = SetUIOn( player, naviRoot, naviColors );
		SetStageOn( player, stageRoot);
	}

	/// <summary>
	/// Writes the highlight rectangle for pos into the board material. None, or an index outside
	/// stagePositions, gives an all-zero rectangle. Returns false only when board is null.
	/// </summary>
	bool SetBoard(Renderer board, BF.Stage.Position pos){
		if( board == null )
			return false;

		Material m = board.material;
		Vector4 range = Vector4.zero;
		if( pos != BF.Stage.Position.None )
		{
			int index = (int)pos;
			if( 0 <= index && stagePositions != null && index < stagePositions.Length )
			{
				range = stagePositions[index];
			}
		}
			
		m.SetFloat("_BaseX", range.x);
		m.SetFloat("_RangeX", range.y);
		m.SetFloat("_BaseZ", range.z);
		m.SetFloat("_RangeZ", range.w);

		return true;

	}
	/// <summary>
	/// Undoes SetStageOn. The board gets the Free rectangle and post-effect objects go back to
	/// white. Other materials are divided by fadeRate only if they still hold the recorded colour,
	/// so a colour changed elsewhere in the meantime is left alone. It then clears the record.
	/// </summary>
	void SetStageOff( FlowNodePlayer player, GameObject root )
	{
		if(meshColors == null || root == null)
			return;
		
		Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
		foreach( var r in renderers )
		{
			if( emphasysPosition != BF.Stage.Position.None && r.gameObject.name.Equals(boardGameObjectName) ){
				SetBoard(r, BF.Stage.Position.Free );
			}else{
				PostEffectObject pfo = r.gameObject.GetComponent<PostEffectObject>();
				if( pfo != null )
				{
					pfo.normalColor = Color.white;
				}else{
					foreach( Material m in r.materials ){
						int id = m.GetInstanceID();
						if( !meshColors.ContainsKey(id) )
							continue;
						
						Color c = m.color;
						Color orig = meshColors[id];
						if( c != orig )
							continue;
						
						c.r /= fadeRate;
						c.g /= fadeRate;
						c.b /= fadeRate;
						m.SetColor("_Color", c);
					}
				}
			}
		}
		meshColors.Clear();
	}
	/// <summary>
	/// Dims each stage material that has _Color once. A material recorded with an unchanged colour
	/// is skipped; one whose colour changed is dimmed again from its new value. With fadeRate 0.3,
	/// white becomes 0.3 grey and stays there on later frames.
	/// </summary>
	void SetStageOn( FlowNodePlayer player, GameObject root )
	{
		if(meshColors == null)
			meshColors = new Dictionary<int, Color>();
		if( root == null )
			return;
		
		Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
		foreach( var r in renderers ){
			if( emphasysPosition != BF.Stage.Position.None && r.gameObject.name.Equals(boardGameObjectName)){
				SetBoard(r, emphasysPosition);
			}else{
				var pfo = r.gameObject.GetComponent<PostEffectObject>();
				if( pfo != null ){
					pfo.normalColor = new Color(fadeRate, fadeRate, fadeRate, 1.0f);
				}else{
					foreach( Material m in r.materials ){
						if( !m.HasProperty("_Color") )
							continue;
						
						Color c = m.color;
						int id = m.GetInstanceID();
						if( meshColors.ContainsKey(id) )
						{
							Color orig = meshColors[id];
							if( c == orig ){
								continue;
							}else{
								meshColors.Remove(id);
							}
						}
						
						c.r *= fadeRate;
						c.g *= fadeRate;
						c.b *= fadeRate;
						m.SetColor("_Color", c);
						meshColors.Add(id, c);
					}
				}					
			}
		}

		// The emphasised 3D object's recorded materials are then brightened and removed from the
		// record. The next frame dims and restores them again, so they end each frame at full
		// colour.
		GameObject tutorial3DRoot = Tutorial.Instance.FindTutorialGameObject( root, emphasys3DGameObjectName );
		if( tutorial3DRoot == null )
			return;
		Renderer[] renderers2 = tutorial3DRoot.GetComponentsInChildren<Renderer>();
		foreach( var r in renderers2 ){
			foreach( Material m in r.materials ){
				int id = m.GetInstanceID();
				if( !meshColors.ContainsKey(id) )
					continue;
				
				Color c = m.color;
				c.r /= fadeRate;
				c.g /= fadeRate;
				c.b /= fadeRate;
				m.SetColor("_Color", c);
				meshColors.Remove(id);
			}
		}
	}

	/// <summary>
	/// Same restore rule as SetStageOff, for CanvasRenderer colours. A null record, meaning the
	/// node was never turned on, does nothing.
	/// </summary>
	void SetUIOff( FlowNodePlayer player, GameObject root, Dictionary<int,Color> colors )
	{
		if(colors == null)
			return;

		CanvasRenderer[] canvases = root.GetComponentsInChildren<CanvasRenderer>();
		foreach( CanvasRenderer cr in canvases ){
			int id = cr.GetInstanceID();
			if( !colors.ContainsKey(id) )
				continue;
			
			Color c = cr.GetColor();
			Color orig = colors[id];
			if( c != orig )
				continue;
			
			c.r /= fadeRate;
			c.g /= fadeRate;
			c.b /= fadeRate;
			cr.SetColor(c);
		}
		colors.Clear();
	}

	/// <summary>
	/// Returns the record, creating it if null, because the caller stores it back into its field.
	/// Dimming and the un-dimming of the emphasised UI object follow the same rules as SetStageOn.
	/// </summary>
	Dictionary<int,Color> SetUIOn( FlowNodePlayer player, GameObject root, Dictionary<int,Color> colors)
	{
		if(colors == null)
			colors = new Dictionary<int, Color>();

		CanvasRenderer[] canvases = root.GetComponentsInChildren<CanvasRenderer>();
		foreach( CanvasRenderer cr in canvases ){
			Color c = cr.GetColor();
			int id = cr.GetInstanceID();

			if( colors.ContainsKey(id) )
			{
				Color orig = colors[id];
				if( c == orig )
					continue;
				else
					colors.Remove( id );
			}
			c.r *= fadeRate;
			c.g *= fadeRate;
			c.b *= fadeRate;
			cr.SetColor(c);
			colors.Add(id, c);
		}

		GameObject tutorialUIRoot = Tutorial.Instance.FindTutorialGameObject( root, emphasysUIGameObjectName );
		if( tutorialUIRoot == null )
			return colors;
		CanvasRenderer[] canvases2 = tutorialUIRoot.GetComponentsInChildren<CanvasRenderer>();
		foreach( CanvasRenderer cr in canvases2 ){
			int id = cr.GetInstanceID();
			if( !colors.ContainsKey(id) )
				continue;

			Color c = cr.GetColor();
			c.r /= fadeRate;
			c.g /= fadeRate;
			c.b /= fadeRate;
			cr.SetColor(c);
			colors.Remove(id);
		}

		return colors;
	}
	#endregion	// abstract method override
}
