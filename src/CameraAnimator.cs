using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the battle camera it sits on between its poses, one per MoveType. isMoving is true from
/// Move until the camera has arrived.
/// </summary>
public class CameraAnimator : MonoBehaviour
{
	public enum MoveType
	{
		Full,			// 盤面全体
		SelectAttacker,	// アタッカー選択
	}

	[Serializable]
	public class Pose
	{
		public Vector3 position;
		public Vector3 eulerAngles;
	}

	public static CameraAnimator Instance { get; private set; }

	/// <summary>
	/// The poses, indexed by MoveType. A type without a pose leaves the camera where it is.
	/// </summary>
	public List<Pose> poses = new List<Pose>();
	public float moveTime = 0.3f;

	public MoveType type { get; private set; }
	public bool isMoving { get; private set; }

	private Vector3 fromPosition;
	private Vector3 fromEulerAngles;
	private Pose to;
	private float time;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Starts the move to the type's pose; immediate puts the camera there at once.
	/// </summary>
	public void Move(MoveType type, bool immediate)
	{
		this.type = type;
		if ((int)type >= poses.Count)
		{
			isMoving = false;
			return;
		}
		fromPosition = transform.localPosition;
		fromEulerAngles = transform.localEulerAngles;
		to = poses[(int)type];
		time = immediate ? moveTime : 0f;
		isMoving = true;
		Step();
	}

	void Update()
	{
		if (!isMoving)
		{
			return;
		}
		time += Time.deltaTime;
		Step();
	}

	private void Step()
	{
		float rate = moveTime > 0f ? Mathf.Clamp01(time / moveTime) : 1f;
		transform.localPosition = Vector3.Lerp(fromPosition, to.position, rate);
		transform.localEulerAngles = Vector3.Lerp(fromEulerAngles, to.eulerAngles, rate);
		if (rate >= 1f)
		{
			isMoving = false;
		}
	}
}
