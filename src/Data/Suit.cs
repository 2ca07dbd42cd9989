using UnityEngine;

namespace PokerFace.Data
{
    /// <summary>
    /// 花色枚举
    /// </summary>
    public enum Suit
    {
        /// <summary>
        /// Explicit values; Room.GetSuitColor gives each a colour, any other white.
        /// </summary>
        Spade = 0,      // 黑桃
        Heart = 1,      // 红桃
        Diamond = 2,    // 方片
        Club = 3,       // 梅花
        Joker = 4       // 大小王
    }
}
