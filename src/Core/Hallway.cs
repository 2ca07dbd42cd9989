using UnityEngine;

namespace PokerFace.Core
{
    /// <summary>
    /// 走廊
    /// </summary>
    public class Hallway : MonoBehaviour
    {
        [Header("走廊设置")]
        [Tooltip("走廊边界")]
        public BoxCollider hallwayBounds;

        [Tooltip("连接的房间A")]
        public Room connectedRoomA;

        [Tooltip("连接的房间B")]
        public Room connectedRoomB;

        /// <summary>
        /// When set, GameManager spares the characters inside this hallway at the end of a round,
        /// as it does those in a room of the safe suit.
        /// </summary>
        [Header("安全区设置")]
        [Tooltip("走廊是否为安全区（回合结束时不会死亡）")]
        public bool isSafeZone = false;

        /// <summary>
        /// 检查位置是否在走廊中
        /// </summary>
        public bool IsPositionInHallway(Vector3 position)
        {
            // Without a collider, no position counts as inside the hallway.
            if (hallwayBounds == null)
            {
                return false;
            }

            // This tests against the world-space axis-aligned bounds, so a rotated box covers more
            // than its visible volume.
            return hallwayBounds.bounds.Contains(position);
        }

        private void OnDrawGizmos()
        {
            // 绘制走廊边界
            if (hallwayBounds != null)
            {
                Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.3f); // 灰色
                Gizmos.DrawCube(hallwayBounds.bounds.center, hallwayBounds.bounds.size);

                Gizmos.color = Color.gray;
                Gizmos.DrawWireCube(hallwayBounds.bounds.center, hallwayBounds.bounds.size);
            }

            // 绘制连接线
            Gizmos.color = Color.yellow;
            if (connectedRoomA != null)
            {
                Gizmos.DrawLine(transform.position, connectedRoomA.transform.position);
            }
            if (connectedRoomB != null)
            {
                Gizmos.DrawLine(transform.position, connectedRoomB.transform.position);
            }
        }
    }
}
