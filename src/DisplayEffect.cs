using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A skill's name shown over each card that uses it for a moment; onFinish is called when it goes.
/// </summary>
public class DisplayEffect : MonoBehaviour
{
	public enum SkillType
	{
		Penetrate,		// 貫通
		DoubleAttack,	// 2回攻撃
		CounterAttack,	// 反撃
		Move,			// 移動
	}

	/// <summary>
	/// The skills' name images, indexed by SkillType.
	/// </summary>
	public List<Sprite> skillImages = new List<Sprite>();
	/// <summary>
	/// Copied once over each card.
	/// </summary>
	public Image skillImage;
	public float showTime = 1.0f;

	private System.Action onFinish;
	private float time;

	/// <summary>
	/// Null when the prefab can't be loaded; then nothing calls back.
	/// </summary>
	public static DisplayEffect Create(UIRoot.Layer layer, SkillType type, List<Vector3> worldPositions, System.Action onFinish)
	{
		GameObject obj = UIRoot.Instance.Load(layer, "Fight/UI/DisplayEffect");
		if (obj == null)
		{
			return null;
		}
		DisplayEffect script = obj.GetComponent<DisplayEffect>();
		script.onFinish = onFinish;
		foreach (Vector3 worldPosition in worldPositions)
		{
			Image image = Instantiate(script.skillImage.gameObject).GetComponent<Image>();
			image.transform.SetParent(obj.transform, false);
			image.sprite = (int)type < script.skillImages.Count ? script.skillImages[(int)type] : null;
			Vector2 canvasPosition;
			if (UIRoot.Instance.CalcCanvasPosition(worldPosition, true, out canvasPosition))
			{
				image.transform.localPosition = canvasPosition;
			}
		}
		script.skillImage.gameObject.SetActive(false);
		return script;
	}

	void Update()
	{
		time += Time.deltaTime;
		if (time < showTime)
		{
			return;
		}
		if (onFinish != null)
		{
			System.Action callback = onFinish;
			onFinish = null;
			callback();
		}
		Destroy(gameObject);
	}
}
