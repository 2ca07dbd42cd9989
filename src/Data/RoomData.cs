/*
 * Inspector-authored asset naming a room by id and display name and giving it a colour for UI.
 */
using UnityEngine;

namespace PokerFace.Data
{
    /// <summary>
    /// 房间数据的ScriptableObject
    /// </summary>
    [CreateAssetMenu(fileName = "NewRoom", menuName = "PokerFace/Room Data")]
    public class RoomData : ScriptableObject
    {
        [Tooltip("房间唯一ID")]
        public string roomId;
        [Tooltip("房间名称")]
        public string roomName;
        [Tooltip("房间颜色（用于UI显示）")]
        public Color roomColor = Color.white;
    }
}
