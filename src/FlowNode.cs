using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A node of a flow graph. A graph is a GameObject tree with a FlowNodePlayer at its root and one
/// node component per step; nodes are wired by the links they hold. Activating an output pin runs
/// the linked nodes at once, in link order. Nodes start disabled; one that waits enables itself
/// until it is done.
/// </summary>
public abstract class FlowNode : MonoBehaviour {
	/// <summary>
	/// The node's place in the editor's menu and its colour (0xRRGGBB).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class NodeType : Attribute {
		public string path;
		public int color;
		public NodeType(string path, int color) {
			this.path = path;
			this.color = color;
		}
	}

	/// <summary>
	/// An input or output of the node; order places it in the editor.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class Pin : Attribute {
		public int id;
		public string name;
		public PinTypes type;
		public int order;
		public Pin(int id, string name, PinTypes type, int order) {
			this.id = id;
			this.name = name;
			this.type = type;
			this.order = order;
		}
	}

	public enum PinTypes {
		Input,
		Output,
	}

	/// <summary>
	/// Marks a field that the default GetInfoLines lists.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class ShowInInfo : Attribute {
	}

	/// <summary>
	/// Activating outPin of this node activates inPin of target.
	/// </summary>
	[Serializable]
	public class Link {
		public int outPin;
		public FlowNode target;
		public int inPin;
	}

	public List<Link> links = new List<Link>();

	private FlowNodePlayer player;

	protected virtual void Awake() {
		enabled = false;
	}

	protected virtual void OnDestroy() {
	}

	public virtual void OnActivate(int pinID) {
	}

	/// <summary>
	/// The player of the graph: the nearest one on this object or above it.
	/// </summary>
	protected FlowNodePlayer GetPlayer() {
		if (player == null) {
			player = GetComponentInParent<FlowNodePlayer>(true);
		}
		return player;
	}

	protected void ActivateOutputLinks(int outPin) {
		foreach (Link link in links.ToArray()) {
			if (link.outPin == outPin && link.target != null) {
				link.target.OnActivate(link.inPin);
			}
		}
	}

	/// <summary>
	/// The values joined by commas, for an info line.
	/// </summary>
	protected static string CreateInfoString(int[] values) {
		return values == null ? "" : string.Join(",", values);
	}

	/// <summary>
	/// Lines describing the node in the editor: each [ShowInInfo] field as name:value.
	/// </summary>
	public virtual string[] GetInfoLines() {
		List<string> lines = new List<string>();
		foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
			if (field.IsDefined(typeof(ShowInInfo), true)) {
				lines.Add(field.Name + ":" + field.GetValue(this));
			}
		}
		return lines.ToArray();
	}
}
