// The game's one scene, built in code as a scene file would hold it: each object with its fields set
// before Awake. Art and sounds are blank placeholders with a name. The layout is in the README.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using PokerFace;
using PokerFace.Audio;
using PokerFace.Core;
using PokerFace.Data;
using PokerFace.UI;
using PokerFace.Utils;

namespace Example
{
    public static class MainScene
    {
        /// <summary>
        /// Program.Load registers Build under this name and then loads it. A reload runs Build
        /// again, so every object below is created anew on each load, apart from the roots the
        /// engine keeps across loads.
        /// </summary>
        public const string Name = "Main";
        /// <summary>
        /// This is the wall's layer number. WallTransparency receives it as the mask 1 &lt;&lt; 8 =
        /// 256, not as the number 8.
        /// </summary>
        public const int WallLayer = 8;

        /// <summary>
        /// Eight positions on the ground plane. Build gives each one an object named "Spawn Point
        /// 1" to "Spawn Point 8" carrying an NPCSpawnPoint, and the manager's npcCount is also set
        /// to 8.
        /// </summary>
        public static readonly Vector3[] SpawnPoints =
        {
            new Vector3(1.2f, 0, 0), new Vector3(-4, 0, 4), new Vector3(4, 0, 4), new Vector3(-4, 0, -5),
            new Vector3(4, 0, -5), new Vector3(0, 0, 8), new Vector3(-8, 0, 0), new Vector3(8, 0, 0)
        };

