using UnityEngine;

/// <summary>
/// The start of the game and the owner of the menus. On start it creates the managers that the
/// screens use, loads the messages and opens the battle menu. The screens ask for the next menu
/// through next; each request closes the open menu and opens the one asked for, even when it is
/// the same.
/// </summary>
public class MenuTop : MonoBehaviour
{
	public enum Menu
	{
		Battle,
		SinglePlay,
		Vs,
		Option,
		PlayerInfo,
		FriendList,
		FriendInfo,
		RewardCard,
		Campaign,
	}

	public static MenuTop Instance
	{
		get;
		private set;
	}

	Menu? request;
	Menu current;
	MenuChild.IMenuChild child;
	bool closing;

	/// <summary>
	/// The menu on screen; setting it asks for a menu.
	/// </summary>
	public Menu next
	{
		get { return request ?? current; }
		set { request = value; }
	}

	void Awake()
	{
		Instance = this;
		Create<ResourceManager>();
		Create<AssetBundleManager>();
		Create<InputManager>();
		Create<SEManager>();
		Create<BGMManager>();
		Create<VoiceManager>();
		Create<MessageManager>();
		Create<FPSManager>();
		Create<StageRoot>();
		Create<UIRoot>();
	}

	static T Create<T>() where T : Component
	{
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	void Start()
	{
		AssetBundleManager.Instance.Load("Localize");
		MessageManager.Instance.Load();
		AssetBundleManager.Instance.Unload("Localize");
		next = Menu.Battle;
	}

	void Update()
	{
		if (request == null || closing)
		{
			return;
		}
		Menu menu = request.Value;
		request = null;
		Dbg.Log("MenuTop: next " + menu);
		if (child == null)
		{
			Open(menu);
			return;
		}
		closing = true;
		child.Close(() =>
		{
			closing = false;
			child = null;
			Open(menu);
		});
	}

	void Open(Menu menu)
	{
		current = menu;
		GameObject root = UIRoot.Instance.GetLayerRoot(UIRoot.Layer.Normal);
		switch (menu)
		{
			case Menu.Battle:
				child = MenuBattle.Open(root);
				break;
			default:
				Dbg.Log("MenuTop: " + menu + " is not joined yet");
				current = Menu.Battle;
				child = MenuBattle.Open(root);
				break;
		}
		UICanvasGroupStack.UpdateTree();
	}
}
