using UnityEngine;

/// <summary>
/// Tints the renderers of its object: normalColor, dimmed while PostEffectManager shows a selection
/// and this object is not one of those marked on.
/// </summary>
public class PostEffectObject : MonoBehaviour
{
	public bool postEffectOn;
	public Color normalColor = Color.white;
	public float dimRate = 0.4f;

	void LateUpdate()
	{
		bool dim = PostEffectManager.Instance != null && PostEffectManager.Instance.type == PostEffectManager.Type.Selected && !postEffectOn;
		float rate = dim ? dimRate : 1f;
		Color color = new Color(normalColor.r * rate, normalColor.g * rate, normalColor.b * rate, normalColor.a);
		foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
		{
			renderer.material.color = color;
		}
	}
}
