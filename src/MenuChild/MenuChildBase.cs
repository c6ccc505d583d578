/*
 * Base for submenus that run on the state machine; it may play an open sound. Close switches to a
 * closing state, which blocks touch and plays OUT animations or a window animation. When that
 * finishes, it calls the callback and destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace MenuChild
{
	public class MenuChildBase<T> : StateMachineBehaviour<T> where T : MenuChildBase<T> //サブメニューの基底クラス
	{
		public bool playOpenSE = true;
		public bool playCloseSE = true;

		public virtual void Close(MenuChildCallback onClosed)
		{
			// RequestState returns the new StateClose instance, so the callback is attached to it
			// straight away.
			RequestState<StateClose>().SetOnClosed(onClosed);
		}

		void DisableTouch()//タッチをブロック
		{
			// Passing true includes inactive children, and alwaysDisable keeps each group
			// disabled.
			var children = gameObject.GetComponentsInChildren<UICanvasGroupStack>(true);
			foreach (var child in children)
			{
				child.alwaysDisable = true;//常に無効にする
				child.SetEnable(false);//インタラクティブを無効に
			}
		}

		void Start()
		{
			if (playOpenSE)
				SEManager.Instance.PlayOne("45_windowopen", true);
		}

		public virtual void Destroy()
		{
			Destroy(this.gameObject);
		}

		class StateClose : StateMachine<T>.State
		{
			float waitSec;
			MenuChildCallback onClosed;

			public void SetOnClosed(MenuChildCallback onClosed)
			{
				this.onClosed = onClosed;

				self.DisableTouch();//ブロック
				UICanvasGroupStack.DisableAll();//自分達より先にインタラクティブを無効に

				// -1 stops Update's countdown. The value stays -1 only when WindowAnimation will
				// call OnWindowClosed itself.
				waitSec = -1;
				//自身の Animator
				var animators = self.gameObject.GetComponentsInChildren<Animator>();
				foreach (var animator in animators)
				{
					if (!animator.HasState(0, Animator.StringToHash("OUT"))) continue;

					animator.Play("OUT");
					var len = animator.GetCurrentAnimatorStateInfo(0).length;
					// Waits for the longest OUT clip; for example, clips of 0.3 and 0.5 seconds
					// give 0.5.
					waitSec = Mathf.Max(waitSec, len);
				}
				if (waitSec < 0) //アニメータ無し
				{
					// WindowAnimation = ウィンドウのアニメーション
					if (!WindowAnimation.Close(self.gameObject, OnWindowClosed))//アニメーションの設定がされていなければ 
					{
						// A value of 0 makes the next Update call OnWindowClosed at once.
						waitSec = 0;//すぐに削除
					}
				}
			}

			void OnWindowClosed()
			{
				// The callback runs before the object is destroyed.
				if (onClosed != null) onClosed();
				self.Destroy();
			}

			public override void Init()
			{
				if (self.playCloseSE)
					SEManager.Instance.PlayOne("46_windowclose", true);
			}
			public override void Update()
			{
				if (waitSec < 0) return;

				waitSec -= Time.deltaTime;

				if (waitSec > 0) return;

				OnWindowClosed();
			}
		}
	}
}
