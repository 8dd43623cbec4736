using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's Time, GUI and the console are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives MusicBox as the example does: a GameObject with MusicBox added, run by the player's
/// frames and clicks, read back through its fields, the sounds played and the controls drawn.
/// </summary>
public class MusicBoxTests {
	readonly StringWriter output = new StringWriter();
	readonly MusicBox box;
	readonly Player player;

	/// <summary>
	/// Console output is redirected before the Player is built, so anything printed during Awake
	/// and Start is captured too; xUnit makes a new instance for each test, and the Player
	/// constructor resets the shared Time and GUI state.
	/// </summary>
	public MusicBoxTests() {
		Console.SetOut(output);
		GameObject gameObject = new GameObject();
		box = gameObject.AddComponent<MusicBox>();
		player = new Player(gameObject);
	}

	// The sample of each note played, with its time after Play to a tenth of a second.
	(double time, string sample)[] Played() {
		// Split on spaces, part 1 of a Play line is the time and part 5 is the fourth word of the
		// clip name, the sample number such as 040; times are made relative to box.startTime.
		return output.ToString().Split('\n').Where(l => l.StartsWith("Play ")).Select(l => l.Split(' '))
			.Select(p => (Math.Round(float.Parse(p[1]) - box.startTime, 1), p[5])).ToArray();
	}

	/// <summary>
	/// Takes the text of the last control drawn with its top-left corner at (x, y) in the latest
	/// OnGUI pass; a slider's text is its value, and Last throws if nothing was drawn there.
	/// </summary>
	string Drawn(float x, float y) => GUI.drawn.Last(c => c.rect.x == x && c.rect.y == y).text;

	/// <summary>
	/// Clicks (75, 190), the point these tests use as the Play button.
	/// </summary>
	void Play() => player.Click(75, 190);

	[Fact]
	public void StartSetsTheDefaultsAndTheSamples() {
		Assert.Equal((120, 40, 4F, 3F, 16), (box.tempo, box.startNote, box.initialLength, box.secondaryLength, box.loopLength));
		Assert.Equal(new[] { 12, 17 }, new[] { box.noteLengths.GetLength(0), box.noteLengths.GetLength(1) });
		Assert.Equal("Mildon Acoustic Piano 040 063", box.noteSource[40].clip.name);
		Assert.Equal("Adjust settings, click 'Play' to start.", Drawn(50, 425));
	}

	[Theory]
	[InlineData(41, "041", 0)]
	[InlineData(42, "041", 1)]
	[InlineData(35, "031", 4)]
	[InlineData(30, "031", -1)]
	[InlineData(88, "091", -3)]
	[InlineData(105, "096", 9)]
	public void SetupNotesGivesEachPitchASampleAndItsRatio(int note, string sample, int semitones) {
		Assert.Equal("Mildon Acoustic Piano " + sample + " 063", box.noteSource[note].clip.name);
		// A note n semitones above its sample plays at a pitch ratio of 2^(n/12): note 42 on
		// sample 041 gives 2^(1/12) ≈ 1.0595, compared to four decimal places.
		Assert.Equal(Math.Pow(2, semitones / 12.0), box.noteSource[note].pitch, 4);
	}

	[Fact]
	public void SlidersSnapLengthsAndNameTheNoteAndKey() {
		player.Click(62, 60);
		player.Click(225, 60);
		player.Click(239, 300);
		Assert.Equal(("2.5", "C3", "G"), (Drawn(75, 115), Drawn(200, 115), Drawn(200, 340)));
	}

	[Fact]
	public void PresetSetsTheSlidersAndStops() {
		Play();
		player.Click(362, 190);
		Assert.Equal((10F, 3.5F, 16F, 43F), (box.initialLengthSliderValue, box.secondaryLengthSliderValue, box.loopLengthSliderValue, box.startNoteSlider));
		Assert.False(box.playing);
	}

	[Fact]
	public void PlayLaysTheScaleIntoTheLoopsAndStarts() {
		Play();
		Assert.Equal((1, 11, 16), (box.fractionMultiplier, box.numLoops, box.loopLength));
		Assert.Equal(new[] { 40, 41, 43, 45 }, new[] { 1, 5, 9, 13 }.Select(slot => box.noteLocations[1, slot]));
		Assert.True(box.playing);
	}

