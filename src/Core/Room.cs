/*
 * Drives one room's suit rule, its suit-coloured floor and label, and a blinking highlight box.
 * Awake fixes the allowed suits to roomSuit and paints the display, and Start builds the highlight
 * cube if none was assigned. SetSuits and AssignRandomSuits later rewrite currentSuitConfig,
 * refresh the display and fire OnSuitsChanged. Entry checks go to currentSuitConfig, while every
 * colour comes from roomSuit alone. SetTargetHighlight turns the box on or off, Update fades its
 * alpha while it is on, and OnDestroy destroys the materials copied or created here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using PokerFace.Data;

namespace PokerFace.Core
{
    /// <summary>
    /// 房间逻辑
    /// </summary>
    public class Room : MonoBehaviour
    {
        [Header("房间设置")]
        [Tooltip("房间数据")]
        public RoomData roomData;

        [Tooltip("房间边界（BoxCollider用于检测）")]
        public BoxCollider roomBounds;

        [Header("花色设置")]
        [Tooltip("当前允许的花色配置")]
        public RoomSuitConfig currentSuitConfig = new RoomSuitConfig();

        [Tooltip("房间固定的花色")]
        public Suit roomSuit;

        [Header("花色颜色配置")]
        [Tooltip("黑桃房间颜色")]
        public Color spadeColor = new Color(0.2f, 0.2f, 0.3f);  // 深蓝紫色

        [Tooltip("红桃房间颜色")]
        public Color heartColor = new Color(0.8f, 0.3f, 0.3f);  // 粉红色

        [Tooltip("方片房间颜色")]
        public Color diamondColor = new Color(0.9f, 0.6f, 0.2f); // 橙黄色

        [Tooltip("梅花房间颜色")]
        public Color clubColor = new Color(0.3f, 0.6f, 0.3f);    // 深绿色

        [Tooltip("大小王房间颜色")]
        public Color jokerColor = new Color(0.6f, 0.2f, 0.8f);   // 紫色

        [Header("视觉")]
        [Tooltip("房间地板Renderer（用于改变颜色）")]
        public Renderer floorRenderer;

        [Tooltip("花色显示UI（世界空间Canvas中的Text）")]
        public TMPro.TextMeshPro suitDisplay;

        [Header("入口点")]
        [Tooltip("房间入口位置")]
        public Transform[] entryPoints;

        [Header("目标高亮效果")]
        [Tooltip("高亮指示器对象（半透明闪烁的实体）")]
        public GameObject highlightIndicator;

        [Tooltip("闪烁速度")]
        public float blinkSpeed = 2f;

        [Tooltip("最小透明度")]
        public float minAlpha = 0.2f;

        [Tooltip("最大透明度")]
        public float maxAlpha = 0.8f;

        // 高亮闪烁
        private bool isHighlighted;
        private Renderer highlightRenderer;
        /// <summary>
        /// A material instance owned by this room, either created in CreateHighlightIndicator or
        /// copied from an assigned indicator's renderer; OnDestroy destroys it.
        /// </summary>
        private Material highlightMaterial;

        [Header("事件")]
        public UnityEvent<RoomSuitConfig> OnSuitsChanged;

        // 房间地板材质
        private Material floorMaterial;

        private void Awake()
        {
            // 自动查找边界
            if (roomBounds == null)
            {
                roomBounds = GetComponent<BoxCollider>();
            }

            // 初始化事件对象
            if (OnSuitsChanged == null)
            {
                OnSuitsChanged = new UnityEvent<RoomSuitConfig>();
            }

            // 缓存材质（用于改变颜色）
            if (floorRenderer != null)
            {
                // Reading Renderer.material gives this renderer its own copy of the material, so
                // recolouring the floor does not change the shared asset or other rooms that use
                // it.
                floorMaterial = floorRenderer.material;
            }

            // 初始化房间花色
            InitializeRoomSuit();
        }

        private void Start()
        {
            // 延迟创建高亮指示器到 Start()，确保场景完全加载
            InitializeHighlightIndicator();
        }

        /// <summary>
        /// 初始化高亮指示器
        /// </summary>
        private void InitializeHighlightIndicator()
        {
            Debug.Log($"[Room {gameObject.name}] 开始初始化高亮指示器, roomBounds: {roomBounds != null}");

            // 如果没有手动设置，创建一个
            if (highlightIndicator == null)
            {
                CreateHighlightIndicator();
            }
            else
            {
                // For an assigned indicator the existing material is copied and animated as it is;
                // none of the transparency setup in CreateHighlightIndicator is applied, so its
                // shader must already support alpha.
                highlightRenderer = highlightIndicator.GetComponent<Renderer>();
                if (highlightRenderer != null)
                {
                    highlightMaterial = highlightRenderer.material;
                }
            }

            // 确保高亮指示器有效，未高亮时隐藏
            if (highlightIndicator != null)
            {
                // Stays hidden until SetTargetHighlight(true); a call made before Start keeps it shown.
                highlightIndicator.SetActive(isHighlighted);
                Debug.Log($"[Room {gameObject.name}] 高亮指示器初始化完成，显示={isHighlighted}");
            }
            else
            {
                Debug.LogError($"[Room {gameObject.name}] 高亮指示器创建失败！");
            }
        }

        /// <summary>
        /// 创建默认的高亮指示器
        /// </summary>
        private void CreateHighlightIndicator()
        {
            Debug.Log($"[Room {gameObject.name}] CreateHighlightIndicator 开始创建");

            // CreatePrimitive adds a MeshRenderer and a BoxCollider; the collider is removed below
            // so the box takes no part in physics.
            highlightIndicator = GameObject.CreatePrimitive(PrimitiveType.Cube);
            highlightIndicator.name = "HighlightIndicator";
            highlightIndicator.transform.SetParent(transform);

            // 设置大小为房间大小
            if (roomBounds != null)
            {
                // roomBounds.center and size are in the collider's local space, so the cube lines
                // up with the collider when the collider sits on this same object.
                highlightIndicator.transform.localPosition = roomBounds.center;
                highlightIndicator.transform.localRotation = Quaternion.identity;
                highlightIndicator.transform.localScale = roomBounds.size;
                Debug.Log($"[Room {gameObject.name}] 高亮指示器位置={roomBounds.center}, 大小={roomBounds.size}");
            }
            else
            {
                // 如果没有边界，使用默认大小
                highlightIndicator.transform.localPosition = Vector3.zero;
                highlightIndicator.transform.localRotation = Quaternion.identity;
                highlightIndicator.transform.localScale = Vector3.one;
                Debug.LogWarning($"[Room {gameObject.name}] roomBounds为空，使用默认大小");
            }

            // 移除碰撞器（如果有）
            var collider = highlightIndicator.GetComponent<Collider>();
            if (collider != null)
            {
                // DestroyImmediate removes the collider within this call rather than at the end of
                // the frame.
                DestroyImmediate(collider);
            }

            // 设置渲染器（修复 Unity 6 URP 透明问题）
            highlightRenderer = highlightIndicator.GetComponent<Renderer>();
            if (highlightRenderer != null)
            {
                // 按优先级查找可用的 Shader
                Shader shader = Shader.Find("Universal Render Pipeline/Lit");
                Debug.Log($"[Room {gameObject.name}] URP Shader: {shader != null}");

                // The lookup falls back from URP Lit to Standard to Sprites/Default; Shader.Find
                // only finds shaders included in the build, so a stripped shader counts as
                // missing.
                if (shader == null)
                {
                    shader = Shader.Find("Standard");
                    Debug.Log($"[Room {gameObject.name}] Standard Shader: {shader != null}");
                }

                if (shader == null)
                {
                    shader = Shader.Find("Sprites/Default");
                    Debug.Log($"[Room {gameObject.name}] Sprites/Default Shader: {shader != null}");
                }

                if (shader != null)
                {
                    highlightMaterial = new Material(shader);
                    Debug.Log($"[Room {gameObject.name}] 使用Shader: {shader.name}");

                    // URP 透明材质设置 - 所有属性一次性配置
                    if (shader.name.Contains("Universal"))
                    {
                        // 核心设置：_Surface = 1 (Transparent)
                        highlightMaterial.SetFloat("_Surface", 1.0f);
                        // _Surface 1 and _Blend 0 select URP Lit's transparent surface with plain
                        // alpha blending; _AlphaClip 0 turns off cutout, so low alpha fades the
                        // box instead of cutting pixels away.
                        highlightMaterial.SetFloat("_Blend", 0.0f);  // Alpha blend
                        highlightMaterial.SetFloat("_AlphaClip", 0.0f);
                        highlightMaterial.SetOverrideTag("RenderType", "Transparent");

                        // 渲染队列 - 透明队列
                        highlightMaterial.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;

                        // 混合模式 - 标准透明 alpha 混合
                        highlightMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                        highlightMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                        // With depth writes off, the translucent box does not stop objects behind
                        // it from being drawn later in the transparent queue.
                        highlightMaterial.SetInt("_ZWrite", 0);

                        // 关键字
                        highlightMaterial.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                    }
                    else if (shader.name == "Standard")
                    {
                        // _Mode 3 is the Standard shader's Transparent mode; the keywords below
                        // have to match it, because the shader variant is picked by keyword, not
                        // by _Mode.
                        highlightMaterial.SetFloat("_Mode", 3.0f); // Transparent
                        highlightMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                        highlightMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                        highlightMaterial.SetInt("_ZWrite", 0);
                        highlightMaterial.DisableKeyword("_ALPHATEST_ON");
                        highlightMaterial.EnableKeyword("_ALPHABLEND_ON");
                        highlightMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                        highlightMaterial.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                    }

                    // 设置颜色 - 使用可见的实体色
                    Color visibleColor = GetSuitColor();
                    // The box starts at maxAlpha, for example 0.8, so it is clearly visible before
                    // Update starts fading it.
                    visibleColor.a = maxAlpha; // 使用较高透明度
                    highlightMaterial.color = visibleColor;

                    // URP需要使用_BaseColor
                    if (highlightMaterial.HasProperty("_BaseColor"))
                    {
                        // URP Lit reads _BaseColor rather than _Color, so the colour is written to
                        // both to cover every shader in the fallback chain.
                        highlightMaterial.SetColor("_BaseColor", visibleColor);
                    }

                    highlightRenderer.material = highlightMaterial;
                    Debug.Log($"[Room {gameObject.name}] 材质创建成功，颜色={visibleColor}");
                }
                else
                {
                    Debug.LogError($"[Room {gameObject.name}] 无法找到任何合适的Shader！");
                }
            }
            else
            {
                Debug.LogError($"[Room {gameObject.name}] highlightRenderer 为空！");
            }

            Debug.Log($"[Room {gameObject.name}] 高亮指示器创建完成，对象存在={highlightIndicator != null}");
        }

        private void Update()
        {
            // 更新高亮指示器的闪烁效果
            if (isHighlighted && highlightMaterial != null)
            {
                // (sin+1)/2 maps the sine into 0..1, so alpha swings between minAlpha and
                // maxAlpha; with 0.2 and 0.8, sin = 0 gives t = 0.5 and alpha 0.5, and sin = 1
                // gives 0.8.
                float alpha = Mathf.Lerp(minAlpha, maxAlpha, (Mathf.Sin(Time.time * blinkSpeed) + 1f) / 2f);
                // The colour is rebuilt from roomSuit every frame, so changes to the suit colours
                // in the inspector during play show up at once.
                Color c = GetSuitColor();
                c.a = alpha;
                highlightMaterial.color = c;

                // URP需要使用_BaseColor
                if (highlightMaterial.HasProperty("_BaseColor"))
                {
                    highlightMaterial.SetColor("_BaseColor", c);
                }
            }
        }

        /// <summary>
        /// 初始化房间花色
        /// </summary>
        private void InitializeRoomSuit()
        {
            // Clearing first leaves the list with exactly one suit, even if serialized data had
            // already filled it.
            currentSuitConfig.allowedSuits.Clear();
            currentSuitConfig.allowedSuits.Add(roomSuit);
            UpdateDisplay();
        }

        /// <summary>
        /// 随机分配花色
        /// </summary>
        public void AssignRandomSuits(Suit[] availableSuits)
        {
            // Resets the allowed list to just roomSuit, then refreshes the label and notifies
            // listeners in the same order as SetSuits.
            currentSuitConfig.allowedSuits.Clear();
            currentSuitConfig.allowedSuits.Add(roomSuit);  // 保留房间固定花色
            UpdateDisplay();
            OnSuitsChanged?.Invoke(currentSuitConfig);
        }

        /// <summary>
        /// 设置房间花色
        /// </summary>
        public void SetSuits(List<Suit> suits)
        {
            // Copies the caller's list, so later edits to it do not alter this room; a null list
            // throws ArgumentNullException from the List constructor before anything changes.
            currentSuitConfig.allowedSuits = new List<Suit>(suits);
            UpdateDisplay();
            OnSuitsChanged?.Invoke(currentSuitConfig);
        }

        /// <summary>
        /// 花色是否可进入
        /// </summary>
        public bool CanCharacterEnter(Suit suit)
        {
            // The decision rests entirely on currentSuitConfig, so it follows whatever SetSuits or
            // AssignRandomSuits last stored.
            return currentSuitConfig.CanEnter(suit);
        }

        /// <summary>
        /// 是否在房间内
        /// </summary>
        public bool IsPositionInRoom(Vector3 position)
        {
            if (roomBounds == null)
            {
                return false;
            }

            // bounds is the world-space axis-aligned box, so a rotated room is tested against its
            // enclosing box, and points in its corners outside the walls count as inside.
            return roomBounds.bounds.Contains(position);
        }

        /// <summary>
        /// 获取房间中心
        /// </summary>
        public Vector3 GetRoomCenter()
        {
            if (roomBounds != null)
            {
                return roomBounds.bounds.center;
            }
            return transform.position;
        }

        /// <summary>
        /// 获取随机入口
        /// </summary>
        public Vector3 GetRandomEntryPoint()
        {
            if (entryPoints != null && entryPoints.Length > 0)
            {
                // Random.Range with ints excludes the upper bound: with 3 entry points the index
                // is 0, 1 or 2.
                Transform point = entryPoints[Random.Range(0, entryPoints.Length)];
                return point.position;
            }
            return GetRoomCenter();
        }

        /// <summary>
        /// 更新显示
        /// </summary>
        private void UpdateDisplay()
        {
            // 更新UI显示
            if (suitDisplay != null)
            {
                suitDisplay.text = currentSuitConfig.GetSuitsDisplay();
            }

            // 更新地板颜色
            if (floorMaterial != null)
            {
                // The floor shows roomSuit's colour even when SetSuits has allowed other suits;
                // only the label shows the full list.
                floorMaterial.color = GetSuitColor();
            }
        }

        /// <summary>
        /// 获取当前花色的颜色
        /// </summary>
        private Color GetSuitColor()
        {
            switch (roomSuit)
            {
                case Suit.Spade:
                    return spadeColor;
                case Suit.Heart:
                    return heartColor;
                case Suit.Diamond:
                    return diamondColor;
                case Suit.Club:
                    return clubColor;
                case Suit.Joker:
                    return jokerColor;
                default:
                    return Color.white;
            }
        }

        /// <summary>
        /// 获取房间花色
        /// </summary>
        public Suit GetRoomSuit()
        {
            return roomSuit;
        }

        /// <summary>
        /// 设置目标高亮（玩家位置提示）
        /// </summary>
        public void SetTargetHighlight(bool highlight)
        {
            Debug.Log($"[Room {gameObject.name}] SetTargetHighlight 被调用, highlight={highlight}, highlightIndicator存在={highlightIndicator != null}");

            // Stored first, so Update starts or stops animating on the next frame whatever happens
            // below.
            isHighlighted = highlight;

            // 如果高亮指示器不存在，尝试创建
            if (highlightIndicator == null)
            {
                Debug.LogWarning($"[Room {gameObject.name}] 高亮指示器不存在，尝试重新创建");
                // If this runs before Start, the box is built early; Start then finds it assigned
                // and takes its renderer's material instead of creating another box.
                CreateHighlightIndicator();
            }

            if (highlightIndicator != null)
            {
                highlightIndicator.SetActive(highlight);
                Debug.Log($"[Room {gameObject.name}] 高亮指示器 SetActive({highlight})");

                // 更新高亮颜色为实体色（使用 _BaseColor 属性）
                if (highlight && highlightMaterial != null)
                {
                    Color visibleColor = GetSuitColor();
                    // Resets to the full maxAlpha so the box appears solid at once; Update takes
                    // over the fade from the next frame.
                    visibleColor.a = maxAlpha; // 默认使用最大透明度
                    highlightMaterial.color = visibleColor;
                    // URP需要额外设置_BaseColor
                    if (highlightMaterial.HasProperty("_BaseColor"))
                    {
                        highlightMaterial.SetColor("_BaseColor", visibleColor);
                    }
                }
            }
            else
            {
                Debug.LogError($"[Room {gameObject.name}] 无法启用高亮，highlightIndicator 仍然为空！");
            }
        }

        /// <summary>
        /// 获取当前花色的颜色（用于 UI）
        /// </summary>
        public Color GetSuitColorPublic()
        {
            return GetSuitColor();
        }

        /// <summary>
        /// Editor-only drawing: a translucent green box and a green outline show the world bounds,
        /// and cyan spheres of radius 0.3 mark the entry points.
        /// </summary>
        private void OnDrawGizmos()
        {
            // 绘制房间边界
            if (roomBounds != null)
            {
                Gizmos.color = new Color(0, 1, 0, 0.3f);
                Gizmos.DrawCube(roomBounds.bounds.center, roomBounds.bounds.size);
                Gizmos.color = Color.green;
                Gizmos.DrawWireCube(roomBounds.bounds.center, roomBounds.bounds.size);
            }

            // 绘制入口
            if (entryPoints != null)
            {
                Gizmos.color = Color.cyan;
                foreach (var point in entryPoints)
                {
                    if (point != null)
                    {
                        Gizmos.DrawSphere(point.position, 0.3f);
                    }
                }
            }
        }

        /// <summary>
        /// Unity calls these only when one of the two colliders is a trigger and a Rigidbody is
        /// involved; they just log and change no state.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            // 玩家进入检测
            var player = other.GetComponent<PlayerController>();
            if (player != null)
            {
                Debug.Log($"玩家进入房间: {roomData?.roomName ?? gameObject.name}");
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // 玩家离开检测
            var player = other.GetComponent<PlayerController>();
            if (player != null)
            {
                Debug.Log($"玩家离开房间: {roomData?.roomName ?? gameObject.name}");
            }
        }

        private void OnDestroy()
        {
            // 清理动态创建的材质
            if (floorMaterial != null)
            {
                // Both materials are instances owned by this room, made by the .material copy or
                // by new Material, and Unity does not free them with the GameObject, so they are
                // destroyed here.
                Destroy(floorMaterial);
            }

            if (highlightMaterial != null)
            {
                Destroy(highlightMaterial);
            }
        }
    }
}
