using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The start of the game and the owner of the menus. On start it creates the managers that the
/// screens use, loads the master data, the messages and the save, and opens the battle menu. The
/// screens ask for the next menu through next; each request closes the open menu and opens the one
/// asked for, even when it is the same. MenuTop sits on the navigation layer as the tab bar that
/// leads to the battle menu and the options.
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
	}

	public static MenuTop Instance
	{
		get;
		private set;
	}

	/// <summary>
	/// The friend whose information FriendInfo shows.
	/// </summary>
	public SaveManager.User friend;

	/// <summary>
	/// The versus battle being set up: this side's mode and the enemy, from VsTop.
	/// </summary>
	public Fight.SInitParam versus;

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
		Create<SaveManager>();
		Create<PhotonManager>();
	}

	static T Create<T>() where T : Component
	{
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	void Start()
	{
		transform.SetParent(UIRoot.Instance.GetLayerRoot(UIRoot.Layer.Navigation).transform, false);
		AssetBundleManager.Instance.Load("Master");
		BF.Data.Load(ResourceManager.Instance.LoadABAsset<TextAsset>("Master/master.json").text);
		AssetBundleManager.Instance.Unload("Master");
		AssetBundleManager.Instance.Load("Localize");
		MessageManager.Instance.Load();
		AssetBundleManager.Instance.Unload("Localize");
		ApplySoundOptions();
		UIRoot.Instance.Load(UIRoot.Layer.Navigation, "Menu/MasterVersion");
		next = Menu.Battle;
	}

	/// <summary>
	/// The saved volumes, or silence for a muted channel.
	/// </summary>
	static void ApplySoundOptions()
	{
		SaveManager.OptionData data = SaveManager.Instance.GetCurrentOptionData();
		if (data == null)
		{
			return;
		}
		BGMManager.Instance.volume = data.BGMisMute ? 0f : data.BGMVolume;
		SEManager.Instance.volume = data.SEisMute ? 0f : data.SEVolume;
		VoiceManager.Instance.volume = data.VoiceIsMute ? 0f : data.VoiceVolume;
	}

	/// <summary>
	/// The tab to the battle menu.
	/// </summary>
	public void OnClickBattle()
	{
		next = Menu.Battle;
	}

	/// <summary>
	/// The tab to the options.
	/// </summary>
	public void OnClickOption()
	{
		next = Menu.Option;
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
			case Menu.Vs:
				// VsTop closes itself; its callback asks for the next menu.
				VsTop.Open(root, OnVsCallback);
				break;
			case Menu.SinglePlay:
				OpenSinglePlay(root);
				break;
			case Menu.Option:
				child = MenuOption.Open(root);
				break;
			case Menu.PlayerInfo:
				child = PlayerInfo.Open(root);
				break;
			case Menu.FriendList:
				child = FriendList.Open(root);
				break;
			case Menu.FriendInfo:
				child = FriendUserInfo.Open(root, friend);
				break;
			case Menu.RewardCard:
				child = RewardCard.Open(root);
				break;
		}
		UICanvasGroupStack.UpdateTree();
	}

	/// <summary>
	/// Single play: the player's deck, then the COM, then the battle. A null from either screen
	/// goes back one step.
	/// </summary>
	void OpenSinglePlay(GameObject root)
	{
		DeckSelect.Open(root, deck =>
		{
			if (deck == null)
			{
				next = Menu.Battle;
				return;
			}
			COMSelect.Open(root, com =>
			{
				if (com == null)
				{
					next = Menu.SinglePlay;
					return;
				}
				var param = new Fight.SInitParam();
				param.mode = Dbg.isDebugBuild ? Fight.Mode.SINGLE_DEBUG : Fight.Mode.SINGLE;
				param.deck1 = deck;
				param.deck2 = com.deck;
				param.com = com;
				param.enemyName = com.displayName;
				param.seed = Random.Range(int.MinValue, int.MaxValue);
				StartFight(param);
			});
		});
	}

	/// <summary>
	/// The menus make way for the battle, and come back at the battle menu when it ends.
	/// </summary>
	void StartFight(Fight.SInitParam param)
	{
		Dbg.Log(string.Format("MenuTop: battle start mode:{0} deck1:{1} deck2:{2} com:{3} level:{4} enemy:{5} seed:{6}",
			param.mode, param.deck1.displayName, param.deck2.displayName, param.com == null ? "" : param.com.displayName, param.comLevel, param.enemyName, param.seed));
		gameObject.SetActive(false);
		Fight.Create(param, result =>
		{
			gameObject.SetActive(true);
			next = Menu.Battle;
		});
	}

	/// <summary>
	/// A versus player's deck, sent to the other player; F1's also carries the battle's seed.
	/// </summary>
	[Serializable]
	class DeckMessage
	{
		public int deck;
		public int seed;
	}

	void OnVsCallback(VsTop.Callback type, string enemyName, string enemyNameOriginal, string enemyGuid)
	{
		if (type == VsTop.Callback.EXIT_VS)
		{
			next = Menu.Battle;
			return;
		}
		bool f1 = type == VsTop.Callback.GOTO_DECK_SELECT_F1;
		versus = new Fight.SInitParam();
		versus.mode = f1 ? Fight.Mode.NETWORK_F1 : Fight.Mode.NETWORK_F2;
		versus.enemyName = enemyName;
		versus.enemyNameOriginal = enemyNameOriginal;
		versus.enemyGUID = enemyGuid;
		versus.comLevel = Fight.COMLevel.NORMAL;
		Dbg.Log("MenuTop: versus as " + (f1 ? "F1" : "F2") + " against " + enemyName);
		DeckSelect.Open(UIRoot.Instance.GetLayerRoot(UIRoot.Layer.Normal), deck =>
		{
			if (deck == null)
			{
				PhotonManager.Instance.Disconnect();
				next = Menu.Battle;
				return;
			}
			StartCoroutine(ExchangeDecks(deck));
		});
	}

	/// <summary>
	/// Sends the player's deck (and F1's seed), waits for the other player's, then starts the
	/// battle with F1's deck as deck1 on both sides. When the other player has left, the message
	/// says so and the battle menu comes back.
	/// </summary>
	IEnumerator ExchangeDecks(BF.Data.Deck deck)
	{
		bool f1 = versus.mode == Fight.Mode.NETWORK_F1;
		var mine = new DeckMessage();
		mine.deck = deck.id;
		mine.seed = f1 ? Random.Range(int.MinValue, int.MaxValue) : 0;
		PhotonManager.Instance.SendRoomMessage(PhotonManager.Message.Type.Sequence, JsonUtility.ToJson(mine));
		Indicator indicator = Indicator.Open(UIRoot.Layer.Normal, MessageManager.Instance.GetMessage("MSG8703"));
		DeckMessage another = null;
		while (another == null)
		{
			yield return null;
			if (PhotonManager.Instance.GetRoomPlayerList().Count < 2)
			{
				indicator.Close();
				string key = PhotonManager.Instance.state == PhotonManager.State.DISCONNECTED ? "MSG8706" : "MSG8713";
				PhotonManager.Instance.Disconnect();
				OKDialog.Open(UIRoot.Layer.Important, MessageManager.Instance.GetMessage(key), () => next = Menu.Battle);
				yield break;
			}
			PhotonManager.Message message = PhotonManager.Instance.messages.Find(m => m.type == PhotonManager.Message.Type.Sequence);
			if (message != null)
			{
				PhotonManager.Instance.messages.Remove(message);
				another = JsonUtility.FromJson<DeckMessage>(message.message);
			}
		}
		indicator.Close();
		BF.Data.Deck anotherDeck = BF.Data.Instance.decks.Find(d => d.id == another.deck);
		Fight.SInitParam param = versus;
		param.deck1 = f1 ? deck : anotherDeck;
		param.deck2 = f1 ? anotherDeck : deck;
		param.seed = f1 ? mine.seed : another.seed;
		StartFight(param);
	}
}
