/*
 * Lists which suits may enter a room and formats them as suit symbols for UI; Joker cards bypass
 * the list entirely.
 */
using System.Collections.Generic;

namespace PokerFace.Data
{
    /// <summary>
    /// 房间花色配置
    /// </summary>
    [System.Serializable]
    public class RoomSuitConfig
    {
        public List<Suit> allowedSuits = new List<Suit>();

        /// <summary>
        /// 检查是否可以进入该花色的房间
        /// 大小王可以进入任何房间
        /// </summary>
        public bool CanEnter(Suit suit)
        {
            // 大小王可以进入任何房间
            if (suit == Suit.Joker)
            {
                return true;
            }
            // An empty list admits only jokers.
            return allowedSuits.Contains(suit);
        }

        /// <summary>
        /// 获取显示字符串（使用花色符号）
        /// </summary>
        public string GetSuitsDisplay()
        {
            if (allowedSuits.Count == 0)
            {
                return "无";
            }

            List<string> symbols = new List<string>();
            foreach (var suit in allowedSuits)
            {
                // A suit with no symbol, such as Joker placed in the list, adds an empty entry, so
                // the joined text gains an extra space.
                string symbol = suit switch
                {
                    Suit.Spade => "♠",
                    Suit.Heart => "♥",
                    Suit.Diamond => "♦",
                    Suit.Club => "♣",
                    _ => ""
                };
                symbols.Add(symbol);
            }

            // Example: [Spade, Heart] gives "♠ ♥".
            return string.Join(" ", symbols);
        }
    }
}
