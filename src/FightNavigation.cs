using UnityEngine;

/// <summary>
/// The battle's navigation bar: the step's label, the prompt line, and the menu button. Its Skip*
/// flags read the player's options.
/// </summary>
public class FightNavigation : MonoBehaviour
{
	/// <summary>
	/// The prompt line.
	/// </summary>
	public UIText text;
	/// <summary>
	/// The current step's label.
	/// </summary>
	public UIText label;

	private Fight fight;
	private SaveManager.OptionData option;

	/// <summary>
	/// Null when the prefab can't be loaded.
	/// </summary>
	public static FightNavigation Open(Fight fight, UIRoot.Layer layer)
	{
		GameObject obj = UIRoot.Instance.Load(layer, "Fight/UI/Navigation");
		if (obj == null)
		{
			return null;
		}
		FightNavigation navigation = obj.GetComponent<FightNavigation>();
		navigation.fight = fight;
		SaveManager.OptionData data = SaveManager.Instance.GetCurrentOptionData();
		// Options never set: the options window's defaults.
		navigation.option = data ?? new SaveManager.OptionData();
		return navigation;
	}

	/// <summary>
	/// Shows the message of the key, with its values filled in.
	/// </summary>
	public void SetLabel(string key, params string[] args)
	{
		label.text = args.Length > 0 ? MessageManager.Instance.GetMessage(key, args) : MessageManager.Instance.GetMessage(key);
	}

	public void SetOption(SaveManager.OptionData data)
	{
		option = data;
	}

	public bool SkipTelop
	{
		get { return !option.renderTelop; }
	}

	public bool SkipAllCounter
	{
		get { return option.autoPassCounter; }
	}

	public bool SkipConfrimPhase
	{
		get { return !option.confirmEndPhase; }
	}

	public bool SkipConfrimAppear
	{
		get { return !option.renderCardAppear; }
	}

	public bool GaugeAutoSelect
	{
		get { return option.autoSelectGauge; }
	}

	/// <summary>
	/// Opens the in-battle menu; options changed there apply when it closes.
	/// </summary>
	public void OnClickMenu()
	{
		InGameMenu.Open(fight, data =>
		{
			if (data != null)
			{
				SetOption(data);
			}
		});
	}
}
