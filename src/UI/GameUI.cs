/*
 * Drives the in-game HUD from events: Start subscribes to GameManager events for state, timer,
 * rounds, death and victory, and to one PlayerController's card and NPC-interaction events, then
 * hides every panel. Each handler writes only into the inspector references that are assigned and
 * skips null ones, so any widget can be left out. Victory and defeat prefer their own panels and
 * fall back to the shared gameStatePanel when those are unassigned. Hints and the NPC panel hide
 * themselves after a delay, hints through an Update countdown and the NPC panel through Invoke.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PokerFace.Core;
using PokerFace.Data;
using UnityEngine.SceneManagement;

namespace PokerFace.UI
{
    /// <summary>
    /// 游戏主UI控制器
    /// </summary>
    public class GameUI : MonoBehaviour
    {
        [Header("计时器UI")]
        [Tooltip("计时器文本")]
        public TextMeshProUGUI timerText;
        [Tooltip("计时器填充条")]
        public Image timerFill;
        [Tooltip("计时器警告颜色")]
        public Color warningColor = Color.red;
        /// <summary>
        /// Only this field, read in OnTimerUpdated, decides when the timer text switches to
        /// warningColor.
        /// </summary>
        [Tooltip("计时器警告时间阈值")]
        public float warningThreshold = 5f;

        [Header("玩家卡牌显示（左下角）")]
        [Tooltip("玩家卡牌图片（显示扑克牌精灵）")]
        public Image playerCardImage;
        [Tooltip("玩家卡牌文本（可选，显示如 ♠A）")]
        public TextMeshProUGUI playerCardText;
        [Tooltip("玩家数值显示")]
        public TextMeshProUGUI playerValueText;

        [Header("游戏结束UI - 胜利")]
        [Tooltip("胜利面板")]
        public GameObject victoryPanel;
        [Tooltip("胜利标题")]
        public TextMeshProUGUI victoryTitle;
        [Tooltip("胜利描述")]
        public TextMeshProUGUI victoryDescription;
        [Tooltip("胜利面板重新开始按钮")]
        public Button victoryRestartButton;
        [Tooltip("失败面板重新开始按钮")]
        public Button gameOverRestartButton;

        [Header("游戏结束UI - 失败")]
        [Tooltip("失败面板")]
        public GameObject gameOverPanel;
        [Tooltip("失败标题")]
        public TextMeshProUGUI gameOverTitle;
        [Tooltip("失败描述")]
        public TextMeshProUGUI gameOverDescription;

        [Header("游戏状态UI（旧版兼容）")]
        [Tooltip("游戏状态面板")]
        public GameObject gameStatePanel;
        [Tooltip("游戏状态标题")]
        public TextMeshProUGUI gameStateTitle;
        [Tooltip("游戏状态描述")]
        public TextMeshProUGUI gameStateDescription;

        [Header("NPC信息UI")]
        [Tooltip("NPC信息面板（显示被揭示的NPC）")]
        public GameObject npcInfoPanel;
        [Tooltip("NPC面部图片")]
        public Image npcFaceImage;
        [Tooltip("NPC卡牌图片")]
        public Image npcCardImage;
        [Tooltip("NPC卡牌文本（可选）")]
        public TextMeshProUGUI npcCardText;

        [Header("房间信息UI")]
        [Tooltip("房间列表容器")]
        public Transform roomListContainer;
        [Tooltip("房间信息预制体")]
        public GameObject roomInfoPrefab;

        [Header("提示UI")]
        [Tooltip("提示文本")]
        public TextMeshProUGUI hintText;
        [Tooltip("提示显示时间")]
        public float hintDuration = 3f;

        /// <summary>
        /// Captured from timerText in Start so OnTimerUpdated can restore the original colour after
        /// a warning.
        /// </summary>
        private Color normalTimerColor;
        /// <summary>
        /// Seconds left before the hint hides; zero or below means no countdown is running.
        /// </summary>
        private float hintTimer;

        private void Start()
        {
            // 保存原始颜色
            if (timerText != null)
            {
                normalTimerColor = timerText.color;
            }

            // 订阅游戏事件
            if (GameManager.Instance != null)
            {
                // GameManager.Instance must already exist when this Start runs; if it is null, no
                // game events reach this UI.
                GameManager.Instance.OnGameStateChanged.AddListener(OnGameStateChanged);
                GameManager.Instance.OnTimerUpdated.AddListener(OnTimerUpdated);
                GameManager.Instance.OnRoundStart.AddListener(OnRoundStart);
                GameManager.Instance.OnRoundEnd.AddListener(OnRoundEnd);
                GameManager.Instance.OnPlayerDeath.AddListener(OnPlayerDeath);
                GameManager.Instance.OnPlayerVictory.AddListener(OnPlayerVictory);
            }

            // 订阅玩家事件
            PlayerController player = FindObjectOfType<PlayerController>();
            if (player != null)
            {
                player.OnCardChanged.AddListener(OnPlayerCardChanged);
                player.OnNPCInteraction.AddListener(OnNPCInteraction);
            }

            // 绑定重新开始按钮
            if (victoryRestartButton != null)
            {
                // Both buttons share one handler, so they restart the game in the same way.
                victoryRestartButton.onClick.AddListener(OnRestartClicked);
            }
            if (gameOverRestartButton != null)
            {
                gameOverRestartButton.onClick.AddListener(OnRestartClicked);
            }

            // 隐藏游戏状态面板
            if (gameStatePanel != null)
            {
                // Every result panel starts hidden, whatever state it was saved in within the
                // scene.
                gameStatePanel.SetActive(false);
            }
            
            if (victoryPanel != null)
            {
                victoryPanel.SetActive(false);
            }
            
            if (gameOverPanel != null)
            {
                gameOverPanel.SetActive(false);
            }
            
            // 隐藏NPC信息面板
            if (npcInfoPanel != null)
            {
                npcInfoPanel.SetActive(false);
            }
        }

        private void Update()
        {
            // 更新提示计时器
            if (hintTimer > 0)
            {
                // The hint is hidden only on the frame the countdown crosses zero; after that
                // hintTimer stays non-positive and this block does nothing.
                hintTimer -= Time.deltaTime;
                if (hintTimer <= 0 && hintText != null)
                {
                    hintText.gameObject.SetActive(false);
                }
            }
        }

        private void OnGameStateChanged(GameState state)
        {
            // Only Playing and Paused are handled; other states leave the panels as they are, and
            // the result panels are shown by the death and victory events instead.
            switch (state)
            {
                case GameState.Playing:
                    // 游戏进行中，隐藏相关面板
                    if (gameStatePanel != null)
                    {
                        gameStatePanel.SetActive(false);
                    }
                    if (victoryPanel != null)
                    {
                        victoryPanel.SetActive(false);
                    }
                    if (gameOverPanel != null)
                    {
                        gameOverPanel.SetActive(false);
                    }
                    break;

                case GameState.Paused:
                    // Switching back to Playing hides this same panel again.
                    ShowGameState("Game Paused", "Press ESC to Continue");
                    break;
            }
        }

        private void OnTimerUpdated(float time)
        {
            // 更新时间显示
            if (timerText != null)
            {
                // Example: 75.4 seconds gives 1 and 15, shown as "01:15"; the round's last frame,
                // just below 0, shows "00:00".
                time = Mathf.Max(time, 0f);
                int minutes = Mathf.FloorToInt(time / 60f);
                int seconds = Mathf.FloorToInt(time % 60f);
                timerText.text = string.Format("{0:00}:{1:00}", minutes, seconds);

                // 时间警告
                timerText.color = (time <= warningThreshold) ? warningColor : normalTimerColor;
            }

            // 更新填充条
            if (timerFill != null && GameManager.Instance != null)
            {
                // Fill is remaining time over GameManager's roundDuration, e.g. 30 of 60 gives
                // 0.5; the clamp above keeps it from going negative.
                timerFill.fillAmount = time / GameManager.Instance.roundDuration;
            }
        }

        private void OnRoundStart()
        {
            // Room suits may change between rounds, so the list is rebuilt at every round start.
            ShowHint("New Round Begin！Find the Correct Room Immediately！");
            UpdateRoomList();
        }

        private void OnRoundEnd()
        {
            ShowHint("Round Over！Inspect Surrounding...");
        }

        private void OnPlayerDeath()
        {
            ShowGameOver("Game Over", "You have been eliminated!");
        }

        private void OnPlayerVictory()
        {
            ShowVictory("Victory!", "You have defeated the Boss!");
        }

        /// <summary>
        /// Hides gameStatePanel and gameOverPanel first so only one result shows; when victoryPanel
        /// is unassigned, the title and description go to gameStatePanel, which ShowGameState shows
        /// again.
        /// </summary>
        private void ShowVictory(string title, string description)
        {
            // 隐藏其他面板
            if (gameStatePanel != null)
            {
                gameStatePanel.SetActive(false);
            }

            if (gameOverPanel != null)
            {
                gameOverPanel.SetActive(false);
            }
            
            // 显示胜利面板（如果存在）
            if (victoryPanel != null)
            {
                victoryPanel.SetActive(true);
                
                if (victoryTitle != null)
                {
                    victoryTitle.text = title;
                }
                
                if (victoryDescription != null)
                {
                    victoryDescription.text = description;
                }
            }
            else
            {
                // 如果没有专门的胜利面板，使用旧的游戏状态面板
                ShowGameState(title, description);
            }
        }

        /// <summary>
        /// Same flow as ShowVictory with the panels swapped: gameOverPanel falls back to
        /// gameStatePanel in the same way.
        /// </summary>
        private void ShowGameOver(string title, string description)
        {
            // 隐藏其他面板
            if (gameStatePanel != null)
            {
                gameStatePanel.SetActive(false);
            }

            if (victoryPanel != null)
            {
                victoryPanel.SetActive(false);
            }
            
            // 显示游戏结束面板（如果存在）
            if (gameOverPanel != null)
            {
                gameOverPanel.SetActive(true);
                
                if (gameOverTitle != null)
                {
                    gameOverTitle.text = title;
                }
                
                if (gameOverDescription != null)
                {
                    gameOverDescription.text = description;
                }
            }
            else
            {
                // 如果没有专门的游戏结束面板，使用旧的游戏状态面板
                ShowGameState(title, description);
            }
        }

        /// <summary>
        /// If playerCardText or playerValueText is assigned, card must not be null, since both call
        /// methods on it; the sprite lookup alone would show the card back for null.
        /// </summary>
        private void OnPlayerCardChanged(CardData card)
        {
            // 更新卡牌精灵显示
            if (playerCardImage != null)
            {
                // Without a sprite manager on GameManager, the image keeps its previous sprite.
                if (GameManager.Instance?.cardSpriteManager != null)
                {
                    playerCardImage.sprite = GameManager.Instance.cardSpriteManager.GetCardSprite(card);
                }
            }

            // 更新卡牌文本
            if (playerCardText != null)
            {
                playerCardText.text = card.GetDisplayName();
            }

            // 更新数值显示
            if (playerValueText != null)
            {
                // GetValue equals the rank, so jokers show 14 or 15.
                playerValueText.text = $"Value: {card.GetValue()}";
            }
        }

        private void OnNPCInteraction(NPCController npc)
        {
            // 显示NPC信息（临时显示3秒）
            ShowNPCInfo(npc);
        }

        /// <summary>
        /// npc, and its CurrentCard whenever a card widget is assigned, must not be null; a null
        /// Face only skips the face image, leaving the previous NPC's face visible.
        /// </summary>
        private void ShowNPCInfo(NPCController npc)
        {
            if (npcInfoPanel == null)
            {
                return;
            }

            // Each interaction cancels the pending hide, so the newest NPC's info stays 3 seconds.
            npcInfoPanel.SetActive(true);

            // 设置面部
            if (npcFaceImage != null && npc.Face != null)
            {
                npcFaceImage.sprite = npc.Face.faceSprite;
            }
            
            // 设置卡牌精灵显示
            if (npcCardImage != null)
            {
                if (GameManager.Instance?.cardSpriteManager != null)
                {
                    npcCardImage.sprite = GameManager.Instance.cardSpriteManager.GetCardSprite(npc.CurrentCard);
                }
            }
            
            // 设置卡牌文本
            if (npcCardText != null)
            {
                // Two lines, e.g. "♥Q" then "Value: 12".
                npcCardText.text = $"{npc.CurrentCard.GetDisplayName()}\nValue: {npc.CurrentCard.GetValue()}";
            }

            // 3秒后自动隐藏
            CancelInvoke(nameof(HideNPCInfo));
            // Invoke finds the method by name, so nameof keeps this call matched to HideNPCInfo if
            // it is renamed.
            Invoke(nameof(HideNPCInfo), 3f);
        }

        private void HideNPCInfo()
        {
            if (npcInfoPanel != null)
            {
                npcInfoPanel.SetActive(false);
            }
        }

        /// <summary>
        /// The texts are written even when the panel itself is unassigned.
        /// </summary>
        private void ShowGameState(string title, string description)
        {
            if (gameStatePanel != null)
            {
                gameStatePanel.SetActive(true);
            }

            if (gameStateTitle != null)
            {
                gameStateTitle.text = title;
            }

            if (gameStateDescription != null)
            {
                gameStateDescription.text = description;
            }
        }

        /// <summary>
        /// 显示提示信息
        /// </summary>
        public void ShowHint(string message)
        {
            if (hintText != null)
            {
                hintText.text = message;
                hintText.gameObject.SetActive(true);
                // A new hint restarts the full countdown and replaces any text still showing; with
                // hintText unassigned, no countdown starts.
                hintTimer = hintDuration;
            }
        }

        private void UpdateRoomList()
        {
            // Needs both a container and GameManager, since rows are rebuilt from
            // GameManager.rooms.
            if (roomListContainer == null || GameManager.Instance == null)
            {
                return;
            }

            // 清除旧的房间信息
            foreach (Transform child in roomListContainer)
            {
                // Destroy is deferred to the end of the frame, so removing children while
                // iterating the Transform skips none; old and new rows coexist until then.
                Destroy(child.gameObject);
            }

            // 获取所有房间并显示
            foreach (var room in GameManager.Instance.rooms)
            {
                if (room != null && roomInfoPrefab != null)
                {
                    // One row per non-null room, in the order of rooms; nothing is created while
                    // the prefab is unassigned.
                    GameObject roomInfoObj = Instantiate(roomInfoPrefab, roomListContainer);
                    TextMeshProUGUI text = roomInfoObj.GetComponentInChildren<TextMeshProUGUI>();
                    if (text != null)
                    {
                        // Falls back to the GameObject name when roomData or its roomName is null,
                        // giving rows such as "Hall: ♠ ♥".
                        string roomName = room.roomData?.roomName ?? room.gameObject.name;
                        text.text = $"{roomName}: {room.currentSuitConfig.GetSuitsDisplay()}";
                    }
                }
            }
        }

        private void OnRestartClicked()
        {
            // Restart logic lives in GameManager; with no instance, the click does nothing.
            GameManager.Instance?.RestartGame();
        }

        private void OnDestroy()
        {
            // Removes the GameManager listeners so a destroyed UI stops receiving its events.
            if (GameManager.Instance != null)
            {
                GameManager.Instance.OnGameStateChanged.RemoveListener(OnGameStateChanged);
                GameManager.Instance.OnTimerUpdated.RemoveListener(OnTimerUpdated);
                GameManager.Instance.OnRoundStart.RemoveListener(OnRoundStart);
                GameManager.Instance.OnRoundEnd.RemoveListener(OnRoundEnd);
                GameManager.Instance.OnPlayerDeath.RemoveListener(OnPlayerDeath);
                GameManager.Instance.OnPlayerVictory.RemoveListener(OnPlayerVictory);
            }
        }
    }
}
