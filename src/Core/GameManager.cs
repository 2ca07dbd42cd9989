/*
 * Runs the match as the scene's single GameManager. StartGame finds the player, picks the target
 * face, spawns NPCs with faces and cards, gives the rooms their suits and starts the round timer.
 * While the state is Playing, Update counts the round down. Near the end a safe suit is drawn and
 * its rooms are lit; at zero the round ends. A player outside a safe area then dies; otherwise
 * each non-boss NPC outside one dies, and after resetTime the NPCs are reset, the normal ones are
 * replaced and a new round starts unless the game has ended. Other scripts reach it through
 * Instance and its UnityEvents.
 */
using UnityEngine;
using System.Collections.Generic;
using PokerFace.Data;
using UnityEngine.Events;

namespace PokerFace.Core
{
    /// <summary>
    /// 游戏管理器，控制回合流程、NPC面部分配、胜利/失败条件
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        /// <summary>单例模式</summary>
        public static GameManager Instance { get; private set; }

        /// <summary>
        /// StartNewRound copies this into CurrentRoundTime, which Update then counts down in scaled
        /// time.
        /// </summary>
        [Header("游戏配置")]
        [Tooltip("每回合时间（秒）")]
        public float roundDuration = 15f;

        /// <summary>
        /// After a round ends, RoundEnding holds for resetTime seconds of game time; then the NPCs
        /// put their masks back on, a new batch spawns and the next round starts.
        /// </summary>
        [Tooltip("回合结束后的重置时间（秒）- NPC重新戴面具翻卡")]
        public float resetTime;

        /// <summary>
        /// With the defaults of 15 and 5, the safe suit is drawn about 10 seconds into the round; a
        /// value at or above roundDuration makes the draw happen on the round's first tick.
        /// </summary>
        [Tooltip("回合快结束时提前多少秒显示目标花色提示")]
        public float targetSuitWarningTime = 5f;

        /// <summary>
        /// Upper bound per batch: the real count is the smaller of this and the number of spawn
        /// points, so 10 with 6 points spawns 6.
        /// </summary>
        [Header("NPC配置")]
        [Tooltip("NPC数量")]
        public int npcCount = 10;

        /// <summary>
        /// Faces flagged isTargetFace are preferred when TargetFace is picked; every face other
        /// than TargetFace can be dealt to a normal NPC.
        /// </summary>
        [Tooltip("所有可用的面部数据")]
        public List<FaceData> availableFaces = new List<FaceData>();

        /// <summary>
        /// Bodies applied to normal NPCs through SetBodyModel; the boss keeps the look of its own
        /// prefab, and an empty list leaves every NPC with its prefab's body.
        /// </summary>
        [Tooltip("所有可用的3D Body预制体（代表不同外观的普通NPC）")]
        public List<GameObject> availableBodyPrefabs = new List<GameObject>();

        /// <summary>
        /// Takes the place of the spawn point's prefab for the boss slot only; if it is null, the
        /// spawn point's prefab is spawned and still marked as boss. Only SpawnNPCs creates a boss,
        /// and respawns keep the existing one.
        /// </summary>
        [Tooltip("Boss NPC预制体（完整的NPC预制体，击杀Boss才能胜利）")]
        public GameObject bossPrefab;

        // ===== Boss 击杀机制 =====
        private NPCController bossNPC;

        [Header("回合目标花色配置")]

        [Header("卡牌精灵")]
        [Tooltip("卡牌精灵管理器")]
        public CardSpriteManager cardSpriteManager;

        [Header("房间配置")]
        [Tooltip("所有房间")]
        public List<Room> rooms = new List<Room>();

