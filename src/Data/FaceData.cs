/*
 * Inspector-authored asset describing one face: an id, display name, sprite, description, and a
 * flag marking it as the single face the player must find.
 */
using UnityEngine;

namespace PokerFace.Data
{
    /// <summary>
    /// 面部数据的ScriptableObject
    /// </summary>
    [CreateAssetMenu(fileName = "NewFace", menuName = "PokerFace/Face Data")]
    public class FaceData : ScriptableObject
    {
        [Tooltip("面部唯一ID")]
        public string faceId;
        [Tooltip("面部名称")]
        public string faceName;
        [Tooltip("面部精灵图")]
        public Sprite faceSprite;
        [Tooltip("是否是目标面孔（玩家需要找到的唯一面孔）")]
        public bool isTargetFace = false;
        [Tooltip("面部描述")]
        [TextArea]
        public string description;
    }
}
