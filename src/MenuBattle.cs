/*
 * Battle submenu. Open loads the prefab, and Start may play the open sound before entering an
 * empty ready state. Each of the two buttons makes single play or versus MenuTop's next menu, then
 * disables input on all canvas groups.
 */
using DG.Tweening;
using UnityEngine;
using DG;
using BF;   //Data

//バトルメニュ
public class MenuBattle : MenuChild.MenuChildBase<MenuBattle>, MenuChild.IMenuChild
{
    class StateReady : StateMachine<MenuBattle>.State
    {
    }

    public void OnClickSingle()
    {
        MenuTop.Instance.next = MenuTop.Menu.SinglePlay;
        UICanvasGroupStack.DisableAll();
    }

    public void OnClickVs()
    {
        MenuTop.Instance.next = MenuTop.Menu.Vs;
        UICanvasGroupStack.DisableAll();
    }

    public static MenuBattle Open(GameObject parent)
    {
        var go = UIRoot.Instance.Load(parent, "Menu/MenuBattle");
        var menu = go.GetComponent<MenuBattle>();

        return menu;
    }

    void Start()
    {
        if (playOpenSE)
        {
            SEManager.Instance.PlayOne("45_windowopen", true);
        }
        SetupStateMachine(this);
        RequestState<StateReady>();
    }
}