        [Header("事件")]
        public UnityEvent<GameState> OnGameStateChanged;
        /// <summary>
        /// Receives the remaining seconds on every Playing frame, which can dip below zero on the
        /// last frame: 0.01 left minus a 0.016 delta reports -0.006.
        /// </summary>
        public UnityEvent<float> OnTimerUpdated;
        public UnityEvent OnRoundStart;
        /// <summary>
        /// Fires after the state becomes RoundEnding but before the safe-area check, so listeners
        /// run before anyone is killed.
        /// </summary>
        public UnityEvent OnRoundEnd;
        /// <summary>
        /// Fires after living NPCs reset and before the normal NPCs are replaced, so listeners
        /// still find the old batch in NPCs.
        /// </summary>
        public UnityEvent OnRoundReset;
        public UnityEvent OnPlayerDeath;
        public UnityEvent OnPlayerVictory;
        /// <summary>
        /// HandleNPCKilled raises this before its victory check, so listeners also run for the
        /// winning kill.
        /// </summary>
        public UnityEvent<NPCController> OnNPCKilled;
        public UnityEvent<int> OnPlayerValueChanged; // 玩家值变化通知
        /// <summary>
        /// Raised once per round, when the safe suit is drawn near the round's end.
        /// </summary>
        public UnityEvent<Suit> OnTargetSuitSelected; // 回合目标花色选定

        /// <summary>当前游戏状态</summary>
        public GameState CurrentState { get; private set; }

        /// <summary>当前回合剩余时间</summary>
        public float CurrentRoundTime { get; private set; }

        /// <summary>玩家引用</summary>
        public PlayerController Player { get; private set; }

        /// <summary>NPC列表</summary>
        public List<NPCController> NPCs { get; private set; } = new List<NPCController>();

        /// <summary>目标面部（玩家死亡的来源）</summary>
        public FaceData TargetFace { get; private set; }

        /// <summary>当前回合安全屋花色</summary>
        public Suit CurrentTargetSuit { get; private set; }

        /// <summary>本回合是否已选择目标花色</summary>
        private bool targetSuitSelected = false;

        /// <summary>
        /// A second copy destroys its whole GameObject and returns before it registers a sprite
        /// manager or creates events.
        /// </summary>
        private void Awake()
        {
            // 设置单例
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            // 注册卡牌精灵管理器
            if (cardSpriteManager != null)
            {
                cardSpriteManager.RegisterInstance();
            }

            // 初始化事件
            InitializeEvents();
        }

        /// <summary>
        /// Each event is created only when null, so listeners wired in the Inspector are kept and
        /// other code can call AddListener without a null check.
        /// </summary>
        private void InitializeEvents()
        {
            if (OnGameStateChanged == null)
                OnGameStateChanged = new UnityEvent<GameState>();

            if (OnTimerUpdated == null)
                OnTimerUpdated = new UnityEvent<float>();

            if (OnRoundStart == null)
                OnRoundStart = new UnityEvent();

            if (OnRoundEnd == null)
                OnRoundEnd = new UnityEvent();

            if (OnRoundReset == null)
                OnRoundReset = new UnityEvent();

            if (OnPlayerDeath == null)
                OnPlayerDeath = new UnityEvent();

            if (OnPlayerVictory == null)
                OnPlayerVictory = new UnityEvent();

            if (OnNPCKilled == null)
                OnNPCKilled = new UnityEvent<NPCController>();

            if (OnPlayerValueChanged == null)
                OnPlayerValueChanged = new UnityEvent<int>();

            if (OnTargetSuitSelected == null)
                OnTargetSuitSelected = new UnityEvent<Suit>();
        }

        private void Update()
        {
            // The timer runs only while Playing, so Paused, RoundEnding and the end states freeze
            // it; leaving Playing in EndRound is also what stops the round from ending again on
            // later frames.
            if (CurrentState == GameState.Playing)
            {
                UpdateRoundTimer();
            }
        }

        /// <summary>
        /// 开始游戏
        /// </summary>
        public void StartGame()
        {
            // 查找玩家
            Player = FindObjectOfType<PlayerController>();
            // Without a player the start is abandoned before any state change, so the state never
            // becomes Playing and no timer runs.
            if (Player == null)
            {
                Debug.LogError("找不到玩家！请确保场景中有PlayerController。");
                return;
            }

            // 初始化玩家卡牌
            Player.InitializeCard();

            // 选择目标面部
            SelectTargetFace();

            // 生成NPC
            SpawnNPCs();

            // 初始化房间花色
            InitializeRoomSuits();

            // 开始第一回合
            StartNewRound();

            // Playing is set last, so the countdown starts only once the card, TargetFace, NPCs
            // and room suits exist. TargetFace must be chosen before SpawnNPCs, which gives it to
            // the boss and keeps it from other NPCs. OnRoundStart fires while the earlier state
            // still holds.
            SetGameState(GameState.Playing);
        }

