/*
 * Shows on a world-space label which suits the assigned Room currently admits, and tints a
 * background sprite by the first allowed suit. Start draws the current config and subscribes to
 * the room's OnSuitsChanged, so later changes redraw through the same UpdateDisplay; OnDestroy
 * unsubscribes. With no room assigned, nothing is drawn or subscribed.
 */
using UnityEngine;
using TMPro;
using PokerFace.Core;
using PokerFace.Data;

namespace PokerFace.UI
{
    /// <summary>
    /// 房间指示器 - 显示房间可进入的花色
    /// </summary>
    public class RoomIndicator : MonoBehaviour
    {
        [Header("引用")]
        [Tooltip("所属房间")]
        public Room room;

        [Header("显示")]
        [Tooltip("花色文本显示")]
        public TextMeshPro suitText;
        [Tooltip("背景精灵")]
        public SpriteRenderer backgroundSprite;

        [Header("花色颜色")]
        public Color spadeColor = Color.black;
        public Color heartColor = Color.red;
        public Color diamondColor = new Color(1f, 0.5f, 0f); // 橙色
        public Color clubColor = Color.green;

        private void Start()
        {
            if (room != null)
            {
                // 订阅房间花色变化事件
                room.OnSuitsChanged.AddListener(OnSuitsChanged);
                // Drawn once here so the label is correct before any OnSuitsChanged event arrives.
                UpdateDisplay(room.currentSuitConfig);
            }
        }

        private void OnSuitsChanged(RoomSuitConfig config)
        {
            UpdateDisplay(config);
        }

        private void UpdateDisplay(RoomSuitConfig config)
        {
            // 更新文本显示
            if (suitText != null)
            {
                suitText.text = config.GetSuitsDisplay();
            }

            // 更新背景颜色（使用第一个花色）
            if (backgroundSprite != null && config.allowedSuits.Count > 0)
            {
                Suit firstSuit = config.allowedSuits[0];
                backgroundSprite.color = GetSuitColor(firstSuit);
            }
        }

        private Color GetSuitColor(Suit suit)
        {
            switch (suit)
            {
                case Suit.Spade:
                    return spadeColor;
                case Suit.Heart:
                    return heartColor;
                case Suit.Diamond:
                    return diamondColor;
                case Suit.Club:
                    return clubColor;
                default:
                    // Joker and any other unlisted suit tint white.
                    return Color.white;
            }
        }

        private void OnDestroy()
        {
            if (room != null)
            {
                room.OnSuitsChanged.RemoveListener(OnSuitsChanged);
            }
        }
    }
}
