/*
 * Checks the rules and edge cases that the job tests depend on. These cover card arithmetic and
 * names, sprite fallbacks, room entry, NPC reactions to values, outcomes at round end, guards on
 * pause and start, and billboard modes. The data tests build CardData, RoomSuitConfig or a
 * CardSpriteManager on their own. The rest use GameTest's seeded scene, usually after StartGame,
 * and set cards and positions by hand before running input lines.
 */
using System.Collections.Generic;
using System.Linq;
using PokerFace;
using PokerFace.Core;
using PokerFace.Data;
using PokerFace.UI;
using PokerFace.Utils;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests : GameTest
    {
        /// <summary>
        /// 1 + 44 = 45 lands on 15 rather than 0, and 15 + 0 stays 15, so the wrap never leaves 1
        /// to 15.
        /// </summary>
        [Theory]
        [InlineData(14, 3, 2)]
        [InlineData(0, -2, 13)]
        [InlineData(1, 44, 15)]
        [InlineData(15, 0, 15)]
        public void AddValueCircularWrapsIntoOneToFifteen(int current, int added, int expected) =>
            Assert.Equal(expected, CardData.AddValueCircular(current, added));

        [Fact]
        public void JokerNamesAndValuesFollowTheRank()
        {
            // A Joker of rank 16 shows as 大王, the same name as rank 15.
            Assert.Equal("大王", new CardData(Suit.Joker, 16).GetDisplayName());
            // Without a suit, FromValue(14) gives the small Joker and FromValue(3) gives a
            // Diamond.
            Assert.Equal((Suit.Joker, 14), (CardData.FromValue(14).suit, CardData.FromValue(14).rank));
            Assert.Equal(Suit.Diamond, CardData.FromValue(3).suit);
        }

        [Fact]
        public void CardSpritesFallBackToTheBack()
        {
            // This is a bare manager with only a card back, the heart ace and a club array of 12.
            CardSpriteManager sprites = ScriptableObject.CreateInstance<CardSpriteManager>();
            sprites.cardBack = new Sprite { name = "back" };
            sprites.heartCards[0] = new Sprite { name = "heart A" };
            sprites.clubCards = new Sprite[12];

            Assert.Same(sprites.cardBack, sprites.GetCardSprite(null));
            Assert.Same(sprites.heartCards[0], sprites.GetCardSprite(Suit.Heart, 1));
            // An empty slot gives the back, as do ranks 0 and 14, which fall outside the suit
            // arrays.
            Assert.Same(sprites.cardBack, sprites.GetCardSprite(Suit.Heart, 2));
            Assert.Same(sprites.cardBack, sprites.GetCardSprite(Suit.Heart, 0));
            Assert.Same(sprites.cardBack, sprites.GetCardSprite(Suit.Heart, 14));
            // The 12-long club array counts as not set, so even the club ace gives the back and
            // the warning line is logged.
            Assert.Same(sprites.cardBack, sprites.GetCardSprite(Suit.Club, 1));
            Assert.Contains("Card sprite array not set for suit: Club", Log);
        }

        [Fact]
        public void RoomSuitConfigLetsJokersInAndShowsNone()
        {
            var config = new RoomSuitConfig();
            // An empty config still admits Jokers, refuses other suits and shows 无.
            Assert.True(config.CanEnter(Suit.Joker));
            Assert.False(config.CanEnter(Suit.Heart));
            Assert.Equal("无", config.GetSuitsDisplay());
            config.allowedSuits.AddRange(new[] { Suit.Diamond, Suit.Spade });
            // The display keeps the order in which the suits were added, separated by spaces.
            Assert.Equal("♦ ♠", config.GetSuitsDisplay());
        }

        [Fact]
        public void CardDisplayShowsRanksAndSuitColours()
        {
            Run("");
            // The boss prefab's CardDisplay is driven directly, without spawning a boss.
            CardDisplay display = Object.FindObjectOfType<GameManager>().bossPrefab.GetComponent<NPCVisuals>().cardDisplay;
            var shown = new List<(string, Color)>();
            foreach (CardData card in new[] { new CardData(Suit.Heart, 1), new CardData(Suit.Club, 10), new CardData(Suit.Joker, 14), new CardData(Suit.Joker, 15) })
            {
                display.SetCard(card);
                shown.Add((display.rankText.text, display.rankText.color));
            }
            Color purple = new Color(0.5f, 0, 0.5f);
            // Hearts are red and clubs black. Both Jokers are purple (0.5, 0, 0.5), with 小 and 大
            // as their rank text.
            Assert.Equal(new List<(string, Color)> { ("A", Color.red), ("10", Color.black), ("小", purple), ("大", purple) }, shown);
            Assert.Same(display.jokerSprite, display.suitIcon.sprite);
        }

        [Theory]
        [InlineData(5, 3, NPCState.Fleeing)]
        [InlineData(5, 5, NPCState.Idle)]
        public void UnmaskedNpcFleesOrStandsByItsValue(int playerValue, int npcValue, NPCState expected)
        {
            StartGame();
            NPCController npc = Regular;
            Unmask(npc, playerValue, npcValue, 1.2f, still: true);
            Run("*10");
            Assert.Equal(expected, npc.CurrentState);
        }

        [Fact]
        public void SpaceWithNobodyNearLogsTheNearestDistance()
        {
            StartGame();
            // At x = 30, no NPC is in range. The log gives the nearest distance to two decimals
            // and the 1.5 range, and nobody is unmasked.
            Player.transform.position = new Vector3(30, 0, 0);
            Run("Space");
            Assert.Matches(@"\[交互\] 没有在范围内的NPC。最近的NPC距离: \d+\.\d\d，交互范围: 1.5", Log);
            Assert.DoesNotContain(Game.NPCs, n => n.IsMaskRevealed);
        }

        [Fact]
        public void TieBacksOffThenAHigherNpcCatchesThePlayer()
        {
            StartGame();
            NPCController npc = Regular;
            // Equal 7s at contact range: neither dies, and within *5 the NPC has backed off past 1
            // unit.
            Unmask(npc, 7, 7, 0.5f);
            Run("*5");
            Assert.False(npc.IsDead || Player.IsDead);
            Assert.True(Flat(npc.transform.position, Player.transform.position) > 1f);

            Run("*10");
            // Dropping the player to 3 puts the NPC's 7 above it, and within *40 the NPC catches
            // the player and the game ends.
            Player.SetCard(CardData.FromValue(3));
            Run("*40");
            Assert.True(Player.IsDead);
            Assert.Equal(GameState.GameOver, Game.CurrentState);
            Assert.True(UI.gameOverPanel.activeSelf);
            Assert.Contains("[Sound] player_death", Log);
        }

        [Fact]
        public void NpcInfoStaysThreeSecondsAfterTheLatestUnmask()
        {
            StartGame();
            NPCController first = Regular, second = Game.NPCs.Last(n => !n.IsBoss);
            Unmask(first, 5, 5, 1.2f, still: true);
            Run("*20");
            // The first NPC is sent away to x = 30 so that the second unmask reaches only the
            // second NPC.
            first.transform.position = new Vector3(30, 0, 0);
            Unmask(second, 5, 5, 1.2f, still: true);
            Run("*50");
            // The first unmask's timer started 20 runs earlier, yet the panel is still up *50
            // after the second unmask and gone *10 later. So only the latest unmask counts.
            Assert.True(UI.npcInfoPanel.activeSelf);
            Run("*10");
            Assert.False(UI.npcInfoPanel.activeSelf);
        }

        [Fact]
        public void RoundEndOutsideTheSafeRoomIsGameOver()
        {
            StartGame();
            int deaths = 0;
            Game.OnPlayerDeath.AddListener(() => deaths++);
            // The player never moves from the origin outside any safe room, so the round end kills
            // them once.
            Run("*300");
            Assert.True(Player.IsDead);
            Assert.Equal(GameState.GameOver, Game.CurrentState);
            Assert.Equal(1, deaths);
            // A second PlayerDeath call does not raise the event again.
            Game.PlayerDeath();
            Assert.Equal(1, deaths);
            // No NPC dies when the round end ends the game.
            Assert.DoesNotContain(Game.NPCs, n => n.IsDead);
        }

        [Fact]
        public void RoundEndSparesASafeHallway()
        {
            // With the hallway marked safe, a player staying at the origin survives the round end.
            Object.FindObjectOfType<Hallway>().isSafeZone = true;
            StartGame();
            Run("*300");
            Assert.Equal(GameState.RoundEnding, Game.CurrentState);
            Assert.False(Player.IsDead);
        }

        [Fact]
        public void TimerShowsZeroWhenTheRoundEnds()
        {
            StartGame();
            Run("*300");
            Assert.NotEqual(GameState.Playing, Game.CurrentState);
            // Once the round is over, the timer text reads 00:00.
            Assert.Equal("00:00", UI.timerText.text);
        }

        [Fact]
        public void PauseOnlyFromPlaying()
        {
            // Escape in the menu does nothing.
            Run("Escape");
            Assert.Equal(GameState.Menu, Game.CurrentState);
            StartGame();
            // ResumeGame while playing leaves the state Playing.
            Game.ResumeGame();
            Assert.Equal(GameState.Playing, Game.CurrentState);
            Game.PlayerDeath();
            // After the player's death, Escape does not pause, and timeScale stays at 1.
            Run("Escape");
            Assert.Equal(GameState.GameOver, Game.CurrentState);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void AutoStartStartsAfterItsDelay()
        {
            // The auto start waits: the game is still in the menu after *20 and starts on the next
            // frame.
            Object.FindObjectOfType<GameStarter>().autoStart = true;
            Run("*20");
            Assert.Equal(GameState.Menu, Game.CurrentState);
            Run("");
            Assert.Equal(GameState.Playing, Game.CurrentState);
        }

        [Fact]
        public void StartBeforeTheAutoStartStartsOnce()
        {
            Object.FindObjectOfType<GameStarter>().autoStart = true;
            Run("click StartButton");
            var npcs = Game.NPCs.ToList();
            Run("*30");
            // A click before the delay starts the game only once; the later auto start does not
            // deal a new set of NPCs.
            Assert.Equal(npcs, Game.NPCs);
        }

        [Fact]
        public void StartDealsTheCustomCardAndFallsBackToAnyFace()
        {
            Player.useCustomInitialCard = true;
            Player.initialSuit = Suit.Club;
            Player.initialRank = 12;
            // No face is marked as the target, so one of availableFaces is chosen and given to the
            // boss.
            Game.availableFaces.ForEach(f => f.isTargetFace = false);
            Run("click StartButton");
            Assert.Equal("♣Q", Player.CurrentCard.GetDisplayName());
            Assert.Contains(Game.TargetFace, Game.availableFaces);
            Assert.Same(Game.TargetFace, Boss.Face);
        }

        [Fact]
        public void StartWithoutAPlayerStaysInTheMenu()
        {
            // Without a player, the start click logs 找不到玩家 and stays in the menu with no NPCs.
            Object.DestroyImmediate(Player.gameObject);
            Run("click StartButton");
            Assert.Equal(GameState.Menu, Game.CurrentState);
            Assert.Empty(Game.NPCs);
            Assert.Contains("找不到玩家", Log);
        }

        [Fact]
        public void EachBillboardModeTurnsItsOwnWay()
        {
            Run("");
            BillboardSprite board = Player.GetComponentInChildren<BillboardSprite>();
            Transform t = board.transform;
            Vector3 toCamera = Camera.main.transform.position - t.position;

            board.SetFaceCameraMode();
            // Full facing points forward at the camera, and yAxisOnly flattens that direction to y
            // = 0.
            Assert.True(t.rotation * Vector3.forward == toCamera.normalized);
            board.SetFaceCameraMode(yAxisOnly: true);
            Assert.True(t.rotation * Vector3.forward == new Vector3(toCamera.x, 0, toCamera.z).normalized);
            board.SetFixedRotation(new Vector3(90, 0, 0));
            // A fixed rotation of (90, 0, 0) points forward straight down.
            Assert.True(t.rotation * Vector3.forward == Vector3.down);
            board.mode = BillboardMode.None;
            // With mode None, a frame leaves the last rotation unchanged.
            Run("");
            Assert.True(t.rotation * Vector3.forward == Vector3.down);
        }
    }
}
