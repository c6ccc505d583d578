/*
 * Nested types that describe how a battle starts and how it ends. Mode, COMLevel and SInitParam
 * carry the setup: decks, opponent naming, COM data, tutorial and random seed. Result reports the
 * outcome.
 */
using UnityEngine;
using BF;

public partial class Fight : StateMachineBehaviour<Fight> , UnityEngine.EventSystems.IPointerClickHandler, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IEndDragHandler
{
    //===========================================================================
    // バトル開始時のパラメータ
    public enum Mode
    {
        SINGLE,
        NETWORK_F1,
        NETWORK_F2,
        SINGLE_DEBUG,
    }

    public enum COMLevel
    {
        EASY,
        NORMAL,
        HARD,
    }

    /// <summary>
    /// As a struct, a copy of SInitParam made by assignment or by passing it as an argument holds
    /// its own copies of these fields.
    /// </summary>
    public struct SInitParam
    {
        public Fight.Mode mode;
        public BF.Data.Deck deck1;
        public BF.Data.Deck deck2;
        public string enemyName;            // エネミーの名前(フレンドの場合は相手の名前)
        public string enemyNameOriginal;    // エネミーの名前(フレンドの場合は原曲付き)
        public string enemyGUID;        //対戦相手のアカウントのGUID。
        public BF.Data.COM com;

        //以下は主に、ネットワーク対戦で相手がCOMだった場合に使われる。
        //ネットワーク対戦中に相手は離脱する可能性があり、
        //その場合はCOMから差し込まれるので、そのパラメータを元に戦闘開始する。
        public Fight.COMLevel comLevel;

        // チュートリアル(援軍が出ない
        public BF.Data.Tutorial tutorial;

        // 乱数の種
        public int seed;
    }

    // バトル結果
    public enum Result
    {
        /// <summary>
        /// The explicit zero makes Pending the default value, so a Result that was never assigned
        /// reads as undecided.
        /// </summary>
        Pending = 0,
        Win,            // プレイヤーがかった
        Lose,           // プレイヤーが敗けた
        Draw,           // 引き分け
        Disconnected,   // 自主的にあちらの世界へ消えた

        EnemyDisconnected,  //相手が居なくなる
    }
}
