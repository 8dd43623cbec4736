// A stand-in for Unity, which cannot run here: only the members that src/MusicBox.cs calls. There
// is no screen or sound card, so the controls drawn are kept for the player to show, and sounds,
// links and logs are printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
	public class Component {
		public GameObject gameObject { get; internal set; }
	}

	public class GameObject {
		internal readonly List<Component> components = new List<Component>();

		public T AddComponent<T>() where T : Component, new() {
			T component = new T { gameObject = this };
			components.Add(component);
			return component;
		}
	}

	public class MonoBehaviour : Component {
		// Each coroutine waits until its time comes; the player resumes it after Update.
		internal readonly List<(IEnumerator routine, float resumeAt)> coroutines = new List<(IEnumerator, float)>();

		public void StartCoroutine(IEnumerator routine) {
			Resume(routine);
		}

		internal void Resume(IEnumerator routine) {
			if (routine.MoveNext()) {
				coroutines.Add((routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
			}
		}
	}

	public class WaitForSeconds {
		internal readonly float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public class AudioClip {
		public string name;
	}

	public class AudioSource : Component {
		public AudioClip clip;
		public float pitch = 1;
		public float volume = 1;

		public void Play() {
			Console.WriteLine("Play " + Time.time + " " + (clip?.name ?? "(no clip)") + " pitch " + pitch + " volume " + volume);
		}
	}

	public static class Resources {
		// Finds the file under the output's Resources folder whose name, less its extension, is the path.
		public static object Load(string path) {
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			string name = Path.GetFileName(path);
			if (!Directory.Exists(folder)) { return null; }
			foreach (string file in Directory.GetFiles(folder)) {
				if (Path.GetFileNameWithoutExtension(file) == name) { return new AudioClip { name = name }; }
			}
			return null;
		}
	}

	public static class Time {
		public static float time { get; internal set; }
	}

	public static class Screen {
		public static int width => 1024;
		public static int height => 768;
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}
	}

	public static class Application {
		public static void OpenURL(string url) {
			Console.WriteLine("OpenURL " + url);
		}
	}

	public static class Mathf {
		public static float Ceil(float f) => (float)Math.Ceiling(f);
		public static int Max(int a, int b) => Math.Max(a, b);
		public static float Max(float a, float b) => Math.Max(a, b);
		// Halves go to the even number, as in Unity.
		public static float Round(float f) => (float)Math.Round(f, MidpointRounding.ToEven);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
	}

	public struct Rect {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) {
			this.x = x; this.y = y; this.width = width; this.height = height;
		}

		public override string ToString() => x + " " + y + " " + width + " " + height;
	}

	public static class GUI {
		// The controls drawn in the last OnGUI pass, and the click handed to the next one.
		public static readonly List<(string kind, Rect rect, string text)> drawn = new List<(string, Rect, string)>();
		internal static (float x, float y)? click;

		static bool Clicked(Rect r) {
			bool hit = click is var (x, y) && x >= r.x && x < r.x + r.width && y >= r.y && y < r.y + r.height;
			if (hit) { click = null; }
			return hit;
		}

		public static void Box(Rect position, string text) {
			drawn.Add(("Box", position, text));
		}

		public static bool Button(Rect position, string text) {
			drawn.Add(("Button", position, text));
			return Clicked(position);
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) {
			float clickX = click?.x ?? 0;
			if (Clicked(position)) { value = leftValue + (rightValue - leftValue) * (clickX - position.x) / position.width; }
			drawn.Add(("HorizontalSlider", position, value.ToString()));
			return value;
		}
	}
}
