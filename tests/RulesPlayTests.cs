/*
 * Tests chapter-selection and start-up rules against a running Session. The rules covered are the
 * picker's Play/Locked label and cost panel as the carousel index and book progress change, the
 * chapter the data pipeline chooses to load, and the card a chapter starts on. Helpers find live
 * components, read private fields by reflection and build a two-chapter book. Each test owns its
 * Session through a using declaration, so the data folder and log hook are released when it ends.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class RulesPlayTests
{
    /// <summary>
    /// Searches the children of every active root object, inactive ones included, and returns the
    /// first match; First throws when there is none.
    /// </summary>
    static T Find<T>() where T : Component
    {
        return GameObject.GetRootGameObjects().Where(r => r.activeInHierarchy).SelectMany(r => r.GetComponentsInChildren<T>(true)).First();
    }

    /// <summary>
    /// Reads a non-public instance field by name; a wrong name makes GetField return null so
    /// GetValue throws, and a wrong T makes the cast throw.
    /// </summary>
    static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    /// <summary>
    /// A null current chapter leaves runtimeData null, meaning no progress in the book; finished is
    /// then ignored.
    /// </summary>
    static BookData Book(string current, bool finished)
    {
        return new BookData {
            id = "book1", chapters = new List<ChapterData> { new ChapterData { id = "book1_ch1" }, new ChapterData { id = "book1_ch2" } },
            runtimeData = current == null ? null : new RuntimeBookData { currentChapter = current, currentChapterFinished = finished } };
    }

    [Fact]
    public void ChapterPicker_PlayLockedAndCostPanel_FollowProgressAndOwnedChapters()
    {
        using var game = new Session();
        var picker = Find<ChapterLoadModalUI>();
        // Moves the carousel only when an index is given, runs half a second of frames so the
        // picker reacts, then reports "index:label" with "+cost" when the cost panel is shown.
        string At(int? index)
        {
            if (index.HasValue) picker.carousel.carouselIndex.Value = index.Value;
            FrameLoop.RunSeconds(0.5f);
            return picker.carousel.carouselIndex.Value + ":" + picker.playChapterButton.GetComponentInChildren<Text>().text + (picker.CostPanel.activeSelf ? "+cost" : "");
        }
        // Opened within a frame, as a tap in the engine is.
        string Open(string current, bool finished) { FrameLoop.Post(() => picker.Setup(Book(current, finished))); return At(null); }

        Assert.Equal("0:Play", Open("book1_ch1", false));
        // With the first chapter unfinished, scrolling to the second shows it locked.
        Assert.Equal("1:Locked", At(1));
        // Finishing the first chapter makes the picker open on the second, playable but unowned,
        // so the cost panel shows.
        Assert.Equal("1:Play+cost", Open("book1_ch1", true));
        Assert.Equal("0:Locked", At(0));
        Assert.Equal("1:Play+cost", Open("book1_ch2", false));
        Assert.Equal("0:Locked", At(0));
        // An inventory item whose ChapterId custom data names the second chapter makes it owned,
        // so reopening shows Play with no cost panel.
        Field<RuntimePlayerData>(picker, "playerData").inventory.Add(new ItemInstance { CustomData = new Dictionary<string, string> { ["ChapterId"] = "book1_ch2" } });
        Assert.Equal("1:Play", Open("book1_ch1", true));
    }

    [Fact]
    public void ChapterPicker_AClosedOpeningNoLongerFollowsTheIndex()
    {
        using var game = new Session();
        var picker = Find<ChapterLoadModalUI>();
        var single = new BookData { id = "one", chapters = new List<ChapterData> { new ChapterData { id = "one_ch1" } } };
        // The first opening uses a one-chapter book and is closed by clicking the background
        // before the second opening.
        FrameLoop.Post(() => picker.Setup(single).Subscribe());
        game.Do("wait 1", "click backgroundPanel");
        FrameLoop.Post(() => picker.Setup(Book(null, false)).Subscribe());
        // Index 1 exists only in the second book, so the Locked label with no logged error shows
        // the closed opening no longer reacts.
        game.Do("wait 1", "scroll carousel 1");
        Assert.Equal("Locked", picker.playChapterButton.GetComponentInChildren<Text>().text);
        Assert.False(game.Logged("[error]"));
    }

    [Fact]
    public void LatestChapter_IsTheNextWhenFinished_TheCurrentWhenNot_TheFirstWithoutProgress_AndNoNextThrows()
    {
        using var game = new Session();
        var pipeline = Field<DataPipeline>(Find<LoadAssetTests>(), "datapipeline");
        string Latest(string current, bool finished)
        {
            pipeline.LoadLatestUserChapterFromBook(Book(current, finished));
            // The chosen chapter is the text after ": " on the last "Begin Loading: " log line.
            return game.Log.Last(line => line.Contains("Begin Loading: ")).Split(": ")[1];
        }
        Assert.Equal("book1_ch2", Latest("book1_ch1", true));
        Assert.Equal("book1_ch2", Latest("book1_ch2", false));
        Assert.Equal("book1_ch1", Latest(null, false));
        // Finishing the last chapter leaves nothing to load, so the call throws with this message.
        Assert.Equal("No next chapter found", Assert.Throws<Exception>(() => Latest("book1_ch2", true)).Message);
    }

    /// <summary>
    /// Plays book1_ch1 with the given saved chapter record and returns the first executed card,
    /// tagged "(not found)" when the saved card could not be found.
    /// </summary>
    static string FirstCard(string chapter)
    {
        using var game = new Session(playerJson: PlayTests.Reader("{'currentChapter':'book1_ch1','properties':{'player_name':'Ann'}}", chapter));
        game.Play();
        return game.Executed.First() + (game.Logged("[error] Unable to find current card") ? " (not found)" : "");
    }

    [Fact]
    public void StartingCard_IsTheSavedOne_OnlyWhenTheManifestHasItAndTheChapterIsUnfinished()
    {
        Assert.Equal("a17", FirstCard("{'id':'book1_ch1','currentCard':'a17'}"));
        // A saved card missing from the manifest falls back to the first card and logs an error.
        Assert.Equal("a01 (not found)", FirstCard("{'id':'book1_ch1','currentCard':'zz'}"));
        // A finished chapter starts from its first card even with a saved card.
        Assert.Equal("a01", FirstCard("{'id':'book1_ch1','currentCard':'a17','isFinished':true}"));
        var unreadable = JObject.Parse(PlayTests.Reader("{'currentChapter':'book1_ch1'}"));
        // The chapter's saved record is replaced by text that is not valid JSON; play must still
        // start at the first card.
        unreadable["UserData"]["book1_ch1"] = new JObject { ["Value"] = "{oops" };
        using var game = new Session(playerJson: unreadable.ToString());
        game.Play();
        Assert.Equal("a01", game.Executed.FirstOrDefault());
    }
}
