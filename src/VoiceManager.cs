/*
 * Plays each voice on its own AudioSource added to this GameObject and tracks it with its sheet
 * and cue. Update destroys sources that have finished, and removing a sheet's last reference
 * destroys its voices. Sheets are reference-counted, so Play only works between an AddCueSheet and
 * its matching last RemoveCueSheet. One shared fade scales every source down to zero and then
 * stops all.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays voices by cue sheet and cue name. A sheet is added before its cues play and removed when
/// its screen closes; the clips come from Resources "Sound/Voice/(sheet)/(cue)".
/// </summary>
public class VoiceManager : MonoBehaviour
{
	public static VoiceManager Instance
	{
		get;
		private set;
	}

	class Playing
	{
		public string sheet;
		public string cue;
		public AudioSource source;
	}

	Dictionary<string, int> sheets = new Dictionary<string, int>();
	List<Playing> playing = new List<Playing>();
	float mVolume = 1f;
	float fadeSec;
	float fadeLeft;

	public float volume
	{
		get { return mVolume; }
		set
		{
			mVolume = value;
			foreach (var p in playing)
			{
				p.source.volume = value;
			}
		}
	}

	void Awake()
	{
		Instance = this;
	}

	void Update()
	{
		if (fadeLeft > 0f)
		{
			fadeLeft -= Time.deltaTime;
			foreach (var p in playing)
			{
				// Linear fade: with mVolume 1 and fadeSec 2, 0.5 seconds left gives volume 0.25.
				p.source.volume = mVolume * Mathf.Max(fadeLeft, 0f) / fadeSec;
			}
			if (fadeLeft <= 0f)
			{
				StopAll();
			}
		}
		// Release always returns true, so RemoveAll stops, destroys and drops each finished entry
		// in one pass.
		playing.RemoveAll(p => !p.source.isPlaying && Release(p));
	}

	public void AddCueSheet(string sheet)
	{
		int count;
		sheets.TryGetValue(sheet, out count);
		// A missing sheet reads as count 0, so the first add stores 1.
		sheets[sheet] = count + 1;
	}

	public void RemoveCueSheet(string sheet)
	{
		int count;
		if (!sheets.TryGetValue(sheet, out count))
		{
			return;
		}
		// Two adds of a sheet need two removes before its voices are released.
		if (count > 1)
		{
			sheets[sheet] = count - 1;
			return;
		}
		sheets.Remove(sheet);
		playing.RemoveAll(p => p.sheet == sheet && Release(p));
	}

	public void Play(string sheet, string cue)
	{
		if (!sheets.ContainsKey(sheet))
		{
			Dbg.Warning("VoiceManager: cue sheet " + sheet + " is not added");
			return;
		}
		var source = gameObject.AddComponent<AudioSource>();
		source.clip = ResourceManager.Instance.Load<AudioClip>("Sound/Voice/" + sheet + "/" + cue);
		source.volume = mVolume;
		source.Play();
		playing.Add(new Playing { sheet = sheet, cue = cue, source = source });
	}

	public void Stop(string sheet, string cue)
	{
		playing.RemoveAll(p => p.sheet == sheet && p.cue == cue && Release(p));
	}

	/// <summary>
	/// Fades every voice out over fadeSec seconds; 0 stops them at once.
	/// </summary>
	public void Stop(float fadeSec)
	{
		if (fadeSec <= 0f)
		{
			StopAll();
			return;
		}
		this.fadeSec = fadeSec;
		fadeLeft = fadeSec;
	}

	public bool IsPlaying()
	{
		return playing.Exists(p => p.source.isPlaying);
	}

	void StopAll()
	{
		fadeLeft = 0f;
		playing.RemoveAll(Release);
	}

	bool Release(Playing p)
	{
		p.source.Stop();
		Destroy(p.source);
		return true;
	}
}
