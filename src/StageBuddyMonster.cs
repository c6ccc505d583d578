using UnityEngine;

/// <summary>
/// The buddy's 3D monster for a card, called onto the board with its appear animation. onAppear is
/// called once the animation has played, or at once when the model has none.
/// </summary>
public class StageBuddyMonster : MonoBehaviour {
	private System.Action onAppear = null;

	private bool isEnemy = false;

	private StageCard.AppearType appearType = StageCard.AppearType.Effect;

	private Stage.Card card = null;

	private Animator animator = null;

	private GameObject model = null;

	/// <summary>
	/// Null when the prefab can't be loaded; the model is loaded in Start.
	/// </summary>
	public static StageBuddyMonster Create(GameObject parent, Stage.Card card, bool isEnemy, StageCard.AppearType appearType, System.Action onAppear) {
		GameObject gameObject = StageRoot.Instance.Load(parent, "StageBuddyMonster");
		if (gameObject == null) {
			return null;
		}

		StageBuddyMonster monster = gameObject.GetComponent<StageBuddyMonster>();
		monster.isEnemy = isEnemy;
		monster.appearType = appearType;
		monster.card = card;
		monster.onAppear = onAppear;
		return monster;
	}

	public void Delete() {
		GameObject.Destroy(this.gameObject);
	}

	public void EnableRenderer(bool flag) {
		foreach (Renderer renderer in this.GetComponentsInChildren<Renderer>(true)) {
			renderer.enabled = flag;
		}
	}

	public void SetPostEffect(bool flag) {
		foreach (PostEffectObject peObject in this.GetComponentsInChildren<PostEffectObject>(true)) {
			peObject.postEffectOn = flag;
		}
	}

	public Transform GetRootTransform() {
		return this.model != null ? this.model.transform : this.transform;
	}

	private void Start() {
		var assetData = this.card.GetData().asset;
		GameObject prefab = ResourceManager.Instance.LoadABAsset<GameObject>(
			string.Format("{0}/monster/{1}.prefab", assetData.bundleName, assetData.assetName));
		if (prefab != null) {
			this.model = GameObject.Instantiate(prefab);
			this.model.transform.SetParent(this.transform, false);
		}

		this.animator = this.GetComponentInChildren<Animator>();
		if (this.animator == null) {
			this.Appear();
			return;
		}
		// Any appear type but Normal plays the create animation; Normal starts at its end.
		string state = this.isEnemy ? "EnemyCreate" : "Create";
		if (this.appearType != StageCard.AppearType.Normal) {
			this.animator.Play(state);
		}
		else {
			this.animator.Play(state, 0, 1.0f);
			this.Appear();
		}
	}

	private void Update() {
		if (this.onAppear != null && this.animator != null &&
			this.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f) {
			this.Appear();
		}
	}

	private void Appear() {
		System.Action callback = this.onAppear;
		this.onAppear = null;
		if (callback != null) {
			callback();
		}
	}
}
