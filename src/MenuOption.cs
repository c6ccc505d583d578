using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MenuOption : MenuChild.MenuChildBase<MenuOption>, MenuChild.IMenuChild
{
    class StateReady : StateMachine<MenuOption>.State
    {
        void OnSelect(MenuOptionTop.Button btn)
        {
            // In the ready state subMenu holds the top list. Normally this closes it and moves on
            // only from its close callback, after the OUT animation.
            if (self.subMenu == null)
            {
                GotoNext(btn);
            }
            else
            {
                self.subMenu.Close(() =>
                {
                    GotoNext(btn);
                });
                // Nulled at once so that Exit, which runs when GotoNext changes state, finds
                // nothing left to close.
                self.subMenu = null;
            }
        }
        void GotoNext(MenuOptionTop.Button btn)
        {
            switch (btn)
            {
                case MenuOptionTop.Button.PlayerInfo:
                    self.RequestState<StatePlayerInfo>();
                    break;

                case MenuOptionTop.Button.GameOption:
                    self.RequestState<StateGameOption>();
                    break;

                case MenuOptionTop.Button.Campaign:
                    self.RequestState<StateCampaign>();
                    break;

                case MenuOptionTop.Button.CopyRight:
                    self.RequestState<StateCopyRight>();
                    break;

                case MenuOptionTop.Button.Terms:
                    // The three web pages share one state, which receives the URL and the button
                    // after it is requested.
                    self.RequestState<StateWebView>().Start(BF.Data.Instance.termsURL, btn);
                    break;

                case MenuOptionTop.Button.PrivacyPolicy:
                    self.RequestState<StateWebView>().Start(BF.Data.Instance.privacyPolicyURL, btn);
                    break;

                case MenuOptionTop.Button.Law:
                    self.RequestState<StateWebView>().Start(BF.Data.Instance.lawURL, btn);
                    break;

            }

        }

        public override void Init()
        {
            self.subMenu = MenuOptionTop
                .Open(self.gameObject, OnSelect);
        }
        /// <summary>
        /// Closes the top list if it is still open when this state is left.
        /// </summary>
        public override void Exit()
        {
            if (self.subMenu != null)
            {
                self.subMenu.Close(null);
                self.subMenu = null;
            }
        }
    }

    class StateCampaign : StateMachine<MenuOption>.State
    {
        /// <summary>
        /// Passed to MenuCampaign as onClose, so it runs after either dialog answer.
        /// </summary>
        void OnClickClose()  //クローズ時
        {
            if (self.subMenu != null)
            {
                self.subMenu.Close(null);
                self.subMenu = null;
            }
            // Returns to the ready state, whose Init opens the top list again.
            self.RequestState<StateReady>();
        }

        public override void Init()  //初期化
        {
            self.subMenu = MenuCampaign
                .Open(self.gameObject, OnClickClose);
        }
    }

    class StateWebView : StateMachine<MenuOption>.State
    {
        void OnClickClose()  //クローズ時
        {
            if (self.subMenu != null)
            {
                self.subMenu.Close(null);
                self.subMenu = null;
            }
            // Instead of returning to StateReady, this makes Option MenuTop's next menu and
            // disables input.
            MenuTop.Instance.next = MenuTop.Menu.Option;
            UICanvasGroupStack.DisableAll();
        }
        public void Start(string url, MenuOptionTop.Button buttontype)
        {
            // Movie is the fallback. GotoNext calls this only with Terms, PrivacyPolicy or Law;
            // for example, Law gives WebViewType.Law with lawURL.
            var type = MenuWebView.WebViewType.Movie;
            if (buttontype == MenuOptionTop.Button.PrivacyPolicy)
                type = MenuWebView.WebViewType.PrivacyPolicy;
            else if (buttontype == MenuOptionTop.Button.Terms)
                type = MenuWebView.WebViewType.TOS;
            else if (buttontype == MenuOptionTop.Button.Law)
                type = MenuWebView.WebViewType.Law;

            self.subMenu = MenuWebView.Open(self.gameObject, url, OnClickClose, type);
        }
    }

    class StateCopyRight : StateMachine<MenuOption>.State
    {
        void OnClickClose()  //クローズ時
        {
            if (self.subMenu != null)
            {
                self.subMenu.Close(null);
                self.subMenu = null;
            }
            MenuTop.Instance.next = MenuTop.Menu.Option;
            UICanvasGroupStack.DisableAll();

        }

        public override void Init()  //初期化
        {
            // Passes the license asset path and this state's close handler.
            self.subMenu = MenuCopyRight.Open(self.gameObject, "UI/Menu/license", OnClickClose);


        }
    }

    class StatePlayerInfo : StateMachine<MenuOption>.State
    {
        void OnClickClose()  //クローズ時
        {
            if (self.subMenu != null)
            {
                self.subMenu.Close(null);
                self.subMenu = null;
            }
            self.RequestState<StateReady>();
        }

        public override void Init()  //初期化
        {
            self.subMenu = PlayerInfo
                .Open(self.gameObject);
        }
    }

    class StateGameOption : StateMachine<MenuOption>.State
    {
        void OnClickClose()  //クローズ時
        {
            if (self.subMenu != null)
            {
                self.subMenu.Close(null);
                self.subMenu = null;
            }
            // Returns to the ready state, which opens the top list again.
            self.RequestState<StateReady>();
        }

        public override void Init()  //初期化
        {
            self.subMenu = MenuGameOption
                .Open(self.gameObject);
        }
    }

    public static MenuOption Open(GameObject parent)
    {
        var go = UIRoot.Instance.Load(parent, "Menu/MenuOption");
        var menu = go.GetComponent<MenuOption>();

        return menu;
    }

    /// <summary>
    /// Closes the open child first, without a callback, and then runs the base closing sequence for
    /// this menu.
    /// </summary>
    public override void Close(MenuChild.MenuChildCallback onClosed)
    {
        if (subMenu != null)
        {
            subMenu.Close(null);
            subMenu = null;
        }

        base.Close(onClosed);
    }
    void Start()
    {
        SetupStateMachine(this);
        RequestState<StateReady>();
    }

    /// <summary>
    /// The one child that is currently open, or null when none is open.
    /// </summary>
    MenuChild.IMenuChild subMenu;
}
