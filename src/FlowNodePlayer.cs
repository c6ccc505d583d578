/*
 * Holds the state shared by the nodes of one flow graph: a store of named variables, each slot
 * carrying an int, a string and a GameObject, plus typed context properties such as the fight,
 * engine, stage, fighter, card id, skill and attacker lists. CreateABAsset loads and instantiates
 * a prefab under a parent, makes sure it carries a FlowNodePlayer and wires in the fight, its
 * stage and engine, and the finish callback. Nodes read and write through Get and Set. Finish
 * marks the player finished, clears the variables and per-action lists, then calls the callback.
 * The Yes/No and OK dialog nodes open a dialog when activated, fire an output pin once it is
 * answered, and close it if the node is destroyed first.
 */
using UnityEngine;
using System.Collections.Generic;
using BF;

public class FlowNodePlayer : MonoBehaviour {
	/// <summary>
	/// 変数
	/// </summary>
	Dictionary<string, Variable> variables = new Dictionary<string, Variable>();
	/// <summary>
	/// One named slot with three independent values; setting one kind leaves the other two as they
	/// were, so a single name can hold both an int and a string. A new slot starts as 0, null,
	/// null.
	/// </summary>
	public class Variable {
		public int intValue;
		public string strValue;
		public GameObject go;
	}

	/// <summary>
	/// 戦闘エンジン
	/// </summary>
	public Engine engine {  get; private set; }
	/// <summary>
	/// The engine and stage are only assigned in CreateABAsset, copied from the fight given there.
	/// </summary>
	public Stage stage { get; private set; }

	public Fight fight {  get; set; }

	/** 現在の変数 */
	public int cardUniqueID { get; set; }
	public BF.Stage.Position pos { get; set; }
	public bool isBuddyCall { get; set; }
	public bool is3D { get; set; }
	public Skill skill { get; set; }
	public Fighter fighter { get; set; }
	public List<Fighter.EvokedSkill> evokedSkills { get; set; }
	public Card lastCalledMonster { get; set; }
	public Engine.EffectWork cost { get; set; }
	public Engine.EffectWork work { get; set; }
	public List<Card> attackers { get; set; }
	public List<Card> movableMonsters { get; set; }
	public List<Skill> skills { get; set; }
	public DropReason dropReason { get; set; }
	public List<Card> souls { get; set; }

	public Fight.COMLevel comLevel { get; set; }
	public FlowNode_FightAI.Type currentAIType { get; set; }

	public Engine.PlayTiming.Type playTiming { get; set; }

	/// <summary>
	/// 変数を得る
	/// </summary>
	public Variable Get(string name) {
		// A missing name is created on the spot rather than reported, so reading an unset variable
		// gives intValue 0 and leaves an empty slot behind. A misspelled name therefore reads as
		// card or index 0.
		if (!variables.ContainsKey(name)) {
			Variable v = new Variable();
			variables.Add(name, v);
		}
		return variables[name];
	}

	/// <summary>
	/// 変数をセット
	/// </summary>
	public void Set(string name, int param) {
		// An existing slot is reused so its string and GameObject survive an int write; the string
		// and GameObject overloads below follow the same rule.
		Variable v = null;
		if (variables.ContainsKey(name)) {
			v = variables[name];
		} else {
			v = new Variable();
			variables.Add(name, v);
		}
		v.intValue = param;
	}
	public void Set(string name, string param) {
		Variable v = null;
		if (variables.ContainsKey(name)) {
			v = variables[name];
		} else {
			v = new Variable();
			variables.Add(name, v);
		}
		v.strValue = param;
	}
	public void Set(string name, GameObject param) {
		Variable v = null;
		if (variables.ContainsKey(name)) {
			v = variables[name];
		} else {
			v = new Variable();
			variables.Add(name, v);
		}
		v.go = param;
	}

	/// <summary>
	/// Clears every named variable and the per-action objects, including skill, cost and work. The
	/// fight, engine, stage, fighter, pos, cardUniqueID, flags and AI settings are kept.
	/// </summary>
	public void ResetVariables() {
		variables.Clear();
		skill = null;
		cost = null;
		work = null;
		evokedSkills = null;
		attackers = null;
		movableMonsters = null;
		skills = null;
		souls = null;
	}

