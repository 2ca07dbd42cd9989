// The start: does the engine's part of loading the scene and running frames, with the keys of each
// frame read from standard input. The input format is in the README.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class Program
    {
        /// <summary>Optional argument: the seed for Random.InitState, so that a run can be repeated.</summary>
        public static void Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            if (args.Length > 0) UnityEngine.Random.InitState(int.Parse(args[0]));
            Load();
            string line;
            while ((line = Console.ReadLine()) != null) Run(line);
        }

        /// <summary>Registers the scene's build under its name, so that a reload builds it again, and loads it.</summary>
        public static void Load()
        {
            SceneManager.Register(MainScene.Name, MainScene.Build);
            SceneManager.LoadScene(MainScene.Name);
        }

        /// <summary>One input line: the keys held in one frame, "*N" at the end to repeat it for N
        /// frames, or "click NAME" to click the Button on the active object named NAME.</summary>
        public static void Run(string line)
        {
            int frames = 1;
            Match repeat = Regex.Match(line, @"\*(\d+)\s*$");
            if (repeat.Success)
            {
                frames = int.Parse(repeat.Groups[1].Value);
                line = line.Substring(0, repeat.Index);
            }
            line = line.Trim();
            if (line.StartsWith("click "))
            {
                string name = line.Substring(6).Trim();
                for (int i = 0; i < frames; i++) Engine.Frame(null, () => Click(name));
                return;
            }
            var keys = new List<KeyCode>();
            foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (Enum.TryParse(word, true, out KeyCode key) && Enum.IsDefined(key)) keys.Add(key);
                else Console.WriteLine($"[Input] unknown key: {word}");
            }
            for (int i = 0; i < frames; i++) Engine.Frame(keys);
        }

        static void Click(string name)
        {
            Button button = GameObject.Find(name)?.GetComponent<Button>();
            if (button == null) Console.WriteLine($"[Input] no active button named {name}");
            else button.onClick.Invoke();
        }
    }
}
