/// <summary>
/// Represents one piece of a card-stack model, either a single card or a five-card block. Create
/// instantiates the matching prefab under a parent and attaches this component, and Initialize must
/// follow to fetch the renderer, stretch the piece and record its height. SetActive keeps isUse and
/// the active state in step.
/// </summary>
public class DeckCardObject : UnityEngine.MonoBehaviour
{
	public enum CardType
	{
		One,
		Five
	}

	public CardType type;
	public bool isUse;

	public UnityEngine.MeshRenderer mesh;
	public float height;

	public static DeckCardObject Create(UnityEngine.Transform parent, CardType type)
	{
		string name = type == CardType.One ? "deck_one" : "deck_five";

		UnityEngine.GameObject prefab = ResourceManager.Instance.Load < UnityEngine.GameObject > (string.Format("Stage/{0}", name));
		if (prefab == null)
		{
			return null;
		}

		prefab = UnityEngine.GameObject.Instantiate(prefab);
		prefab.transform.SetParent(parent, false);

		DeckCardObject deckCard = prefab.AddComponent < DeckCardObject > ();
		deckCard.type = type;

		return deckCard;
	}

	public void Initialize(bool active)
	{
		this.isUse = active;
		this.mesh = base.gameObject.GetComponentInChildren < UnityEngine.MeshRenderer > ();
		if (this.mesh != null)
		{
			this.mesh.material.renderQueue = 2449;
		}

		base.gameObject.transform.localScale = new UnityEngine.Vector3(1, 2, 1);

		// Doubled to match the y scale of 2 set above, so mesh bounds 0.01 high give a height of
		// 0.02, the step that StageDeckCards adds up when stacking pieces.
		this.height = base.gameObject.GetComponent < UnityEngine.MeshFilter > ().sharedMesh.bounds.size.y * 2f;
	}

	public void SetActive(bool active)
	{
		this.isUse = active;
		base.gameObject.SetActive(active);
	}
}