        /// <summary>
        /// Runs inside the engine's scene load, which holds back Awake until Build returns, so
        /// every field assigned here is in place when the components wake. Objects made in earlier
        /// steps feed later ones: the card sprites go to both NPC prefabs and the manager, the
        /// player goes to the camera's wall fader, and the rooms go to the hallway and the manager.
        /// </summary>
        public static void Build()
        {
            // One CardSpriteManager instance is shared by the NPC prefab, the boss prefab and the
            // GameManager.
            CardSpriteManager cards = CardSprites();
            // BuildAudio returns the background clip instead of storing it. The clip is handed to
            // the Start button's listener at the end of Build.
            AudioClip bgm = BuildAudio();

            GameObject camera = Obj("Main Camera", null, new Vector3(0, 6, -10));
            camera.tag = "MainCamera";
            // Turned 25 degrees about the x axis, so the camera at height 6 and z = -10 looks down
            // toward the centre.
            camera.transform.rotation = Quaternion.Euler(25, 0, 0);
            camera.AddComponent<Camera>();
            // Placed at z = -3, between the camera and the centre. Its layer is set so that the
            // wall fader's mask includes it.
            GameObject wall = Obj("Wall", null, new Vector3(0, 1.5f, -3));
            wall.layer = WallLayer;
            wall.AddComponent<BoxCollider>().size = new Vector3(4, 3, 0.5f);
            wall.AddComponent<MeshRenderer>().sharedMaterial = Paint("Wall", Color.gray);

            PlayerController player = BuildPlayer();
            WallTransparency walls = camera.AddComponent<WallTransparency>();
            walls.player = player.transform;
            // The mask is a bit field: layer 8 becomes 1 << 8 = 256.
            walls.wallLayer = 1 << WallLayer;

            // The rooms sit at the four corners, 10 units out on x and z. The list order fixes
            // which rooms are rooms[0] and rooms[1] for the hallway below.
            var rooms = new List<Room>
            {
                BuildRoom(Suit.Spade, -10, 10), BuildRoom(Suit.Heart, 10, 10),
                BuildRoom(Suit.Diamond, -10, -10), BuildRoom(Suit.Club, 10, -10)
            };
            GameObject hall = Obj("Hallway");
            Hallway hallway = hall.AddComponent<Hallway>();
            // A trigger box 12 wide and 28 deep at the origin. It is joined only to the Spade room
            // (rooms[0]) and the Heart room (rooms[1]).
            hallway.hallwayBounds = Trigger(hall, new Vector3(12, 4, 28));
            hallway.connectedRoomA = rooms[0];
            hallway.connectedRoomB = rooms[1];

            // All eight spawn points share this one prefab, and the index i + 1 numbers their
            // names from 1.
            GameObject npcPrefab = NpcPrefab("NPC", cards, Color.white);
            for (int i = 0; i < SpawnPoints.Length; i++)
                Obj($"Spawn Point {i + 1}", null, SpawnPoints[i]).AddComponent<NPCSpawnPoint>().npcPrefab = npcPrefab;

            GameManager manager = Obj("GameManager").AddComponent<GameManager>();
            manager.roundDuration = 15;
            manager.resetTime = 3;
            manager.targetSuitWarningTime = 5;
            manager.npcCount = 8;
            manager.availableFaces = Faces();
            // Body marks each template as a prefab, so the templates get no messages and Find does
            // not see them.
            manager.availableBodyPrefabs = new List<GameObject> { Body("Red Body", Color.red), Body("Blue Body", Color.blue) };
            // The boss comes from the same builder as the ordinary NPC, with a black body instead
            // of a white one.
            manager.bossPrefab = NpcPrefab("Boss", cards, Color.black);
            manager.cardSpriteManager = cards;
            manager.rooms = rooms;
            // The sounds are hooked to the AudioManager that is kept across loads; a reloaded
            // scene's own copy destroys itself in Awake.
            manager.OnTargetSuitSelected = new UnityEvent<Suit>();
            manager.OnTargetSuitSelected.AddListener(_ => AudioManager.Instance.PlayWarning());
            manager.OnRoundEnd = new UnityEvent();
            manager.OnRoundEnd.AddListener(() => AudioManager.Instance.PlayRoundEnd());
            manager.OnNPCKilled = new UnityEvent<NPCController>();
            manager.OnNPCKilled.AddListener(_ => AudioManager.Instance.PlayNPCDeath());
            manager.OnPlayerDeath = new UnityEvent();
            manager.OnPlayerDeath.AddListener(() => AudioManager.Instance.PlayPlayerDeath());
            manager.OnPlayerVictory = new UnityEvent();
            manager.OnPlayerVictory.AddListener(() => AudioManager.Instance.PlayVictory());
            player.OnNPCInteraction = new UnityEvent<NPCController>();
            player.OnNPCInteraction.AddListener(_ => AudioManager.Instance.PlayMaskReveal());

            // BuildUI returns the Start button, and background music begins only when it is
            // clicked. For example, the input line "click StartButton" works because Program.Click
            // finds the button by its object's name.
            Button start = BuildUI();
            start.onClick.AddListener(() => AudioManager.Instance.PlayBGM(bgm));
        }

