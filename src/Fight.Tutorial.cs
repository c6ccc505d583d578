using UnityEngine;
using BF;

/// <summary>
/// The tutorial battle: its flow graph, started before the fight, drives the battle through the
/// Tutorial's hooks; a timing it takes holds the battle until the graph is idle again.
/// </summary>
public partial class Fight
{
	/// <summary>
	/// Opens the tutorial and plays its graph from its start node, whose first steps set up the
	/// engine (life, hand, janken...). A missing graph leaves a plain battle.
	/// </summary>
	void StartTutorial()
	{
		Tutorial.Open();
		AssetBundleManager.Instance.Load("Tutorial");
		tutorialPlayer = FlowNodePlayer.CreateABAsset("Tutorial/" + tutorial.dataName + ".prefab", this, gameObject, null, player =>
		{
			Tutorial.Instance.isBusy = false;
		});
		AssetBundleManager.Instance.Unload("Tutorial");
		if (tutorialPlayer == null)
		{
			Dbg.Warning("Fight: no tutorial graph " + tutorial.dataName);
			return;
		}
		FlowNode_TutorialStart start = tutorialPlayer.GetComponentInChildren<FlowNode_TutorialStart>(true);
		if (start != null)
		{
			start.StartPlay();
		}
	}

	/// <summary>
	/// Waits while the tutorial runs the step it took; then the log is executed again, or the state
	/// the step interrupted goes on.
	/// </summary>
	class StateWaitForTutorial : State
	{
		Log log;
		State resume;

		public void Start(Log log, State resume)
		{
			this.log = log;
			this.resume = resume;
		}

		public override void Update()
		{
			if (Tutorial.Instance != null && Tutorial.Instance.isBusy)
			{
				return;
			}
			if (resume != null)
			{
				self.RequestState(resume);
				return;
			}
			self.RequestState<StateWaitForLog>().Execute(log);
		}
	}
}
