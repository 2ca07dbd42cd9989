/*
 * Inspector-authored asset holding tunable numbers for rounds, NPCs, the player and rooms, plus
 * the FaceData assets faces are drawn from. It has no logic, so each value matters only where
 * other code reads it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PokerFace.Data
{
    /// <summary>
    /// 游戏配置
    /// </summary>
    [CreateAssetMenu(fileName = "GameConfig", menuName = "PokerFace/Game Config")]
    public class GameConfig : ScriptableObject
    {
        [Header("回合设置")]
        [Tooltip("每回合持续时间（秒）")]
        public float roundDuration = 60f;
        [Tooltip("回合结束后准备时间（秒）")]
        public float prepareTime = 5f;
        [Tooltip("时间警告阈值（秒）")]
        public float warningThreshold = 10f;

        [Header("NPC设置")]
        [Tooltip("NPC数量")]
        public int npcCount = 10;
        [Tooltip("NPC移动速度")]
        public float npcMoveSpeed = 3f;
        [Tooltip("NPC追逐速度")]
        public float npcChaseSpeed = 4.5f;

        [Header("玩家设置")]
        [Tooltip("玩家移动速度")]
        public float playerMoveSpeed = 5f;
        [Tooltip("交互范围")]
        public float interactionRange = 1.5f;

        [Header("面部数据")]
        [Tooltip("所有可用的面部")]
        public List<FaceData> availableFaces = new List<FaceData>();

        [Header("房间设置")]
        [Tooltip("每个房间的花色数量")]
        [Range(1, 4)]
        public int suitsPerRoom = 2;
    }
}
