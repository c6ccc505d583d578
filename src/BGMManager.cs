using UnityEngine;

/// <summary>
/// The background music, on one looping AudioSource.
/// </summary>
public class BGMManager : MonoBehaviour
{
	public static BGMManager Instance
	{
		get;
		private set;
	}

	AudioSource source;
	float mVolume = 1f;
	float fadeSec;
	float fadeLeft;

	public float volume
	{
		get { return mVolume; }
		set
		{
			mVolume = value;
			source.volume = value;
		}
	}

	void Awake()
	{
		Instance = this;
		source = gameObject.AddComponent<AudioSource>();
		source.loop = true;
	}

	void Update()
	{
		if (fadeLeft <= 0f)
		{
			return;
		}
		fadeLeft -= Time.deltaTime;
		if (fadeLeft <= 0f)
		{
			source.Stop();
			source.volume = mVolume;
			return;
		}
		source.volume = mVolume * fadeLeft / fadeSec;
	}

	/// <summary>
	/// Lowers the music to silence over sec seconds, then stops it.
	/// </summary>
	public void FadeOut(float sec)
	{
		if (sec <= 0f)
		{
			source.Stop();
			return;
		}
		fadeSec = sec;
		fadeLeft = sec;
	}
}
