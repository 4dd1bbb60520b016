/*
 * Checks chapter 1 by playing it through a Session, which starts fresh or resumes from the player
 * JSON that ResumeAt builds. Each test drives play with taps, clicks, typing and waits through Do
 * and TapTo. It then checks the returned screen text, components found through All, the sequence
 * of executed entries and the saved data. Each Session is disposed by a using statement.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>The cards of stubs/Title's chapter 1, played as a reader plays them.</summary>
public class CardTests
{
    /// <summary>A reader's data saved at a card of chapter 1 (book properties as JSON), so play resumes there.</summary>
    internal static string ResumeAt(string card, string properties = "{'player_name':'Ann'}", string owned = null, int gems = 10)
    {
        // Callers write the properties with single quotes, which are turned into double quotes
        // here. Both book entries carry JSON inside a string Value, so ResumeAt("a31") stores
        // {"currentChapter":"book1_ch1","properties":{"player_name":"Ann"}} as text. With owned
        // left null, ReadOnlyData is null; otherwise it has one entry, whose Value is "1".
        return JsonConvert.SerializeObject(new
        {
            DataVersion = 1,
            VirtualCurrency = new { GE = gems, KE = 1 },
            ReadOnlyData = owned == null ? null : new Dictionary<string, object> { [owned] = new { Value = "1" } },
            UserData = new Dictionary<string, object>
            {
                ["book1"] = new { Value = "{\"currentChapter\":\"book1_ch1\",\"properties\":" + properties.Replace('\'', '"') + "}" },
                ["book1_ch1"] = new { Value = "{\"id\":\"book1_ch1\",\"currentCard\":\"" + card + "\"}" },
            },
        });
    }

    internal static IEnumerable<T> All<T>(bool inactive = true) where T : Component
    {
        // Only roots that are active in the hierarchy are searched, so an inactive root's
        // components are left out even when inactive is true.
        return GameObject.GetRootGameObjects().Where(r => r.activeInHierarchy).SelectMany(r => r.GetComponentsInChildren<T>(inactive));
    }

    [Fact]
    public void Dialogue_ShowsSpeakerNameAndText_HintsWhenIdle_AndAChosenOptionJumpsAndIsSaved()
    {
        using var game = new Session();
        game.Play();
        game.TapTo("a08");
        // The name screen comes before the greeting, so a name must be typed and completed before
        // the dialogue can be checked.
        var screen = game.Do("type input Ann", "click completeButton");
        Assert.Contains("dialogueBox/text: \"Hello, Ann! Is that letter for you?\"", screen);
        Assert.Contains("dialogueBox/nameText: \"Theo\"", screen);
        Assert.Contains("maleRawConfig/bodyBase: texture=body", screen);
        Assert.DoesNotContain("Tap to continue", screen);
        // The hint is not on screen right after the line appears, and shows only once five idle
        // seconds have passed.
        Assert.Contains("tapToContinue/Text: \"Tap to continue\"", game.Do("wait 5"));
        Assert.Contains("dialogueBox/nameText: \"Ann\"", game.TapTo("a11"));
        screen = game.TapTo("a12");
        Assert.Contains("choiceTemplate/Text: \"Say goodbye\"", screen);
        Assert.Contains("choiceTemplate/Text: \"Buy Theo a coffee (15 gems)\"", screen);
        // Option 3 costs 15 gems against the 10 this reader has, so choosing it brings up the
        // shortage message instead of jumping.
        Assert.Contains("\"You need 15 gems, you have 10\"", game.Do("click choiceTemplate 3"));
        screen = game.Do("click closeButton", "click choiceTemplate 1", "wait 1");
        Assert.Contains("dialogueBox/nameText: \"Theo (whispering)\"", screen);
        Assert.DoesNotContain("choiceTemplate", screen);
        // The first 11 executed entries come before a12. After that the record holds the card, the
        // chosen option "1" and the card the option jumped to.
        Assert.Equal(new[] { "a12", "1", "a14" }, game.Executed.Skip(11));
        // Saved is checked for the escaped form of "a12":"1", because the chapter's properties are
        // saved as JSON inside a string.
        Assert.Contains("\\\"a12\\\":\\\"1\\\"", game.Saved);

        // An empty property object gives a reader with no player_name.
        using var nameless = new Session(playerJson: ResumeAt("a10", "{}"));
        nameless.Play();
        Assert.Contains("dialogueBox/text: \"It has no stamp.\"", nameless.Do("wait 2"));
    }

    [Fact]
    public void NarrationAndTitle_ShowTheTextUntilATap_AndTheBoxStaysOpenOnlyBetweenCardsOfTheSameKind()
    {
        using var game = new Session();
        Assert.Contains("narrationUI/text: \"Chapter 1: The Letter\"", game.Play());
        var box = All<NarrationUI>().First().GetComponent<CanvasGroup>();
        Assert.Contains("narrationUI/text: \"Chapter 1: The Letter\"", game.Do("wait 3"));
        // A tap, looked at 0.1 s later: a box that closed and reopened would be fading.
        FrameLoop.Tap();
        game.Do("wait 0.1");
        // Full alpha 0.1 s after the tap shows the box stayed open between the two narration
        // cards.
        Assert.Equal(1f, box.alpha);
        Assert.Contains("narrationUI/text: \"A short placeholder story\"", game.Do("wait 1"));
        // Tapping past the narration onto a card of another kind closes the box.
        Assert.DoesNotContain("narrationUI", game.Do("tap"));
        Assert.Contains("narrationUI/text: \"The rain has stopped. A letter waits on your doorstep.\"", game.TapTo("a06"));
        FrameLoop.Tap();
        game.Do("wait 0.1");
        Assert.Equal(1f, box.alpha);
        Assert.Contains("narrationUI/text: \"Someone is walking up the street.\"", game.Do("wait 1"));
        Assert.DoesNotContain("narrationUI", game.Do("tap"));
    }

    [Fact]
    public void Backgrounds_ShowPlacedScaledAndFadedIn_SkipAnUnloadedOne_ReplaceThePreviousAndAreRemoved()
    {
        using (var fresh = new Session())
        {
            fresh.Play();
            var screen = fresh.TapTo("a06");
            // Exactly one line of the screen may name the background template, so only one
            // background is shown at a time.
            Assert.Single(screen.Split('\n'), l => l.Contains("backgroundRawTemplate"));
            Assert.Contains("backgroundRawTemplate: texture=bg_street", screen);
        }
        using var game = new Session(playerJson: ResumeAt("a31"));
        var shown = game.Play();
        Assert.Single(shown.Split('\n'), l => l.Contains("backgroundRawTemplate"));
        Assert.Contains("backgroundRawTemplate: texture=bg_room", shown);
        var room = All<BackgroundImageUI>().First().loadedBackgrounds["bg_room"];
        // The room background is scaled to 1/1.2 (about 0.833). Its x position is minus a tenth of
        // its width, checked to one decimal place.
        Assert.Equal(1 / 1.2f, room.localScale.x, 3);
        Assert.Equal(-room.rect.width * 0.1f, room.anchoredPosition.x, 1);
        Assert.Equal(1f, room.GetComponent<CanvasGroup>().alpha);
        game.TapTo("a33");
        // These clicks pass the cards between a33 and a37, so that play can reach a37.
        game.Do("click presetButtonTemplate", "click confirmButton", "click presetButtonTemplate", "click confirmButton",
            "click doneButton", "click outfitButtonTemplate", "click selectionButton");
        Assert.Contains("backgroundRawTemplate: texture=bg_room", game.TapTo("a37"));
        Assert.DoesNotContain("backgroundRawTemplate", game.TapTo("a38"));
    }

    [Fact]
    public void Music_TheBundlesClipPlaysLooping_AndStopsById()
    {
        using var game = new Session();
        game.Play();
        Assert.Contains("/StoryRenderer: playing=music_theme", game.TapTo("a06"));
        Assert.True(All<StoryRenderer>().First().GetComponent<AudioSource>().loop);
        game.TapTo("a08");
        game.Do("type input Ann", "click completeButton");
        game.TapTo("a12");
        game.Do("click choiceTemplate 2");
        Assert.Contains("playing=music_theme", game.TapTo("a25"));
        // Card a30 stops the music, so no line reports playing.
        Assert.DoesNotContain("playing=", game.TapTo("a30"));
    }

    [Fact]
    public void Branches_JumpToLabels_AndGotosCompareBookProperties()
    {
        // Setting a12 to '2' decides which way the gotos after a14 go.
        using var game = new Session(playerJson: ResumeAt("a14", "{'player_name':'Ann','a12':'2'}"));
        game.Play();
        game.TapTo("a26");
        // Label names such as talked and gt appear in the executed record between the card ids,
        // showing where each branch jumped.
        Assert.Equal(new[] { "a14", "a15", "talked", "a17", "a18", "name_ok", "a20", "a21", "asked", "a22", "gt", "a24", "a25", "lt", "a26" },
            game.Executed.Take(15));
    }

    [Fact]
    public void ReadersName_CompleteShowsOnlyForANonEmptyName_AndTheNameIsSavedAndUsed()
    {
        using var game = new Session();
        game.Play();
        var screen = game.TapTo("a08");
        Assert.Contains("playerNameUI/input: input=\"\"", screen);
        Assert.DoesNotContain("completeButton", screen);
        Assert.Contains("playerNameUI/completeButton: [button]", game.Do("type input Ann"));
        // Clearing the input hides the complete button again.
        Assert.DoesNotContain("completeButton", game.Do("type input"));
        screen = game.Do("type input Ann", "click completeButton");
        Assert.DoesNotContain("playerNameUI", screen);
        Assert.Contains("\"Hello, Ann! Is that letter for you?\"", screen);
        Assert.Contains("\\\"player_name\\\":\\\"Ann\\\"", game.Saved);
    }

    [Fact]
    public void CardsThatOnlyPass_EachEndAfterAFrame()
    {
        var frames = new Dictionary<string, int>();
        // Keeps the frame of each log line, and a repeated line overwrites the earlier frame.
        Action<string> frame = line => frames[line] = FrameLoop.Frame;
        Debug.Logged += frame;
        try
        {
            using var game = new Session(playerJson: ResumeAt("a26", "{'player_name':'Ann','a12':'2'}"));
            game.Play();
            Assert.Equal(new[] { "a26", "a27", "a28", "a29", "a30" }, game.Executed.Take(5));
            // Log lines read "[log] Executed Card: " plus the card id and its data type with
            // CardData joined on, for example "a27 WaitCardData".
            var at = new[] { "a26 SetBookProperty", "a27 Wait", "a28 Shake", "a29 ExitAnimation", "a30 StopMusic" }
                .Select(card => frames["[log] Executed Card: " + card + "CardData"]).ToArray();
            // Zip pairs each card with the one before it, so if a26 logs at frame 10, a27 must log
            // between frames 11 and 13.
            Assert.All(at.Skip(1).Zip(at), pair => Assert.InRange(pair.First - pair.Second, 1, 3));
        }
        finally { Debug.Logged -= frame; }
    }
}