        /// <summary>
        /// The parent is set before localPosition, so the position is relative to the parent. With
        /// no parent it is a world position, and the default is the origin.
        /// </summary>
        static GameObject Obj(string name, Transform parent = null, Vector3 localPosition = default)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>
        /// Looks up a non-public instance field declared on the object's runtime type. Private
        /// fields declared on a base class are not found. A wrong name makes GetField return null,
        /// so SetValue then throws NullReferenceException.
        /// </summary>
        static void SetPrivate(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        static Sprite Art(string name) => new Sprite { name = name };

        static AudioClip Clip(string name) => new AudioClip { name = name };

        static Material Paint(string name, Color color)
        {
            var material = new Material(Shader.Find("Standard")) { name = name };
            material.color = color;
            return material;
        }

        /// <summary>
        /// The centre is raised by 1, so a box of height 4 spans y = -1 to 3 around the object. The
        /// box is a trigger rather than a solid collider.
        /// </summary>
        static BoxCollider Trigger(GameObject go, Vector3 size)
        {
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.center = new Vector3(0, 1, 0);
            box.size = size;
            return box;
        }

        /// <summary>
        /// Fills the sprite arrays the new CardSpriteManager already holds, so each array needs at
        /// least 13 slots or the index throws. Rank r lands at index r - 1: suit index 1 is
        /// heartCards, so its rank 13 goes to heartCards[12]. The jokers carry ranks 14 and 15 in
        /// their names.
        /// </summary>
        static CardSpriteManager CardSprites()
        {
            CardSpriteManager cards = ScriptableObject.CreateInstance<CardSpriteManager>();
            Sprite[][] suits = { cards.spadeCards, cards.heartCards, cards.diamondCards, cards.clubCards };
            for (int suit = 0; suit < suits.Length; suit++)
                for (int rank = 1; rank <= 13; rank++) suits[suit][rank - 1] = Art($"card_{(Suit)suit}_{rank}");
            cards.smallJoker = Art("card_Joker_14");
            cards.bigJoker = Art("card_Joker_15");
            cards.cardBack = Art("card_back");
            return cards;
        }

        /// <summary>
        /// Five faces are made. faceId is the lower-cased name, so "Wolf" gives faceId "wolf" and
        /// sprite "face_wolf", and Wolf is the only face marked as the target.
        /// </summary>
        static List<FaceData> Faces()
        {
            var faces = new List<FaceData>();
            foreach (string name in new[] { "Fox", "Owl", "Wolf", "Cat", "Crow" })
            {
                FaceData face = ScriptableObject.CreateInstance<FaceData>();
                face.faceId = name.ToLower();
                face.faceName = name;
                face.faceSprite = Art("face_" + face.faceId);
                face.isTargetFace = name == "Wolf";
                faces.Add(face);
            }
            return faces;
        }

        /// <summary>
        /// Builds the AudioManager root with separate child sources for music and effects, then
        /// fills in its effect clips.
        /// </summary>
        static AudioClip BuildAudio()
        {
            GameObject go = Obj("AudioManager");
            AudioManager audio = go.AddComponent<AudioManager>();
            audio.bgmSource = Obj("BGM", go.transform).AddComponent<AudioSource>();
            audio.sfxSource = Obj("SFX", go.transform).AddComponent<AudioSource>();
            audio.maskRevealSound = Clip("mask_reveal");
            audio.cardCompareSound = Clip("card_compare");
            audio.npcDeathSound = Clip("npc_death");
            audio.playerDeathSound = Clip("player_death");
            audio.victorySound = Clip("victory");
            audio.warningSound = Clip("warning");
            audio.roundEndSound = Clip("round_end");
            return Clip("bgm");
        }

        /// <summary>
        /// The two sound fields are non-public, so they are set by reflection. The sprite is a
        /// child raised 1 unit and turned by BillboardSprite.
        /// </summary>
        static PlayerController BuildPlayer()
        {
            GameObject go = Obj("Player");
            go.AddComponent<AudioSource>();
            PlayerController player = go.AddComponent<PlayerController>();
            SetPrivate(player, "npcDeathSfx", Clip("npc_death_sfx"));
            SetPrivate(player, "playerDeathSfx", Clip("player_death_sfx"));
            GameObject sprite = Obj("Player Sprite", go.transform, new Vector3(0, 1, 0));
            sprite.AddComponent<SpriteRenderer>().sprite = Art("player");
            sprite.AddComponent<BillboardSprite>();
            return player;
        }

        /// <summary>
        /// Each room gets its own RoomData asset whose id is the lower-cased suit name, so
        /// Suit.Heart gives "heart". The room label sits at height 3 and the indicator at 3.5.
        /// </summary>
        static Room BuildRoom(Suit suit, float x, float z)
        {
            GameObject go = Obj($"{suit} Room", null, new Vector3(x, 0, z));
            Room room = go.AddComponent<Room>();
            room.roomBounds = Trigger(go, new Vector3(8, 4, 8));
            room.roomSuit = suit;
            room.roomData = ScriptableObject.CreateInstance<RoomData>();
            room.roomData.roomId = suit.ToString().ToLower();
            room.roomData.roomName = $"{suit} Room";
            room.floorRenderer = Obj($"{suit} Floor", go.transform).AddComponent<MeshRenderer>();
            room.floorRenderer.sharedMaterial = Paint("Floor", Color.white);
            room.suitDisplay = Obj($"{suit} Room Label", go.transform, new Vector3(0, 3, 0)).AddComponent<TextMeshPro>();
            // Entry points lie on the room's sides facing the centre. For the Spade room at x =
            // -10, z = 10, Sign(x) is -1 and Sign(z) is 1, so Entry A is at local x = 4 and Entry
            // B at local z = -4.
            room.entryPoints = new[]
            {
                Obj("Entry A", go.transform, new Vector3(-System.Math.Sign(x) * 4, 0, 0)).transform,
                Obj("Entry B", go.transform, new Vector3(0, 0, -System.Math.Sign(z) * 4)).transform
            };
            GameObject sign = Obj($"{suit} Room Indicator", go.transform, new Vector3(0, 3.5f, 0));
            RoomIndicator indicator = sign.AddComponent<RoomIndicator>();
            indicator.room = room;
            indicator.suitText = sign.AddComponent<TextMeshPro>();
            indicator.backgroundSprite = sign.AddComponent<SpriteRenderer>();
            return room;
        }

        /// <summary>
        /// MakePrefab takes the body out of the scene and leaves it as a template.
        /// </summary>
        static GameObject Body(string name, Color color)
        {
            GameObject body = Obj(name);
            body.AddComponent<MeshRenderer>().sharedMaterial = Paint(name, color);
            Engine.MakePrefab(body);
            return body;
        }

        /// <summary>
        /// Ordered spade, heart, diamond, club, joker, which is the order NpcPrefab unpacks them
        /// into the CardDisplay fields.
        /// </summary>
        static readonly string[] suitArt = { "suit_spade", "suit_heart", "suit_diamond", "suit_club", "suit_joker" };

        /// <summary>
        /// Called once for ordinary NPCs and once for the boss, so each prefab gets its own icon
        /// sprites and materials. MakePrefab runs last so that the whole hierarchy built here,
        /// children included, leaves the scene.
        /// </summary>
        static GameObject NpcPrefab(string name, CardSpriteManager cards, Color bodyColor)
        {
            GameObject root = Obj(name);
            NPCController npc = root.AddComponent<NPCController>();
            npc.cardSpriteManager = cards;
            Obj("Body", root.transform, new Vector3(0, 1, 0)).AddComponent<MeshRenderer>().sharedMaterial = Paint(name + " Body", bodyColor);
            Obj("Mask", root.transform, new Vector3(0, 1.6f, 0.2f)).AddComponent<MeshRenderer>().sharedMaterial = Paint("Mask", Color.white);
            GameObject head = Obj("Head Card", root.transform, new Vector3(0, 2.4f, 0));
            npc.cardSpriteRenderer = head.AddComponent<SpriteRenderer>();
            head.AddComponent<BillboardSprite>();

            // The card display sits above the head card at y = 2.8. Its background is on its own
            // object, with the icon and rank text as children.
            CardDisplay display = Obj("Card Display", root.transform, new Vector3(0, 2.8f, 0)).AddComponent<CardDisplay>();
            display.cardBackground = display.gameObject.AddComponent<SpriteRenderer>();
            display.suitIcon = Obj("Suit Icon", display.transform).AddComponent<SpriteRenderer>();
            display.rankText = Obj("Rank Text", display.transform).AddComponent<TextMeshPro>();
            Sprite[] icons = System.Array.ConvertAll(suitArt, Art);
            (display.spadeSprite, display.heartSprite, display.diamondSprite, display.clubSprite, display.jokerSprite) =
                (icons[0], icons[1], icons[2], icons[3], icons[4]);

            NPCVisuals visuals = root.AddComponent<NPCVisuals>();
            visuals.npcController = npc;
            visuals.cardDisplay = display;
            Engine.MakePrefab(root);
            return root;
        }

        /// <summary>
        /// Each of these three helpers creates a child object under parent carrying one UI
        /// component.
        /// </summary>
        static TextMeshProUGUI Text(string name, GameObject parent) => Obj(name, parent.transform).AddComponent<TextMeshProUGUI>();

        static Image Picture(string name, GameObject parent) => Obj(name, parent.transform).AddComponent<Image>();

        static Button Press(string name, GameObject parent) => Obj(name, parent.transform).AddComponent<Button>();

        /// <summary>The HUD, the end panels and the menu; returns the Start button.</summary>
        static Button BuildUI()
        {
            GameObject canvas = Obj("Canvas");
            // The GameUI component sits on a HUD child, while the timer and player-card elements
            // it is given are direct children of the canvas.
            GameUI ui = Obj("HUD", canvas.transform).AddComponent<GameUI>();
            ui.timerText = Text("Timer Text", canvas);
            ui.timerFill = Picture("Timer Fill", canvas);
            ui.playerCardImage = Picture("Player Card Image", canvas);
            ui.playerCardText = Text("Player Card Text", canvas);
            ui.playerValueText = Text("Player Value Text", canvas);

            ui.victoryPanel = Obj("VictoryPanel", canvas.transform);
            ui.victoryTitle = Text("Victory Title", ui.victoryPanel);
            ui.victoryDescription = Text("Victory Description", ui.victoryPanel);
            ui.victoryRestartButton = Press("VictoryRestartButton", ui.victoryPanel);
            ui.gameOverPanel = Obj("GameOverPanel", canvas.transform);
            ui.gameOverTitle = Text("Game Over Title", ui.gameOverPanel);
            ui.gameOverDescription = Text("Game Over Description", ui.gameOverPanel);
            ui.gameOverRestartButton = Press("GameOverRestartButton", ui.gameOverPanel);
            ui.gameStatePanel = Obj("GameStatePanel", canvas.transform);
            ui.gameStateTitle = Text("Game State Title", ui.gameStatePanel);
            ui.gameStateDescription = Text("Game State Description", ui.gameStatePanel);

            ui.npcInfoPanel = Obj("NPCInfoPanel", canvas.transform);
            ui.npcFaceImage = Picture("NPC Face Image", ui.npcInfoPanel);
            ui.npcCardImage = Picture("NPC Card Image", ui.npcInfoPanel);
            ui.npcCardText = Text("NPC Card Text", ui.npcInfoPanel);

            ui.roomListContainer = Obj("Room List", canvas.transform).transform;
            // The row template is a root object. It gets its text child first and is only then
            // made a prefab, so the text leaves the scene with it.
            GameObject row = Obj("Room Row");
            Text("Room Row Text", row);
            Engine.MakePrefab(row);
            ui.roomInfoPrefab = row;
            ui.hintText = Text("Hint Text", canvas);

            GameObject menu = Obj("MenuPanel", canvas.transform);
            // GameStarter is a root object outside the canvas. It is handed the menu panel and the
            // Start button, which lives under that panel.
            GameStarter starter = Obj("GameStarter").AddComponent<GameStarter>();
            starter.menuPanel = menu;
            starter.startButton = Press("StartButton", menu);

            GameObject input = Obj("InputManager");
            // The AudioSource is added alongside InputManager, whose non-public interactSfx clip
            // is set by reflection.
            input.AddComponent<AudioSource>();
            SetPrivate(input.AddComponent<InputManager>(), "interactSfx", Clip("interact_sfx"));
            return starter.startButton;
        }
    }
}
