using UnityEngine;
using UnityEngine.UI;

namespace PokerFace.Core
{
    /// <summary>
    /// 游戏启动器，处理开始游戏按钮
    /// </summary>
    public class GameStarter : MonoBehaviour
    {
        [Header("UI")]
        [Tooltip("开始游戏按钮")]
        public Button startButton;
        
        [Tooltip("主菜单面板")]
        public GameObject menuPanel;
        
        [Header("设置")]
        [Tooltip("是否自动开始游戏")]
        public bool autoStart = false;
        
        [Tooltip("自动开始延迟（秒）")]
        public float autoStartDelay = 1f;

        private void Start()
        {
            if (startButton != null)
            {
                // The button and autoStart both call StartGame, and a start cancels the pending
                // auto start, so the game starts once.
                startButton.onClick.AddListener(StartGame);
            }
            
            // 自动开始游戏
            if (autoStart)
            {
                Invoke(nameof(StartGame), autoStartDelay);
            }
        }

        /// <summary>
        /// 开始游戏
        /// </summary>
        public void StartGame()
        {
            CancelInvoke(nameof(StartGame));

            // 隐藏菜单
            if (menuPanel != null)
            {
                menuPanel.SetActive(false);
            }
            
            // 开始游戏
            if (GameManager.Instance != null)
            {
                GameManager.Instance.StartGame();
            }
            else
            {
                Debug.LogError("GameManager未找到！请确保场景中有GameManager。");
            }
        }
    }
}
