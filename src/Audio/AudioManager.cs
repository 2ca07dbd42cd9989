/*
 * Keeps one audio player alive across scene loads: the first instance to wake becomes the static
 * Instance, and any later copy destroys its own GameObject. Music goes through bgmSource, which
 * holds one clip at a time. Effects go through sfxSource via PlaySFX, which each named Play method
 * feeds with its clip from the inspector. Volumes are pushed to the sources once in Awake, and
 * after that only through the two setters, which clamp them to 0–1.
 */
using UnityEngine;

namespace PokerFace.Audio
{
    /// <summary>
    /// 音频管理器
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it is null before the first AudioManager wakes; code that runs earlier
        /// must check it.
        /// </summary>
        public static AudioManager Instance { get; private set; }

        [Header("音频源")]
        [Tooltip("背景音乐音频源")]
        public AudioSource bgmSource;

        [Tooltip("音效音频源")]
        public AudioSource sfxSource;

        [Header("音量设置")]
        [Range(0f, 1f)]
        public float bgmVolume = 0.5f;

        [Range(0f, 1f)]
        public float sfxVolume = 0.7f;

        [Header("音效")]
        public AudioClip maskRevealSound;
        public AudioClip cardCompareSound;
        public AudioClip npcDeathSound;
        public AudioClip playerDeathSound;
        public AudioClip victorySound;
        public AudioClip warningSound;
        public AudioClip roundEndSound;

        private void Awake()
        {
            // A second manager, for example one placed in a scene loaded later, destroys itself so
            // the original and its playing music survive.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            // 设置初始音量
            if (bgmSource != null)
            {
                // Editing bgmVolume or sfxVolume in the inspector after this point does not reach
                // the sources; use SetBGMVolume or SetSFXVolume instead.
                bgmSource.volume = bgmVolume;
            }

            if (sfxSource != null)
            {
                sfxSource.volume = sfxVolume;
            }
        }

        /// <summary>
        /// 播放音效
        /// </summary>
        public void PlaySFX(AudioClip clip)
        {
            if (sfxSource != null && clip != null)
            {
                // PlayOneShot overlaps effects instead of cutting off the one already playing; the
                // source's volume is already sfxVolume.
                sfxSource.PlayOneShot(clip);
            }
        }

        /// <summary>
        /// 播放面罩被揭穿音效
        /// </summary>
        public void PlayMaskReveal()
        {
            // A clip left unassigned in the inspector makes this and the other Play wrappers
            // silent, since PlaySFX skips null clips.
            PlaySFX(maskRevealSound);
        }

        /// <summary>
        /// 播放卡牌对比音效
        /// </summary>
        public void PlayCardCompare()
        {
            PlaySFX(cardCompareSound);
        }

        /// <summary>
        /// 播放NPC死亡音效
        /// </summary>
        public void PlayNPCDeath()
        {
            PlaySFX(npcDeathSound);
        }

        /// <summary>
        /// 播放玩家死亡音效
        /// </summary>
        public void PlayPlayerDeath()
        {
            PlaySFX(playerDeathSound);
        }

        /// <summary>
        /// 播放胜利音效
        /// </summary>
        public void PlayVictory()
        {
            PlaySFX(victorySound);
        }

        /// <summary>
        /// 播放警告音效
        /// </summary>
        public void PlayWarning()
        {
            PlaySFX(warningSound);
        }

        /// <summary>
        /// 播放回合结束音效
        /// </summary>
        public void PlayRoundEnd()
        {
            PlaySFX(roundEndSound);
        }

        /// <summary>
        /// 播放背景音乐
        /// </summary>
        public void PlayBGM(AudioClip clip, bool loop = true)
        {
            if (bgmSource != null && clip != null)
            {
                // Swapping the clip and calling Play restarts the music from the beginning, even
                // when the same clip is already playing.
                bgmSource.clip = clip;
                bgmSource.loop = loop;
                bgmSource.Play();
            }
        }

        /// <summary>
        /// 停止背景音乐
        /// </summary>
        public void StopBGM()
        {
            if (bgmSource != null)
            {
                bgmSource.Stop();
            }
        }

        /// <summary>
        /// 设置BGM音量
        /// </summary>
        public void SetBGMVolume(float volume)
        {
            // Clamp01 keeps the stored value in range: 1.5 becomes 1 and -0.2 becomes 0, so the
            // field always matches what the source receives.
            bgmVolume = Mathf.Clamp01(volume);
            if (bgmSource != null)
            {
                bgmSource.volume = bgmVolume;
            }
        }

        /// <summary>
        /// 设置SFX音量
        /// </summary>
        public void SetSFXVolume(float volume)
        {
            sfxVolume = Mathf.Clamp01(volume);
            if (sfxSource != null)
            {
                sfxSource.volume = sfxVolume;
            }
        }
    }
}
