using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The player's save: options, the user's id and names, friends with their results, and received
/// rewards. It is kept as save.json under Application.persistentDataPath, loaded when the game
/// starts and written by Save.
/// </summary>
public class SaveManager : MonoBehaviour
{
	public static SaveManager Instance
	{
		get;
		private set;
	}

	[Serializable]
	public class OptionData
	{
		// The options window's defaults.
		public bool renderCardDraw = true;
		public bool renderCardAppear = true;
		public bool confirmEndPhase = true;
		public bool autoPassCounter = true;
		public bool autoSelectGauge;
		public bool confirmAllCounter;
		public bool renderTelop;
		public bool BGMisMute;
		public bool SEisMute;
		public bool VoiceIsMute;
		public float BGMVolume = 1f;
		public float SEVolume = 1f;
		public float VoiceVolume = 1f;
	}

	/// <summary>
	/// A friend: an opponent of versus play, with the player's wins and losses against them.
	/// </summary>
	[Serializable]
	public class User
	{
		public string guid;
		public string name;
		public string nameOriginal;
		public int winCount;
		public int loseCount;
	}

	[Serializable]
	public class SaveData
	{
		public string userGuid;
		public string userName;
		public string userNameOriginal;
		public OptionData option;
		public User[] friends = new User[0];
		public List<int> receivedRewardIDs = new List<int>();

		public List<int> GetReceivedRewardIDs()
		{
			return receivedRewardIDs;
		}
	}

	SaveData data;

	public string userGuid
	{
		get { return data.userGuid; }
	}

	public string userName
	{
		get { return data.userName; }
	}

	public string userNameOriginal
	{
		get { return data.userNameOriginal; }
	}

	static string FilePath
	{
		get { return Path.Combine(Application.persistentDataPath, "save.json"); }
	}

	void Awake()
	{
		Instance = this;
		Load();
	}

	/// <summary>
	/// Reads the save; on the first run the user's id and names are made and saved.
	/// </summary>
	void Load()
	{
		if (File.Exists(FilePath))
		{
			data = JsonUtility.FromJson<SaveData>(File.ReadAllText(FilePath));
			return;
		}
		data = new SaveData();
		data.userGuid = Guid.NewGuid().ToString();
		data.userName = "Player" + data.userGuid.Substring(0, 4).ToUpper();
		data.userNameOriginal = data.userName;
		Save();
	}

	public void Save()
	{
		File.WriteAllText(FilePath, JsonUtility.ToJson(data));
	}

	/// <summary>
	/// Clears the save; the user's id and names stay.
	/// </summary>
	public void Reset()
	{
		var cleared = new SaveData();
		cleared.userGuid = data.userGuid;
		cleared.userName = data.userName;
		cleared.userNameOriginal = data.userNameOriginal;
		data = cleared;
	}

	public SaveData GetSaveData()
	{
		return data;
	}

	/// <summary>
	/// Null until options are first set.
	/// </summary>
	public OptionData GetCurrentOptionData()
	{
		return data.option;
	}

	public void SetOptionData(OptionData option)
	{
		data.option = option;
	}

	public User[] GetFriendsInfo()
	{
		return data.friends;
	}

	/// <summary>
	/// Records a fight against a versus opponent: a new opponent becomes a friend, and the player's
	/// win or loss is counted.
	/// </summary>
	public void AddFightResult(string guid, string name, string nameOriginal, Fight.Result result)
	{
		User user = Array.Find(data.friends, u => u.guid == guid);
		if (user == null)
		{
			user = new User();
			user.guid = guid;
			var friends = new List<User>(data.friends);
			friends.Add(user);
			data.friends = friends.ToArray();
		}
		user.name = name;
		user.nameOriginal = nameOriginal;
		if (result == Fight.Result.Win)
		{
			user.winCount++;
		}
		else if (result == Fight.Result.Lose)
		{
			user.loseCount++;
		}
	}

	/// <summary>
	/// False when the reward was already received.
	/// </summary>
	public bool ReceiveReward(int id)
	{
		if (data.receivedRewardIDs.Contains(id))
		{
			return false;
		}
		data.receivedRewardIDs.Add(id);
		return true;
	}
}
