/*
 * Each frame, five rays are cast from this object (the camera) toward a point above the player.
 * Renderers hit on the wall layers fade toward transparentAlpha, and walls that are no longer hit
 * fade back to opaque. DetectOccludingWalls rebuilds currentFrameWalls, which
 * UpdateWallTransparency then reads, so detection must run first. transparentWalls holds one
 * MaterialData per tracked renderer, with its original materials and transparent copies. An entry
 * is dropped and its copies destroyed once its wall is opaque and no longer hit; OnDestroy
 * restores and destroys whatever remains.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PokerFace
{
    /// <summary>
    /// 墙体半透明脚本 - 镜头依附在相机上
    /// 当墙壁遮挡玩家时，相机射线碰撞到的墙变得半透明
    /// </summary>
    public class WallTransparency : MonoBehaviour
    {
        /// <summary>
        /// If left empty, Start fills this from the first PlayerController found; without a player,
        /// LateUpdate and the gizmo do nothing.
        /// </summary>
        [Header("设置")]
        [Tooltip("玩家的Transform")]
        public Transform player;
        
        /// <summary>
        /// Values at or above 0.99 never drop alpha below the 0.99 threshold, so the original
        /// materials stay on and no fade is visible.
        /// </summary>
        [Tooltip("透明度（0-1，越小越透明）")]
        [Range(0f, 1f)]
        public float transparentAlpha = 0.3f;
        
        /// <summary>
        /// Alpha units per second given to Mathf.MoveTowards; at 5 with a 0.02 s frame, alpha moves
        /// 0.1 per frame, so going from 1 to 0.3 takes 7 frames.
        /// </summary>
        [Tooltip("透明度变化速度")]
        public float fadeSpeed = 5f;
        
        /// <summary>
        /// Start replaces a mask of 0 with the Default and Wall layers.
        /// </summary>
        [Tooltip("检测遮挡的层级（墙壁所在的Layer）")]
        public LayerMask wallLayer;
        
        /// <summary>
        /// Lifts the ray target above player.position so the rays aim at the body and not at the
        /// floor under the feet.
        /// </summary>
        [Tooltip("射线检测的偏移高度（从玩家脚底往上的偏移）")]
        public float raycastHeightOffset = 1f;
        
        // 存储墙体的原始材质和当前透明度
        private Dictionary<Renderer, MaterialData> transparentWalls = new Dictionary<Renderer, MaterialData>();
        
        // 当前帧被检测到的墙
        private HashSet<Renderer> currentFrameWalls = new HashSet<Renderer>();
        
        void Start()
        {
            // 如果没有手动指定玩家，自动查找
            if (player == null)
            {
                // 在场景中查找玩家控制器
                PlayerController pc = FindObjectOfType<PlayerController>();
                if (pc != null)
                {
                    player = pc.transform;
                }
            }
            
            // 如果没有指定墙体层级，默认使用 Default 和 Wall 层
            if (wallLayer == 0)
            {
                wallLayer = LayerMask.GetMask("Default", "Wall");
            }
        }
        
        /// <summary>
        /// LateUpdate runs after every Update, so the rays use this frame's final camera and player
        /// positions.
        /// </summary>
        void LateUpdate()
        {
            if (player == null) return;
            
            // 每帧重置当前帧的墙列表
            currentFrameWalls.Clear();
            
            // 检测从相机到玩家的遮挡
            DetectOccludingWalls();
            
            // 更新所有墙的透明度
            UpdateWallTransparency();
        }
        
        /// <summary>
        /// 检测相机和玩家之间的遮挡物
        /// </summary>
        void DetectOccludingWalls()
        {
            // 相机位置（脚本挂载的位置）
            Vector3 cameraPos = transform.position;
            
            // 目标位置（玩家，有点往上的偏移避免射线打到地面）
            Vector3 targetPos = player.position + Vector3.up * raycastHeightOffset;
            
            // 射线方向
            Vector3 direction = targetPos - cameraPos;
            // Every ray uses this center distance as its length, including the offset rays, whose
            // own targets lie slightly nearer or farther.
            float maxDistance = direction.magnitude;
            
            // 多条射线检测（更精确），目标点的偏移
            // 中心射线
            Vector3[] rayOffsets = new Vector3[] 
            {
                Vector3.zero,
                Vector3.up * 0.5f,
                Vector3.down * 0.3f,
                Vector3.left * 0.3f,
                Vector3.right * 0.3f
            };
            
            // The extra targets around the center catch walls that only graze the line of sight; a
            // renderer hit by several rays is stored once because currentFrameWalls is a set.
            foreach (Vector3 offset in rayOffsets)
            {
                Vector3 rayDir = targetPos + offset - cameraPos;
                
                // RaycastAll returns every hit along the ray, not just the nearest, so all stacked
                // walls between camera and player are collected.
                RaycastHit[] hits = Physics.RaycastAll(cameraPos, rayDir.normalized, maxDistance, wallLayer);
                
                foreach (RaycastHit hit in hits)
                {
                    // 检查是否是墙体（不是玩家自己）
                    if (hit.transform != player && !hit.transform.IsChildOf(player))
                    {
                        // 获取渲染器
                        Renderer renderer = hit.collider.GetComponent<Renderer>();
                        // Falls back to a child renderer when the collider's own object has none.
                        if (renderer == null)
                        {
                            renderer = hit.collider.GetComponentInChildren<Renderer>();
                        }
                        
                        if (renderer != null)
                        {
                            currentFrameWalls.Add(renderer);
                            
                            // 如果是新检测到的墙，初始化材质数据
                            if (!transparentWalls.ContainsKey(renderer))
                            {
                                Material[] originalMaterials = renderer.materials;
                                
                                // A renderer with no materials is never tracked, so it stays in
                                // currentFrameWalls but never fades.
                                if (originalMaterials.Length > 0)
                                {
                                    // New entries start at alpha 1 and begin fading in this
                                    // frame's update.
                                    transparentWalls[renderer] = new MaterialData(originalMaterials);
                                }
                            }
                            else
                            {
                                // 墙已在记录中，标记为当前帧存在
                                transparentWalls[renderer].isFadingIn = true;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// 更新所有墙的透明度
        /// </summary>
        void UpdateWallTransparency()
        {
            // 需要移除的墙列表
            List<Renderer> wallsToRemove = new List<Renderer>();
            
            foreach (var kvp in transparentWalls)
            {
                Renderer renderer = kvp.Key;
                MaterialData data = kvp.Value;
                
                // A destroyed Unity object compares equal to null, so walls removed from the scene
                // are queued for removal instead of being touched.
                if (renderer == null)
                {
                    wallsToRemove.Add(renderer);
                    continue;
                }
                
                // 检查是否在当前帧被检测到
                bool isOccluding = currentFrameWalls.Contains(renderer);
                data.isFadingIn = isOccluding;
                
                // 目标透明度
                float targetAlpha = isOccluding ? transparentAlpha : 1f;
                
                // 渐变透明度
                data.currentAlpha = Mathf.MoveTowards(data.currentAlpha, targetAlpha, fadeSpeed * Time.deltaTime);
                
                // 应用透明度到材质
                if (data.currentAlpha < 0.99f)
                {
                    // 需要透明材质
                    renderer.materials = data.transparentMaterials;
                    
                    // 设置每个材质的透明度
                    foreach (Material mat in data.transparentMaterials)
                    {
                        // Material.color is the main color property (_Color), so the fade only
                        // shows on shaders that use it.
                        Color color = mat.color;
                        color.a = data.currentAlpha;
                        mat.color = color;
                    }
                }
                else
                {
                    // 恢复原始材质
                    renderer.materials = data.originalMaterials;
                }
                
                // 如果透明度完全恢复且不在遮挡中，标记移除
                if (!isOccluding && data.currentAlpha >= 0.99f)
                {
                    // 恢复原始材质（确保不透明）
                    renderer.materials = data.originalMaterials;
                    // Removal is deferred to the loop below because a Dictionary cannot be changed
                    // while it is being enumerated.
                    wallsToRemove.Add(renderer);
                }
            }
            
            // 清理不再需要跟踪的墙
            foreach (Renderer renderer in wallsToRemove)
            {
                if (transparentWalls.TryGetValue(renderer, out MaterialData data))
                {
                    // Destroys only the transparent copies; the originals are already back on the
                    // renderer.
                    data.Cleanup();
                    transparentWalls.Remove(renderer);
                }
            }
        }
        
        /// <summary>
        /// Puts the original materials back on every renderer still alive and destroys all
        /// transparent copies, so no wall stays faded after this component is gone.
        /// </summary>
        void OnDestroy()
        {
            // 恢复所有被修改的材质
            foreach (var kvp in transparentWalls)
            {
                if (kvp.Key != null)
                {
                    kvp.Key.materials = kvp.Value.originalMaterials;
                }
                kvp.Value.Cleanup();
            }
            transparentWalls.Clear();
        }
        
        /// <summary>
        /// 可视化调试：在Scene视图中显示相机射线
        /// </summary>
        void OnDrawGizmosSelected()
        {
            // Draws only the center ray; the four offset rays are not shown.
            if (player == null) return;
            
            Gizmos.color = Color.yellow;
            Vector3 targetPos = player.position + Vector3.up * raycastHeightOffset;
            Gizmos.DrawLine(transform.position, targetPos);
        }
        
        /// <summary>
        /// 存储墙体材质数据的内部类
        /// </summary>
        class MaterialData
        {
            /// <summary>
            /// The array read from renderer.materials when the wall was first hit; assigned back
            /// whenever alpha is 0.99 or above.
            /// </summary>
            public Material[] originalMaterials;
            /// <summary>
            /// One copy per original, in the same order; while faded, its color alpha is rewritten
            /// every frame.
            /// </summary>
            public Material[] transparentMaterials;
            /// <summary>
            /// Starts at 1 and moves toward transparentAlpha or 1 by fadeSpeed per second.
            /// </summary>
            public float currentAlpha;
            public bool isFadingIn;
            
            public MaterialData(Material[] originals)
            {
                originalMaterials = originals;
                transparentMaterials = new Material[originals.Length];
                currentAlpha = 1f;
                isFadingIn = true;
                
                // 创建透明材质副本
                for (int i = 0; i < originals.Length; i++)
                {
                    // new Material copies the shader and properties, so the blend changes below
                    // leave the original material as it was.
                    transparentMaterials[i] = new Material(originals[i]);
                    
                    // 设置材质为透明渲染模式
                    SetMaterialTransparent(transparentMaterials[i]);
                }
            }
            
            /// <summary>
            /// Switches a Standard shader copy to alpha blending: source alpha over one minus
            /// source alpha, no depth writes, only the alpha-blend keyword on, and the Transparent
            /// render queue so these walls draw after opaque geometry.
            /// </summary>
            void SetMaterialTransparent(Material mat)
            {
                // Standard Shader 透明设置
                mat.SetFloat("_Mode", 3); // 透明模式
                mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                mat.SetInt("_ZWrite", 0);
                mat.DisableKeyword("_ALPHATEST_ON");
                mat.EnableKeyword("_ALPHABLEND_ON");
                mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            }
            
            public void Cleanup()
            {
                foreach (Material mat in transparentMaterials)
                {
                    if (mat != null)
                    {
                        // Unity's Destroy removes the material at the end of the frame; null
                        // entries are skipped.
                        Destroy(mat);
                    }
                }
            }
        }
    }
}
