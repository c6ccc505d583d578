/*
 * Hosts a StateMachine on a Unity component. Update steps the current state and then calls the
 * OnUpdate hook. OnGUI forwards to the state machine, while RequestState and IsInState delegate to
 * it. SetupStateMachine must run before the first request so that states see the owner.
 */
using UnityEngine;

public class StateMachineBehaviour<T> : MonoBehaviour {
	/// <summary>The base of the states a subclass nests.</summary>
	public class State : StateMachine<T>.State {}

	private StateMachine<T> mStateMachine = new StateMachine<T>();

    //アプリ終了フラグ
    private bool appQuit;

    public void SetupStateMachine(T self) {
		this.mStateMachine.Setup(self);
	}

	public void Update() {
		this.mStateMachine.Update();
        this.OnUpdate();
    }
    public virtual void OnUpdate() {
        
    }

    public void OnGUI() {
		this.mStateMachine.OnGUI();
    }

	public S RequestState<S>() where S : StateMachine<T>.State, new() {
        return this.mStateMachine.Request<S>();
    }

	public StateMachine<T>.State RequestState(StateMachine<T>.State state) {
        return this.mStateMachine.Request(state);
    }

	public bool IsInState<S>() where S : StateMachine<T>.State, new() {
        return this.mStateMachine.IsInState<S>();
    }

    //終了時の時にステートを殺す
    public void OnDestroy() {
        // OnApplicationQuit sets this flag before objects are destroyed at quit, so the current
        // state's exit calls are skipped then and only run on ordinary destruction.
        if (this.appQuit == true) {
            return;
        }

        this.mStateMachine.ExitCurrent();
    }

    //アプリ終了フラグをON
    private void OnApplicationQuit() {
        this.appQuit = true;
    }
}
