/*
 * Generic state machine holding one current state and an owner value of type T, which each state
 * receives as self. Setup stores the owner, so it must come before Request or states get
 * default(T). Request runs PreExit and Exit on the current state, installs the new one, sets self,
 * and then runs PreInit and Init. Update and OnGUI forward to the current state and do nothing
 * when there is none.
 */
using UnityEngine;

public class StateMachine<T> {
   public class State {
        public T self {
            get;
            set;
        }

		public virtual void PreInit() {}
        public virtual void Init() {}

        public virtual void PreExit() { }
		public virtual void Exit() {}

        public virtual void Update() {}

        public virtual void OnGUI() {
        }

        public virtual void Test<S>() {}
        
    }
	State mCurrent = null;
	T mSelf = default(T);

    public void Setup(T self) {
        this.mSelf = self;
    }

	public void Update() {
        if (this.mCurrent == null) {
            return;
        }
        this.mCurrent.Update();
    }

	public void OnGUI() {
        if (this.mCurrent == null) {
            return;
        }
        this.mCurrent.OnGUI();
    }

	/// <summary>
	/// Builds a fresh instance on every call, so requesting the current type again exits it and
	/// initialises a new object.
	/// </summary>
	public S Request<S>() where S : State, new() {
        this.ExitCurrent();
        Dbg.Log("InitState:" + typeof(S).ToString());
        S state = new S();
        this.mCurrent = state;
        state.self = this.mSelf;
        state.PreInit();
        state.Init();
        return state;
    }

	/// <summary>
	/// Reuses the given object, so passing the current state exits it and then initialises that
	/// same object again.
	/// </summary>
	public State Request(State state) {
		this.ExitCurrent ();
		Dbg.Log ("InitState:" + state.GetType ().ToString ());
		this.mCurrent = state;
		state.self = this.mSelf;
		state.PreInit ();
		state.Init ();
		return state;
    }

	public void ExitCurrent() {
		if (this.mCurrent == null) {
			Dbg.Log("ExitState:null");
		} else {
			Dbg.Log("ExitState:" + this.mCurrent.GetType().ToString());
			this.mCurrent.PreExit();
			this.mCurrent.Exit();
		}
        this.mCurrent = null;
    }

	/// <summary>
	/// Requires an exact type match; a subclass of S does not count.
	/// </summary>
	public bool IsInState<S>() where S : State, new() {
        return this.mCurrent != null && this.mCurrent.GetType() == typeof(S);
    }
}
