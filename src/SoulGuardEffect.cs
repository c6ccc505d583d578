using UnityEngine;

/// <summary>
/// The soul guard's shield over a card; it goes when its particle has played.
/// </summary>
public class SoulGuardEffect : MonoBehaviour
{
	private ParticleSystem particle;

	/// <summary>
	/// Null when the prefab can't be loaded.
	/// </summary>
	public static SoulGuardEffect Create(Stage stage, Transform parent)
	{
		GameObject obj = StageRoot.Instance.Load(stage.gameObject, "SoulGuardEffect");
		if (obj == null)
		{
			return null;
		}
		obj.transform.position = parent.position;
		return obj.GetComponent<SoulGuardEffect>();
	}

	void Start()
	{
		particle = GetComponentInChildren<ParticleSystem>();
		if (particle != null)
		{
			particle.Play(true);
		}
	}

	void Update()
	{
		if (particle == null || !particle.isPlaying)
		{
			Destroy(gameObject);
		}
	}
}
