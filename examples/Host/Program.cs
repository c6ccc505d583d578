// The host: the engine's part for the game. It creates the object that holds the start class
// (MenuTop), runs frames, and reads a person's commands from standard input, one a line:
//   show                  the active objects a person would see, numbered, with their texts and
//                         what can be pressed (the renderer's stand-in)
//   tap N Method [args]   calls the public method Method on object N, as a button wired to it would
//   click N               a pointer click on object N, delivered to its click handlers
//   drag N DX DY          a pointer drag on object N by DX, DY pixels (up is positive), delivered
//                         to its drag handlers (a scroll view moves its content)
//   wait N                runs N frames
//   quit                  ends the program
// Every command but show and wait is followed by frames until the screen settles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program
{
	static readonly string[] messages = { "Awake", "Start", "Update", "LateUpdate", "OnEnable", "OnDisable", "OnDestroy", "OnGUI", "OnApplicationQuit", "OnUpdate" };
	static List<GameObject> shown = new List<GameObject>();

	static int Main()
	{
		log = new CountingWriter(Console.Out);
		Console.SetOut(log);
		new GameObject("MenuTop").AddComponent<MenuTop>();
		Settle();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			try
			{
				switch (words[0])
				{
					case "quit":
						FrameLoop.Quit();
						return 0;
					case "show":
						Console.Write(Screen(true));
						continue;
					case "wait":
						for (int i = int.Parse(words[1]); i > 0; i--) Frame();
						continue;
					case "tap":
						Tap(Target(words), words.Length > 2 ? words[2] : "", words.Skip(3).ToArray());
						break;
					case "click":
						Click(Target(words));
						break;
					case "drag":
						Drag(Target(words), new Vector2(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)));
						break;
					default:
						Console.WriteLine("unknown command: " + words[0] + " (show, tap N Method [args], click N, drag N DX DY, wait N, quit)");
						continue;
				}
			}
			catch (HostError e)
			{
				Console.WriteLine(e.Message);
				continue;
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("bad command: " + line);
				continue;
			}
			Settle();
		}
		FrameLoop.Quit();
		return 0;
	}

	class HostError : Exception
	{
		public HostError(string message) : base(message) { }
	}

	/// <summary>Runs frames until neither the screen nor the log has changed for three seconds, or a minute passed.</summary>
	static void Settle()
	{
		string last = null;
		for (int frame = 0, still = 0; frame < 1800 && still < 90; frame++)
		{
			long written = log.written;
			Frame();
			var now = Screen(false);
			still = now == last && written == log.written ? still + 1 : 0;
			last = now;
		}
	}

	/// <summary>Standard output, counting what the game writes.</summary>
	class CountingWriter : System.IO.TextWriter
	{
		readonly System.IO.TextWriter inner;
		public long written;
		public CountingWriter(System.IO.TextWriter inner) { this.inner = inner; }
		public override Encoding Encoding { get { return inner.Encoding; } }
		public override void Write(char value) { written++; inner.Write(value); }
		public override void Write(string value) { written += value == null ? 0 : value.Length; inner.Write(value); }
		public override void WriteLine(string value) { written += (value == null ? 0 : value.Length) + 1; inner.WriteLine(value); }
		public override void Flush() { inner.Flush(); }
	}

	static CountingWriter log;

	/// <summary>One frame, with a little real time after it, so that what the network sends can arrive.</summary>
	static void Frame()
	{
		FrameLoop.RunFrame();
		System.Threading.Thread.Sleep(5);
	}

	static GameObject Target(string[] words)
	{
		if (words.Length < 2 || !int.TryParse(words[1], out var n)) throw new HostError("which object? give its number from show");
		if (shown.Count == 0) Screen(true);
		if (n < 1 || n > shown.Count) throw new HostError("no object " + n + " (show lists 1 to " + shown.Count + ")");
		var go = shown[n - 1];
		if (go == null || !go.activeInHierarchy) throw new HostError("object " + n + " is gone; show again");
		return go;
	}

	/// <summary>The objects under the UI canvas and the stage: their texts and what can be pressed.</summary>
	static string Screen(bool number)
	{
		var list = new List<GameObject>();
		var text = new StringBuilder();
		foreach (var root in new Component[] { UIRoot.Instance, StageRoot.Instance })
		{
			if (root == null) continue;
			foreach (var t in root.GetComponentsInChildren<Transform>())
			{
				var go = t.gameObject;
				var texts = go.GetComponents<Text>().Select(x => "\"" + (x.shownText ?? "").Replace("\n", "\\n") + "\"").Where(s => s != "\"\"")
					.Concat(go.GetComponents<Image>().Where(x => x.sprite != null).Select(x => "image " + x.sprite.name))
					.Concat(go.GetComponents<Slider>().Select(x => "slider " + x.value.ToString("0.00", CultureInfo.InvariantCulture)))
					.Concat(go.GetComponents<Renderer>().Where(x => x.enabled && x.material.mainTexture != null).Select(x => "texture " + x.material.mainTexture.name)).ToArray();
				var taps = go.GetComponents<MonoBehaviour>().SelectMany(Pressable).Distinct().ToArray();
				// A click reaches the nearest handler upward; on the board, the slots take clicks.
				var slot = go.GetComponent<StagePositionSelecter>();
				bool clickable = go.GetComponents<IPointerClickHandler>().Any() || slot != null && go.GetComponentInParent<IPointerClickHandler>() != null;
				bool draggable = go.GetComponents<IDragHandler>().Any();
				// A blank object with nothing in it stands for a picture (a mark or an icon) that is on screen.
				bool mark = go.GetComponents<Component>().Length == 1 && go.transform.childCount == 0 && t.parent != root.transform;
				if (texts.Length == 0 && taps.Length == 0 && !clickable && !draggable && !mark) continue;
				list.Add(go);
				text.Append(list.Count).Append(' ').Append(Path(go, root.transform));
				var kinds = go.GetComponents<MonoBehaviour>().Select(c => c.GetType()).Where(c => c.Assembly != typeof(GameObject).Assembly).Select(c => c.Name).ToArray();
				if (kinds.Length > 0) text.Append(" [").Append(string.Join(", ", kinds)).Append(']');
				if (!Interactable(go)) text.Append(" (not interactable)");
				text.AppendLine();
				foreach (var s in texts) text.Append("    ").AppendLine(s);
				if (taps.Length > 0) text.Append("    tap: ").AppendLine(string.Join(", ", taps));
				if (clickable) text.AppendLine(slot == null ? "    click" : "    click" + (slot.selected ? " (selected)" : slot.selectable ? " (selectable)" : ""));
				if (draggable) text.AppendLine("    drag");
				if (mark) text.AppendLine("    (a picture)");
			}
		}
		if (number) shown = list;
		return text.ToString();
	}

	static string Path(GameObject go, Transform root)
	{
		var names = new List<string>();
		for (var t = go.transform; t != null && t != root; t = t.parent) names.Insert(0, t.gameObject.name);
		return string.Join("/", names);
	}

	/// <summary>The methods a button could be wired to: public, returning nothing, with at most one plain argument.</summary>
	static IEnumerable<string> Pressable(MonoBehaviour c)
	{
		var type = c.GetType();
		if (type.Assembly == typeof(GameObject).Assembly) yield break;
		foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
		{
			if (m.DeclaringType.Assembly != type.Assembly || m.IsSpecialName || m.IsGenericMethod || m.ReturnType != typeof(void) || messages.Contains(m.Name)) continue;
			if (!m.Name.StartsWith("On") && m.Name != "Close") continue;
			if (type.GetInterfaces().Any(i => typeof(IEventSystemHandler).IsAssignableFrom(i) && i.GetMethod(m.Name) != null)) continue;
			var ps = m.GetParameters();
			if (ps.Length > 1 || ps.Length == 1 && !Plain(ps[0].ParameterType)) continue;
			yield return ps.Length == 0 ? m.Name : m.Name + "(" + ps[0].ParameterType.Name + ")";
		}
	}

	static bool Plain(Type t)
	{
		return t == typeof(int) || t == typeof(float) || t == typeof(bool) || t == typeof(string) || t.IsEnum;
	}

	/// <summary>False when a canvas group above the object blocks its buttons.</summary>
	static bool Interactable(GameObject go)
	{
		for (var t = go.transform; t != null; t = t.parent)
		{
			var g = t.GetComponent<CanvasGroup>();
			if (g == null) continue;
			if (!g.interactable) return false;
			if (g.ignoreParentGroups) break;
		}
		return true;
	}

	static void Tap(GameObject go, string method, string[] args)
	{
		if (method == "") throw new HostError("which method? tap N Method [args]");
		if (!Interactable(go)) throw new HostError(go.name + " is not interactable now");
		foreach (var c in go.GetComponents<MonoBehaviour>())
		{
			var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
				.FirstOrDefault(x => x.Name == method && !x.IsGenericMethod && x.GetParameters().Length == args.Length && x.GetParameters().All(p => Plain(p.ParameterType)));
			if (m == null) continue;
			// A method wired to buttons is pressed through them: refused when none takes a press.
			var buttons = go.GetComponentsInChildren<Button>(true).Where(b => b.onClickMethod == method && b.onClickTarget == c).ToArray();
			if (buttons.Length > 0 && !buttons.Any(b => b.interactable)) throw new HostError(buttons[0].name + " is not interactable now");
			var values = m.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
			Console.WriteLine("> " + c.GetType().Name + "." + method + "(" + string.Join(", ", args) + ")");
			Invoke(() => m.Invoke(c, values));
			return;
		}
		throw new HostError(go.name + " has no public method " + method + " taking " + args.Length + " argument(s)");
	}

	static object Convert(string arg, Type type)
	{
		if (type.IsEnum) return Enum.Parse(type, arg, true);
		if (type == typeof(string)) return arg;
		return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
	}

	/// <summary>The event system's click: the nearest object upward that has click handlers gets it.</summary>
	static void Click(GameObject go)
	{
		var data = new PointerEventData { position = go.transform.position };
		data.pointerCurrentRaycast.gameObject = go;
		for (var t = go.transform; t != null; t = t.parent)
		{
			var handlers = t.GetComponents<IPointerClickHandler>();
			if (handlers.Length == 0) continue;
			if (!Interactable(t.gameObject)) throw new HostError(go.name + " is not interactable now");
			data.pointerPress = t.gameObject;
			Console.WriteLine("> click " + go.name);
			foreach (var h in handlers) Invoke(() => h.OnPointerClick(data));
			return;
		}
		throw new HostError("nothing takes a click on " + go.name);
	}

	/// <summary>The event system's drag: begin, one move by delta and end, to the nearest object upward that has drag handlers.</summary>
	static void Drag(GameObject go, Vector2 delta)
	{
		var data = new PointerEventData { position = go.transform.position, delta = delta };
		data.pointerCurrentRaycast.gameObject = go;
		for (var t = go.transform; t != null; t = t.parent)
		{
			if (t.GetComponents<IDragHandler>().Length == 0) continue;
			if (!Interactable(t.gameObject)) throw new HostError(go.name + " is not interactable now");
			Console.WriteLine("> drag " + go.name + " " + delta);
			foreach (var h in t.GetComponents<IBeginDragHandler>()) Invoke(() => h.OnBeginDrag(data));
			data.position += delta;
			foreach (var h in t.GetComponents<IDragHandler>()) Invoke(() => h.OnDrag(data));
			foreach (var h in t.GetComponents<IEndDragHandler>()) Invoke(() => h.OnEndDrag(data));
			return;
		}
		throw new HostError("nothing takes a drag on " + go.name);
	}

	static void Invoke(Action action)
	{
		try
		{
			action();
		}
		catch (Exception e)
		{
			Debug.LogException(e is TargetInvocationException t ? t.InnerException : e);
		}
	}
}
