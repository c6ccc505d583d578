/*
 * Game option submenu with no logic of its own. Open loads the prefab and Start enters an empty
 * ready state, so all behaviour comes from the prefab.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MenuGameOption : MenuChild.MenuChildBase<MenuGameOption>, MenuChild.IMenuChild
{
    class StateReady : StateMachine<MenuGameOption>.State
    {
    }

    public static MenuGameOption Open(GameObject parent)
    {
        var go = UIRoot.Instance.Load(parent, "Menu/GameOptionOutGame");
        var menu = go.GetComponent<MenuGameOption>();

        return menu;
    }

    void Start()
    {
        SetupStateMachine(this);
        RequestState<StateReady>();
    }
}