	/// <summary>
	/// Set by Finish and cleared only by Restart; FlowNode_CallSub reads it to skip its Next pin
	/// once a sub-flow has finished the player.
	/// </summary>
	public bool isFinish { get; private set; }
	public void Restart() {
		isFinish = false;
	}

	/// <summary>
	/// フィニッシュ通知デリゲート
	/// </summary>
	public delegate void OnFinish(FlowNodePlayer player);
	private OnFinish onFinish;

	/// <summary>
	/// 終了
	/// </summary>
	public void Finish() {
		// The flag is set and the variables cleared before the callback runs, so the callback sees
		// an empty variable store and isFinish true.
		Log("Finish!");
		isFinish = true;
		ResetVariables();
		if (onFinish != null) {
			onFinish(this);
		}
	}

	/// <summary>
	/// 再生開始
	/// </summary>
	/// <param name="assetName">実行対象のアセット名</param>
	/// <param name="fight">戦闘管理</param>
	/// <param name="parent">親ゲームオブジェクト</param>
	/// <param name="transform">位置</param>
	/// <param name="onFinish">終了通知デリゲート</param>
	public static FlowNodePlayer CreateABAsset(string assetName, Fight fight, GameObject parent, Transform transform, OnFinish onFinish)
	{
		// アセット読み込み
		var asset = ResourceManager.Instance.LoadABAsset<GameObject>(assetName);
		// A failed load returns null before anything is instantiated, so callers must check the
		// result.
		if (asset == null) {
			return null;
		}
		// ゲームオブジェクトに張付け
		asset = GameObject.Instantiate(asset) as GameObject;
		// With worldPositionStays false the prefab keeps its local transform relative to the
		// parent. A given transform then overrides only world position and rotation, not scale.
		asset.transform.SetParent(parent.transform, false);
		if (transform != null) {
			asset.transform.position = transform.position;
			asset.transform.rotation = transform.rotation;
		}
		// FlowNodePlayerを得る
		var player = asset.GetComponent<FlowNodePlayer>();
		// The prefab may already carry the component; one is added only when it is missing.
		if (player == null) {
			player = asset.AddComponent<FlowNodePlayer>();
		}
		player.fight = fight;
		// Reads fight.stage and fight.engine at once, so fight must be non-null here, as parent
		// must be for the SetParent above.
		player.stage = fight.stage;
		player.engine = fight.engine;
		player.onFinish = onFinish;
		return player;
	}


	/// <summary>
	/// The body is empty, so every call to Log, including those in DumpVariables, has no effect.
	/// </summary>
	static public void Log(string str) {
	}

	//　変数全ダンプ
	public void DumpVariables() {
		Log("DumpVariables---Start");
		// Each entry is written with its int, its string, and only whether a GameObject is set.
		foreach (var key in variables.Keys) {
			var v = variables[key];
			Log(
				"Key:" + key +
				" int:" + v.intValue +
				" str:" + v.strValue +
				" go:" + (v.go != null)
				);
		}
		Log("DumpVariables---End");
	}
}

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

	/// <summary>
	/// Any input pin opens the dialog; the answer fires pin 1 for yes and pin 2 for no.
	/// </summary>
	public override void OnActivate(int pinID) {
		dialog = YesNoDialog.Open(layer, message,
			(flag) => {
				// Clearing the field before firing the output stops OnDestroy from closing a
				// dialog that has already been answered.
				dialog = null;
				ActivateOutputLinks(flag ? 1 : 2);
			});
	}

	/// <summary>
	/// Closes a dialog still open when the node goes away, then runs the base cleanup.
	/// </summary>
	void OnDestroy() {
		if (dialog != null) {
			dialog.Close();
			dialog = null;
		}
		base.OnDestroy();
	}
}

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

	/// <summary>
	/// Opens the dialog on any input pin; closing it clears the field and fires pin 1, and
	/// OnDestroy closes it if still open.
	/// </summary>
	public override void OnActivate(int pinID) {
		dialog = OKDialog.Open(layer, message,
			() => {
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