        /// <summary>
        /// 选择目标面部
        /// </summary>
        private void SelectTargetFace()
        {
            // Picks uniformly among the flagged faces, or among all faces if none is flagged; 6
            // faces with 2 flagged give each flagged face a 1-in-2 chance. An empty list leaves
            // TargetFace unchanged, which is null in a new scene.
            List<FaceData> targetFaces = availableFaces.FindAll(f => f.isTargetFace);
            if (targetFaces.Count > 0)
            {
                TargetFace = targetFaces[UnityEngine.Random.Range(0, targetFaces.Count)];
            }
            else if (availableFaces.Count > 0)
            {
                TargetFace = availableFaces[UnityEngine.Random.Range(0, availableFaces.Count)];
            }

            Debug.Log($"目标面孔已设定: {TargetFace?.faceName ?? "无"}");
        }

        /// <summary>
        /// 生成NPC（3D角色 body + 随机卡牌 + 随机面部数据）
        /// 随机一个位置的NPC为Boss（完整NPC预制体）
        /// </summary>
        private void SpawnNPCs()
        {
            // 清除旧的NPC
            foreach (var npc in NPCs)
            {
                // Destroy takes effect at the end of the frame; the null test skips NPCs whose
                // objects were already destroyed.
                if (npc != null) Destroy(npc.gameObject);
            }
            NPCs.Clear();

            // Spawn points are used in the order FindObjectsOfType returns them, which Unity does
            // not guarantee; with none, NPCs stays empty and there is no boss.
            NPCSpawnPoint[] spawnPoints = FindObjectsOfType<NPCSpawnPoint>();
            if (spawnPoints.Length == 0)
            {
                Debug.LogWarning("没有找到NPC生成点！");
                return;
            }

            // 创建随机面部池 - 使用所有 availableFaces 作为主要面部来源
            List<FaceData> faceDataPool = new List<FaceData>(availableFaces);
            // Once TargetFace has been dealt in this batch, later normal NPCs draw only from the
            // other faces.
            bool targetFaceUsed = false;

            // 准备卡牌池（生成52张牌 + 2张王）
            List<CardData> cardPool = GenerateCardPool();

            // 随机选择一个位置作为Boss
            int bossIndex = UnityEngine.Random.Range(0, Mathf.Min(npcCount, spawnPoints.Length));

            // bossIndex is drawn below the loop's bound, min(npcCount, spawnPoints.Length), so it
            // falls on a slot the loop visits: 10 and 6 give Range(0, 6), that is 0 to 5, with i
            // running 0 to 5. With npcCount 0 the loop never runs.
            for (int i = 0; i < npcCount && i < spawnPoints.Length; i++)
            {
                NPCSpawnPoint spawnPoint = spawnPoints[i % spawnPoints.Length];

                // 判断是否为Boss
                bool isBoss = (i == bossIndex);
                GameObject prefabToUse = spawnPoint.npcPrefab;

                // Boss使用完整的NPC预制体
                if (isBoss && bossPrefab != null)
                {
                    prefabToUse = bossPrefab;
                    Debug.Log($"Boss NPC 将生成在位置 {i}");
                }

                // 3D NPC角色
                GameObject npcObj = Instantiate(prefabToUse, spawnPoint.transform.position, Quaternion.identity);
                // Objects without an NPCController get no face or card and are not added to NPCs.
                NPCController npc = npcObj.GetComponent<NPCController>();

                if (npc != null)
                {
                    // Boss标记
                    if (isBoss)
                    {
                        // The boss skips the random body; bossNPC keeps a reference to it.
                        npc.SetAsBoss();
                        bossNPC = npc;
                    }
                    // 普通NPC设置随机外观
                    else if (availableBodyPrefabs.Count > 0)
                    {
                        GameObject randomBody = availableBodyPrefabs[UnityEngine.Random.Range(0, availableBodyPrefabs.Count)];
                        npc.SetBodyModel(randomBody, false);
                    }

                    // 随机分配面部数据
                    FaceData randomFace = null;
                    // The boss always gets TargetFace. Before TargetFace has been dealt, a normal
                    // NPC gets it with 10% odds and otherwise a random other face; after that,
                    // only other faces are dealt, unless TargetFace is the only face in the pool.
                    if (faceDataPool.Count > 0)
                    {
                        // Boss固定使用目标面孔
                        if (isBoss)
                        {
                            randomFace = TargetFace;
                            targetFaceUsed = true;
                        }
                        // 如果已经使用过目标面孔，只从非目标面孔中选择
                        else if (targetFaceUsed)
                        {
                            List<FaceData> nonTargetFaces = faceDataPool.FindAll(f => f != TargetFace);
                            // When every face in the pool is TargetFace there is nothing else to
                            // pick, so the fallback deals it again.
                            if (nonTargetFaces.Count > 0)
                            {
                                randomFace = nonTargetFaces[UnityEngine.Random.Range(0, nonTargetFaces.Count)];
                            }
                            else
                            {
                                // 只有目标面孔一种，没办法了
                                randomFace = faceDataPool[UnityEngine.Random.Range(0, faceDataPool.Count)];
                            }
                        }
                        // 没有使用过目标面孔，可以随机选择
                        else
                        {
                            // 随机选择，但如果是目标面孔会标记已使用
                            if (UnityEngine.Random.value < 0.1f) // 10%概率作为目标
                            {
                                randomFace = TargetFace;
                                targetFaceUsed = true;
                            }
                            else
                            {
                                List<FaceData> nonTargetFaces = faceDataPool.FindAll(f => f != TargetFace);
                                randomFace = nonTargetFaces.Count > 0 ?
                                    nonTargetFaces[UnityEngine.Random.Range(0, nonTargetFaces.Count)] :
                                    faceDataPool[UnityEngine.Random.Range(0, faceDataPool.Count)];
                            }
                        }
                    }

                    // 随机分配卡牌（从池中取出并移除）
                    CardData randomCard = null;
                    // Drawing without replacement from the 54 distinct cards keeps cards unique
                    // within a batch until the pool runs out. After that, cards are made fresh
                    // with a suit cast from 0 to 3 and a value from 1 to 13, because the int max
                    // of Random.Range is exclusive.
                    if (cardPool.Count > 0)
                    {
                        randomCard = cardPool[UnityEngine.Random.Range(0, cardPool.Count)];
                        cardPool.Remove(randomCard);
                    }
                    else
                    {
                        // 池空了，随机生成一张牌
                        randomCard = new CardData(
                            (Suit)UnityEngine.Random.Range(0, 4),
                            UnityEngine.Random.Range(1, 14)
                        );
                    }

                    // Boss使用固定的牌（值为14）
                    if (isBoss)
                    {
                        // This replaces whatever the boss drew, and the card taken above stays out
                        // of the pool for the rest of the batch.
                        randomCard = CardData.FromValue(14, Suit.Diamond);
                    }

                    // The face is null when availableFaces is empty; the card is never null.
                    npc.Initialize(randomFace, randomCard);
                    NPCs.Add(npc);
                }
            }
        }

