/*
 * Rotates the object each LateUpdate according to mode, so 2D sprites stay readable under an
 * angled camera. Start caches Camera.main and applies the rotation once, so the first frame is
 * already turned. The camera is fetched again whenever the cached one is null. The modes range
 * from doing nothing, through a fixed Euler rotation and full or upright-only facing of the
 * camera, to the default mode, which yaws the object so its Z axis points at the camera's
 * horizontal position. The public Set methods switch the mode and apply it at once instead of
 * waiting for the next LateUpdate.
 */
using UnityEngine;

namespace PokerFace.Utils
{
    /// <summary>
    /// 拍立得效果 - 让2D物体始终面向相机（避免2.5D视角下的扭曲）
    /// 挂载到需要显示为2D拍立得效果的物体上
    /// </summary>
    public class BillboardSprite : MonoBehaviour
    {
        [Header("Billboard模式")]
        [Tooltip("Billboard行为模式")]
        public BillboardMode mode = BillboardMode.PerpendicularToCameraRay;
        
        [Header("固定旋转设置（仅FixedRotation模式）")]
        [Tooltip("固定的旋转角度")]
        public Vector3 fixedRotation = new Vector3(45, 0, 0);
        
        [Header("面向相机设置")]
        [Tooltip("额外的旋转偏移（用于调整精灵朝向）")]
        public Vector3 rotationOffset = Vector3.zero;
        [Tooltip("是否翻转面向（让背面朝向相机）")]
        public bool flipFacing = false;
        
        private Camera mainCamera;
        private Transform playerTransform;
        
        private void Start()
        {
            mainCamera = Camera.main;
            
            // 自动查找玩家
            FindPlayer();
            
            ApplyBillboard();
        }
        
        private void LateUpdate()
        {
            // LateUpdate runs after every Update, so any movement made in Update this frame is
            // already in place when the rotation is computed.
            ApplyBillboard();
        }
        
        /// <summary>
        /// 查找玩家对象
        /// </summary>
        private void FindPlayer()
        {
            if (playerTransform == null)
            {
                // FindObjectOfType returns the first active PlayerController it finds. A scene
                // with none leaves playerTransform null.
                PlayerController player = FindObjectOfType<PlayerController>();
                if (player != null)
                {
                    playerTransform = player.transform;
                }
            }
        }
        
        /// <summary>
        /// 应用Billboard效果
        /// </summary>
        public void ApplyBillboard()
        {
            switch (mode)
            {
                case BillboardMode.None:
                    // 什么都不做
                    break;
                    
                case BillboardMode.FixedRotation:
                    // 固定旋转
                    ApplyFixedRotation();
                    break;
                    
                case BillboardMode.FaceCamera:
                    // 面向相机
                    ApplyFaceCamera();
                    break;
                    
                case BillboardMode.FaceCameraYOnly:
                    // 面向相机（仅Y轴）
                    ApplyFaceCameraYOnly();
                    break;
                    
                case BillboardMode.PerpendicularToCameraRay:
                    // 垂直于相机射线方向（从相机看过去是实物感，侧面看是躺平面）
                    ApplyPerpendicularToCameraRay();
                    break;
            }
        }
        
        /// <summary>
        /// 应用固定旋转
        /// </summary>
        private void ApplyFixedRotation()
        {
            // Overwrites the world rotation every frame, so nothing else can turn the object while
            // it is in this mode.
            transform.rotation = Quaternion.Euler(fixedRotation);
        }
        
        /// <summary>
        /// 应用面向相机
        /// </summary>
        private void ApplyFaceCamera()
        {
            if (mainCamera == null)
            {
                mainCamera = Camera.main;
                if (mainCamera == null) return;
            }
            
            Vector3 direction = mainCamera.transform.position - transform.position;
            if (flipFacing)
            {
                // Reversing the direction makes +Z point away from the camera, so the sprite's
                // back faces it.
                direction = -direction;
            }
            
            // Skipped when the object sits exactly at the camera position, where LookRotation has
            // no direction. The last rotation then stays.
            if (direction != Vector3.zero)
            {
                Quaternion lookRotation = Quaternion.LookRotation(direction);
                transform.rotation = lookRotation * Quaternion.Euler(rotationOffset);
            }
        }
        
        /// <summary>
        /// 应用面向相机（仅Y轴）
        /// </summary>
        private void ApplyFaceCameraYOnly()
        {
            if (mainCamera == null)
            {
                mainCamera = Camera.main;
                if (mainCamera == null) return;
            }
            
            // 只在水平面上朝向相机
            Vector3 direction = mainCamera.transform.position - transform.position;
            // Flattening keeps the object upright. When the camera is straight above, the flat
            // vector is zero and the rotation is left as it is.
            direction.y = 0; // 忽略Y轴差异
            
            if (flipFacing)
            {
                direction = -direction;
            }
            
            if (direction != Vector3.zero)
            {
                Quaternion lookRotation = Quaternion.LookRotation(direction);
                transform.rotation = lookRotation * Quaternion.Euler(rotationOffset);
            }
        }
        
        /// <summary>
        /// 应用垂直于相机射线方向（从相机看过去是实物感，侧面看是躺平面）
        /// </summary>
        private void ApplyPerpendicularToCameraRay()
        {
            if (mainCamera == null)
            {
                mainCamera = Camera.main;
                if (mainCamera == null) return;
            }
            
            // 只设置物体自身的 Y 轴旋转，
            // 使其 Z 轴（厚度方向）总是指向相机在水平面上的投影。
            Vector3 dir = mainCamera.transform.position - transform.position;
            dir.y = 0; // 过滤相机到物体的垂直高度差
            
            // Below 0.001 squared, which is about 0.03 units horizontally, the yaw is unreliable,
            // so the previous rotation is kept.
            if (dir.sqrMagnitude > 0.001f)
            {
                // Atan2(x, z) gives the yaw that turns +Z toward dir. A camera behind the object
                // at dir (0, 0, -10) gives 180°, and one to the right at (10, 0, 0) gives 90°.
                float angleY = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
                // Pitch and roll are forced to zero, unlike the FaceCamera mode, which also tilts
                // toward the camera's height.
                transform.rotation = Quaternion.Euler(0, angleY, 0);
            }
        }
        
        /// <summary>
        /// 设置固定旋转（运行时调用）
        /// </summary>
        public void SetFixedRotation(Vector3 rotation)
        {
            fixedRotation = rotation;
            mode = BillboardMode.FixedRotation;
            ApplyBillboard();
        }
        
        /// <summary>
        /// 设置面向相机模式（运行时调用）
        /// </summary>
        public void SetFaceCameraMode(bool yAxisOnly = false)
        {
            mode = yAxisOnly ? BillboardMode.FaceCameraYOnly : BillboardMode.FaceCamera;
            ApplyBillboard();
        }

        /// <summary>
        /// 设置垂直于相机射线模式（运行时调用）
        /// </summary>
        public void SetPerpendicularMode()
        {
            mode = BillboardMode.PerpendicularToCameraRay;
            ApplyBillboard();
        }
    }
}
