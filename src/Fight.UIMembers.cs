using UnityEngine.EventSystems;

/// <summary>
/// Members of the battle screen that its UI files call, until the core replaces them.
/// </summary>
public partial class Fight
{
    // lead: replace
    public BF.Fighter.ID myFighterID { get; private set; }

    // lead: replace
    public void PlayFighterVoice(BF.Fighter.ID fighterID, string label)
    {
    }

    // lead: replace
    public void RequestExit()
    {
    }

    // lead: replace
    public void OnPointerClick(PointerEventData eventData)
    {
    }

    // lead: replace
    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    // lead: replace
    public void OnDrag(PointerEventData eventData)
    {
    }

    // lead: replace
    public void OnEndDrag(PointerEventData eventData)
    {
    }
}
