namespace PokerFace
{
    /// <summary>
    /// NPC状态
    /// </summary>
    public enum NPCState
    {
        /// <summary>
        /// Values follow declaration order, from Idle = 0 to Dead = 5.
        /// </summary>
        Idle,           // 空闲
        Wandering,      // 游荡
        MovingToRoom,   // 移动到房间
        Chasing,        // 追逐
        Fleeing,        // 逃跑
        Dead            // 死亡
    }
}