        /// <summary>
        /// 生成完整的52张牌 + 2张王
        /// </summary>
        private List<CardData> GenerateCardPool()
        {
            // Builds a fresh list on each call: 4 suits × 13 values = 52, plus the two jokers
            // valued 14 and 15, for 54 cards. Draws from one batch therefore never affect the
            // next.
            List<CardData> pool = new List<CardData>();
            
            // 52张牌（4种花色 × 13个点数）
            Suit[] suits = { Suit.Spade, Suit.Heart, Suit.Diamond, Suit.Club };
            
            foreach (Suit suit in suits)
            {
                for (int value = 1; value <= 13; value++)
                {
                    pool.Add(new CardData(suit, value));
                }
            }
            
            // 2张王
            pool.Add(new CardData(Suit.Joker, 14)); // 小王
            pool.Add(new CardData(Suit.Joker, 15)); // 大王
            
            return pool;
        }

        /// <summary>
        /// 初始化房间花色
        /// </summary>
        public void InitializeRoomSuits()
        {
            // Every room chooses from the same four suits, without Joker, and SelectTargetSuit
            // draws the safe suit from these same four.
            Suit[] suits = { Suit.Spade, Suit.Heart, Suit.Diamond, Suit.Club };
            
            foreach (var room in rooms)
            {
                if (room != null)
                {
                    room.AssignRandomSuits(suits);
                }
            }
            
            Debug.Log("房间花色已初始化（固定花色）");
        }

