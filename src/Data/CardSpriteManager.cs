/*
 * Holds the sprites for the 52 normal cards, the two jokers and a card back, and maps a CardData
 * to its sprite. Normal suits index a 13-slot array by rank minus one and jokers choose between
 * two fields by rank. Every lookup that cannot resolve a sprite falls back to cardBack. The static
 * Instance is set only when some caller runs RegisterInstance.
 */
using UnityEngine;

namespace PokerFace.Data
{
    /// <summary>
    /// 卡牌精灵管理器 - 统一管理卡牌图片资源
    /// </summary>
    [CreateAssetMenu(fileName = "CardSpriteManager", menuName = "PokerFace/Card Sprite Manager")]
    public class CardSpriteManager : ScriptableObject
    {
        [Header("黑桃 Spade (A-K)")]
        public Sprite[] spadeCards = new Sprite[13];

        [Header("红桃 Heart (A-K)")]
        public Sprite[] heartCards = new Sprite[13];

        [Header("方片 Diamond (A-K)")]
        public Sprite[] diamondCards = new Sprite[13];

        [Header("梅花 Club (A-K)")]
        public Sprite[] clubCards = new Sprite[13];

        [Header("大小王 Joker")]
        public Sprite smallJoker;
        public Sprite bigJoker;

        [Header("卡牌背面")]
        public Sprite cardBack;

        /// <summary>
        /// 获取指定卡牌的精灵图
        /// </summary>
        public Sprite GetCardSprite(CardData card)
        {
            if (card == null)
                return cardBack;

            // 大小王
            if (card.suit == Suit.Joker)
            {
                // Rank 14 gives smallJoker; every other Joker rank, not only 15, gives bigJoker.
                return card.rank == 14 ? smallJoker : bigJoker;
            }

            // 获取对应花色的精灵数组
            Sprite[] suitArray = card.suit switch
            {
                Suit.Spade => spadeCards,
                Suit.Heart => heartCards,
                Suit.Diamond => diamondCards,
                Suit.Club => clubCards,
                _ => null
            };

            // A suit outside the four arrays, or an array shrunk below 13 in the inspector, is
            // logged and shown as the card back.
            if (suitArray == null || suitArray.Length < 13)
            {
                Debug.LogWarning($"Card sprite array not set for suit: {card.suit}");
                return cardBack;
            }

            // rank: 1=A, 2-10, 11=J, 12=Q, 13=K
            // 数组索引: 0=A, 1-9=2-10, 10=J, 11=Q, 12=K
            int index = card.rank - 1;
            // Example: Heart rank 12 gives index 11, so heartCards[11]; rank 0 or 14 on a normal
            // suit falls outside 0..12 and returns the back.
            if (index < 0 || index >= suitArray.Length)
            {
                Debug.LogWarning($"Invalid card rank: {card.rank}");
                return cardBack;
            }

            // An unassigned slot also shows the card back.
            return suitArray[index] != null ? suitArray[index] : cardBack;
        }

        /// <summary>
        /// 通过花色和点数快速获取
        /// </summary>
        public Sprite GetCardSprite(Suit suit, int rank)
        {
            // Builds a temporary CardData so both overloads share the same fallback rules.
            return GetCardSprite(new CardData(suit, rank));
        }

        // 静态访问（可选，便于全局访问）
        public static CardSpriteManager Instance { get; private set; }

        /// <summary>
        /// Instance stays null until this runs; a later call from another asset replaces the
        /// earlier one.
        /// </summary>
        public void RegisterInstance()
        {
            Instance = this;
        }
    }
}
