// Stand-in for the Unity engine's UI and sound, and for TextMesh Pro, written for this project from
// its callers. The screen and the speakers are printed as console lines. Not Unity's or TextMesh
// Pro's own code.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Image : Behaviour
    {
        float fill = 1f;

        public Sprite sprite;

        /// <summary>Kept within 0..1.</summary>
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }
}

namespace UnityEngine
{
    public class AudioClip : Object { }

    /// <summary>Each sound started prints one line with the clip and its volume.</summary>
    public class AudioSource : Behaviour
    {
        float level = 1f;

        public AudioClip clip;
        public bool loop;

        public float volume { get => level; set => level = Mathf.Clamp01(value); }

        public void Play()
        {
            if (clip != null) Console.WriteLine($"[Sound] {clip.name} volume {volume:0.00}{(loop ? " (loop)" : "")}");
        }

        public void Stop()
        {
            if (clip != null) Console.WriteLine($"[Sound] {clip.name} stopped");
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null) Console.WriteLine($"[Sound] {clip.name} volume {volume:0.00}");
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    /// <summary>A text on screen: each new value on an active object prints one line with the
    /// object's name, and so does a shown text when its object becomes active.</summary>
    public class TMP_Text : Behaviour
    {
        string value = "";

        public Color color = Color.white;

        public string text
        {
            get => value;
            set
            {
                if (this.value == value) return;
                this.value = value;
                if (gameObject.activeInHierarchy) Show();
            }
        }

        internal void Show()
        {
            if (!string.IsNullOrEmpty(value)) Console.WriteLine($"[UI] {name}: {value.Replace("\n", " / ")}");
        }

        internal static void Shown(GameObject go)
        {
            foreach (GameObject o in go.transform.Hierarchy().Where(o => o.activeInHierarchy))
                foreach (TMP_Text t in o.components.OfType<TMP_Text>()) t.Show();
        }
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
