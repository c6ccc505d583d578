using UnityEngine;

/// <summary>
/// The hit of an attack on a board slot: the particle of the attacker's attack type, drawn over
/// the slot. onFinish is called once the particle has played, or at once when it can't be loaded.
/// </summary>
public static class HitEffect
{
	public static void Create(UIRoot.Layer layer, StageCardManager target, string attackType, System.Action onFinish)
	{
		OneshotPtcl ptcl = OneshotPtcl.Create(string.Format("Effect/Prefabs/Eff_hit_{0}.prefab", attackType), UIRoot.Instance.GetLayerRoot(layer), null, () =>
		{
			if (onFinish != null)
			{
				onFinish();
			}
		});
		if (ptcl == null)
		{
			if (onFinish != null)
			{
				onFinish();
			}
			return;
		}
		Vector2 canvasPosition;
		if (UIRoot.Instance.CalcCanvasPosition(target.transform.position, true, out canvasPosition))
		{
			ptcl.transform.localPosition = canvasPosition;
		}
	}
}
