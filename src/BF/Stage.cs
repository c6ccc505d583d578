using System.Collections.Generic;
using UnityEngine;

namespace BF
{
    /// <summary>
    /// Board geometry shared by the rules and the battle screen, whose Stage derives from this one.
    /// </summary>
    public class Stage : MonoBehaviour
    {
        /// <summary>
        /// Zones of a fighter. Free is "in no zone" (a card just drawn); MagicStash is a click target
        /// of the screen and None is used by the tutorial. The names make up AI variable names.
        /// </summary>
        public enum Position
        {
            None,
            Free,
            Flag,
            Buddy,
            Center,
            Left,
            Right,
            Item,
            Magic,
            MagicStash,
            Hand,
            Deck,
            Gauge,
            Drop,
            Soul,
        }

        /// <summary>
        /// Every zone with a card list, checked by the engine. Soul is left out.
        /// </summary>
        public static readonly List<Position> positions = new List<Position>
        {
            Position.Flag, Position.Buddy, Position.Center, Position.Left, Position.Right, Position.Item,
            Position.Magic, Position.Hand, Position.Deck, Position.Gauge, Position.Drop,
        };

        /// <summary>
        /// Center first: the first empty one is filled first, which guards the flag.
        /// </summary>
        public static readonly List<Position> monsterPositions = new List<Position>
        {
            Position.Center, Position.Left, Position.Right,
        };

        public static readonly List<Position> attackerPositions = new List<Position>
        {
            Position.Center, Position.Left, Position.Right, Position.Item,
        };

        public static readonly List<Position> defenderPositions = new List<Position>
        {
            Position.Flag, Position.Center, Position.Left, Position.Right,
        };

        /// <summary>
        /// Zones whose cards are in play: their skills are live and their boosts apply.
        /// </summary>
        public static readonly List<Position> fieldPositions = new List<Position>
        {
            Position.Flag, Position.Center, Position.Left, Position.Right, Position.Item, Position.Magic,
        };
    }
}
