/*
 * Campaign prompt that opens a yes/no dialog on start. A yes answer opens the campaign URL. After
 * either answer it calls onClose if one was given; otherwise it makes the battle menu MenuTop's
 * next menu.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

//キャンペーンメニュ
public class MenuCampaign : MenuChild.MenuChildBase<MenuCampaign>, MenuChild.IMenuChild
{
    public delegate void OnClose();

    class StateInit : StateMachine<MenuCampaign>.State
    {
        YesNoDialog dialog;

        void OnClick(bool yes)
        {
            // Cleared first so that Exit does not close a dialog that has already been answered.
            dialog = null;
            if (yes)
            {
                // キャンペーンページを開く
                Application.OpenURL(BF.Data.Instance.campainURL);
            }
            if (self.onClose != null)
            {
                self.onClose();
            }
            else
            {
                MenuTop.Instance.next = MenuTop.Menu.Battle;
                UICanvasGroupStack.DisableAll();
            }
        }

        public override void Init()
        {
            dialog = YesNoDialog
                .Open(self.gameObject, MessageManager.Instance.GetMessage("MSG8600"), OnClick);
        }
        /// <summary>
        /// Closes the dialog only if the state is left before the player answers.
        /// </summary>
        public override void Exit()
        {
            if (dialog != null)
            {
                dialog.Close();
                dialog = null;
            }
        }
    }

    OnClose onClose;
    public static MenuCampaign Open(GameObject parent, OnClose onClose)
    {
        var go = UIRoot.Instance.Load(parent, "Menu/MenuCampaign");
        var menu = go.GetComponent<MenuCampaign>();
        // onClose may be null; OnClick then falls back to the battle menu.
        menu.onClose = onClose;

        return menu;
    }

    void Start()
    {
        SetupStateMachine(this);
        RequestState<StateInit>();
    }
}
