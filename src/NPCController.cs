/*
 * Runs one NPC as a small state machine over a NavMeshAgent: wandering around its start point,
 * walking to a room, chasing, fleeing, standing idle, and dead. The card stays hidden (card back
 * overhead, 3D mask on) until RevealMask shows the card sprite. After StartInteractionWithPlayer
 * and a delay, the card's value is compared with the player's CurrentValue to pick chasing,
 * fleeing or standing, and that choice is re-checked every frame. Once revealed, coming within
 * catchDistance of the player settles the contact by the same comparison. Each NPC also heads for
 * its nearest target-suit room during the round's warning window. Colours captured in Awake are
 * restored by ResetMaskAndCard and greyed out by Die.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using PokerFace.Core;
using PokerFace.Data;

namespace PokerFace
{
    /// <summary>
    /// Awake reads the agent without a null check, and every movement method uses it, so this
    /// attribute makes Unity add a NavMeshAgent whenever this component is added.
    /// </summary>
    [RequireComponent(typeof(NavMeshAgent))]
    public class NPCController : MonoBehaviour
    {
        /// <summary>
        /// If this is left empty, Awake looks for a direct child named Body. SetBodyModel destroys
        /// whatever is assigned here and replaces it.
        /// </summary>
        [Header("3D视觉")]
        [Tooltip("Body 3D模型GameObject（运行时动态生成）")]
        public GameObject bodyObject;
        /// <summary>
        /// Hidden by RevealMask and shown again by ResetMaskAndCard. If unset, Awake looks for a
        /// direct child named Mask.
        /// </summary>
        [Tooltip("Mask 3D模型GameObject")]
        public GameObject maskObject;
        /// <summary>
        /// Awake reads these renderers once to record the reset colours, and Die tints them grey.
        /// </summary>
        [Tooltip("Body上的MeshRenderer（用于颜色变化）")]
        public MeshRenderer bodyRenderer;
        [Tooltip("Mask上的MeshRenderer（用于颜色变化）")]
        public MeshRenderer maskRenderer;

        /// <summary>
        /// When this is null, SetBodyModel parents the new body to this NPC's own transform.
        /// </summary>
        [Header("Body配置")]
        [Tooltip("Body生成的父节点")]
        public Transform bodyParent;

        /// <summary>
        /// Shows the card back from Start until RevealMask swaps in the face sprite. Every card
        /// display method returns early when this is null.
        /// </summary>
        [Header("卡牌显示")]
        [Tooltip("头顶卡牌精灵渲染器（初始隐藏）")]
        public SpriteRenderer cardSpriteRenderer;
        [Tooltip("卡牌精灵管理器")]
        public CardSpriteManager cardSpriteManager;

        /// <summary>
        /// The agent speed for wandering, sheltering and standing. Chase and flee speeds replace it
        /// only while those states last, and each exit path sets this value back.
        /// </summary>
        [Header("移动设置")]
        [Tooltip("普通移动速度")]
        public float moveSpeed = 3f;
        [Tooltip("追逐时的移动速度")]
        public float chaseSpeed = 4.5f;
        /// <summary>
        /// Also sets the flee retarget period. Both timers add a random ±0.5 s, so 2 gives waits
        /// between 1.5 and 2.5 s.
        /// </summary>
        [Tooltip("闲逛时改变方向的间隔")]
        public float wanderInterval = 2f;
        /// <summary>
        /// Sizes the wander circle around startPosition and the length of each flee step. The flee
        /// search radius is twice this value.
        /// </summary>
        [Tooltip("闲逛范围")]
        public float wanderRadius = 5f;

        /// <summary>
        /// Measured on the XZ plane only, so height differences never prevent contact.
        /// </summary>
        [Header("追逐设置")]
        [Tooltip("追逐时抓到玩家的距离")]
        public float catchDistance = 0.8f;

        /// <summary>
        /// Time between StartInteractionWithPlayer and the first value comparison. Per-frame
        /// re-checks stay off until it has passed.
        /// </summary>
        [Tooltip("开始追逐前的延迟时间（秒）")]
        public float chaseDelay = 0.5f;

        [Tooltip("逃离时的移动速度")]
        public float fleeSpeed = 5f;

        /// <summary>
        /// Applied only by SetBodyModel to the newly spawned body, together with the scale below.
        /// </summary>
        [Tooltip("Body的本地位置")]
        public Vector3 bodyLocalPosition = new Vector3(0, 1f, 0);
        [Tooltip("Body的本地缩放")]
        public Vector3 bodyLocalScale = new Vector3(0.3f, 0.3f, 0.15f);

        /// <summary>
        /// InitializeEvents creates any of these left null, so code can add listeners after Awake
        /// without a null check.
        /// </summary>
        [Header("事件")]
        public UnityEvent OnMaskRevealed;
        public UnityEvent OnDeath;
        public UnityEvent OnStartChasing;
        public UnityEvent OnStartFleeing;
        public UnityEvent OnMaskReset;

        // 状态
        public FaceData Face { get; private set; }
        /// <summary>
        /// The value is read fresh at every comparison, so assigning a new card changes chase or
        /// flee on the next frame once the interaction has started. The overhead sprite is not
        /// refreshed by the assignment.
        /// </summary>
        public CardData CurrentCard { get; set; }  // 交换后可以更新
        public NPCState CurrentState { get; private set; } = NPCState.Idle;
        /// <summary>
        /// Die is the only place that sets Dead, and no code path leaves that state.
        /// </summary>
        public bool IsDead => CurrentState == NPCState.Dead;
        public bool IsMaskRevealed { get; private set; }
        /// <summary>
        /// Passed to GameManager when this NPC is killed. SetBodyModel overwrites it.
        /// </summary>
        public bool IsBoss { get; private set; } = false;  // 是否是 Boss

        // 原始颜色
        private Color originalMaskColor = Color.white;
        /// <summary>
        /// Stays white when there is no renderer or the material has neither colour property.
        /// </summary>
        private Color originalBodyColor = Color.white;

        // 组件
        private NavMeshAgent agent;

        // 运行时状态
        private float wanderTimer;
        /// <summary>
        /// Set to 0 to force a new flee destination on the very next fleeing update.
        /// </summary>
        private float fleeRandomMoveTimer = 0f;
        /// <summary>
        /// The player this NPC compares values with. StartInteractionWithPlayer sets it. It is
        /// cleared when that player dies, when the NPC wins a contact, and by StopChasing.
        /// </summary>
        private PlayerController chaseTarget;
        private Room targetRoom;
        /// <summary>
        /// The wander centre. It is captured once in Start and never updated, so wandering keeps
        /// pulling the NPC back toward where it spawned.
        /// </summary>
        private Vector3 startPosition;

        // 交互状态
        private bool isInteractionStarted = false;
        /// <summary>
        /// Makes the shelter search run once per warning window. It is cleared whenever the round
        /// time is outside the window, and at round start.
        /// </summary>
        private bool isForcedToShelter = false;

        /// <summary>
        /// The child lookup runs before SaveOriginalColors so that renderers found by name are
        /// included in the saved colours.
        /// </summary>
        private void Awake()
        {
            agent = GetComponent<NavMeshAgent>();

            // 如果没有分配模型，尝试查找子节点
            if (bodyObject == null)
            {
                // Find with a plain name searches only direct children, not deeper descendants.
                Transform bodyTransform = transform.Find("Body");
                if (bodyTransform != null)
                {
                    bodyObject = bodyTransform.gameObject;
                    bodyRenderer = bodyObject.GetComponentInChildren<MeshRenderer>();
                }
            }

            if (maskObject == null)
            {
                Transform maskTransform = transform.Find("Mask");
                if (maskTransform != null)
                {
                    maskObject = maskTransform.gameObject;
                    maskRenderer = maskObject.GetComponentInChildren<MeshRenderer>();
                }
            }

            // 保存原始颜色
            SaveOriginalColors();

            InitializeEvents();
        }

        private void InitializeEvents()
        {
            if (OnMaskRevealed == null)
            {
                OnMaskRevealed = new UnityEvent();
            }

            if (OnDeath == null)
            {
                OnDeath = new UnityEvent();
            }

            if (OnStartChasing == null)
            {
                OnStartChasing = new UnityEvent();
            }

            if (OnStartFleeing == null)
            {
                OnStartFleeing = new UnityEvent();
            }

            if (OnMaskReset == null)
            {
                OnMaskReset = new UnityEvent();
            }
        }

        private void Start()
        {
            // Captured in Start rather than Awake, so a spawner that moves the NPC right after
            // instantiating it still sets the wander centre.
            startPosition = transform.position;

            // 初始速度
            agent.speed = moveSpeed;

            // 禁用NavMeshAgent内置的角度转向，避免严重卡顿
            agent.angularSpeed = 0;
            // The agent never turns the root transform. UpdateSpriteDirection flips only the body
            // object, so the root and the overhead card keep their rotation.
            agent.updateRotation = false;

            // 订阅轮次事件
            if (GameManager.Instance != null)
            {
                // OnDestroy removes both listeners, so a destroyed NPC is not called at round
                // start or end.
                GameManager.Instance.OnRoundStart.AddListener(OnRoundStart);
                GameManager.Instance.OnRoundEnd.AddListener(OnRoundEnd);
            }

            // 初始化卡牌显示
            if (cardSpriteRenderer != null)
            {
                ShowCardBack();
            }
        }

        private void Update()
        {
            // Without a GameManager the null-conditional yields null, which never equals Playing,
            // so the NPC stays frozen. AI also pauses in every other game state.
            if (IsDead || GameManager.Instance?.CurrentState != GameState.Playing) return;

            UpdateAI();
            // Runs after the AI so the facing uses this frame's agent velocity.
            UpdateSpriteDirection();
        }

        /// <summary>
        /// Re-activates both models and starts wandering. IsMaskRevealed and the card sprite are
        /// left as they were.
        /// </summary>
        public void Initialize(FaceData face, CardData card)
        {
            Face = face;
            CurrentCard = card;

            // 显示模型
            if (bodyObject != null)
            {
                bodyObject.SetActive(true);
            }
            if (maskObject != null)
            {
                maskObject.SetActive(true);
            }

            Debug.Log($"NPC初始化: 面孔={face?.faceName}, 卡牌={card.GetDisplayName()}");
            // wanderTimer starts at 0, so the first UpdateWandering picks a destination at once.
            SetState(NPCState.Wandering);
        }

        /// <summary>
        /// 设置为 Boss
        /// </summary>
        public void SetAsBoss()
        {
            // SetBodyModel overwrites this flag, so when both are used this must come after it, or
            // isBoss must be passed there instead.
            IsBoss = true;
            Debug.Log($"NPC 已设置为 Boss");
        }

        /// <summary>
        /// 设置 Body 模型
        /// </summary>
        /// <param name="bodyPrefab">Body 预制体</param>
        /// <param name="isBoss">是否是 Boss 的 Body</param>
        public void SetBodyModel(GameObject bodyPrefab, bool isBoss = false)
        {
            // A null prefab leaves everything unchanged, including IsBoss.
            if (bodyPrefab == null) return;

            // 标记是否是 Boss
            IsBoss = isBoss;

            // 销毁旧的 Body
            if (bodyObject != null)
            {
                // Destroy takes effect at the end of the frame, but the field is reassigned right
                // below, so nothing here touches the old body again.
                Destroy(bodyObject);
            }

            // 实例化新的 Body
            Transform parent = bodyParent != null ? bodyParent : transform;
            bodyObject = Instantiate(bodyPrefab, parent);
            bodyObject.name = isBoss ? "Body_Boss" : "Body";

            // 设置本地位置和缩放
            bodyObject.transform.localPosition = bodyLocalPosition;
            bodyObject.transform.localRotation = Quaternion.identity;
            bodyObject.transform.localScale = bodyLocalScale;

            // 获取 MeshRenderer
            bodyRenderer = bodyObject.GetComponentInChildren<MeshRenderer>();
            // The body's reset colour is re-captured from the new model. The mask's saved colour
            // is not touched.
            originalBodyColor = GetMeshRendererColor(bodyRenderer);

            Debug.Log($"NPC Body模型已设置: {bodyPrefab.name}, IsBoss={isBoss}");
        }

        #region AI Logic

        /// <summary>
        /// NPC AI 主逻辑
        /// </summary>
        private void UpdateAI()
        {
            // 强制避难逻辑：倒计时快结束时，强制所有NPC前往安全区
            if (GameManager.Instance != null &&
                GameManager.Instance.CurrentRoundTime <= GameManager.Instance.targetSuitWarningTime &&
                GameManager.Instance.CurrentRoundTime > 0)
            {
                // Example: with targetSuitWarningTime 10, round times from 10 down to just above 0
                // fall in the window. Only the first frame of the window searches for a room.
                if (!isForcedToShelter)
                {
                    ForceGoToNearestShelter();
                }
                // During the window this runs every frame whatever the state, so the room
                // destination is reapplied, and an NPC already inside is set Idle again. Chasing
                // and fleeing updates do not run.
                UpdateMovingToRoom();
            }
            else
            {
                isForcedToShelter = false;

                // 揭示后先根据数值重新判定对峙行为
                if (IsMaskRevealed && chaseTarget != null && !chaseTarget.IsDead)
                {
                    // Runs before the switch, so a changed role (chase, flee or idle) drives
                    // movement in this same frame.
                    UpdateRevealedBehavior();
                }

                // 按当前状态执行 AI
                switch (CurrentState)
                {
                    // Idle and Dead have no case, so no new destination is set in those states.
                    case NPCState.Wandering:
                        UpdateWandering();
                        break;
                    case NPCState.MovingToRoom:
                        UpdateMovingToRoom();
                        break;
                    case NPCState.Chasing:
                        UpdateChasing();
                        break;
                    case NPCState.Fleeing:
                        UpdateFleeing();
                        break;
                }
            }

            // 揭示后检测接触（对所有状态都检测）
            if (IsMaskRevealed)
            {
                // Contact is checked in every state, including during the shelter window and while
                // idle, once the mask is revealed.
                CheckContact();
            }
        }

        /// <summary>
        /// 强制前往最近的目标花色房间避难
        /// </summary>
        private void ForceGoToNearestShelter()
        {
            // Set first so UpdateAI does not search again on later frames of the window, even when
            // no room is found.
            isForcedToShelter = true;
            // 强制避难时，重置交互状态，准备进入下一个状态
            isInteractionStarted = false;
            // Chase or flee speed drops back to walking speed for the trip to shelter.
            agent.speed = moveSpeed;

            FindNearestTargetRoom();
            Debug.Log($"NPC {Face?.faceName} 被强制前往避难所");
        }

        /// <summary>
        /// Works only after DelayedStartInteraction has set isInteractionStarted, so chaseDelay is
        /// respected. Example: NPC 7 against player 5 means chasing at chaseSpeed. If the player's
        /// value rises to 9, the next frame switches to fleeing. At 7 against 7 the NPC stands
        /// idle.
        /// </summary>
        private void UpdateRevealedBehavior()
        {
            // 只有在 isInteractionStarted = true 时才更新对峙行为
            // 这样 StartInteractionWithPlayer 设置的延迟才能生效
            if (!isInteractionStarted) return;

            // Both values are read every frame, so changes on either side are picked up
            // immediately.
            int playerValue = chaseTarget.CurrentValue;
            int npcValue = CurrentCard.GetValue();

            // 严格数值判定：重新判定当前应该做什么
            if (npcValue > playerValue)
            {
                // NPC数值大于玩家，重新开始追逐
                if (CurrentState != NPCState.Chasing)
                {
                    SetState(NPCState.Chasing);
                    // SetState only records the state, so each caller sets the matching speed
                    // itself.
                    agent.speed = chaseSpeed;
                    OnStartChasing?.Invoke();
                    Debug.Log($"NPC {Face?.faceName} 数值({npcValue}) > 玩家({playerValue})，切换为追逐");
                }
            }
            else if (npcValue < playerValue)
            {
                // NPC数值小于玩家，重新开始逃离
                if (CurrentState != NPCState.Fleeing)
                {
                    SetState(NPCState.Fleeing);
                    agent.speed = fleeSpeed;
                    // With the timer at zero, UpdateFleeing picks a destination in this same
                    // frame, because the switch runs right after.
                    fleeRandomMoveTimer = 0; // 立即移动
                    OnStartFleeing?.Invoke();
                    Debug.Log($"NPC {Face?.faceName} 数值({npcValue}) < 玩家({playerValue})，切换为逃离");
                }
            }
            else if (npcValue == playerValue)
            {
                // 数值相等：保持站立警戒，恢复正常速度
                if (CurrentState != NPCState.Idle)
                {
                    // The current path is not reset, and since Idle has no update, no new
                    // destination is chosen while equal.
                    SetState(NPCState.Idle);
                    agent.speed = moveSpeed;
                }
            }
        }

        /// <summary>
        /// Example with wanderRadius 5: the sample point lies 5 m directly away from the player
        /// plus up to 5 m of random sideways offset, and NavMesh is searched within 10 m of it.
        /// </summary>
        private void SelectRandomFleeDestination()
        {
            // 计算逃跑方向：玩家反方向 + 随机偏移
            Vector3 fleeDirection;

            if (chaseTarget != null)
            {
                // 逃离方向：玩家反方向
                fleeDirection = (transform.position - chaseTarget.transform.position).normalized;
            }
            else
            {
                // The fallback direction can tilt vertically and be shorter than 1, so the step
                // can fall short of wanderRadius.
                fleeDirection = Random.insideUnitSphere;
            }

            // 随机偏移
            Vector3 randomOffset = Random.insideUnitSphere * wanderRadius;
            // The offset is flattened so it only moves the point sideways.
            randomOffset.y = 0;

            NavMeshHit hit;
            // If no NavMesh point is found, the agent keeps its previous destination.
            // UpdateFleeing still resets its timer.
            if (NavMesh.SamplePosition(transform.position + fleeDirection * wanderRadius + randomOffset,
                                     out hit, wanderRadius * 2f, NavMesh.AllAreas))
            {

                agent.SetDestination(hit.position);
                
            }
        }

        private void UpdateSpriteDirection()
        {
            // 3D 模型身体朝向逻辑
            // 卡牌（cardSpriteRenderer）是 Widget，不跟随旋转
            if (bodyObject != null)
            {
                // Below 0.1 the last facing is kept, so a stopped NPC does not snap back.
                if (agent.velocity.magnitude > 0.1f)
                {
                    // Only two facings exist: moving toward negative X turns the body 180°, and
                    // any other motion uses 0°.
                    float rotationY = agent.velocity.x < 0 ? 180f : 0f;
                    bodyObject.transform.localRotation = Quaternion.Euler(0, rotationY, 0);
                }
            }
        }

        private void UpdateWandering()
        {
            wanderTimer -= Time.deltaTime;
            // A new point is picked when the timer runs out, when there is no path, or on arrival
            // within 0.5 m.
            if (wanderTimer <= 0 || !agent.hasPath || agent.remainingDistance < 0.5f)
            {
                // 随机选择一个目标点
                Vector3 randomPos = Random.insideUnitSphere * wanderRadius;
                // Points are taken around startPosition, not the current position, which keeps
                // wandering tied to the spawn area.
                randomPos += startPosition;
                // The height is replaced by the NPC's own, so the random Y from the sphere never
                // lifts the sample point.
                randomPos.y = transform.position.y;

                NavMeshHit hit;
                if (NavMesh.SamplePosition(randomPos, out hit, wanderRadius, NavMesh.AllAreas))
                {
                    agent.SetDestination(hit.position);
                }

                // Example: wanderInterval 2 gives a next pick after 1.5 to 2.5 s.
                wanderTimer = wanderInterval + Random.Range(-0.5f, 0.5f);
            }
        }

        /// <summary>
        /// Picks the nearest room by straight-line distance to its centre, not by path length. With
        /// an empty list nothing changes, including targetRoom and state.
        /// </summary>
        private void FindNearestTargetRoom()
        {
            if (GameManager.Instance == null) return;

            // 找到最近的目标花色房间
            List<Room> targetRooms = GameManager.Instance.GetTargetSuitRooms();
            if (targetRooms.Count > 0)
            {
                Room nearestRoom = null;
                float nearestDistance = float.MaxValue;

                foreach (var room in targetRooms)
                {
                    float distance = Vector3.Distance(transform.position, room.GetRoomCenter());
                    // The strict comparison means a tie in distance keeps the earlier room in list
                    // order.
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestRoom = room;
                    }
                }

                if (nearestRoom != null)
                {
                    targetRoom = nearestRoom;
                    SetState(NPCState.MovingToRoom);
                    agent.SetDestination(targetRoom.GetRoomCenter());
                    Debug.Log($"NPC {Face?.faceName} 前往最近的避难所 ({GameManager.Instance.CurrentTargetSuit}): {targetRoom.name}");
                }
            }
        }

        /// <summary>
        /// With no room, the NPC falls back to wandering.
        /// </summary>
        private void UpdateMovingToRoom()
        {
            if (targetRoom == null)
            {
                SetState(NPCState.Wandering);
                return;
            }

            // The destination is reapplied each frame.
            agent.SetDestination(targetRoom.GetRoomCenter());

            // 检测是否进入判定范围
            if (targetRoom.IsPositionInRoom(transform.position))
            {
                // 进入目标花色房间，设置为 Idle 状态（静止等待）
                SetState(NPCState.Idle);
                // Clearing the path stops the agent where it entered the room, instead of walking
                // on to the exact centre.
                agent.ResetPath();
                return;
            }
        }

        /// <summary>
        /// When the player is gone or dead, the NPC drops back to wandering at walking speed.
        /// Otherwise it follows the player's current position every frame.
        /// </summary>
        private void UpdateChasing()
        {
            if (chaseTarget == null || chaseTarget.IsDead)
            {
                chaseTarget = null;
                SetState(NPCState.Wandering);
                // 重置速度
                agent.speed = moveSpeed;
                return;
            }

            // 移动向玩家
            agent.SetDestination(chaseTarget.transform.position);
        }

        // 检测是否接触玩家（揭示后）
        private void CheckContact()
        {
            // Without a living target there is nothing to compare against.
            if (chaseTarget == null || chaseTarget.IsDead)
                return;

            Vector3 npcPosition = transform.position;
            Vector3 playerPosition = chaseTarget.transform.position;

            // Example: NPC at (1,0,0) and player at (1.5,2,0.5) gives √0.5 ≈ 0.71, which is within
            // the default 0.8 even though they are 2 m apart in height.
            float distance = Vector2.Distance(new Vector2(npcPosition.x, npcPosition.z), new Vector2(playerPosition.x, playerPosition.z));

            if (distance <= catchDistance)
            {
                ResolveContact();
            }
        }

        /// <summary>
        /// Losing the target also clears isInteractionStarted, so per-frame re-checks stay off
        /// until a new interaction's delay has passed.
        /// </summary>
        private void UpdateFleeing()
        {
            if (chaseTarget == null || chaseTarget.IsDead)
            {
                chaseTarget = null;
                isInteractionStarted = false; // 玩家死亡时重置交互状态
                SetState(NPCState.Wandering);
                agent.speed = moveSpeed;
                return;
            }

            // 随机移动逃离
            fleeRandomMoveTimer -= Time.deltaTime;
            // Retargets on the same three triggers as wandering: timer out, no path, or arrival
            // within 0.5 m.
            if (fleeRandomMoveTimer <= 0 || !agent.hasPath || agent.remainingDistance < 0.5f)
            {
                SelectRandomFleeDestination();
                fleeRandomMoveTimer = wanderInterval + Random.Range(-0.5f, 0.5f);
            }
        }

        /// <summary>
        /// Called every frame while in range, so a tie can be resolved repeatedly until the NPC has
        /// backed out of catchDistance.
        /// </summary>
        private void ResolveContact()
        {
            if (chaseTarget == null)
            {
                Debug.LogWarning("[接触] chaseTarget 为空");
                return;
            }

            if (chaseTarget.IsDead)
            {
                Debug.LogWarning("[接触] 玩家已经死亡");
                chaseTarget = null;
                SetState(NPCState.Wandering);
                agent.speed = moveSpeed;
                return;
            }

            int playerValue = chaseTarget.CurrentValue;
            int npcValue = CurrentCard.GetValue();

            Debug.Log($"[接触] NPC {Face?.faceName}({npcValue}) 与 玩家({playerValue}) 接触！");

            // 接触触发时停止NPC移动
            agent.ResetPath();

            // 严格数值判定（点数比较）
            if (playerValue > npcValue)
            {
                // 玩家赢：击杀NPC
                Debug.Log($"[接触] 玩家({playerValue}) > NPC({npcValue})，NPC被击杀！IsBoss={IsBoss}");
                // The player gains this NPC's value before Die runs. For example, 9 beats 6, and
                // the player's card gains 6.
                chaseTarget.AddCardValue(npcValue);
                // Die runs before GameManager is notified, so the handler already sees IsDead
                // true.
                Die();

                // 通知GameManager处理击杀结果
                GameManager.Instance?.HandleNPCKilled(this, IsBoss);
            }
            else if (npcValue > playerValue)
            {
                // NPC 赢：玩家死亡
                Debug.Log($"[接触] NPC({npcValue}) > 玩家({playerValue})，玩家死亡！");
                // The NPC stops targeting the winner and stands idle at walking speed.
                chaseTarget.CaughtByNPC(this);
                chaseTarget = null;
                SetState(NPCState.Idle);
                agent.speed = moveSpeed;
            }
            else
            {
                // 平局：后退一段距离
                Debug.Log($"[接触] NPC({npcValue}) = 玩家({playerValue})，平局！");

                // 向远离玩家的方向寻找可到达的位置
                Vector3 direction = (transform.position - chaseTarget.transform.position).normalized;
                NavMeshHit hit;
                // Backs off up to 2 m directly away from the player. If no NavMesh point lies
                // within 2 m of that spot, the NPC stays where it stopped.
                if (NavMesh.SamplePosition(transform.position + direction * 2f, out hit, 2f, NavMesh.AllAreas))
                {
                    agent.SetDestination(hit.position);
                }
            }
        }

        #endregion

        #region Mask and Card Display

        /// <summary>
        /// Repeat calls do nothing, so the event fires once per reveal. ResetMaskAndCard allows the
        /// next reveal.
        /// </summary>
        public void RevealMask()
        {
            if (IsMaskRevealed) return;

            IsMaskRevealed = true;

            // 隐藏Mask（3D模型）
            if (maskObject != null)
            {
                maskObject.SetActive(false);
            }

            ShowCardSprite();
            OnMaskRevealed?.Invoke();

            Debug.Log($"NPC面具揭示: {Face?.faceName}, 卡牌: {CurrentCard.GetDisplayName()}");
        }

        /// <summary>
        /// 显示卡背（头顶精灵）
        /// </summary>
        private void ShowCardBack()
        {
            // ShowCardBack and ShowCardSprite both do nothing without a card renderer.
            if (cardSpriteRenderer == null)
            {
                return;
            }

            if (cardSpriteManager != null)
            {
                cardSpriteRenderer.sprite = cardSpriteManager.cardBack;
            }

            cardSpriteRenderer.gameObject.SetActive(true);
        }

        /// <summary>
        /// 显示卡牌图片（头顶精灵）
        /// </summary>
        private void ShowCardSprite()
        {
            if (cardSpriteRenderer == null)
            {
                return;
            }

            // Without a sprite manager or a card, the previous sprite stays, but the renderer is
            // still shown.
            if (cardSpriteManager != null && CurrentCard != null)
            {
                cardSpriteRenderer.sprite = cardSpriteManager.GetCardSprite(CurrentCard);
            }

            cardSpriteRenderer.gameObject.SetActive(true);
        }

        #endregion

        #region Interaction

        /// <summary>
        /// 开始与玩家的交互
        /// 打出卡牌后（N ≥ 1秒后）再进行数值判定
        /// </summary>
        public void StartInteractionWithPlayer(PlayerController player)
        {
            // Clearing the flag pauses per-frame re-checks until the delay ends. Calling again
            // starts another coroutine without stopping earlier ones, and each runs its own check
            // when its delay ends.
            chaseTarget = player;
            isInteractionStarted = false;
            // 使用协程延迟开始判定
            StartCoroutine(DelayedStartInteraction());
        }

        private System.Collections.IEnumerator DelayedStartInteraction()
        {
            Debug.Log($"NPC {Face?.faceName} 将在 {chaseDelay} 秒后开始行动");
            yield return new WaitForSeconds(chaseDelay);

            // Re-checked after the wait, because the player or this NPC may have died in the
            // meantime.
            if (chaseTarget != null && !chaseTarget.IsDead && !IsDead)
            {
                isInteractionStarted = true;
                int playerValue = chaseTarget.CurrentValue;
                int npcValue = CurrentCard.GetValue();

                // 严格比较判定（不只看逃离距离，而是直接判定行为）
                if (npcValue > playerValue)
                {
                    // NPC 数值大于玩家，应该追逐
                    SetState(NPCState.Chasing);
                    agent.speed = chaseSpeed;
                    OnStartChasing?.Invoke();
                    Debug.Log($"NPC {Face?.faceName}({npcValue}) > 玩家({playerValue})，开始追逐");
                }
                else if (npcValue < playerValue)
                {
                    // NPC 数值小于玩家，应该逃离
                    SetState(NPCState.Fleeing);
                    agent.speed = fleeSpeed;
                    fleeRandomMoveTimer = 0; // 立即移动
                    OnStartFleeing?.Invoke();
                    Debug.Log($"NPC {Face?.faceName}({npcValue}) < 玩家({playerValue})，开始逃离");
                }
                else
                {
                    // 数值相等：保持站立，但保持警戒
                    Debug.Log($"NPC {Face?.faceName}({npcValue}) = 玩家({playerValue})，数值相等，保持警戒");
                    // Unlike the other two branches, the current agent speed is left unchanged
                    // here.
                    SetState(NPCState.Idle);
                }
            }
        }

        #endregion

        #region Legacy Methods (为了兼容性保留)

        public void StartChasing(PlayerController player)
        {
            StartInteractionWithPlayer(player);
        }

        /// <summary>
        /// Has an effect only while chasing or fleeing. isInteractionStarted is left as it is.
        /// </summary>
        public void StopChasing()
        {
            if (CurrentState == NPCState.Chasing || CurrentState == NPCState.Fleeing)
            {
                chaseTarget = null;
                // 重置速度
                agent.speed = moveSpeed;
                SetState(NPCState.Wandering);
            }
        }

        #endregion

        /// <summary>
        /// 重置面具和卡牌（用于轮转时）
        /// </summary>
        public void ResetMaskAndCard()
        {
            // An unrevealed NPC is already in its reset look, so nothing is done.
            if (!IsMaskRevealed)
            {
                return;
            }

            IsMaskRevealed = false;

            // 重置Mask显示（3D模型）
            if (maskObject != null)
            {
                maskObject.SetActive(true);
            }

            // 重置Mask颜色为原始颜色
            if (maskRenderer != null)
            {
                SetMeshRendererColor(maskRenderer, originalMaskColor);
            }

            // 头顶卡牌重新显示卡背
            ShowCardBack();

            // 恢复精灵颜色（取消置灰效果）
            if (cardSpriteRenderer != null)
            {
                // Clears the grey tint that Die puts on the card sprite.
                cardSpriteRenderer.color = Color.white;
            }

            // 重置Body颜色为原始颜色
            if (bodyRenderer != null)
            {
                SetMeshRendererColor(bodyRenderer, originalBodyColor);
            }

            OnMaskReset?.Invoke();
            Debug.Log($"NPC {Face?.faceName} 面具和卡牌已重置");
        }

        public void Die()
        {
            if (IsDead) return;

            // Setting Dead first makes Update return early from the next frame on.
            SetState(NPCState.Dead);
            agent.ResetPath();
            // The path is cleared before the agent is disabled, because path calls need an enabled
            // agent.
            agent.enabled = false;

            OnDeath?.Invoke();

            // 死亡时精灵置灰
            Color deadColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);

            // 3D模型置灰
            if (bodyRenderer != null)
            {
                SetMeshRendererColor(bodyRenderer, deadColor);
            }
            if (maskRenderer != null)
            {
                SetMeshRendererColor(maskRenderer, deadColor);
            }

            // 头顶卡牌精灵置灰
            if (cardSpriteRenderer != null)
            {
                cardSpriteRenderer.color = deadColor;
            }

            // 禁用碰撞
            Collider col = GetComponent<Collider>();
            // The collider is disabled so the body stops colliding during the 2 s before removal.
            if (col != null) col.enabled = false;

            Debug.Log($"NPC死亡: {Face?.faceName}");
            // The object is removed after 2 s, leaving the greyed body visible until then.
            // OnDestroy then unsubscribes from round events.
            Destroy(gameObject, 2f);
        }

        #region Color Management

        /// <summary>
        /// 保存原始颜色（用于重置时恢复）
        /// </summary>
        private void SaveOriginalColors()
        {
            if (maskRenderer != null)
            {
                originalMaskColor = GetMeshRendererColor(maskRenderer);
            }

            if (bodyRenderer != null)
            {
                originalBodyColor = GetMeshRendererColor(bodyRenderer);
            }
        }

        /// <summary>
        /// 获取 MeshRenderer 的颜色
        /// </summary>
        private Color GetMeshRendererColor(MeshRenderer renderer)
        {
            if (renderer == null) return Color.white;

            // Reading renderer.material gives this renderer its own material instance. Only the
            // first material's colour is read.
            Material mat = renderer.material;
            // _Color is checked before _BaseColor, so a material with both reports _Color.
            if (mat.HasProperty("_Color"))
            {
                return mat.color;
            }
            else if (mat.HasProperty("_BaseColor"))
            {
                return mat.GetColor("_BaseColor");
            }
            return Color.white;
        }

        /// <summary>
        /// 设置 MeshRenderer 的颜色
        /// </summary>
        private void SetMeshRendererColor(MeshRenderer renderer, Color color)
        {
            if (renderer == null) return;

            // Every material on the renderer is tinted, in contrast to the read above, which looks
            // only at the first.
            foreach (var mat in renderer.materials)
            {
                if (mat.HasProperty("_Color"))
                {
                    mat.color = color;
                }
                else if (mat.HasProperty("_BaseColor"))
                {
                    mat.SetColor("_BaseColor", color);
                }
            }
        }

        #endregion

        #region State Management

        /// <summary>
        /// Only records the state. There is no enter or exit logic, so speed and paths are handled
        /// by the callers.
        /// </summary>
        private void SetState(NPCState newState)
        {
            if (CurrentState != newState)
            {
                CurrentState = newState;
            }
        }

        #endregion

        public void OnPlayerValueChanged(int newPlayerValue)
        {
        }

        /// <summary>
        /// Each round starts with no target, no shelter room and a fresh wander. StopChasing resets
        /// speed only when the NPC was chasing or fleeing. An NPC killed at the round end stays dead.
        /// </summary>
        private void OnRoundStart()
        {
            if (IsDead) return;
            StopChasing();
            isForcedToShelter = false; // 轮次开始重置强制避难状态
            targetRoom = null;
            SetState(NPCState.Wandering);
        }

        private void OnRoundEnd()
        {
        }

        private void OnDestroy()
        {
            if (GameManager.Instance != null)
            {
                GameManager.Instance.OnRoundStart.RemoveListener(OnRoundStart);
                GameManager.Instance.OnRoundEnd.RemoveListener(OnRoundEnd);
            }
        }

        private void OnDrawGizmosSelected()
        {
            // 绘制接触距离
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, catchDistance);

            // 绘制闲逛范围
            Gizmos.color = Color.blue;
            // In play mode the circle is drawn at the wander centre captured in Start. In the
            // editor it is drawn at the current position.
            Gizmos.DrawWireSphere(Application.isPlaying ? startPosition : transform.position, wanderRadius);
        }
    }
}
