/*
 * Handles two global keys each frame. The pause key toggles GameManager between Playing and
 * Paused, and the interact key plays a sound.
 */
using UnityEngine;
using PokerFace.Core;

namespace PokerFace.Utils
{
    /// <summary>
    /// 输入管理 - 统一处理输入
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        [Header("按键设置")]
        public KeyCode pauseKey = KeyCode.Escape;
        public KeyCode interactKey = KeyCode.Space;

        [Header("音效")]
        [SerializeField] private AudioSource sfxSource;
        [SerializeField] private AudioClip interactSfx;

        private void Awake()
        {
            if (sfxSource == null)
            {
                sfxSource = GetComponent<AudioSource>();
            }
        }

        private void Update()
        {
            HandlePauseInput();
            HandleInteractInput();
        }

        private void HandlePauseInput()
        {
            // In any state other than Playing or Paused, or with no GameManager, the key does
            // nothing.
            if (Input.GetKeyDown(pauseKey) && GameManager.Instance != null)
            {
                if (GameManager.Instance.CurrentState == GameState.Playing)
                {
                    GameManager.Instance.PauseGame();
                }
                else if (GameManager.Instance.CurrentState == GameState.Paused)
                {
                    GameManager.Instance.ResumeGame();
                }
            }
        }

        private void HandleInteractInput()
        {
            // Fires on every press in any game state, independently of PlayerController, which
            // reads its own interactKey field. Both default to Space but are set separately.
            if (Input.GetKeyDown(interactKey))
            {
                if (sfxSource != null && interactSfx != null)
                {
                    sfxSource.PlayOneShot(interactSfx);
                }
                else
                {
                    // The warning repeats on each press while either reference is missing.
                    Debug.LogWarning("InputManager: sfxSource 或 interactSfx 未设置，无法播放音效。");
                }
            }
        }
    }
}
