/*
 * Drives the seeded example scene through one scenario per job and checks game state, scene
 * objects and the lines the stubs print to Log. Most tests first call StartGame, so the start
 * click and one more frame have run and the NPCs exist. Tests that skip it check what the scene
 * does in the menu. Between input lines the tests set cards and positions on objects directly.
 * Outcomes such as contact, unmasking or standing in a room therefore come from placement rather
 * than from walking there. Sounds are checked through their "[Sound]" lines and other events
 * through their logged text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using PokerFace;
using PokerFace.Audio;
using PokerFace.Core;
using PokerFace.Data;
using PokerFace.UI;
using PokerFace.Utils;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>One test for each job of ../shared/JOBS.md, in its order.</summary>
    public class JobTests : GameTest
    {
        [Fact]
        public void StartButtonStartsAGame()
        {
            // The start click also runs a frame, which is why the timer below already reads one
            // FrameStep less than the 15-second round.
            Run("click StartButton");

            Assert.False(Object.FindObjectOfType<GameStarter>().menuPanel.activeSelf);
            Assert.Equal(GameState.Playing, Game.CurrentState);
            Assert.Equal(15 - Engine.FrameStep, Game.CurrentRoundTime, 3);
            Assert.NotNull(Player.CurrentCard);
            Assert.True(Game.TargetFace.isTargetFace);
            // Assert.Equal on sequences compares in order, so the NPCs must be spawned in the same
            // order as MainScene.SpawnPoints.
            Assert.Equal(MainScene.SpawnPoints, Game.NPCs.Select(n => n.transform.position));
            NPCController boss = Boss;
            Assert.StartsWith("Boss", boss.name);
            Assert.Same(Game.TargetFace, boss.Face);
            // The boss always holds the Joker of rank 14. CardRulesHold shows that this card is
            // named 小王.
            Assert.Equal((Suit.Joker, 14), (boss.CurrentCard.suit, boss.CurrentCard.rank));
            List<NPCController> regulars = Game.NPCs.Where(n => !n.IsBoss).ToList();
            // The scene holds 8 NPCs, so these are the 7 regulars. Counting distinct (suit, rank)
            // pairs makes any two regulars sharing a card fail the test.
            Assert.Equal(7, regulars.Select(n => (n.CurrentCard.suit, n.CurrentCard.rank)).Distinct().Count());
            Assert.All(regulars, n => Assert.Matches("^(Red|Blue) Body", n.bodyRenderer.sharedMaterial.name));
            // At the start, each room admits only its own suit.
            Assert.All(Game.rooms, r => Assert.Equal(new[] { r.roomSuit }, r.currentSuitConfig.allowedSuits));
        }

        [Fact]
        public void SafeSuitIsDrawnAtTheWarningTime()
        {
            var drawn = new List<Suit>();
            Room early = Game.rooms[0];
            // The highlight is set by hand in the menu, and the frame that follows leaves it on.
            early.SetTargetHighlight(true);
            Run("");
            Assert.True(early.highlightIndicator.activeSelf);
            StartGame();
            // The listener is added after the game starts, so it records only draws made during
            // this round.
            Game.OnTargetSuitSelected.AddListener(drawn.Add);
            // Nothing is drawn through the *180 line, but one suit is drawn during the next *20
            // while the timer keeps falling. Together they bracket the warning time.
            Run("*180");
            Assert.Empty(drawn);
            float before = Game.CurrentRoundTime;
            Run("*20");

            Assert.True(Game.CurrentRoundTime < before);
            // Exactly one draw, and it matches CurrentTargetSuit.
            Assert.Equal(new[] { Game.CurrentTargetSuit }, drawn);
            Assert.All(Game.rooms, r => Assert.Equal(r.roomSuit == Game.CurrentTargetSuit, r.highlightIndicator.activeSelf));
            // Each room admits only its own suit, so exactly one room matches the drawn suit.
            Room safe = Game.GetTargetSuitRooms().Single();
            Material cube = safe.highlightIndicator.GetComponent<Renderer>().sharedMaterial;
            // Sampling alpha now and comparing it after *10 shows that the highlight cube's colour
            // changes over time.
            float alpha = cube.color.a;
            // Distances are measured on the x/z plane. After *10, each NPC must be nearer the safe
            // room's centre or already inside it, and may be Idle there.
            List<float> distances = Game.NPCs.Select(n => Flat(n.transform.position, safe.GetRoomCenter())).ToList();
            Run("*10");
            Assert.NotEqual(alpha, cube.color.a);
            Assert.All(Game.NPCs, n => Assert.Contains(n.CurrentState, new[] { NPCState.MovingToRoom, NPCState.Idle }));
            Assert.All(Enumerable.Range(0, distances.Count), i => Assert.True(
                Flat(Game.NPCs[i].transform.position, safe.GetRoomCenter()) < distances[i] || safe.IsPositionInRoom(Game.NPCs[i].transform.position)));
            Assert.Contains("[Sound] warning", Log);
        }

        [Fact]
        public void RoundEndSparesTheSafeRoomAndTheBoss()
        {
            StartGame();
            NPCController boss = Boss;
            // Equal values of 14 beside a boss held still: the mask comes off and nobody dies.
            Unmask(boss, 14, 14, 1.2f, still: true);
            // This carries the round past the warning time, so GetTargetSuitRooms now returns the
            // one safe room.
            Run("*205");
            Assert.True(boss.IsMaskRevealed);
            // The player stands in the safe room, and the boss is moved far outside it to (40, 0,
            // 40).
            Player.transform.position = Game.GetTargetSuitRooms().Single().GetRoomCenter();
            boss.transform.position = new Vector3(40, 0, 40);
            // firstBatch keeps the NPCs alive now. The OnRoundEnd listener fills outside with the
            // regulars standing outside the safe room at that moment, and the loop runs frames
            // until it fires.
            List<NPCController> firstBatch = Game.NPCs.ToList(), outside = null;
            Game.OnRoundEnd.AddListener(() =>
                outside = Game.NPCs.Where(n => !n.IsBoss && !Game.IsInTargetSuitRoom(n.transform.position)).ToList());
            while (outside == null) Run("");

            Assert.False(Player.IsDead);
            Assert.NotEmpty(outside);
            // A regular dies exactly when it was outside. The boss is never in outside, so this
            // also proves the boss survives.
            Assert.All(firstBatch, n => Assert.Equal(outside.Contains(n), n.IsDead));
            // For the *59 frames after the round ends, the state stays RoundEnding, the hint is
            // shown and the boss is still unmasked.
            Run("*59");
            Assert.Equal(GameState.RoundEnding, Game.CurrentState);
            Assert.True(UI.hintText.gameObject.activeSelf);
            Assert.Equal("Round Over！Inspect Surrounding...", UI.hintText.text);
            Assert.True(boss.IsMaskRevealed);
            Assert.Equal(8, Game.NPCs.Count);
            // One more frame starts the next round. The timer is back at 15, and the boss is
            // masked again with its card hidden.
            Run("");
            Assert.Equal(GameState.Playing, Game.CurrentState);
            Assert.Equal(15f, Game.CurrentRoundTime, 3);
            Assert.False(boss.IsMaskRevealed);
            Assert.True(boss.maskObject.activeSelf);
            Assert.False(boss.GetComponent<NPCVisuals>().cardDisplay.gameObject.activeSelf);
            // Destroyed NPCs compare equal to null, so the boss is the only NPC of the first batch
            // still alive.
            Assert.Equal(new[] { boss }, firstBatch.Where(n => n != null));
            // The new round adds NPCs, bringing the count from 8 to 9.
            Assert.Equal(9, Game.NPCs.Count);
            Assert.Contains("[Sound] round_end", Log);
            Run("");
            Assert.DoesNotContain("[Error]", Log);
        }

        [Fact]
        public void KeysMoveThePlayerOnlyWhilePlaying()
        {
            // In the menu, holding D leaves the player at the origin.
            Run("D *5");
            Assert.Equal(Vector3.zero, Player.transform.position);
            StartGame();
            Run("D *20");
            // Holding D through *20 brings the player to x = 5, within 0.001.
            Assert.True((Player.transform.position - new Vector3(5, 0, 0)).magnitude < 1e-3f);
            // Moving right leaves flipX off; one frame of A turns it on.
            Assert.False(Player.spriteRenderer.flipX);
            Run("A");
            Assert.True(Player.spriteRenderer.flipX);

            // W with A heads north-west from about x = 5 into the Spade Room, which covers (-7, 0,
            // 7). The room's entry line is checked verbatim.
            Run("W A *70");
            Assert.Contains("玩家进入房间: Spade Room", Log);
            Run("D *20");
            Assert.Contains("玩家离开房间: Spade Room", Log);
            // Leaving the room is logged as well, and the player's height stays 0 throughout.
            Assert.Equal(0f, Player.transform.position.y);
        }

        [Fact]
        public void SpaceUnmasksTheNpcBeside()
        {
            StartGame();
            NPCController npc = Regular;
            // 1.2 units east is inside the 1.5 interaction range that RuleTests reads from the
            // log. Because the NPC is held still, no contact happens.
            Unmask(npc, 5, 9, 1.2f, still: true);

            Assert.True(npc.IsMaskRevealed);
            Assert.False(npc.maskObject.activeSelf);
            Assert.Same(Game.cardSpriteManager.GetCardSprite(npc.CurrentCard), npc.cardSpriteRenderer.sprite);
            Assert.True(UI.npcInfoPanel.activeSelf);
            Assert.Same(npc.Face.faceSprite, UI.npcFaceImage.sprite);
            // The card name and its value are joined by a newline: ♠ with rank 9, then "Value: 9".
            Assert.Equal("♠9\nValue: 9", UI.npcCardText.text);
            Assert.Contains("[Sound] interact_sfx", Log);
            Assert.Contains("[Sound] mask_reveal", Log);
            // The higher NPC keeps wandering through *9 and starts chasing on the frame after, so
            // the chase begins after a delay.
            Run("*9");
            Assert.Equal(NPCState.Wandering, npc.CurrentState);
            Run("");
            Assert.Equal(NPCState.Chasing, npc.CurrentState);
            Run("*50");
            // The info panel hides within the following *50.
            Assert.False(UI.npcInfoPanel.activeSelf);
        }

        [Fact]
        public void ContactWithALowerNpcKillsIt()
        {
            StartGame();
            NPCController npc = Regular;
            // 0.5 units is contact range. The NPC is not held still, and the lower NPC dies within
            // the Space frame.
            Unmask(npc, 12, 5, 0.5f);

            Assert.True(npc.IsDead);
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.5f), npc.bodyRenderer.sharedMaterial.color);
            // 2 is what AddValueCircular gives for 12 + 5 = 17, as it does for 14 + 3. The value-2
            // card shows as a diamond.
            Assert.Equal(2, Player.CurrentValue);
            Assert.Equal("♦2", Player.CurrentCard.GetDisplayName());
            Assert.Equal("Value: 2", UI.playerValueText.text);
            Assert.Contains("[Sound] npc_death", Log);
            // The dead NPC still exists after *39 and is destroyed on the next frame. From then
            // on, npc == null is true.
            Run("*39");
            Assert.True(npc != null);
            Run("");
            Assert.True(npc == null);
        }

        [Fact]
        public void KillingTheBossWinsAndRestartLoadsAgain()
        {
            StartGame();
            GameManager first = Game;
            // 15 against the boss's 14 at contact range wins at once.
            Unmask(Boss, 15, 14, 0.5f);

            Assert.Equal(GameState.Victory, Game.CurrentState);
            Assert.True(UI.victoryPanel.activeSelf);
            Assert.Equal("Victory!", UI.victoryTitle.text);
            Assert.Contains("[Sound] victory", Log);
            Run("click VictoryRestartButton");
            // The restart reloads the scene: there is a new GameManager, and it is back in the
            // menu.
            Assert.NotSame(first, Game);
            Assert.Equal(GameState.Menu, Game.CurrentState);
            Assert.True(Object.FindObjectOfType<GameStarter>().menuPanel.activeSelf);
            Run("click StartButton");
            Assert.Equal(GameState.Playing, Game.CurrentState);
        }

        [Fact]
        public void EscapePausesAndResumes()
        {
            StartGame();
            Run("Escape");
            Assert.Equal(GameState.Paused, Game.CurrentState);
            // timeScale 0 makes Time.deltaTime 0, so the round timer cannot move during the *20
            // line.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(UI.gameStatePanel.activeSelf);
            Assert.Equal("Game Paused", UI.gameStateTitle.text);
            float left = Game.CurrentRoundTime;
            Run("*20");
            Assert.Equal(left, Game.CurrentRoundTime);

            Run("Escape");
            Assert.Equal(GameState.Playing, Game.CurrentState);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(UI.gameStatePanel.activeSelf);
        }

        [Fact]
        public void HudFollowsTheGame()
        {
            StartGame();
            GameUI ui = UI;
            Assert.Equal("00:14", ui.timerText.text);
            Assert.Equal(Color.white, ui.timerText.color);
            // The fill is the time left over 15, two frames into the round.
            Assert.Equal((15 - 2 * Engine.FrameStep) / 15, ui.timerFill.fillAmount, 3);
            Assert.Same(Game.cardSpriteManager.GetCardSprite(Player.CurrentCard), ui.playerCardImage.sprite);
            Assert.Equal(Player.CurrentCard.GetDisplayName(), ui.playerCardText.text);
            Assert.Equal($"Value: {Player.CurrentValue}", ui.playerValueText.text);
            // The room list rows appear in room order, each giving the room's name and its suit
            // symbol.
            Assert.Equal(new[] { "Spade Room: ♠", "Heart Room: ♥", "Diamond Room: ♦", "Club Room: ♣" },
                ui.roomListContainer.Cast<Transform>().Select(row => row.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
            Assert.True(ui.hintText.gameObject.activeSelf);

            // The start hint is gone after *60. After *150 more, the timer text has turned
            // warningColor before the round ends.
            Run("*60");
            Assert.False(ui.hintText.gameObject.activeSelf);
            Run("*150");
            Assert.Equal(ui.warningColor, ui.timerText.color);
        }

        [Fact]
        public void RoomsShowAndFollowTheirSuits()
        {
            // One menu frame is enough for the rooms to show their suits.
            Run("");
            Room spade = Game.rooms[0];
            RoomIndicator indicator = spade.GetComponentInChildren<RoomIndicator>();
            Assert.Equal(spade.spadeColor, spade.floorRenderer.sharedMaterial.color);
            Assert.Equal("♠", spade.suitDisplay.text);
            Assert.Equal("♠", indicator.suitText.text);

            // SetSuits replaces the allowed suits and rewrites both texts, spaced. With Heart and
            // Club, the indicator background turns heartColor.
            spade.SetSuits(new List<Suit> { Suit.Heart, Suit.Club });
            Assert.Equal("♥ ♣", spade.suitDisplay.text);
            Assert.Equal("♥ ♣", indicator.suitText.text);
            Assert.Equal(indicator.heartColor, indicator.backgroundSprite.color);
            Assert.True(spade.CanCharacterEnter(Suit.Club));
            Assert.False(spade.CanCharacterEnter(Suit.Spade));
            // A Joker may enter a room whose list does not include it.
            Assert.True(spade.CanCharacterEnter(Suit.Joker));
            // At z = 7, the Spade Room covers x = -7 but not x = -5.
            Assert.True(spade.IsPositionInRoom(new Vector3(-7, 0, 7)));
            Assert.False(spade.IsPositionInRoom(new Vector3(-5, 0, 7)));
            Assert.Contains(spade.GetRandomEntryPoint(), spade.entryPoints.Select(p => p.position));
            Hallway hallway = Object.FindObjectOfType<Hallway>();
            // The origin lies in the hallway, and the spade room's centre does not.
            Assert.True(hallway.IsPositionInHallway(Vector3.zero));
            Assert.False(hallway.IsPositionInHallway(spade.GetRoomCenter()));
        }

        [Fact]
        public void NpcShowsItsCardOnceUnmasked()
        {
            StartGame();
            NPCController npc = Regular;
            NPCVisuals visuals = npc.GetComponent<NPCVisuals>();
            CardDisplay display = visuals.cardDisplay;
            Assert.True(npc.maskObject.activeSelf);
            Assert.False(display.gameObject.activeSelf);

            // 2 against 12 at 1.2 units, held still: the queen of spades is revealed without
            // contact.
            Unmask(npc, 2, 12, 1.2f, still: true);
            Assert.True(display.gameObject.activeSelf);
            Assert.Equal("Q", display.rankText.text);
            Assert.Equal(display.blackSuitColor, display.rankText.color);
            Assert.Same(display.spadeSprite, display.suitIcon.sprite);
            Run("*10");
            // After *10, the higher NPC is chasing, and its body shows chasingColor.
            Assert.Equal(visuals.chasingColor, npc.bodyRenderer.sharedMaterial.color);
            npc.Die();
            // Death greys the card background with the same half-transparent grey as the body.
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.5f), display.cardBackground.color);
        }

        [Fact]
        public void BillboardsTurnToTheCamera()
        {
            StartGame();
            Run("D *20");
            BillboardSprite board = Player.GetComponentInChildren<BillboardSprite>();
            Vector3 toCamera = Camera.main.transform.position - board.transform.position;
            toCamera.y = 0;
            // The billboard's forward points along the direction to the camera with y set to 0, so
            // it turns only about the vertical axis.
            Assert.True(board.transform.rotation * Vector3.forward == toCamera.normalized);
        }

        [Fact]
        public void WallInTheWayFadesAndComesBack()
        {
            // In the menu, with the player at the origin, the wall counts as in the way. It fades
            // to alpha 0.3 and moves to render queue 3000, Unity's transparent queue.
            Renderer wall = GameObject.Find("Wall").GetComponent<Renderer>();
            Run("*5");
            Assert.Equal(0.3f, wall.sharedMaterial.color.a, 3);
            Assert.Equal(3000, wall.sharedMaterial.renderQueue);

            StartGame();
            Run("D *20");
            // Once the player has moved east, the wall is opaque again and back in queue 2000, the
            // geometry queue.
            Assert.Equal(1f, wall.sharedMaterial.color.a);
            Assert.Equal(2000, wall.sharedMaterial.renderQueue);
        }

        [Fact]
        public void OneAudioManagerPlaysAcrossLoads()
        {
            StartGame();
            AudioManager audio = AudioManager.Instance;
            // RestartGame is called inside a frame, and the reloaded menu is then started again.
            Engine.Frame(null, () => Game.RestartGame());
            Run("click StartButton");

            Assert.Same(audio, AudioManager.Instance);
            Assert.Single(Object.FindObjectsOfType<AudioManager>());
            // The music starts once per game start, at volume 0.5 and looping, so the two starts
            // print two lines.
            Assert.Equal(2, Regex.Matches(Log, @"\[Sound\] bgm volume 0.50 \(loop\)").Count);
            // Volumes are clamped: 1.5 gives 1, and -0.2 gives 0.
            audio.SetBGMVolume(1.5f);
            Assert.Equal(1f, audio.bgmSource.volume);
            audio.SetSFXVolume(-0.2f);
            Assert.Equal(0f, audio.sfxSource.volume);
        }

        [Fact]
        public void EveryCardHasItsOwnSprite()
        {
            Run("");
            CardSpriteManager sprites = Game.cardSpriteManager;
            // Suits 0 to 3 by cast, each with ranks 1 to 13, plus Jokers 14 and 15: 52 + 2 = 54
            // lookups.
            List<Sprite> found = Enumerable.Range(0, 4)
                .SelectMany(suit => Enumerable.Range(1, 13).Select(rank => sprites.GetCardSprite((Suit)suit, rank)))
                .Append(sprites.GetCardSprite(Suit.Joker, 14)).Append(sprites.GetCardSprite(Suit.Joker, 15)).ToList();

            // All 54 sprites differ, and none is the card back or null.
            Assert.Equal(54, found.Distinct().Count());
            Assert.DoesNotContain(sprites.cardBack, found);
            Assert.DoesNotContain(null, found);
            // Sprite names follow card_, then the suit, then the rank.
            Assert.Equal("card_Heart_12", sprites.GetCardSprite(Suit.Heart, 12).name);
        }

        [Fact]
        public void CardRulesHold()
        {
            // Outside the Jokers, the value equals the rank: Club 12 is worth 12.
            Assert.Equal(12, new CardData(Suit.Club, 12).GetValue());
            Assert.Equal(new[] { "♠A", "♥10", "♦J", "♣K", "小王", "大王" }, new[]
            {
                new CardData(Suit.Spade, 1), new CardData(Suit.Heart, 10), new CardData(Suit.Diamond, 11),
                new CardData(Suit.Club, 13), new CardData(Suit.Joker, 14), new CardData(Suit.Joker, 15)
            }.Select(c => c.GetDisplayName()));
            // The wrap keeps results in 1 to 15: 14 + 3 = 17 gives 2, and 0 - 2 = -2 gives 13.
            Assert.Equal(2, CardData.AddValueCircular(14, 3));
            Assert.Equal(13, CardData.AddValueCircular(0, -2));
            Assert.Equal("♣7", CardData.FromValue(7, Suit.Club).GetDisplayName());
            // FromValue without a suit gives the Joker of rank 15 for 15.
            Assert.Equal((Suit.Joker, 15), (CardData.FromValue(15).suit, CardData.FromValue(15).rank));
        }
    }
}
