/*
 * Plays book1 through a Session from its start, middle or end, and checks the cards run, log
 * lines, keys, ads and the saved player JSON. Reader builds the player.json that a Session starts
 * from. Book reads back book1's RuntimeBookData, which is stored as a JSON string inside UserData
 * and so is parsed twice.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

public class PlayTests
{
    /// <summary>A reader's player.json: book1's saved RuntimeBookData, a saved chapter's data, 10 gems and the keys.</summary>
    internal static string Reader(string book, string chapter = null, int keys = 1, string owned = null)
    {
        // Each UserData entry holds its record as a string under Value. The book is keyed book1,
        // and a chapter is keyed by the id inside its own JSON.
        var data = new JObject { ["book1"] = new JObject { ["Value"] = book } };
        if (chapter != null) data[(string)JObject.Parse(chapter)["id"]] = new JObject { ["Value"] = chapter };
        var inventory = new JArray();
        // owned adds one ChapterAccess inventory item naming a chapter; the ads test uses it for
        // book1_ch2.
        if (owned != null) inventory.Add(new JObject { ["ItemId"] = "ChapterAccess", ["ItemInstanceId"] = "1", ["CustomData"] = new JObject { ["ChapterId"] = owned } });
        // Gems are fixed at 10, and keys default to 1.
        return new JObject { ["UserData"] = data, ["Inventory"] = inventory, ["VirtualCurrency"] = new JObject { ["GE"] = 10, ["KE"] = keys } }.ToString();
    }

    static JObject Book(Session game) { return JObject.Parse((string)JObject.Parse(game.Saved)["UserData"]["book1"]["Value"]); }

    [Fact]
    public void PlayAChapter_LoadsItThenPlaysItsCardsInOrder_AndAtTheEndSavesTheFinishAndReopensThePicker()
    {
        // With chapter 1 finished and no keys, Play shows the key upsell, and nothing begins
        // loading.
        using (var broke = new Session(playerJson: Reader("{'currentChapter':'book1_ch1','currentChapterFinished':true}", keys: 0)))
        {
            Assert.Contains("upsellUI/message: \"You need 1 keys, you have 0\"", broke.Play());
            Assert.False(broke.Logged("Begin Loading"));
        }
        using var game = new Session();
        // By default chapter 1 loads with its characters and opens on its title narration. No ad
        // is shown.
        Assert.Contains("narrationUI/text: \"Chapter 1: The Letter\"", game.Play());
        Assert.True(game.Logged("Begin Loading: book1_ch1") && game.Logged("Add Character: THEO") && game.Logged("Completed Loading Chapter:book1_ch1"));
        Assert.False(game.Logged("Advertisement shown"));
        // The scripted inputs answer each interactive card on the way: the name at a08, a choice
        // at a12, then the presets, asset creation and outfit.
        game.TapTo("a08");
        game.Do("type input Ann", "click completeButton");
        game.TapTo("a12");
        game.Do("click choiceTemplate 2");
        game.TapTo("a33");
        game.Do("click presetButtonTemplate", "click confirmButton", "click presetButtonTemplate", "click confirmButton");
        game.Do("click assetButtonTemplate", "click doneButton", "click outfitButtonTemplate", "click selectionButton");
        game.TapTo("a39");
        // The last two taps finish a39 and end the chapter.
        var end = game.Do("tap", "tap");
        // The first nine cards run in manifest order, and a39 is the last card run.
        Assert.Equal(new[] { "a01", "a02", "a03", "a04", "a05", "a06", "a07", "a08", "a09" }, game.Executed.Take(9));
        Assert.Equal("a39", game.Executed.Last());
        // The finish is saved both as a Completed entry and as currentChapterFinished in book1's
        // data. The catalogue then returns with the picker offering Play.
        Assert.Contains("book1_ch1", JObject.Parse(game.Saved)["Completed"].Values<string>());
        Assert.True((bool)Book(game)["currentChapterFinished"]);
        Assert.Contains("bookCatalogueUI/contentPanel", end);
        Assert.Contains("chapterLoadModalUI/playChapterButton/Text: \"Play\"", end);
    }

    [Fact]
    public void LeaveAChapter_HomeStopsPlay_AndTheCatalogueReturnsWithThePicker()
    {
        using var game = new Session();
        game.Play();
        // Home during play logs Clear runtime data and goes back to the catalogue. No card runs
        // after a06.
        Assert.Contains("narrationUI", game.TapTo("a06"));
        var home = game.Do("click homeButton", "tap", "tap");
        Assert.True(game.Logged("Clear runtime data"));
        Assert.DoesNotContain("narrationUI", home);
        Assert.DoesNotContain("gameOverlayUI", home);
        Assert.Contains("bookCatalogueUI/contentPanel", home);
        Assert.Contains("chapterLoadModalUI/playChapterButton/Text: \"Play\"", home);
        Assert.Equal("a06", game.Executed.Last());
    }

    [Fact]
    public void NextChapter_AfterTheFinishTheNextIsSelectedAndPlayable_TheFirstIsLocked_AndTheSliderKeepsTheProgress()
    {
        // The saved current card is a39, so one tap runs only a39 and ends chapter 1, with the
        // slider at 0.67.
        using var game = new Session(playerJson: Reader("{'currentChapter':'book1_ch1','properties':{'player_name':'Ann'}}", "{'id':'book1_ch1','currentCard':'a39'}"));
        game.Play();
        var picker = game.Do("tap");
        Assert.Equal(new[] { "a39" }, game.Executed);
        Assert.Contains("playChapterButton/Text: \"Play\"", picker);
        Assert.Contains("chapterSelectionTemplate/Slider: slider=0.67", picker);
        // With chapter 1 finished, its panel is Locked and chapter 2's offers Play.
        Assert.Contains("playChapterButton/Text: \"Locked\"", game.Do("scroll carousel 0"));
        // Starting chapter 2 spends the one key, taking KE from 1 to 0. The saved player name
        // appears in its dialogue.
        game.Do("scroll carousel 1", "click playChapterButton", "wait 4");
        Assert.True(game.Logged("Begin Loading: book1_ch2"));
        Assert.Equal(0, (int)JObject.Parse(game.Saved)["VirtualCurrency"]["KE"]);
        Assert.Contains("\"Good morning, Ann", game.TapTo("b04"));
        // Leaving chapter 2 by Home keeps the slider at 0.67.
        Assert.Contains("chapterSelectionTemplate/Slider: slider=0.67", game.Do("click homeButton", "tap", "tap"));

        // In a title copy without book1_ch2, loading it logs Couldn't open file and leaves the
        // reader at the catalogue. The picker still offers Play.
        var title = RulesCardTests.CopyTitle();
        Directory.Delete(Path.Combine(title, "chapters", "book1_ch2"), true);
        using (var missing = new Session(title, playerJson: Reader("{'currentChapter':'book1_ch1','currentChapterFinished':true}")))
        {
            Assert.Contains("bookCatalogueUI/contentPanel", missing.Play());
            Assert.True(missing.Logged("Couldn't open file"));
            Assert.Contains("playChapterButton/Text: \"Play\"", missing.Do("click chapterSelectionTemplate"));
        }
        Directory.Delete(title, true);
    }

    [Fact]
    public void RestartABook_CancelChangesNothing_ConfirmTellsTheServiceAndPlaysFromTheFirstCard()
    {
        // Cancel leaves Saved exactly as before. Confirm logs restart book, counts one restart for
        // book1, keeps player_name and runs again from a01.
        using var game = new Session(playerJson: Reader("{'currentChapter':'book1_ch1','properties':{'player_name':'Ann'}}", "{'id':'book1_ch1','currentCard':'a17'}"));
        var saved = game.Saved;
        Assert.Contains("restartBookPanel/cancel", game.Do("click chapterSelectionTemplate", "click chapterRestartButton"));
        Assert.DoesNotContain("restartBookPanel", game.Do("click cancel"));
        Assert.Equal(saved, game.Saved);
        game.Do("click chapterRestartButton", "click restartBook", "wait 4");
        Assert.True(game.Logged("restart book"));
        Assert.Equal(1, (int)JObject.Parse(game.Saved)["Restarts"]["book1"]);
        Assert.Equal("Ann", (string)Book(game)["properties"]["player_name"]);
        Assert.Equal("a01", game.Executed.First());
    }

    [Fact]
    public void Ads_InitialisedAtStart_ShownForALaterChapterStartedFresh_NotWhenResumed()
    {
        // book1_ch2 is current and owned. Ads are set up when the Session starts, and one is shown
        // only once a fresh start plays; resuming at b03 shows none.
        const string book = "{'currentChapter':'book1_ch2','properties':{'player_name':'Ann'}}";
        using (var fresh = new Session(playerJson: Reader(book, owned: "book1_ch2")))
        {
            Assert.True(fresh.Logged("Advertisement initialized"));
            Assert.False(fresh.Logged("Advertisement shown"));
            fresh.Play();
            Assert.True(fresh.Logged("Advertisement shown"));
        }
        using var resumed = new Session(playerJson: Reader(book, "{'id':'book1_ch2','currentCard':'b03'}", owned: "book1_ch2"));
        resumed.Play();
        Assert.Equal("b03", resumed.Executed.First());
        Assert.False(resumed.Logged("Advertisement shown"));
    }
}
