using BF;

/// <summary>
/// The battle's rules engine and board, as the flow graphs and the computer opponent read them.
/// </summary>
public partial class Fight : StateMachineBehaviour<Fight>
{
    public Engine engine { get; private set; }
    public Stage stage { get; private set; }

    /// <summary>
    /// Plays a line from a character's voice sheet.
    /// </summary>
    public void PlayFighterVoice(string cueSheet, string label)
    {
        VoiceManager.Instance.Play(cueSheet, label);
    }
}
