/*
 * Renders one CardData as a world-space card. The suit picks an icon sprite and a tint, and the
 * rank becomes a short text label in the same tint. Each part is skipped when its renderer is
 * unassigned.
 */
using UnityEngine;
using TMPro;
using PokerFace.Data;

namespace PokerFace.UI
{
    /// <summary>
    /// 卡牌显示组件 - 用于在世界空间显示玩家/NPC的扑克牌
    /// </summary>
    public class CardDisplay : MonoBehaviour
    {
        [Header("显示组件")]
        [Tooltip("卡牌背景")]
        public SpriteRenderer cardBackground;
        [Tooltip("花色图标")]
        public SpriteRenderer suitIcon;
        [Tooltip("牌面文本")]
        public TextMeshPro rankText;

        [Header("花色精灵")]
        public Sprite spadeSprite;   // 黑桃
        public Sprite heartSprite;   // 红心
        public Sprite diamondSprite; // 方片
        public Sprite clubSprite;    // 梅花
        public Sprite jokerSprite;   // 鬼牌

        [Header("颜色设置")]
        public Color blackSuitColor = Color.black;
        public Color redSuitColor = Color.red;

        /// <summary>
        /// 设置显示的卡牌
        /// </summary>
        public void SetCard(CardData card)
        {
            // A null card leaves the previous card on display.
            if (card == null) return;

            // 更新花色图标
            if (suitIcon != null)
            {
                // A Joker uses jokerSprite and a fixed purple tint. Rank labels map 1 to A, 11–13
                // to J/Q/K and other ranks to their number, so 10 shows "10". For a Joker, rank 14
                // shows 小 and any other rank shows 大.
                suitIcon.sprite = GetSuitSprite(card.suit);
                // 设置花色颜色 (黑桃/梅花黑色，红心/方片红色)
                suitIcon.color = GetSuitColor(card.suit);
            }

            // 更新牌面文本
            if (rankText != null)
            {
                // 鬼牌花式特殊处理文本显示
                if (card.suit == Suit.Joker)
                {
                    // 14 是小鬼 (Small Joker)，其他是大鬼 (Big Joker)
                    rankText.text = (card.rank == 14) ? "小" : "大";
                }
                else
                {
                    // 标准牌面显示
                    rankText.text = card.rank switch
                    {
                        1 => "A",
                        11 => "J",
                        12 => "Q",
                        13 => "K",
                        _ => card.rank.ToString()
                    };
                }

                // 根据花色设置文本颜色
                rankText.color = GetSuitColor(card.suit);
            }
        }

        private Sprite GetSuitSprite(Suit suit)
        {
            // An unassigned sprite field, or a suit outside the five listed, yields null, which
            // leaves the icon blank.
            return suit switch
            {
                Suit.Spade => spadeSprite,
                Suit.Heart => heartSprite,
                Suit.Diamond => diamondSprite,
                Suit.Club => clubSprite,
                Suit.Joker => jokerSprite,
                _ => null
            };
        }

        private Color GetSuitColor(Suit suit)
        {
            switch (suit)
            {
                case Suit.Spade:
                case Suit.Club:
                    return blackSuitColor;
                case Suit.Heart:
                case Suit.Diamond:
                    return redSuitColor;
                case Suit.Joker:
                    // The Joker's purple is hard-coded and cannot be adjusted in the Inspector.
                    return new Color(0.5f, 0, 0.5f);
                default:
                    // Unknown suits get plain black, not blackSuitColor, so changing that field
                    // does not affect them.
                    return Color.black;
            }
        }
    }
}
