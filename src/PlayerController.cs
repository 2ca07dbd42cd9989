/*
 * Runs the player character. Each Playing frame it reads the movement axes, moves a
 * CharacterController with gravity, finds the closest living NPC in range and, on the interact
 * key, starts an encounter with that NPC. An encounter fires OnNPCInteraction, listens for that
 * NPC's death to play a sound, then calls RevealMask and StartInteractionWithPlayer on it. The
 * player's card and numeric value are kept here: SetCard and AddCardValue keep both in step and
 * raise OnCardChanged, and AddCardValue also reports the value to GameManager. CaughtByNPC hands
 * death to GameManager.PlayerDeath, while Die is what marks the player dead, plays a sound and
 * greys the sprite.
 */
using UnityEngine;
using UnityEngine.Events;
using PokerFace.Data;
using PokerFace.Core;
using PokerFace.Utils;

namespace PokerFace
{
    /// <summary>
    /// 玩家控制 - 俯视角移动、交互、摘面具
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class PlayerController : MonoBehaviour
    {
        [Header("移动设置")]
        [Tooltip("移动速度")]
        public float moveSpeed = 5f;
        [Tooltip("重力")]
        public float gravity = -9.81f;

        [Header("交互设置")]
        [Tooltip("交互范围")]
        public float interactionRange = 1.5f;
        [Tooltip("交互按键")]
        public KeyCode interactKey = KeyCode.Space;

        [Header("卡牌设置")]
        [Tooltip("是否使用指定的初始卡牌（否则随机）")]
        public bool useCustomInitialCard = false;
        [Tooltip("指定的初始卡牌花色")]
        public Suit initialSuit;
        [Tooltip("指定的初始卡牌点数 (1=A, 11=J, 12=Q, 13=K)")]
        [Range(1, 13)]
        public int initialRank = 1;

        [Header("视觉")]
        [Tooltip("玩家精灵渲染器")]
        public SpriteRenderer spriteRenderer;

        [Header("事件")]
        public UnityEvent<CardData> OnCardChanged;
        public UnityEvent<NPCController> OnNPCInteraction;
        public UnityEvent OnDeath;

        [Header("音频")]
        [SerializeField] private AudioSource sfxSource;
        [SerializeField] private AudioClip npcDeathSfx;
        [SerializeField] private AudioClip playerDeathSfx;

        // 私有变量
        private NPCController subscribedNpc;
        private CharacterController characterController;
        /// <summary>
        /// Holds a unit-length or zero input direction, written by HandleInput and read by
        /// HandleMovement in the same frame.
        /// </summary>
        private Vector3 moveDirection;
        /// <summary>
        /// Only the y component is used, as the accumulated vertical speed from gravity.
        /// </summary>
        private Vector3 velocity;
        /// <summary>
        /// Rebuilt every Playing frame by FindNearestNPC. A null value means no living NPC is
        /// within interactionRange.
        /// </summary>
        private NPCController nearestNPC;

        // 属性
        public CardData CurrentCard { get; private set; }
        /// <summary>
        /// Holds the numeric value of CurrentCard from CardData.GetValue, or the result of
        /// AddCardValue's wrap-around. It is the figure logged against the NPC's value in an
        /// encounter.
        /// </summary>
        public int CurrentValue { get; private set; }
        /// <summary>
        /// Set only by Die and never cleared in this class. Once it is true, Update does nothing
        /// further.
        /// </summary>
        public bool IsDead { get; private set; }

        private void Awake()
        {
            characterController = GetComponent<CharacterController>();
            if (spriteRenderer == null)
            {
                spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            }

            if (sfxSource == null)
            {
                sfxSource = GetComponent<AudioSource>();
            }

            // Makes sure the three events exist before any listener is added or Invoke is called.
            InitializeEvents();
        }

        private void InitializeEvents()
        {
            if (OnCardChanged == null) OnCardChanged = new UnityEvent<CardData>();
            if (OnNPCInteraction == null) OnNPCInteraction = new UnityEvent<NPCController>();
            if (OnDeath == null) OnDeath = new UnityEvent();
        }

        private void Update()
        {
            if (IsDead) return;
            
            // 确保GameManager存在
            if (GameManager.Instance == null)
            {
                Debug.LogWarning("GameManager.Instance 为空！");
                return;
            }
            
            // Movement, the NPC search and interaction all pause outside Playing. A press of the
            // interact key then only logs the current state.
            if (GameManager.Instance.CurrentState != GameState.Playing)
            {
                // 调试：如果按了空格键但游戏状态不是Playing，输出警告
                if (Input.GetKeyDown(interactKey))
                {
                    Debug.LogWarning($"游戏状态不是 Playing，当前状态: {GameManager.Instance.CurrentState}");
                }
                return;
            }

            // The order matters. HandleInput sets moveDirection for HandleMovement, and
            // FindNearestNPC runs after the move so that HandleInteraction acts on this frame's
            // position.
            HandleInput();
            HandleMovement();
            FindNearestNPC(); // 先更新最近的NPC
            HandleInteraction();
        }

        public void InitializeCard()
        {
            // 使用Inspector中设置的值
            if (useCustomInitialCard)
            {
                SetCard(new CardData(initialSuit, initialRank));
            }
            else
            {
                // 随机初始化
                var suits = new Suit[] { Suit.Spade, Suit.Heart, Suit.Diamond, Suit.Club };
                // The suit list leaves out Joker, so a random starting card always has one of the
                // four standard suits.
                Suit randomSuit = suits[Random.Range(0, suits.Length)];
                // Integer Random.Range excludes its maximum, so ranks fall in 1–13.
                int randomRank = Random.Range(1, 14); // A-K
                
                SetCard(new CardData(randomSuit, randomRank));
            }

            Debug.Log($"玩家初始卡牌已设置: {CurrentCard.GetDisplayName()}");
        }

        public void SetCard(CardData card)
        {
            CurrentCard = card;
            // Unlike AddCardValue, this does not notify GameManager.
            CurrentValue = card.GetValue();
            OnCardChanged?.Invoke(card);
            
            Debug.Log($"玩家卡牌: {card.GetDisplayName()} (数值: {CurrentValue})");
        }

        /// <summary>
        /// 循环增加卡牌数值
        /// </summary>
        public void AddCardValue(int value)
        {
            // The amount is added to the running value, not to the card. The wrap-around rule
            // belongs to CardData.AddValueCircular.
            CurrentValue = CardData.AddValueCircular(CurrentValue, value);
            // The previous suit is not kept: whatever suit the player held, the rebuilt card is a
            // Diamond of the new value.
            CurrentCard = CardData.FromValue(CurrentValue, Suit.Diamond); // 使用方片作为默认花色显示
            OnCardChanged?.Invoke(CurrentCard);
            Debug.Log($"玩家卡牌更新: {CurrentCard.GetDisplayName()} (数值: {CurrentValue})");
            // 数值变化时通知 GameManager，用于评分
            if (GameManager.Instance != null)
            {
                // This runs after OnCardChanged, so card listeners have already seen the new card
                // when GameManager is told.
                GameManager.Instance.NotifyPlayerValueChanged(CurrentValue);
            }
        }

        private void HandleInput()
        {
            // 获取输入 (WASD 或 方向键)
            float horizontal = Input.GetAxisRaw("Horizontal");
            float vertical = Input.GetAxisRaw("Vertical");

            // Normalising stops diagonal input from being faster: raw (1, 0, 1) becomes about
            // (0.707, 0, 0.707). With no keys pressed the vector stays zero.
            moveDirection = new Vector3(horizontal, 0, vertical).normalized;
        }

        private void HandleMovement()
        {
            // Because the direction is normalised, it is either zero or length 1, so this check
            // only separates no input from moving.
            if (moveDirection.magnitude >= 0.1f)
            {
                Vector3 move = moveDirection * moveSpeed;
                characterController.Move(move * Time.deltaTime);

                // 根据移动方向翻转精灵
                if (spriteRenderer != null && moveDirection.x != 0)
                {
                    // Only horizontal input changes facing. Moving straight up or down keeps the
                    // last flip.
                    spriteRenderer.flipX = moveDirection.x < 0;
                }
            }

            // 应用重力
            if (characterController.isGrounded && velocity.y < 0)
            {
                // A small constant downward speed once grounded keeps the controller pressed to
                // the floor instead of letting fall speed keep growing. At 60 fps, gravity then
                // adds about -0.16 per frame on top before the move.
                velocity.y = -2f;
            }
            velocity.y += gravity * Time.deltaTime;
            // A second Move per frame applies the vertical part, and isGrounded on the next frame
            // reflects its result.
            characterController.Move(velocity * Time.deltaTime);
        }

        private void FindNearestNPC()
        {
            nearestNPC = null;
            // Starting at interactionRange means only NPCs strictly closer than it qualify. With
            // the default 1.5, an NPC at exactly 1.5 is ignored.
            float minDistance = interactionRange;

            if (GameManager.Instance == null)
            {
                return;
            }

            foreach (NPCController npc in GameManager.Instance.NPCs)
            {
                if (npc == null || npc.IsDead) continue;

                // This is a full 3D distance, so a height difference counts too. On equal
                // distances the earlier NPC in the list is kept.
                float distance = Vector3.Distance(transform.position, npc.transform.position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearestNPC = npc;
                }
            }
        }

        private void HandleInteraction()
        {
            if (Input.GetKeyDown(interactKey))
            {
                Debug.Log($"[交互] 按下空格键，nearestNPC = {(nearestNPC != null ? nearestNPC.name : "null")}");
                if (nearestNPC != null)
                {
                    InteractWithNPC(nearestNPC);
                }
                else
                {
                    // 调试：检查为什么没有找到NPC
                    float minDist = float.MaxValue;
                    // Recomputes the nearest living NPC with no range limit, only for the log.
                    // With no NPC alive, the logged distance stays float.MaxValue.
                    // GameManager.Instance was already checked in Update this frame.
                    foreach (NPCController npc in GameManager.Instance.NPCs)
                    {
                        if (npc == null || npc.IsDead) continue;
                        float dist = Vector3.Distance(transform.position, npc.transform.position);
                        if (dist < minDist) minDist = dist;
                    }
                    Debug.Log($"[交互] 没有在范围内的NPC。最近的NPC距离: {minDist:F2}，交互范围: {interactionRange}");
                }
            }
        }

        private void PlaySfx(AudioClip clip)
        {
            if (sfxSource != null && clip != null)
            {
                sfxSource.PlayOneShot(clip);
            }
        }

        private void InteractWithNPC(NPCController npc)
        {
            Debug.Log($"[交互] 开始与 {npc.name} 交互，摘下面具！");

            // NPC通过按空格被摘下面具，进入对决
            OnNPCInteraction?.Invoke(npc);
            // Subscribing happens before RevealMask and StartInteractionWithPlayer are called, so
            // a death raised during those calls still plays the sound.
            SubscribeNpcDeath(npc);
            
            // 让NPC摘下面具
            npc.RevealMask();
            
            // 输出玩家和NPC的数值用于调试
            int npcValue = npc.CurrentCard.GetValue();
            Debug.Log($"[交互] 玩家数值: {CurrentValue}, NPC数值: {npcValue}");
            
            // 让NPC开始追逐玩家
            npc.StartInteractionWithPlayer(this);
        }

        /// <summary>
        /// Tracks one NPC at a time. A new encounter drops the listener on the previous NPC, and a
        /// repeat with the same NPC removes the listener and adds it again, so it is never doubled.
        /// </summary>
        private void SubscribeNpcDeath(NPCController npc)
        {
            if (npc == null) return;

            if (subscribedNpc != null)
            {
                subscribedNpc.OnDeath.RemoveListener(HandleSubscribedNpcDeath);
                subscribedNpc = null;
            }

            subscribedNpc = npc;
            subscribedNpc.OnDeath.AddListener(HandleSubscribedNpcDeath);
        }

        private void HandleSubscribedNpcDeath()
        {
            // Plays the sound once, then detaches so a later death event from that NPC does not
            // replay it.
            PlaySfx(npcDeathSfx);
            if (subscribedNpc != null)
            {
                subscribedNpc.OnDeath.RemoveListener(HandleSubscribedNpcDeath);
                subscribedNpc = null;
            }
        }

        /// <summary>
        /// 被NPC抓到时触发玩家死亡
        /// </summary>
        public void CaughtByNPC(NPCController npc)
        {
            // This guards only against calls after Die has set IsDead. The method itself leaves
            // IsDead untouched and hands death to GameManager.
            if (IsDead)
            {
                Debug.LogWarning("[玩家] 已经死亡，忽略重复抓取");
                return;
            }
            // The null-conditional chain lets a null npc or Face log as 未知 instead of throwing.
            Debug.Log($"[玩家] 被NPC {npc?.Face?.faceName ?? "未知"} 抓到！正在调用 PlayerDeath...");
            
            // 直接触发玩家死亡
            if (GameManager.Instance != null)
            {
                GameManager.Instance.PlayerDeath();
                Debug.Log($"[玩家] PlayerDeath 已调用");
            }
            else
            {
                Debug.LogError("[玩家] GameManager.Instance 为空！无法触发死亡！");
            }
        }

        public void Die()
        {
            if (IsDead) return;
            
            // Set before the event fires, so listeners see a dead player and Update stops acting
            // from the next frame.
            IsDead = true;
            PlaySfx(playerDeathSfx);
            OnDeath?.Invoke();
            
            // 变灰效果
            if (spriteRenderer != null)
            {
                spriteRenderer.color = Color.gray;
            }
            
            Debug.Log("玩家已死亡");
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            // Draws the same radius that FindNearestNPC uses, which helps when tuning
            // interactionRange in the Scene view.
            Gizmos.DrawWireSphere(transform.position, interactionRange);
        }
    }
}
