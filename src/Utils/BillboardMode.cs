using UnityEngine;

namespace PokerFace.Utils
{
    /// <summary>
    /// Billboard 模式
    /// </summary>
    public enum BillboardMode
    {
        /// <summary>
        /// Values follow declaration order; Unity stores serialized enums as these integers.
        /// </summary>
        FixedRotation,           // 固定旋转（只应用绑定时的初始旋转）
        FaceCamera,              // 面向摄像机
        FaceCameraYOnly,         // 只绕Y轴面向摄像机
        PerpendicularToCameraRay, // 垂直于摄像机射线（用于顶视图下水平朝向）
        None                     // 不做任何旋转
    }
}
