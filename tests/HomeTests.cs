/*
 * Checks the home catalogue, the store screens, the toolbar and the chapter picker through a
 * Session's screen text, mostly for a default player. Count tallies how often a literal text
 * occurs and is used where one book shows up in several tag rows.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Purchasing;

public class HomeTests
{
    /// <summary>
    /// Regex.Escape makes the text match literally, so quotes, dots and slashes count as
    /// themselves. Matches don't overlap.
    /// </summary>
    static int Count(string screen, string text) { return Regex.Matches(screen, Regex.Escape(text)).Count; }

    [Fact]
    public void Home_ShowsARowPerTag_WithATilePerBook_ItsCoverAndSavedProgress()
    {
        // book1 appears in both the Mystery and New rows, so its title, cover and progress slider
        // each occur twice.
        using var game = new Session(playerJson: PlayTests.Reader("{'currentChapter':'book1_ch1'}"));
        var home = game.Do();
        Assert.True(game.Logged("Loaded Book Player Data:book1"));
        Assert.Contains("categoryTemplate/categoryTitle: \"Mystery\"", home);
        Assert.Contains("categoryTemplate/categoryTitle: \"New\"", home);
        Assert.Equal(2, Count(home, "chapterSelectionTemplate/Text: \"The Letter\""));
        Assert.Equal(2, Count(home, "chapterSelectionTemplate/RawImage: texture=book1"));
        Assert.Equal(2, Count(home, "chapterSelectionTemplate/Slider: slider=0.33"));

        // A null book record still lets the picker open and offer Play.
        using var unread = new Session(playerJson: PlayTests.Reader("null"));
        Assert.Contains("playChapterButton/Text: \"Play\"", unread.Do("click chapterSelectionTemplate"));
    }

    [Fact]
    public void StorePrices_TheSalesStoreOverridesTheCataloguePrice_OnThePurchaseScreen()
    {
        using var game = new Session();
        // The keys store lists only key items, with their prices.
        var keys = game.Do("click purchaseKeysButton");
        // Without Singleline, .* stops at a newline, so each price must sit on the line right
        // after its label.
        Assert.Matches("label: \"1 Key\"\n.*price: \"\\$0.99\"", keys);
        Assert.Matches("label: \"5 Keys\"\n.*price: \"\\$2.99\"", keys);
        Assert.DoesNotContain("Gems\"", keys);
    }

    [Fact]
    public void Toolbar_ShowsAndFollowsBalances_OpensPurchaseAndAccountScreens_AndHomeClosesThePicker()
    {
        using var game = new Session();
        var home = game.Do();
        // Default balances are 10 gems and 1 key.
        Assert.Contains("toolbarPanel/gems: \"10\"", home);
        Assert.Contains("toolbarPanel/keys: \"1\"", home);
        var gems = game.Do("click purchaseGemsButton");
        Assert.Contains("\"50 Gems\"", gems);
        // The button's own name is stripped first so that the check sees no key items in the gem
        // store.
        Assert.DoesNotContain("Key", gems.Replace("purchaseKeysButton", ""));
        Assert.Contains("\"5 Keys\"", game.Do("click closeButton", "click purchaseKeysButton"));
        // AppStore.Pays lets the purchase go through. Buying from itemTemplate raises the
        // toolbar's keys from 1 to 2 after the store closes.
        AppStore.Pays = true;
        Assert.Contains("toolbarPanel/keys: \"2\"", game.Do("click itemTemplate", "click closeButton"));
        Assert.Contains("accountScreenUI/closeButton", game.Do("click settingsButton"));
        Assert.Contains("chapterLoadModalUI", game.Do("click closeButton", "click chapterSelectionTemplate"));
        // Home closes the chapter picker opened from the catalogue.
        Assert.DoesNotContain("chapterLoadModalUI", game.Do("click homeButton"));
    }

    [Fact]
    public void ChapterPicker_ShowsAPanelPerChapter_FollowsTheSwipe_AndTheBackgroundClosesIt()
    {
        using var game = new Session();
        var picker = game.Do("click chapterSelectionTemplate");
        // Each chapter has its own panel with title, description, cover, number and total. The
        // question mark is escaped so the regex takes it literally.
        Assert.Matches("chapterTitle: \"The Letter\"\n.*chapterDescription: \"A letter waits on your doorstep.\"\n.*chapterImage: texture=book1\n.*chapterNumber: \"Chapter 1\"\n.*chapterTotal: \"of 2\"", picker);
        Assert.Matches("chapterTitle: \"The Sister\"\n.*chapterDescription: \"Who wrote it\\?\"\n.*chapterImage: texture=book1\n.*chapterNumber: \"Chapter 2\"\n.*chapterTotal: \"of 2\"", picker);
        Assert.Contains("playChapterButton/Text: \"Play\"", picker);
        // The carousel index selects the panel: 1 is chapter 2, which is Locked for this player,
        // and 0 brings back Play.
        Assert.Contains("playChapterButton/Text: \"Locked\"", game.Do("scroll carousel 1"));
        Assert.Contains("playChapterButton/Text: \"Play\"", game.Do("scroll carousel 0"));
        // A click on the background closes the picker.
        Assert.DoesNotContain("chapterLoadModalUI", game.Do("click backgroundPanel"));
    }
}
