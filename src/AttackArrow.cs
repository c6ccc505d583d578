using UnityEngine;

/// <summary>
/// The arrow from an attacker to the slot it aims at; it follows both while they move.
/// </summary>
public class AttackArrow : MonoBehaviour
{
	public Color playerColor = new Color(1f, 0.8f, 0.2f);
	public Color enemyColor = new Color(1f, 0.2f, 0.2f);
	public Color collaborateColor = new Color(0.3f, 0.6f, 1f);

	private Transform from;
	private Transform to;

	/// <summary>
	/// Null when the prefab can't be loaded. A linked attack's arrow has its own colour.
	/// </summary>
	public static AttackArrow Create(Transform from, Transform to, Transform parent, bool isCollaborate, bool isEnemy)
	{
		GameObject obj = StageRoot.Instance.Load(parent.gameObject, "AttackArrow");
		if (obj == null)
		{
			return null;
		}
		AttackArrow arrow = obj.GetComponent<AttackArrow>();
		arrow.from = from;
		arrow.to = to;
		Color color = isCollaborate ? arrow.collaborateColor : isEnemy ? arrow.enemyColor : arrow.playerColor;
		foreach (Renderer renderer in obj.GetComponentsInChildren<Renderer>())
		{
			renderer.material.color = color;
		}
		arrow.LateUpdate();
		return arrow;
	}

	public void Delete()
	{
		Destroy(gameObject);
	}

	/// <summary>
	/// Stands at the attacker, points at the target and stretches to reach it.
	/// </summary>
	void LateUpdate()
	{
		if (from == null || to == null)
		{
			return;
		}
		transform.position = from.position;
		transform.LookAt(to.position);
		Vector3 scale = transform.localScale;
		transform.localScale = new Vector3(scale.x, scale.y, (to.position - from.position).magnitude);
	}
}