        /// <summary>
        /// 开始新回合
        /// </summary>
        public void StartNewRound()
        {
            // Refills the countdown and clears the flag so the safe suit is drawn once in the new
            // round. CurrentTargetSuit is not cleared, so until that draw it still holds the last
            // round's suit.
            CurrentRoundTime = roundDuration;
            targetSuitSelected = false;

            OnRoundStart?.Invoke();
        }

        /// <summary>
        /// 更新回合计时器
        /// </summary>
        private void UpdateRoundTimer()
        {
            // Time.deltaTime is zero while timeScale is 0, so the countdown also halts during a
            // pause.
            CurrentRoundTime -= Time.deltaTime;
            OnTimerUpdated?.Invoke(CurrentRoundTime);

            // 在回合快结束时随机选择目标花色
            if (CurrentRoundTime <= targetSuitWarningTime && !targetSuitSelected)
            {
                // The suit draw is tested before the end test, so if one long frame carries the
                // time past both thresholds, the safe suit is still set for this round's check.
                SelectTargetSuit();
            }

            // EndRound moves the state off Playing, so this fires once per round even though the
            // time stays at or below zero.
            if (CurrentRoundTime <= 0)
            {
                EndRound();
            }
        }

        /// <summary>
        /// 选择目标花色（回合结束前）
        /// </summary>
        private void SelectTargetSuit()
        {
            // The flag is set first so the draw happens once per round; Range(0, 4) gives each of
            // the four suits a 1-in-4 chance.
            targetSuitSelected = true;

            // 随机选择一个花色作为安全屋
            Suit[] suits = { Suit.Spade, Suit.Heart, Suit.Diamond, Suit.Club };
            CurrentTargetSuit = suits[Random.Range(0, suits.Length)];

            Debug.Log($"安全屋花色已选定: {CurrentTargetSuit}");

            // 高亮安全屋
            foreach (var room in rooms)
            {
                if (room != null)
                {
                    // Matching rooms are highlighted and every other room is unhighlighted, so
                    // stale highlights are cleared as well.
                    bool isTarget = room.GetRoomSuit() == CurrentTargetSuit;
                    room.SetTargetHighlight(isTarget);
                }
            }

            OnTargetSuitSelected?.Invoke(CurrentTargetSuit);
        }

        /// <summary>
        /// 获取目标花色房间列表
        /// </summary>
        public List<Room> GetTargetSuitRooms()
        {
            // Rooms in list order whose suit equals CurrentTargetSuit; before this round's draw
            // this reflects the last round's suit. The list is empty if no room matches, and
            // hallways are never included.
            List<Room> targetRooms = new List<Room>();
            foreach (var room in rooms)
            {
                if (room != null && room.GetRoomSuit() == CurrentTargetSuit)
                {
                    targetRooms.Add(room);
                }
            }
            return targetRooms;
        }

