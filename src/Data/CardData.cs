/*
 * Represents one playing card as a suit plus an integer rank, where ranks 1 to 13 are normal cards
 * and 14 and 15 are the two jokers. GetValue returns the rank unchanged, so value arithmetic and
 * rank share one scale. AddValueCircular wraps sums onto that 1 to 15 scale, and FromValue turns a
 * wrapped value back into a card, choosing the Joker suit for 14 and 15.
 */
using UnityEngine;

namespace PokerFace.Data
{
    /// <summary>
    /// 扑克牌数据结构
    /// </summary>
    [System.Serializable]
    public class CardData
    {
        public Suit suit;
        public int rank;

        /// <summary>
        /// 最大数值（用于循环加算计算）
        /// 15向后是1
        /// </summary>
        public const int MAX_VALUE = 15;

        public CardData(Suit suit, int rank)
        {
            this.suit = suit;
            this.rank = rank;
        }

        /// <summary>
        /// 获取牌的数值（用于循环加算）
        /// A=1, 2-10, J=11, Q=12, K=13, 小王=14, 大王=15
        /// </summary>
        public int GetValue()
        {
            return rank;
        }

        /// <summary>
        /// 获取显示名称
        /// </summary>
        public string GetDisplayName()
        {
            if (suit == Suit.Joker)
            {
                // Any Joker whose rank is not 14 is named as the big joker, including out-of-range
                // ranks.
                return rank == 14 ? "小王" : "大王";
            }

            string suitSymbol = suit switch
            {
                Suit.Spade => "♠",
                Suit.Heart => "♥",
                Suit.Diamond => "♦",
                Suit.Club => "♣",
                _ => ""
            };

            string rankName = rank switch
            {
                1 => "A",
                11 => "J",
                12 => "Q",
                13 => "K",
                _ => rank.ToString()
            };

            return suitSymbol + rankName;
        }

        /// <summary>
        /// 循环加算数值（超过15则从1开始，为0或负数则从15开始）
        /// 例如：14+3 = 2, 15+5 = 5, 0-2 = 13, -1 = 14
        /// </summary>
        public static int AddValueCircular(int currentValue, int addValue)
        {
            // The result always lands in 1..15, with exactly 15 kept and 0 turned into 15; e.g.
            // 10+20=30, one subtraction gives 15, which is not above the limit, so 15 is returned.
            int result = currentValue + addValue;
            
            // 处理大于15的情况（向后循环）
            while (result > MAX_VALUE)
            {
                result -= MAX_VALUE;
            }
            
            // 处理小于等于0的情况（向前循环）
            while (result <= 0)
            {
                result += MAX_VALUE;
            }
            
            return result;
        }

        /// <summary>
        /// 从数值创建卡牌（简化版本，用于NPC）
        /// </summary>
        public static CardData FromValue(int value, Suit suitForNormalCards = Suit.Diamond)
        {
            // 大小王：14和15
            if (value == 14)
            {
                return new CardData(Suit.Joker, 14); // 小王
            }
            else if (value == 15)
            {
                return new CardData(Suit.Joker, 15); // 大王
            }
            else
            {
                // 普通牌使用指定花色
                return new CardData(suitForNormalCards, value);
            }
        }
    }
}
