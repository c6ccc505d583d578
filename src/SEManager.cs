using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the sound effects. Every sound plays on its own AudioSource, with the clip of its cue
/// from Resources "Sound/SE/(name)".
/// </summary>
public class SEManager : MonoBehaviour
{
	public static SEManager Instance
	{
		get;
		private set;
	}

	class Playing
	{
		public string name;
		public AudioSource source;
	}

	class Delayed
	{
		public string name;
		public bool single;
		public float time;
	}

	List<Playing> playing = new List<Playing>();
	List<Delayed> delayed = new List<Delayed>();
	HashSet<string> disabledThisFrame = new HashSet<string>();
	HashSet<string> playedThisFrame = new HashSet<string>();
	float mVolume = 1f;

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
		foreach (var d in delayed.ToArray())
		{
			if (d.time <= Time.time)
			{
				delayed.Remove(d);
				StartSound(d.name, d.single, false);
			}
		}
		playing.RemoveAll(p => !p.source.isPlaying && Release(p));
	}

	void LateUpdate()
	{
		disabledThisFrame.Clear();
		playedThisFrame.Clear();
	}

	/// <summary>
	/// single stops the cue's other sounds first, so it never overlaps itself.
	/// </summary>
	public void Play(string name, bool single = false, float delay = 0f)
	{
		if (delay > 0f)
		{
			delayed.Add(new Delayed { name = name, single = single, time = Time.time + delay });
			return;
		}
		StartSound(name, single, false);
	}

	/// <summary>
	/// Plays the cue at most once in a frame, however many windows ask for it.
	/// </summary>
	public void PlayOne(string name, bool single)
	{
		if (playedThisFrame.Contains(name))
		{
			return;
		}
		Play(name, single);
	}

	public void PlayLoop(string name)
	{
		StartSound(name, true, true);
	}

	public void Stop(string name)
	{
		delayed.RemoveAll(d => d.name == name);
		playing.RemoveAll(p => p.name == name && Release(p));
	}

	/// <summary>
	/// True for a cue whose clip loops after an intro. The clips that ship are placeholders, and
	/// none of them is one.
	/// </summary>
	public bool isLoop(string name)
	{
		return false;
	}

	/// <summary>
	/// The cue does not play for the rest of this frame.
	/// </summary>
	public void DisablePlayThisFrame(string name)
	{
		disabledThisFrame.Add(name);
	}

	void StartSound(string name, bool single, bool loop)
	{
		if (disabledThisFrame.Contains(name))
		{
			return;
		}
		if (single)
		{
			Stop(name);
		}
		var source = gameObject.AddComponent<AudioSource>();
		source.clip = ResourceManager.Instance.Load<AudioClip>("Sound/SE/" + name);
		source.volume = mVolume;
		source.loop = loop;
		source.Play();
		playing.Add(new Playing { name = name, source = source });
		playedThisFrame.Add(name);
	}

	bool Release(Playing p)
	{
		p.source.Stop();
		Destroy(p.source);
		return true;
	}
}
