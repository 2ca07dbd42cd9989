using UnityEngine;
using UnityEngine.SceneManagement;
using PokerFace.Data;

namespace PokerFace.Core
{
    /// <summary>
    /// 游戏状态
    /// </summary>
    public enum GameState
    {
        /// <summary>
        /// Values follow declaration order, from Menu = 0 to Victory = 5.
        /// </summary>
        Menu,           // 菜单
        Playing,        // 游戏中
        RoundEnding,    // 回合结束
        Paused,         // 暂停
        GameOver,       // 游戏结束
        Victory         // 胜利
    }
}
