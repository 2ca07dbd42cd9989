using System;
using System.IO;
using System.Linq;
using Example;
using PokerFace;
using PokerFace.Core;
using PokerFace.Data;
using PokerFace.UI;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Loads example/'s scene afresh with a fixed seed and runs it through the start's own input
    /// lines; what the game prints is read back from Log.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        readonly TextWriter console = Console.Out;
        readonly StringWriter output = new StringWriter();

        protected GameTest()
        {
            Console.SetOut(output);
            Engine.Reset();
            UnityEngine.Random.InitState(7);
            Program.Load();
        }

        public void Dispose()
        {
            Engine.Reset();
            Console.SetOut(console);
        }

        protected string Log => output.ToString();

        protected static void Run(params string[] lines)
        {
            foreach (string line in lines) Program.Run(line);
        }

        protected static GameManager Game => GameManager.Instance;
        protected static PlayerController Player => UnityEngine.Object.FindObjectOfType<PlayerController>();
        protected static GameUI UI => UnityEngine.Object.FindObjectOfType<GameUI>();

        /// <summary>Starts a game and runs one frame, so that the NPCs have started.</summary>
        protected static void StartGame() => Run("click StartButton", "");

        protected static NPCController Regular => Game.NPCs.First(n => !n.IsBoss);
        protected static NPCController Boss => Game.NPCs.Single(n => n.IsBoss);

        /// <summary>Gives both sides their values, puts the NPC at distance east of the player and,
        /// when still, keeps it from walking; then Space.</summary>
        protected static void Unmask(NPCController npc, int playerValue, int npcValue, float distance, bool still = false)
        {
            Player.SetCard(CardData.FromValue(playerValue, Suit.Heart));
            npc.CurrentCard = CardData.FromValue(npcValue, Suit.Spade);
            npc.transform.position = Player.transform.position + new Vector3(distance, 0, 0);
            if (still) npc.GetComponent<NavMeshAgent>().speed = 0;
            Run("Space");
        }

        protected static float Flat(Vector3 a, Vector3 b) => Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
    }
}
