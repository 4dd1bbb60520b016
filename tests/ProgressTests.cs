/*
 * Plays chapter 1 up to the name card, then starts a second Session from the first one's saved
 * JSON. The second must resume at a09 with the name and background restored, without rerunning
 * earlier cards or the chapter start.
 */
using UnityEngine;

/// <summary>Progress written as the reader plays, and a reopened book resuming there.</summary>
public class ProgressTests
{
    [Fact]
    public void Progress_TheCardAndNameAreSaved_TheSliderMoves_AndReopeningResumesAtTheSavedCard()
    {
        string saved;
        using (var first = new Session())
        {
            // The slider reads 0 before play and 0.33 once a09 is saved.
            Assert.Contains("chapterSelectionTemplate/Slider: slider=0\n", first.Do("screen"));
            first.Play();
            first.TapTo("a08");
            first.Do("type input Ann", "click completeButton", "wait 2");
            saved = first.Saved;
            Assert.Contains("\\\"currentCard\\\":\\\"a09\\\"", saved);
            Assert.Contains("\\\"player_name\\\":\\\"Ann\\\"", saved);
            // Progress is also copied to PlayerPrefs under the chapter id.
            Assert.Contains("\"currentCard\":\"a09\"", PlayerPrefs.GetString("book1_ch1"));
        }
        using var again = new Session(playerJson: saved);
        Assert.Contains("chapterSelectionTemplate/Slider: slider=0.33\n", again.Do("screen"));
        var screen = again.Play();
        Assert.Contains("dialogueBox/text: \"Hello, Ann! Is that letter for you?\"", screen);
        Assert.Contains("backgroundRawTemplate: texture=bg_street", screen);
        Assert.False(again.Logged("Executed Card: a08 "));
        Assert.False(again.Logged("Start Chapter"));
    }
}
