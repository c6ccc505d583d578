/*
 * Shows one fighter's life, gauge and hand numbers, plus a row of life bar segments whose colours
 * step through barColorList once per ten points of life. ChangeLife splits a life change into
 * one-point steps and queues them through UpdateLifeBar. Update starts FlashAnimation on the head
 * of that queue whenever no step is running and the object is active. The coroutine removes the
 * head when it ends, so steps play one after another in order. finishAllAnim, read through
 * IsAnimationEnd, goes false when steps are queued and true once the queue empties. Gain and loss
 * particle effects are created on demand and destroyed by Update once they stop playing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FighterInfo : MonoBehaviour {
	[SerializeField]
	private RenderImageNum life;
	[SerializeField]
	private RenderImageNum gauge;
	[SerializeField]
	private RenderImageNum hand;
	[SerializeField]
	private Image chara;
	[SerializeField]
	private Transform effectParent;
	[SerializeField]
	private Color lifeUPColor;
	[SerializeField]
	private Color lifeDownColor;
	[SerializeField]
	private float lifeDownFlashSpeed;
	[SerializeField]
	private int lifeUpFlashCount;
	[SerializeField]
	private float lifeUpFlashSpeed;
	[SerializeField]
	private float lifeDownWaitTime;
	[SerializeField]
	private List<Image> barList;
	[SerializeField]
	private List<Color> barColorList;


	/// <summary>
	/// renderLife is the target life and is set at once by ChangeLife; renderBaseLife is the number
	/// on screen and moves one point per finished step, so the two differ while steps are pending.
	/// </summary>
	private int renderLife = 0;
	private int renderBaseLife = 0;
	private int renderGauge = 0;
	private int renderHand = 0;

	/// <summary>
	/// A loss step counts one flash each time alpha reaches 0, so a count of 1 means a single fade
	/// out; unlike the other flash settings this one is not serialized.
	/// </summary>
	private int lifeDownFlashCount = 1;
	private GameObject lifeUpEffect;
	private GameObject lifeDownEffect;
	private GameObject lifeUpEffectObject;
	private GameObject lifeDownEffectObject;
	private ParticleSystem lifeUpParticle;
	private ParticleSystem lifeDownParticle;
	/// <summary>
	/// isAnimation keeps Update from starting a second FlashAnimation while one is running.
	/// </summary>
	private bool finishAllAnim;
	private bool isAnimation;
	/// <summary>
	/// The queue of pending one-point steps; index 0 is the step being played, and it is removed
	/// only when its coroutine finishes.
	/// </summary>
	private List<cacheData> cache;

	/// <summary>
	/// The F1 prefab is used for the local fighter and F2 for the opponent; null is returned when
	/// the load fails.
	/// </summary>
	public static FighterInfo Open(GameObject parent, bool isMe) {
		string path = "Fight/UI/panel_player_F1";
		if (!isMe) {
			path = "Fight/UI/panel_player_F2";
		}
		var obj = UIRoot.Instance.Load(parent, path);
		if (obj == null) {
			return null;
		}
		var comp = obj.GetComponent<FighterInfo>();
		return comp;
	}

	public bool IsAnimationEnd {
		get {
			return this.finishAllAnim;
		}
	}

	void Start() {
		this.lifeUpEffect = ResourceManager.Instance.LoadABAsset<GameObject>("Effect/Prefabs/Eff_life_up.prefab");
		this.lifeDownEffect = ResourceManager.Instance.LoadABAsset<GameObject>("Effect/Prefabs/Eff_life_down.prefab");
		this.isAnimation = false;
		this.finishAllAnim = true;
		this.cache = new List<cacheData>();
	}

	/// <summary>
	/// Finished effects are destroyed and their fields cleared, so the next ChangeLife in that
	/// direction creates a new effect instead of reusing a dead one.
	/// </summary>
	void Update() {
		if (this.lifeUpParticle != null) {
			if (this.lifeUpParticle.isPlaying == false) {
				this.lifeUpParticle = null;
				Destroy(this.lifeUpEffectObject);
				this.lifeUpEffectObject = null;
			}
		}
		if (this.lifeDownParticle != null) {
			if (this.lifeDownParticle.isPlaying == false) {
				this.lifeDownParticle = null;
				Destroy(this.lifeDownEffectObject);
				this.lifeDownEffectObject = null;
			}
		}

		// Steps wait while the panel is inactive, because a coroutine cannot be started on an
		// inactive object.
		if (this.cache != null && this.cache.Count > 0) {
			if (this.gameObject.activeSelf == true && this.isAnimation == false) {
				this.StartCoroutine(this.FlashAnimation(this.cache[0]));
			}
		}
	}

	void OnDestroy() {
		if (this.lifeUpEffectObject != null) {
			Destroy(this.lifeUpEffectObject);
			this.lifeUpEffectObject = null;
		}
		if (this.lifeDownEffectObject != null) {
			Destroy(this.lifeDownEffectObject);
			this.lifeDownEffectObject = null;
		}
	}

	/// <summary>
	/// Both life counters start equal, so no step is pending after initialisation.
	/// </summary>
	public void Initialize(int life, int gauge, int hand, string deckid) {
		this.life.Render(life);
		this.gauge.Render(gauge);
		this.hand.Render(hand);
		this.renderLife = life;
		this.renderBaseLife = life;
		this.renderGauge = gauge;
		this.renderHand = hand;

		// キャラクター
		if (!string.IsNullOrEmpty(deckid)) {
			var sprite = ResourceManager.Instance.LoadABAsset<Sprite>(string.Format("CharaFace/{0}_infocharacter.png", deckid));
			if (sprite != null) {
				this.chara.sprite = sprite;
			}
		}

		// ライフゲージ
		int colorIdx = Mathf.FloorToInt(life / 10f);
		int lifeBarIdx = life % 10;
		for (int i = 0; i < this.barList.Count; i++) {
			var bar = this.barList[i];
			if (i < lifeBarIdx) {
				bar.color = this.barColorList[colorIdx];
			} else {
				if (colorIdx > 0) {
					bar.color = this.barColorList[colorIdx - 1];
				} else {
					// なし
					bar.color = this.barColorList[colorIdx];
					bar.gameObject.SetActive(false);
				}
			}
		}
	}


	public void ChangeLife(int life) {
		// Negative life is shown as 0.
		life = life < 0 ? 0 : life;

		// No change with no step queued reports the animation as finished, so a waiting InGameUI
		// callback is not held up; steps still queued keep playing and report it themselves.
		if (this.renderLife == life && this.finishAllAnim) {
			this.isAnimation = false;
			this.finishAllAnim = true;
			return;
		}

		this.finishAllAnim = false;
		int diff = 0;
		bool isIncrease = false;
		if (life > this.renderLife) {
			// A still-playing effect is reused rather than stacked.
			if (this.lifeUpEffectObject == null) {
				this.lifeUpEffectObject = Instantiate(this.lifeUpEffect);
				this.lifeUpEffectObject.gameObject.transform.SetParent(this.effectParent, false);
				this.lifeUpParticle = this.lifeUpEffectObject.GetComponentInChildren<ParticleSystem>();
			}
			diff = life - this.renderLife;
			isIncrease = true;

		} else if (life < this.renderLife) {
			if (this.lifeDownEffectObject == null) {
				this.lifeDownEffectObject = Instantiate(this.lifeDownEffect);
				this.lifeDownEffectObject.gameObject.transform.SetParent(this.effectParent, false);
				this.lifeDownParticle = this.lifeDownEffectObject.GetComponentInChildren<ParticleSystem>();
			}
			diff = this.renderLife - life;
			isIncrease = false;
		}

		// UpdateLifeBar reads the old renderLife as its starting point, so it must run before
		// renderLife is overwritten.
		this.UpdateLifeBar(diff, isIncrease);
		this.renderLife = life;
	}


	public void ChangeGauge(int gauge) {
		if (this.renderGauge == gauge) {
			return;
		}
		this.gauge.Render(gauge);
		this.renderGauge = gauge;
	}

	public void ChangeHand(int hand) {
		if (this.renderHand == hand) {
			return;
		}
		this.hand.Render(hand);
		this.renderHand = hand;
	}

	/// <summary>
	/// Plays one step: it tints the segment, moves the shown number by one, flashes the segment,
	/// sets its final colour and then waits for the number animation before dequeuing.
	/// </summary>
	private IEnumerator FlashAnimation(cacheData data) {
		if (data.index < 0 || data.index >= this.barList.Count) {
			this.finishAllAnim = true;
			yield break;
		}

		this.isAnimation = true;

		// ゲージを変更する
		if (data.isIncrease == true) {
			this.barList[data.index].color = this.lifeUPColor;
		} else {
			this.barList[data.index].color = this.lifeDownColor;
		}


		// A hidden segment is made fully transparent before activation, so it fades in instead of
		// popping up.
		if (this.barList[data.index].gameObject.activeSelf == false) {
			var color = this.barList[data.index].color;
			this.barList[data.index].color = new Color(color.r, color.g, color.b, 0);
			this.barList[data.index].gameObject.SetActive(true);
		}

		// 数値の変化を反映する
		if (data.isIncrease == true) {
			this.renderBaseLife++;
			this.life.Render(this.renderBaseLife);
		} else {
			this.renderBaseLife--;
			this.life.Render(this.renderBaseLife);
		}

		// 数値変更アニメーション
		if (data.isIncrease == false) {
			this.life.StartAnim();
			yield return new WaitForSeconds(this.lifeDownWaitTime);
		}

		// 点滅を行う
		int count = 0;
		// A gain counts a flash on each return to alpha 1; a loss also counts on reaching 0. With
		// lifeUpFlashCount 2 and alpha starting at 1, a gain blinks out and in twice.
		int maxFlashCount = this.lifeUpFlashCount;
		float speed = this.lifeUpFlashSpeed;
		if (data.isIncrease == false) {
			maxFlashCount = this.lifeDownFlashCount;
			speed = this.lifeDownFlashSpeed;
		}

		float current = this.barList[data.index].color.a;
		float target = 0;
		Color baseColor = this.barList[data.index].color;
		while (true) {
			if (maxFlashCount <= count) {
				break;
			}

			// MoveTowards advances by speed once per frame, so speed is alpha per frame: 0.1 takes
			// ten frames to go from 1 to 0.
			current = Mathf.MoveTowards(current, target, speed);
			this.barList[data.index].color = new Color(baseColor.r, baseColor.g, baseColor.b, current);

			if (target == 0) {
				if (current <= target) {
					target = 1;
					if (data.isIncrease == false) {
						count++;
					}
				}
			} else if (target == 1) {
				if (current >= target) {
					target = 0;
					count++;
				}
			}

			yield return null;
		}

		// ライフゲージを移動させる
		this.barList[data.index].color = data.endColor;

		// ゲームオブジェクトを削除する
		if (data.isDelete == true) {
			this.barList[data.index].gameObject.SetActive(false);
		}

		// The next step waits until the life number's animation has finished.
		while (true) {
			if (this.life.IsAnimation() == false) {
				break;
			}
			yield return null;
		}

		// The finished step is always at index 0, because Update only ever starts cache[0].
		this.cache.RemoveAt(0);
		if (this.cache.Count <= 0) {
			this.finishAllAnim = true;
		}
		// Cleared last, so the next step starts on a later Update.
		this.isAnimation = false;
		yield break;
	}

	/// <summary>
	/// Gain, 9 to 11: life 10 lights segment 9 (lifeBarIdx 0 wraps to 9) with barColorList[0], and
	/// life 11 lights segment 0 with barColorList[1]. Loss, 11 to 9: life 10 turns segment 0 back
	/// to barColorList[0], and life 9 marks segment 9 for hiding.
	/// </summary>
	private void UpdateLifeBar(int diff, bool isIncrease) {
		if (isIncrease == true) {
			for (int i = 0; i < diff; i++) {
				var step = new cacheData();
				int life = this.renderLife + (i + 1);
				int colorIdx = Mathf.FloorToInt(life / 10f);
				int lifeBarIdx = life % 10;
				int startIndex = lifeBarIdx - 1;
				if (startIndex < 0) {
					startIndex = 9;
				}
				step.index = startIndex;
				step.isIncrease = true;

				// When the band is outside barColorList, endColor keeps the default Color of zero
				// in every channel.
				if (colorIdx >= 0 && colorIdx < this.barColorList.Count) {
					int idx = lifeBarIdx == 0 ? colorIdx - 1 : colorIdx;
					step.endColor = this.barColorList[idx];
				}
				this.cache.Add(step);
			}
		} else {
			for (int i = 0; i < diff; i++) {
				var step = new cacheData();
				int life = this.renderLife - (i+ 1);
				int colorIdx = Mathf.FloorToInt(life / 10f);
				int lifeBarIdx = life % 10;
				step.index = lifeBarIdx;
				step.isIncrease = false;

				if (colorIdx >= 0 && colorIdx < this.barColorList.Count) {
					if (colorIdx > 0) {
						step.endColor = this.barColorList[colorIdx - 1];
					} else {
						step.isDelete = true;
						step.endColor = this.barColorList[colorIdx];
					}
				}
				this.cache.Add(step);
			}
		}
	}


	// エンジンとのズレをチェックする
	public void CheckError(BF.Fighter fighter) {
		int life = Mathf.Max(0, fighter.life);
		if (life != this.renderLife) {
			Dbg.Error("FighterLife not equal to Engine:" + fighter.fighterID + " life:" + fighter.life + " render:" + this.renderLife);
		}
	}

	/// <summary>
	/// One queued one-point step: the segment it affects, its direction, the colour that segment
	/// ends with, and whether the segment is hidden afterwards.
	/// </summary>
	private struct cacheData {
		public int index;
		public bool isIncrease;
		public Color endColor;
		public bool isDelete;
	}
}
