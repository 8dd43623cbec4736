// A stand-in for the Unity player's part: Awake and Start once, then each frame one fixed time
// step, Update, the coroutines whose wait is over, and OnGUI with the click handed to it.
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Player {
		// A power of two, so that time adds up exactly.
		public const float Step = 1F / 64;
		readonly MonoBehaviour[] behaviours;

		public Player(GameObject gameObject) {
			behaviours = gameObject.components.OfType<MonoBehaviour>().ToArray();
			Time.time = 0;
			GUI.drawn.Clear();
			GUI.click = null;
			Call("Awake");
			Call("Start");
			Frame();
		}

		void Call(string message) {
			foreach (MonoBehaviour behaviour in behaviours) {
				behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
			}
		}

		public void Frame() {
			Time.time += Step;
			Call("Update");
			foreach (MonoBehaviour behaviour in behaviours) {
				foreach (var waiting in behaviour.coroutines.Where(c => Time.time >= c.resumeAt).ToList()) {
					behaviour.coroutines.Remove(waiting);
					behaviour.Resume(waiting.routine);
				}
			}
			GUI.drawn.Clear();
			Call("OnGUI");
			GUI.click = null;
		}

		public void Click(float x, float y) {
			GUI.click = (x, y);
			Frame();
		}

		public void Wait(float seconds) {
			for (int frame = 0; frame < Mathf.Round(seconds / Step); frame++) { Frame(); }
		}
	}
}
