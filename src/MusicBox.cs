/*
 * Plays a layered, looping scale pattern on piano samples and draws it with Unity's immediate-mode
 * GUI. OnGUI reads the sliders into startNote, the two lengths, key, tempo and loop length. The
 * Play button resizes noteLocations and noteLengths, fills them through BuildNoteArrays, then sets
 * startTime and playing. Update advances beat against the clock and, at each slot, starts the
 * notes of every loop reached so far, scheduling StopNote so that coroutines fade each
 * AudioSource. Update, OnGUI and BuildNoteArrays share the same 1-based loop and slot indexing,
 * derived from loopLength.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

/// <summary>
/// Extension letting any value be tested against an inline list, as p.In(24, 31, 36); it is a
/// linear search with the type's default equality.
/// </summary>
public static class InExtension {
	public static bool In<T>(this T x, params T[] args) {
		return args.Contains(x);
	}
}

public class MusicBox : MonoBehaviour {
	//data for gui - boundaries
	public int displayLeft;
	public int displayRight;
	public int displayTop;
	public int displayBottom;
	public string displayText;
	
	public int midiNote = 60;
	public int midiInstrument;
	public int midiNoteVolume = 67;	
	
	public bool playing;
	public float startTime;
	public int beat;
	public int tempo; //beats (quarter notes) per minute
	public int key;//starting note of the octave (pitch of C)
	public int bottomNote; // C 2 (first usable note)
	public int topNote; // C 8 (last usable note)
	/// <summary>
	/// Set with the arrays: noteLocations and noteLengths have numLoops+1 rows so loops can be
	/// indexed from 1.
	/// </summary>
	public int numLoops; //number of loop holds the loop array (might be N+1 length)
	//data for audio
	public string[] noteFilename;
	public float[] notePitch;
	public AudioSource[] noteSource;

	//central data
	public int startNote;
	public float initialLength;
	public float secondaryLength;
	public int loopLength;
	public int fractionMultiplier;
	public byte velocity;
	/// <summary>
	/// Indexed [loop, slot], both from 1; row and column 0 stay unused. Holds the MIDI note placed
	/// at that slot.
	/// </summary>
	public int[,] noteLocations;
	/// <summary>
	/// Length in beats of the note at [loop, slot]; 0 marks an empty slot, which Update and OnGUI
	/// skip.
	/// </summary>
	public float[,] noteLengths;
	
	public float startNoteSlider; 
	public float keySlider;
	public string stringToEdit = "4 E 3";
	public float initialLengthSliderValue = 4.0F;
	public float secondaryLengthSliderValue = 3.0F;
	public float tempoSliderValue = 120.0F;
	public float loopLengthSliderValue = 16.0F;
	
	/// <summary>
	/// Each release coroutine multiplies the volume by this factor, and the steps are spaced
	/// releaseDelay seconds apart.
	/// </summary>
	public float releasePercent;
	public float releaseDelay;
	
	private void Awake() {
	}
	
	// Use this for initialization
	void Start () {
		Debug.Log ("MusicBox Start started");
		playing = false;
		midiInstrument = 0;
		velocity = 67;
		beat = 0;
		tempo = 120;
		key = 0; //C
		bottomNote = 36; //C2
		topNote = 108; //C8
		initialLength = 4;
		startNote = 40; //E2
		secondaryLength = 3;
		fractionMultiplier = 1;
		startNoteSlider = 40;
		loopLength = 16 * fractionMultiplier;
		// Estimates how many loops the scale needs. Stepping through a major scale covers 7 of
		// every 12 semitones, and each note takes at most the longer length in slots. Defaults:
		// (108-40)*7/12 = 39.67, *4/16 = 9.92, ceiling 10, +1 = 11 loops.
		numLoops = (int)Mathf.Ceil((topNote - startNote) * (7.0F/12.0F) *fractionMultiplier*Mathf.Max(initialLength,secondaryLength)/loopLength)+1;
		noteLocations = new int[numLoops+1, loopLength+1];
		noteLengths = new float[numLoops+1, loopLength+1];
		// These three arrays are indexed directly by MIDI note number, so they need topNote+1
		// entries.
		noteFilename = new string[topNote+1];
		notePitch = new float[topNote+1];
		noteSource = new AudioSource[topNote+1];
		setupNotes();
		displayText = "Adjust settings, click 'Play' to start.";
		displayLeft = 410;
		// Drawing bounds are read from the screen size once, here; a later window resize does not
		// change them.
		displayRight = Screen.width-50;
		displayTop = 40;
		displayBottom = Screen.height-30;
		Debug.Log("display dimensions LRTB = "+displayLeft+" "+displayRight+" "+displayTop+" "+displayBottom);
		releasePercent = 0.8F;
		releaseDelay = 0.04F;
	}
	
	IEnumerator NoteOffEnumerator(float duration, int noteNum) {
		yield return new WaitForSeconds(duration);
		StopNote(noteNum);
	}
	
	IEnumerator NoteReleaseEnumerator(float duration, int noteNum) {
		yield return new WaitForSeconds(duration);
		// One fade step: the volume drops to releasePercent of its current value, so the steps
		// compound.
		noteSource[noteNum].volume = noteSource[noteNum].volume * releasePercent; 
	}
	
	void OnGUI() {
		GUI.Box(new Rect(50, 10, 350, 25), "Molecular Music Box, by Jane Doe");
		
		initialLengthSliderValue = GUI.HorizontalSlider(new Rect(50, 50, 100, 100), initialLengthSliderValue, 0.5f, 16f);
		startNoteSlider = GUI.HorizontalSlider(new Rect(175, 50, 100, 100), startNoteSlider, bottomNote, 60);
		secondaryLengthSliderValue = GUI.HorizontalSlider(new Rect(300, 50, 100, 100), secondaryLengthSliderValue, 0.5f, 16f);
		// Snaps to half beats: 3.3 becomes Round(6.6)/2 = 3.5.
		initialLength = Mathf.Round (initialLengthSliderValue*2)/2;
		secondaryLength = Mathf.Round (secondaryLengthSliderValue*2)/2;
		startNote = (int)Mathf.Round(startNoteSlider);
		GUI.Box(new Rect(50, 75, 100, 25), "Inital Length");
		GUI.Box(new Rect(175, 75, 100, 25), "Inital Note");
		GUI.Box(new Rect(300, 75, 100, 25), "Second Length");
		GUI.Box(new Rect(75, 115, 50, 25), initialLength.ToString()); 
		GUI.Box(new Rect(200, 115, 50, 25), startNoteName(startNote));
		GUI.Box(new Rect(325, 115, 50, 25), secondaryLength.ToString());
		GUI.Box(new Rect(50, 235, 100, 25), "ADVANCED");
		tempoSliderValue = GUI.HorizontalSlider(new Rect(50, 275, 100, 50), tempoSliderValue, 60.0F, 300.0F);
		GUI.Box(new Rect(50, 300, 100, 25), "Tempo");
		// Example: after 10 s at 120, a change to 60 moves startTime so that 20 s appear elapsed,
		// and beat 20 is due now at the new rate.
		int newTempo = (int)Mathf.Round(tempoSliderValue);
		// A tempo change rescales the time since Play, so the beats played so far keep their place.
		if (newTempo != tempo) { startTime = Time.time - (Time.time - startTime) * tempo / newTempo; }
		tempo = newTempo;
		GUI.Box(new Rect(75, 340, 50, 25), tempo.ToString());
		keySlider = GUI.HorizontalSlider(new Rect(175, 275, 100, 100), keySlider, 0f, 11f);
		key = (int)Mathf.Round(keySlider);
		GUI.Box (new Rect(175, 300, 100, 25), "Key");
		GUI.Box (new Rect(200, 340, 50, 25), keyName(key));
		loopLengthSliderValue = GUI.HorizontalSlider(new Rect(300, 275, 100, 50), loopLengthSliderValue, 8.0F, 32.0F);
		GUI.Box(new Rect(300, 300, 100, 25), "Loop Length");
		// Shown each frame from the slider. loopLength, which sizes the arrays, is only set when Play
		// is pressed.
		GUI.Box(new Rect(325, 340, 50, 25), ((int)Mathf.Round(loopLengthSliderValue) * fractionMultiplier).ToString());
		if (GUI.Button(new Rect(50,165,50,50), "Play")){
			beat = 0;
			// Equals 1 only when the length has a half beat: 14.5*2 = 29, and 29%2 = 1.
			int initialHalf = (int)(initialLength*2)%2;
			int secondaryHalf = (int)(secondaryLength*2)%2;
			// When either length has a half, slots become half beats and loopLength doubles. For 9
			// C 14 1/2: multiplier 2, loopLength 32, numLoops = ceil(60*7/12*2*14.5/32) + 1 = 33.
			fractionMultiplier = Mathf.Max(initialHalf, secondaryHalf) + 1;
			loopLength = (int)Mathf.Round(loopLengthSliderValue) * fractionMultiplier;
			Debug.Log("fractionMultiplier = "+fractionMultiplier);
			numLoops = (int)Mathf.Ceil((topNote - startNote) * (7.0F/12.0F) *fractionMultiplier*Mathf.Max(initialLength,secondaryLength)/loopLength)+1;
			Debug.Log("numLoops = "+numLoops);
			// Fresh arrays clear every slot, because BuildNoteArrays only writes the slots it
			// fills.
			noteLocations = new int[numLoops+1, loopLength+1];
			noteLengths = new float[numLoops+1, loopLength+1];
			BuildNoteArrays();
			startTime = Time.time;
			playing = true;
		}
		if (GUI.Button(new Rect(105,165,50,50), "Stop")) {
			playing = false;
		}
		// Presets only move the sliders and stop playback; Play must be pressed to rebuild the
		// pattern from them.
		if (GUI.Button(new Rect(180,165,50,50), "4 E 3")) {
			initialLengthSliderValue = 4.0F;
			secondaryLengthSliderValue = 3.0F;
			loopLengthSliderValue = 16.0F;
			startNoteSlider = 40.0F;
			playing = false;
		}
		if (GUI.Button(new Rect(240,165,75,50), "9 C 14 1/2")) {
			initialLengthSliderValue = 9.0F;
			secondaryLengthSliderValue = 14.5F;
			loopLengthSliderValue = 16.0F;
			startNoteSlider = 48.0F;
			playing = false;
		}
		if (GUI.Button(new Rect(325,165,75,50), "10 G 3 1/2")) {
			initialLengthSliderValue = 10.0F;
			secondaryLengthSliderValue = 3.5F;
			loopLengthSliderValue = 16.0F;
			startNoteSlider = 43.0F;
			playing = false;
		}
		
		GUI.Box(new Rect(50,400,50,25), "Status");
		GUI.Box(new Rect(50,425,350,25), displayText);
		if (GUI.Button(new Rect(50,475,350,25), "click http://musicbox-author.example/mmb-video for more info")) {
			Application.OpenURL ("http://musicbox-author.example/mmb-video");
		}
		// Redraws every slot the playhead has passed. Slot p maps to a loop and position the same
		// way Update maps beat, and each note is drawn at an x given by its position in the loop.
		for (int p=1;p<=numLoops*loopLength;p++)
		{
			if (p <= beat) {
				int loopCount = p/loopLength + 1;
				int loopCounter = p%loopLength;
				// A remainder of 0 means the last slot of the previous loop: with loopLength 16, p
				// = 16 gives loop 1, slot 16.
				if (loopCounter == 0) { loopCount--; loopCounter = loopLength; }
				// After all loops are built, later passes keep mapping to the last loop.
				if (loopCount > numLoops) { loopCount = numLoops; }
				if (noteLengths[loopCount, loopCounter] > 0)
				{
					int x = (displayRight-displayLeft) * loopCounter / loopLength + displayLeft;
					// Height is scaled between bottomNote at the bottom and topNote at the top.
					int y = displayBottom - 
						(displayBottom-displayTop) * (noteLocations[loopCount, loopCounter] - bottomNote) / (topNote - bottomNote);
					GUI.Box(new Rect(x, y, 40,20), noteLengths[loopCount, loopCounter].ToString());				
				}
			}
		}
	}

	// Update is called once per frame
	void Update () {
		if (playing){
			stringToEdit = "4 E 3";
			// Slot beat is due at 60/tempo*beat/fractionMultiplier seconds after Play; at 120 with
			// multiplier 2, that is every 0.25 s. At most one slot advances per frame.
			if (((Time.time - startTime) >= (60.0F / tempo * beat / fractionMultiplier))) {
				beat++;
				int loopCount = beat/loopLength + 1;
				int loopCounter = beat%loopLength;
				if (loopCounter == 0) { loopCount--; loopCounter = loopLength; }
				if (loopCount > numLoops) {loopCount = numLoops;}
				displayText = "beat = "+beat+": Loop "+loopCount+", beat in loop "+loopCounter;
				// All loops up to the current one sound at this slot, so each pass adds one more
				// layer over the earlier loops.
				for (int n=1;n<=loopCount;n++)
					{
					if (noteLengths[n, loopCounter] > 0)	//if there are data in the arrays
					{
						// Lengths are in beats, not slots, so a length of 4 at tempo 120 lasts 2 s
						// whatever the multiplier.
						float noteDuration = (60.0F/tempo) * noteLengths[n, loopCounter];
						StartNote(noteLocations[n, loopCounter]);
						StartCoroutine(NoteOffEnumerator(noteDuration, noteLocations[n, loopCounter]));
						}
					}
				}
			}
	}		


	public string startNoteName(int fullNote){
		// Octave numbering puts MIDI 60 at C4 and 40 at E2. A negative input gives a negative
		// remainder in C#, which falls to the default label.
		int octave = fullNote/12 -1;
		int note = fullNote%12;
		switch (note) {
			case 0: { return "C"+octave; };
			case 1: { return "C#/Db"+octave; };
			case 2: { return "D"+octave; };
			case 3: { return "D#/Eb"+octave; };
			case 4: { return "E"+octave; };
			case 5: { return "F"+octave; };
			case 6: { return "F#/Gb"+octave; };
			case 7: { return "G"+octave; };
			case 8: { return "G#/Ab"+octave; };
			case 9: { return "A"+octave; };
			case 10: { return "A#/Bb"+octave; };
			case 11: { return "B"+octave; };
			default: { return "Error-oc"+octave+"n"+note; };
		};
	}
	
	public string keyName(int fullNote){
		// Gives only the pitch class; key runs 0 to 11 from its slider.
		int note = fullNote%12;
		switch (note) {
			case 0: { return "C"; };
			case 1: { return "C#/Db"; };
			case 2: { return "D"; };
			case 3: { return "D#/Eb"; };
			case 4: { return "E"; };
			case 5: { return "F"; };
			case 6: { return "F#/Gb"; };
			case 7: { return "G"; };
			case 8: { return "G#/Ab"; };
			case 9: { return "A"; };
			case 10: { return "A#/Bb"; };
			case 11: { return "B"; };
			default: { return "Error-n"+note; };
		};
	}
	
	public int GetNextNote(int key, int currentNote){
		// Works relative to the key: the E and B degrees (4 and 11) step a semitone, and every
		// other degree steps two. From a note off the scale, the result stays off it.
		int noteInKey = (currentNote - key)%12;
		//note in key 0 = C, 2 = D, 4 = E, 5 = F, 7 = G, 9 = A, 11 = B
			//next note is one higher if noteInKey is 4 or 11 (minor 2nd)
			//next note is two higher if noteInKey is not 4 or 11 (major 2nd)
		if ((noteInKey == 4) || (noteInKey == 11)) { return currentNote+1; } else { return currentNote+2; }
	}

	/// <summary>
	/// Places the scale from startNote to topNote into the loops, one note per slot position, until
	/// a note passes topNote. Reads startNote, key, the two lengths, fractionMultiplier and
	/// loopLength, so the arrays must already be sized for them.
	/// </summary>
	public void BuildNoteArrays(){
		Debug.Log ("in BuildNoteArrays");
		// This local slot counter is separate from the playback field beat.
		int beat = 1;
		int loop = 1;
		int currentNoteValue = startNote;
		float currentLength = initialLength;
		while (currentNoteValue <= topNote){
			Debug.Log("In BuildNoteArrays while loop. Note "+currentNoteValue+" (length "+currentLength+") goes in loop "+loop+" and beat "+beat+", loopLength = "+loopLength);
			noteLocations[loop,beat] = currentNoteValue;
			noteLengths[loop,beat] = currentLength;
			currentNoteValue = GetNextNote(key, currentNoteValue);
			// Advances by the note's length in slots, wrapping into later loops as often as
			// needed.
			beat = beat+(int)(currentLength*fractionMultiplier);
			while (beat > loopLength) {
				loop++;
				beat = beat-loopLength;
			}
			//check if next beat slot is already filled, switch lengths if it is
			float fillCheck = 0;
			for (int check=1; check<loop; check++){
				fillCheck = fillCheck + noteLengths[check, beat];
			}
			if (fillCheck > 0) 
			{
				if (currentLength == initialLength) { currentLength = secondaryLength; } else { currentLength = initialLength; }
			}
		}
	}
			
	private void StartNote(int noteNum) {
		// Volume goes back to full because release coroutines from an earlier stop lower it. Play
		// restarts the clip from its start.
		noteSource[noteNum].volume = 1;
		noteSource[noteNum].Play();
	}
	
	private void StopNote(int noteNum) {
		// Schedules nineteen fade steps from releaseDelay to 14*releaseDelay, 0.56 s at the
		// defaults, where several times repeat. Unless StartNote resets it first, the volume ends
		// at 0.8^19, about 1.4% of its level.
		StartCoroutine(NoteReleaseEnumerator(releaseDelay, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*2, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*3, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*4, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*5, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*6, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*7, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*8, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*9, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*10, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*11, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*12, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*12, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*13, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*13, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*13, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*14, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*14, noteNum));
		StartCoroutine(NoteReleaseEnumerator(releaseDelay*14, noteNum));
	}
	
	private void setupNotes()
		{
		// Equal-tempered semitone ratio, about 1.0595; multiplying a clip's pitch by it raises the
		// note one semitone.
		float semitone = Mathf.Pow(2,(1.0F/12.0F));
		Debug.Log("semitone = "+semitone);
		// Creates one AudioSource per note from 24 up. Notes in the first list use their own
		// sample; the others reuse a nearby sampled file with the pitch shifted by whole
		// semitones.
		for (int p=24;p<=topNote;++p)
		{
			if (p.In(24, 31, 36, 38, 40, 41, 43, 45, 47, 48, 50, 52, 53, 55, 57, 59, 60, 62, 64, 65, 67, 69, 71, 72, 74, 
			         76, 77, 79, 81, 83, 84, 91, 96)) {
				string filename = "00" + p.ToString();
				// Pads to three digits: 40 gives "0040", of which the last three characters are
				// "040".
				noteFilename[p] = filename.Substring(filename.Length-3, 3);
				notePitch[p] = 1 ;
			}
			else if (p.In(25, 32, 37, 39, 42, 44, 46, 49, 51, 54, 56, 58, 61, 63, 66, 68, 70, 73, 75, 78, 80, 82, 85, 92, 97)) {
				string filename = "00" + (p-1).ToString();
				noteFilename[p] = filename.Substring(filename.Length-3, 3);
				notePitch[p] = 1 * semitone;
			}
			else if (p.In(26, 33, 86, 93, 98)) {
				string filename = "00" + (p-2).ToString();
				noteFilename[p] = filename.Substring(filename.Length-3, 3);
				notePitch[p] = 1 * semitone * semitone;
			}
			else if (p.In(27, 34, 87, 94, 99)) {
				string filename = "00" + (p-3).ToString();
				noteFilename[p] = filename.Substring(filename.Length-3, 3);
				notePitch[p] = 1 * semitone * semitone * semitone;
			}
			else if (p.In(35, 100)) {
				string filename = "00" + (p-4).ToString();
				noteFilename[p] = filename.Substring(filename.Length-3, 3);
				notePitch[p] = 1 * semitone * semitone * semitone * semitone;
			}
			else if (p > 100) { 
				// Above 100, every note stretches the 96 sample by p-96 semitones: 108 plays it at
				// 2.0, an octave up.
				noteFilename[p] = "096";
				notePitch[p] = 1*Mathf.Pow(semitone, p-96); 
			}
			else if (p.In(23, 30, 90, 95)) {
				string filename = "00" + (p+1).ToString();
				noteFilename[p] = filename.Substring(filename.Length-3, 3);
				notePitch[p] = 1/semitone;
			}
			else if (p.In(22, 29, 89, 94)) {
				string filename = "00" + (p+2).ToString();
				noteFilename[p] = filename.Substring(filename.Length-3, 3);
				notePitch[p] = 1/(semitone*semitone);
			}
			else if (p.In(21, 28, 88)) {
				string filename = "00" + (p+3).ToString();
				noteFilename[p] = filename.Substring(filename.Length-3, 3);
				notePitch[p] = 1/(semitone*semitone*semitone);
			}
			Debug.Log(p+" "+noteFilename[p]+" "+notePitch[p].ToString());
			noteSource[p] = gameObject.AddComponent<AudioSource>();
			string sourcename = "Audio/Mildon Acoustic Piano "+noteFilename[p]+ " 063";
				noteSource[p].clip = Resources.Load(sourcename) as AudioClip;
				noteSource[p].pitch = notePitch[p];
		} 
	}
}