        /// <summary>
        /// 检查位置是否在目标花色房间中
        /// </summary>
        public bool IsInTargetSuitRoom(Vector3 position)
        {
            // True when a room of the current safe suit, or a hallway marked isSafeZone, contains
            // the position.
            foreach (var room in rooms)
            {
                if (room != null && room.GetRoomSuit() == CurrentTargetSuit && room.IsPositionInRoom(position))
                {
                    return true;
                }
            }
            // Rooms must be in the rooms list to count, but hallways are found in the scene on
            // every call, so any hallway marked isSafeZone counts.
            foreach (var hallway in FindObjectsOfType<Hallway>())
            {
                if (hallway.isSafeZone && hallway.IsPositionInHallway(position))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 回合结束
        /// </summary>
        private void EndRound()
        {
            // RoundEnding is set first: it stops Update from ticking the timer and makes PauseGame
            // do nothing until the next round.
            SetGameState(GameState.RoundEnding);
            OnRoundEnd?.Invoke();

            // 检查所有角色是否在安全屋中
            CheckAllCharactersInRooms();

            // 重置房间高亮
            foreach (var room in rooms)
            {
                if (room != null)
                {
                    room.SetTargetHighlight(false);
                }
            }

            // resetTime 秒后进入下一回合（RestartGame 会取消）
            Invoke(nameof(ResetForNextRound), resetTime);
        }

        /// <summary>
        /// 回合结束 resetTime 秒后：NPC重新戴面具翻卡，重新生成普通NPC，开始下一回合
        /// </summary>
        private void ResetForNextRound()
        {
            // 重置所有NPC的面具和卡牌（玩家不需要）
            ResetAllNPCMasks();

            // 重新生成一批普通NPC
            RespawnNormalNPCs();

            // 准备下一回合
            PrepareNextRound();
        }

        /// <summary>
        /// 重置所有NPC的面具和卡牌（每回合都重新戴面具翻卡）
        /// </summary>
        private void ResetAllNPCMasks()
        {
            // Only living NPCs are reset, the boss among them; of these, only the boss survives
            // the respawn that follows, and a dead boss stays dead.
            foreach (var npc in NPCs)
            {
                if (npc != null && !npc.IsDead)
                {
                    npc.ResetMaskAndCard();
                }
            }

            OnRoundReset?.Invoke();
            Debug.Log("所有NPC面具和卡牌已重置");
        }

        /// <summary>
        /// 重新生成普通NPC（全新随机数据）
        /// 每回合都重新生成一批普通NPC，旧的普通NPC被清除，Boss保留
        /// </summary>
        private void RespawnNormalNPCs()
        {
            // 清除旧的普通NPC（Boss保留）
            foreach (var npc in NPCs)
            {
                // Because Destroy is deferred, RemoveAll below drops entries by their IsBoss flag
                // rather than waiting for them to become null; a dead boss is kept.
                if (npc != null && !npc.IsBoss) Destroy(npc.gameObject);
            }
            NPCs.RemoveAll(npc => npc == null || !npc.IsBoss);

            // With no spawn points the method returns after the clear, leaving only the boss, if
            // any, for the next round.
            NPCSpawnPoint[] spawnPoints = FindObjectsOfType<NPCSpawnPoint>();
            if (spawnPoints.Length == 0)
            {
                Debug.LogWarning("没有找到NPC生成点！");
                return;
            }

            // 创建新的面部池
            List<FaceData> faceDataPool = new List<FaceData>(availableFaces);
            // Fresh face and card pools for each batch. Unlike SpawnNPCs, no NPC here becomes the
            // boss or receives TargetFace, unless TargetFace is the only face.
            List<CardData> cardPool = GenerateCardPool();

            int spawned = 0;
            // Spawns up to min(npcCount, spawnPoints.Length) normal NPCs, always from the spawn
            // point's own prefab; with the boss kept, 6 points leave 7 entries in NPCs.
            for (int i = 0; i < npcCount && i < spawnPoints.Length; i++)
            {
                NPCSpawnPoint spawnPoint = spawnPoints[i % spawnPoints.Length];

                // 每次都生成全新的NPC
                GameObject npcObj = Instantiate(spawnPoint.npcPrefab, spawnPoint.transform.position, Quaternion.identity);
                NPCController npc = npcObj.GetComponent<NPCController>();

                if (npc != null)
                {
                    // 设置随机外观模型
                    if (availableBodyPrefabs.Count > 0)
                    {
                        GameObject randomBody = availableBodyPrefabs[UnityEngine.Random.Range(0, availableBodyPrefabs.Count)];
                        npc.SetBodyModel(randomBody, false);
                    }

                    // 随机分配面部数据（从 availableFaces 选择）
                    FaceData randomFace = null;
                    if (faceDataPool.Count > 0)
                    {
                        List<FaceData> nonTargetFaces = faceDataPool.FindAll(f => f != TargetFace);
                        randomFace = nonTargetFaces.Count > 0 ?
                            nonTargetFaces[UnityEngine.Random.Range(0, nonTargetFaces.Count)] :
                            faceDataPool[UnityEngine.Random.Range(0, faceDataPool.Count)];
                    }

                    // 随机分配卡牌
                    CardData randomCard = null;
                    if (cardPool.Count > 0)
                    {
                        randomCard = cardPool[UnityEngine.Random.Range(0, cardPool.Count)];
                        cardPool.Remove(randomCard);
                    }
                    else
                    {
                        randomCard = new CardData(
                            (Suit)UnityEngine.Random.Range(0, 4),
                            UnityEngine.Random.Range(1, 14)
                        );
                    }

                    npc.Initialize(randomFace, randomCard);
                    NPCs.Add(npc);
                    // Counts only objects that had an NPCController, so it can fall below the
                    // number of iterations.
                    spawned++;
                }
            }

            Debug.Log($"回合结束，重新生成了 {spawned} 个普通NPC");
        }

        /// <summary>
        /// 通知玩家值变化
        /// </summary>
        public void NotifyPlayerValueChanged(int newValue)
        {
            // Living NPCs are told first and event listeners afterwards, so listeners see NPCs
            // that have already reacted to newValue.
            foreach (var npc in NPCs)
            {
                if (npc != null && !npc.IsDead)
                {
                    npc.OnPlayerValueChanged(newValue);
                }
            }
            OnPlayerValueChanged?.Invoke(newValue);
        }

        /// <summary>
        /// 检查所有角色是否在目标花色房间中
        /// 不在安全屋的玩家和NPC被淘汰（Boss除外）
        /// </summary>
        private void CheckAllCharactersInRooms()
        {
            Debug.Log($"检查安全屋: 目标花色为 {CurrentTargetSuit}");

            // 检查玩家
            if (Player != null && !Player.IsDead)
            {
                // The player is judged first; if outside a safe area, PlayerDeath runs and the
                // method returns, so no NPC is checked or killed that round.
                if (!IsInTargetSuitRoom(Player.transform.position))
                {
                    Debug.Log($"玩家不在安全屋 ({CurrentTargetSuit}) 中，被淘汰！");
                    PlayerDeath();
                    return;
                }
                else
                {
                    Debug.Log($"玩家安全抵达安全屋 ({CurrentTargetSuit})");
                }
            }

            // 检查NPC：不在目标安全屋的NPC会死
            // Boss NPC 例外：Boss 不在乎安全屋，留待玩家猎杀
            List<NPCController> deadNPCs = new List<NPCController>();
            // Null entries, dead NPCs and the boss are skipped, so the round end never kills the
            // boss.
            foreach (var npc in NPCs)
            {
                if (npc != null && !npc.IsBoss && !npc.IsDead && !IsInTargetSuitRoom(npc.transform.position))
                {
                    Debug.Log($"NPC {npc.Face?.faceName} 不在安全屋 ({CurrentTargetSuit}) 中，被淘汰！");
                    deadNPCs.Add(npc);
                }
            }

            // 杀死所有不在安全屋的NPC
            foreach (var npc in deadNPCs)
            {
                // Deaths are applied after the scan, so nothing that Die triggers can change NPCs
                // while it is being enumerated.
                npc.Die();
            }

            Debug.Log($"安全屋检查完成: {deadNPCs.Count} 个NPC被淘汰");
        }

        /// <summary>
        /// 获取角色的房间
        /// </summary>
        public Room GetCharacterRoom(Vector3 position)
        {
            // First room in list order that contains the position, whatever its suit; hallways are
            // not tested, so a position in a hallway or outside every room gives null.
            foreach (var room in rooms)
            {
                if (room != null && room.IsPositionInRoom(position))
                {
                    return room;
                }
            }
            return null;
        }

        /// <summary>
        /// 准备下一回合（玩家不需要重新戴面具和翻卡）
        /// </summary>
        private void PrepareNextRound()
        {
            // 检查游戏是否已结束
            if (CurrentState == GameState.GameOver || CurrentState == GameState.Victory)
            {
                // ResetForNextRound still reaches this after a death or a victory; this guard is
                // what stops another round and the return to Playing.
                return; // 游戏已结束，不再开始新回合
            }

            // 玩家不需要重新戴面具和卡牌
            // NPC重新戴面具翻卡已在ResetAllNPCMasks中完成
            StartNewRound();
            // StartNewRound runs first, so the timer is full before Update resumes counting.
            SetGameState(GameState.Playing);
        }

        /// <summary>
        /// 玩家死亡（触发失败条件）
        /// </summary>
        public void PlayerDeath()
        {
            Debug.Log("[GameManager] PlayerDeath 被调用");

            // Public, so it can be called by other scripts as well as by the round-end check;
            // these guards make a repeated call do nothing.
            if (Player == null)
            {
                Debug.LogError("[GameManager] Player 为空！");
                return;
            }

            if (Player.IsDead)
            {
                Debug.LogWarning("[GameManager] 玩家已经死亡，忽略重复调用");
                return;
            }

            Debug.Log("[GameManager] 正在执行玩家死亡逻辑...");

            // The player is dead before OnGameStateChanged and OnPlayerDeath fire.
            Player.Die();
            SetGameState(GameState.GameOver);
            OnPlayerDeath?.Invoke();

            Debug.Log("[GameManager] 游戏结束！玩家死亡");
        }

        /// <summary>
        /// 玩家胜利
        /// </summary>
        public void PlayerVictory()
        {
            // Leaving Playing stops the timer; a pending ResetForNextRound still resets and
            // respawns NPCs, but PrepareNextRound sees Victory and starts no round.
            SetGameState(GameState.Victory);
            OnPlayerVictory?.Invoke();
        }

        /// <summary>
        /// 当NPC被击杀时调用（击杀目标 = 胜利）
        /// </summary>
        public void HandleNPCKilled(NPCController npc, bool isTarget)
        {
            // isTarget is decided by the caller; the kill event fires first, then a true isTarget
            // ends the game in victory.
            OnNPCKilled?.Invoke(npc);

            // 击杀目标 = 胜利
            if (isTarget)
            {
                PlayerVictory();
            }
        }

        /// <summary>
        /// 设置游戏状态
        /// </summary>
        public void SetGameState(GameState newState)
        {
            // Events fire only on a real change: setting Playing twice raises OnGameStateChanged
            // once.
            if (CurrentState != newState)
            {
                CurrentState = newState;
                OnGameStateChanged?.Invoke(newState);
                Debug.Log($"游戏状态变更: {newState}");
            }
        }

        /// <summary>
        /// 暂停游戏
        /// </summary>
        public void PauseGame()
        {
            // Only Playing can be paused; timeScale 0 also halts Time.deltaTime and scaled-time
            // Invoke calls such as a pending round reset.
            if (CurrentState == GameState.Playing)
            {
                SetGameState(GameState.Paused);
                Time.timeScale = 0f;
            }
        }

        /// <summary>
        /// 继续游戏
        /// </summary>
        public void ResumeGame()
        {
            // Resuming sets timeScale to exactly 1, whatever it was before the pause.
            if (CurrentState == GameState.Paused)
            {
                SetGameState(GameState.Playing);
                Time.timeScale = 1f;
            }
        }

        /// <summary>
        /// 重新开始游戏
        /// </summary>
        public void RestartGame()
        {
            Debug.Log($"[GameManager] RestartGame() called. timeScale={Time.timeScale}, state={CurrentState}");

            // 重置时间缩放（防止游戏暂停时调用导致停滞）
            Time.timeScale = 1f;

            // 停止所有协程和Invoke
            CancelInvoke();
            // The CancelInvoke above drops a pending ResetForNextRound so it cannot run while the
            // scene is being replaced.
            StopAllCoroutines();

            string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            Debug.Log($"[GameManager] Loading scene: {sceneName}");
            // Reloading the active scene destroys this object; OnDestroy then clears Instance, so
            // the new scene's GameManager passes the singleton check in Awake.
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
        }

        /// <summary>
        /// 清理资源
        /// </summary>
        private void OnDestroy()
        {
            CancelInvoke();

            // A duplicate destroyed in Awake finds Instance pointing at the live manager, so this
            // test keeps it from clearing that reference.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