	[Fact]
	public void PlayWithAHalfLengthCountsEighthNotes() {
		player.Click(277, 190);
		Play();
		Assert.Equal((2, 32, 33), (box.fractionMultiplier, box.loopLength, box.numLoops));
		// 9 beats are 18 eighth-note slots.
		Assert.Equal((48, 9F, 50), (box.noteLocations[1, 1], box.noteLengths[1, 1], box.noteLocations[1, 19]));
	}

	[Fact]
	public void BuildNoteArraysSwapsLengthsWhereAnEarlierLoopHoldsTheSlot() {
		Play();
		Assert.Equal(new[] { 3F, 3F, 4F }, new[] { 1, 4, 13 }.Select(slot => box.noteLengths[2, slot]));
	}

	[Fact]
	public void BuildNoteArraysWrapsALengthLongerThanTheLoop() {
		// The slider fields are set directly, without clicks, before Play reads them.
		box.initialLengthSliderValue = 16;
		box.loopLengthSliderValue = 8;
		Play();
		Assert.Equal((0, 41, 3F), (box.noteLocations[2, 1], box.noteLocations[3, 1], box.noteLengths[3, 1]));
	}

	[Theory]
	[InlineData(0, 40, 41)]
	[InlineData(0, 47, 48)]
	[InlineData(0, 41, 43)]
	[InlineData(7, 54, 55)]
	[InlineData(7, 52, 54)]
	public void GetNextNoteStepsAHalfToneAfterTheThirdAndSeventh(int key, int note, int next) {
		Assert.Equal(next, box.GetNextNote(key, note));
	}

	[Fact]
	public void PlaybackLayersTheLoopsAndFadesEachNote() {
		Play();
		// 2.6 seconds is 166.4 frames of 1/64 second, which Wait rounds to 166.
		player.Wait(2.6F);
		Assert.Equal(Math.Pow(0.8, 19), box.noteSource[40].volume, 4);
		Assert.Equal(1F, box.noteSource[41].volume);
		player.Wait(5.5F);
		// The expected times step by 2 seconds, four beats each at tempo 120, and two samples
		// start together at 8.0.
		Assert.Equal(new[] { (0.0, "040"), (2.0, "041"), (4.0, "043"), (6.0, "045"), (8.0, "040"), (8.0, "047") }, Played());
		Assert.Equal("beat = 17: Loop 2, beat in loop 1", box.displayText);
	}

	[Fact]
	public void UpdateMapsLoopEndsAndRepeatsPastTheLastLoop() {
		Play();
		// The loop length slider raised after Play leaves the loops laid out at Play.
		player.Click(399, 300);
		player.Wait(7.5F);
		Assert.Equal("beat = 16: Loop 1, beat in loop 16", box.displayText);
		player.Wait(80.5F);
		Assert.Equal("beat = 177: Loop 11, beat in loop 1", box.displayText);
	}

	[Fact]
	public void PlotDrawsEachNotePlayedByItsSlotAndPitch() {
		Play();
		player.Wait(9);
		// Width 40 separates the plotted note boxes from the other boxes drawn.
		var boxes = GUI.drawn.Where(c => c.kind == "Box" && c.rect.width == 40).ToArray();
		Assert.Equal(new[] { "4", "4", "4", "4", "3" }, boxes.Select(c => c.text));
		Assert.Equal((445F, 700F), (boxes[0].rect.x, boxes[0].rect.y));
	}

	[Fact]
	public void StopEndsPlayback() {
		Play();
		player.Wait(1);
		player.Click(130, 190);
		player.Wait(3);
		// Only the note started at Play sounds; after the click at (130, 190) no more Play lines
		// are printed.
		Assert.Single(Played());
	}

	[Fact]
	public void LinkOpensItsUrl() {
		player.Click(225, 487);
		Assert.Contains("OpenURL http://musicbox-author.example/mmb-video", output.ToString());
	}
}
