using BF;

/// <summary>
/// The battle's rules engine and board, as the flow graphs and the computer opponent read them.
/// </summary>
public partial class Fight : StateMachineBehaviour<Fight>
{
    // The same enum is in Fight.3.cs, which is not yet built; this copy goes when it is.
    public enum COMLevel
    {
        EASY,
        NORMAL,
        HARD,
    }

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
