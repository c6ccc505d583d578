/*
 * Shows both fighters' life from a BF.Engine in two texts. SetData must supply the engine before
 * Start fills them once and hooks up the button. Each click toggles the open flag and slides the
 * button sideways, and Update refreshes the texts every frame only while the panel is open.
 */
using UnityEngine;
using UnityEngine.UI;
using BF;

public class InGameDebug : MonoBehaviour {
	[SerializeField]
	private Button button;
	[SerializeField]
	private Text myLife;
	[SerializeField]
	private Text enemyLife;
	private BF.Engine engine;
	/// <summary>
	/// Opening subtracts this from the button's local x and closing adds it back, so each pair of
	/// clicks restores the button's position.
	/// </summary>
	const float moveValue = 1050f;
	private bool isOpen;

	public void SetData(BF.Engine engine) {
		this.engine = engine;
	}

	private void Start() {
		button.onClick.AddListener (OnClick);

		myLife.text = engine.GetFighter (BF.Fighter.ID.F1).life.ToString();
		enemyLife.text = engine.GetFighter (BF.Fighter.ID.F2).life.ToString();
	}

	private void OnClick () {
		if (isOpen == true) {
			isOpen = false;
			Vector3 buttonPos = button.transform.localPosition;
			button.transform.localPosition = new Vector3(buttonPos.x + moveValue, buttonPos.y, buttonPos.z);
		}
		else {
			isOpen = true;
			Vector3 buttonPos = button.transform.localPosition;
			button.transform.localPosition = new Vector3(buttonPos.x - moveValue, buttonPos.y, buttonPos.z);
		}
	}

	private void Update() {
		if(isOpen == false || engine == null) { return; }
		int life_MyFighter = engine.GetFighter (BF.Fighter.ID.F1).life;
		myLife.text = life_MyFighter.ToString();
		int life_EnemyFighter = engine.GetFighter (BF.Fighter.ID.F2).life;
		enemyLife.text = life_EnemyFighter.ToString();
	}
}
