// The start: does the Unity player's part for one GameObject with MusicBox, and reads typed
// commands: "click X Y" (a click, then a frame), "wait SECONDS" (frames for that long) and
// "screen" (the last frame's controls). The end of the input ends it.
using System;
using UnityEngine;

GameObject gameObject = new GameObject();
gameObject.AddComponent<MusicBox>();
Player player = new Player(gameObject);
string line;
while ((line = Console.ReadLine()) != null) {
	string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	if (words.Length == 3 && words[0] == "click") {
		player.Click(float.Parse(words[1]), float.Parse(words[2]));
	} else if (words.Length == 2 && words[0] == "wait") {
		player.Wait(float.Parse(words[1]));
	} else if (words.Length == 1 && words[0] == "screen") {
		foreach (var control in GUI.drawn) { Console.WriteLine(control.kind + " " + control.rect + " " + control.text); }
	} else if (words.Length > 0) {
		Console.WriteLine("Commands: click X Y, wait SECONDS, screen");
	}
}
