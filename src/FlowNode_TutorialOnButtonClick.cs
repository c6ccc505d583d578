/*
 * Flow-graph node that arms a tutorial button hook and reports clicks on it. On activation it
 * builds a Tutorial.Button for buttonType, copies only the fields that type uses, and registers
 * the button with Tutorial.Instance. It then fires Output (10) at once, so the flow goes on while
 * the hook waits. When the registered onClick delegate runs, the clicked button's cardID and
 * position decide between OnClicked (11) and OnOtherClicked (12). GetInfoLines lists, for each
 * type, much the same fields that OnActivate copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BF;

[FlowNode.NodeType("Tutorial/OnButtonClick", 0xE57F)]
[FlowNode.Pin(1, "Input", FlowNode.PinTypes.Input, 1)] [FlowNode.Pin(10, "Output", FlowNode.PinTypes.Output, 10)] [FlowNode.Pin(11, "OnClicked", FlowNode.PinTypes.Output, 11)] [FlowNode.Pin(12, "OnOtherClicked", FlowNode.PinTypes.Output, 12)]
public class FlowNode_TutorialOnButtonClick : FlowNode
{
	/// <summary>
	/// buttonType selects which of the following fields OnActivate copies and GetInfoLines shows.
	/// </summary>
	public Tutorial.Button.Type buttonType;

	public int cardID;

	public bool hookOtherCardIDs;

	public Stage.Position[] attackers;

	public Stage.Position defender;

	public Fighter.ID fighterID;

	public Stage.Position position;

	public bool hookOtherPositions;

	public ConfirmCardsButton.ButtonInfo.Type confirmBtn;

	public bool blockSequenceOnClicked;

	/// <summary>
	/// Joins the positions' ToString values with '/', so two positions print as first/second. A
	/// null or empty array gives null.
	/// </summary>
	private string CreatePositionsString(Stage.Position[] positions)
	{
		string result = null;
		if (positions == null)
		{
			return result;
		}
		foreach (Stage.Position position in positions)
		{
			if (!string.IsNullOrEmpty(result))
			{
				result += "/";
			}
			result += position.ToString();
		}
		return result;
	}

	/// <summary>
	/// Types not named in the switch show only ButtonType.
	/// </summary>
	public override string[] GetInfoLines()
	{
		string[] result = null;
		switch (this.buttonType)
		{
		case Tutorial.Button.Type.SelectHand:
		case Tutorial.Button.Type.StartSelectCallPosition:
		case Tutorial.Button.Type.StartSelectBuddyCallPosition:
		case Tutorial.Button.Type.EndSelectCallPosition:
		case Tutorial.Button.Type.EndSelectBuddyCallPosition:
		case Tutorial.Button.Type.OpenConfirmCards:
		case Tutorial.Button.Type.CloseConfirmCards:
			result = new string[]
			{
				"ButtonType:" + this.buttonType,
				"CardID:" + this.cardID,
				"HookOtherCardIDs:" + this.hookOtherCardIDs
			};
			break;
		case Tutorial.Button.Type.Attack:
			result = new string[]
			{
				"ButtonType:" + this.buttonType,
				"Attacker:" + this.CreatePositionsString(this.attackers),
				"Defender:" + this.defender
			};
			break;
		case Tutorial.Button.Type.StartSelectDefender:
		case Tutorial.Button.Type.EndSelectDefender:
			result = new string[]
			{
				"ButtonType:" + this.buttonType,
				"Attacker:" + this.CreatePositionsString(this.attackers)
			};
			break;
		case Tutorial.Button.Type.ConfirmCardsButton:
			result = new string[]
			{
				"ButtonType:" + this.buttonType,
				"Button:" + this.confirmBtn,
				"CardID:" + this.cardID,
				"HookOtherCardIDs:" + this.hookOtherCardIDs
			};
			break;
		case Tutorial.Button.Type.SelectCallPosition:
		case Tutorial.Button.Type.SelectBuddyCallPosition:
		case Tutorial.Button.Type.Call:
		case Tutorial.Button.Type.BuddyCall:
			result = new string[]
			{
				"ButtonType:" + this.buttonType,
				"CardID:" + this.cardID,
				"HookOtherCardIDs:" + this.hookOtherCardIDs,
				"Position:" + this.position,
				"HookOtherPositions:" + this.hookOtherPositions
			};
			break;
		case Tutorial.Button.Type.ChargeAndDraw:
		case Tutorial.Button.Type.Equip:
		case Tutorial.Button.Type.BuddyEquip:
		case Tutorial.Button.Type.Cast:
		case Tutorial.Button.Type.Launch:
			result = new string[]
			{
				"ButtonType:" + this.buttonType,
				"CardID:" + this.cardID,
				"HookOtherCardIDs:" + this.hookOtherCardIDs
			};
			break;
		case Tutorial.Button.Type.BoardPosition:
			result = new string[]
			{
				"ButtonType:" + this.buttonType,
				"FighterID:" + this.fighterID,
				"Pos:" + this.position
			};
			break;
		default:
			result = new string[]
			{
				"ButtonType:" + this.buttonType
			};
			break;
		}
		return result;
	}

	protected override void Awake()
	{
		base.Awake();
		// Only Attack is validated. Each bad attacker or defender is logged, not removed, and the
		// defender is checked even when attackers are missing.
		if (this.buttonType == Tutorial.Button.Type.Attack)
		{
			if (this.attackers == null || this.attackers.Length <= 0)
			{
				Dbg.Error("FlowNode_TutorialOnButtonClick no attackers:" + base.gameObject.name);
			}
			else
			{
				foreach (Stage.Position attacker in this.attackers)
				{
					if (!Stage.attackerPositions.Contains(attacker))
					{
						Dbg.Error("FlowNode_TutorialOnButtonClick invalid attacker:" + base.gameObject.name);
					}
				}
			}
			if (!Stage.defenderPositions.Contains(this.defender))
			{
				Dbg.Error("FlowNode_TutorialOnButtonClick invalid defender:" + base.gameObject.name);
			}
		}
	}

	public override void OnActivate(int pinID)
	{
		// isBusy is cleared here, while TutorialStart and WaitForTiming set it to true.
		Tutorial.Instance.isBusy = false;
		Tutorial.Button button = new Tutorial.Button();
		button.onClick = new Tutorial.OnButtonClick(this.OnButtonClick);
		button.type = this.buttonType;
		switch (this.buttonType)
		{
		case Tutorial.Button.Type.SelectHand:
		case Tutorial.Button.Type.StartSelectCallPosition:
		case Tutorial.Button.Type.StartSelectBuddyCallPosition:
		case Tutorial.Button.Type.EndSelectCallPosition:
		case Tutorial.Button.Type.EndSelectBuddyCallPosition:
		case Tutorial.Button.Type.OpenConfirmCards:
		case Tutorial.Button.Type.CloseConfirmCards:
			button.cardID = this.cardID;
			button.hookOtherCardIDs = this.hookOtherCardIDs;
			break;
		case Tutorial.Button.Type.Attack:
		case Tutorial.Button.Type.StartSelectDefender:
		case Tutorial.Button.Type.EndSelectDefender:
			button.defender = this.defender;
			// Copies attackers into a new list, so later edits to the array don't reach the
			// button. attackers must not be null for these three types, because the List
			// constructor throws on null. Awake only logs a missing array, and only for Attack.
			button.attackers = new List<Stage.Position>(this.attackers);
			break;
		case Tutorial.Button.Type.BoardPosition:
			button.fighterID = this.fighterID;
			button.position = this.position;
			break;
		case Tutorial.Button.Type.ConfirmCardsButton:
			button.confirmBtn = this.confirmBtn;
			button.cardID = this.cardID;
			button.hookOtherCardIDs = this.hookOtherCardIDs;
			break;
		case Tutorial.Button.Type.SelectCallPosition:
		case Tutorial.Button.Type.SelectBuddyCallPosition:
		case Tutorial.Button.Type.Call:
		case Tutorial.Button.Type.BuddyCall:
			button.cardID = this.cardID;
			button.hookOtherCardIDs = this.hookOtherCardIDs;
			button.position = this.position;
			button.hookOtherPositions = this.hookOtherPositions;
			break;
		case Tutorial.Button.Type.ChargeAndDraw:
		case Tutorial.Button.Type.Equip:
		case Tutorial.Button.Type.BuddyEquip:
		case Tutorial.Button.Type.Cast:
		case Tutorial.Button.Type.Launch:
			button.cardID = this.cardID;
			button.hookOtherCardIDs = this.hookOtherCardIDs;
			break;
		}
		// The hook is registered before Output fires, so nodes after Output run with it already in
		// place.
		Tutorial.Instance.AddButtonCallback(button);
		base.ActivateOutputLinks(10);
	}

	/// <summary>
	/// Matches on both cardID and position for every button type and ignores the hookOther flags.
	/// For example, a node with cardID 5 treats a click on card 7 as another click: it fires 12 and
	/// returns false. On a match it fires 11 and returns true unless blockSequenceOnClicked is set.
	/// </summary>
	private bool OnButtonClick(Tutorial.Button btn)
	{
		if (btn.cardID != this.cardID || btn.position != this.position)
		{
			base.ActivateOutputLinks(12);
			return false;
		}
		base.ActivateOutputLinks(11);
		return !this.blockSequenceOnClicked;
	}
}
