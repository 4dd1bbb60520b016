/*
 * Drives the purchase, upsell and account screens through Session commands. It checks the rendered
 * screen text, the log and the saved player file. Each new Session sets AppStore.Pays to false, so
 * purchases go unpaid until a test sets it to true.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class ShopTests
{
    [Fact]
    public void PurchaseScreen_ShowsTheStoresKeyOrGemItems_UnpaidGrantsNothing_APaidReceiptIsValidatedAndGrows()
    {
        using var game = new Session();
        var keys = game.Do("click purchaseKeysButton");
        Assert.Contains("label: \"1 Key\"\n/MainCanvas/purchaseScreenUI/itemTemplate/price: \"$0.99\"", keys);
        Assert.Contains("label: \"5 Keys\"\n/MainCanvas/purchaseScreenUI/itemTemplate/price: \"$2.99\"", keys);
        // Splitting on the label path gives one more piece than there are labels, so 3 means
        // exactly two items are listed.
        Assert.Equal(3, keys.Split("itemTemplate/label").Length);

        var gems = game.Do("click closeButton", "click purchaseGemsButton");
        Assert.Contains("label: \"50 Gems\"\n/MainCanvas/purchaseScreenUI/itemTemplate/price: \"$1.99\"", gems);
        Assert.Contains("label: \"150 Gems\"\n/MainCanvas/purchaseScreenUI/itemTemplate/price: \"$3.99\"", gems);
        Assert.Equal(3, gems.Split("itemTemplate/label").Length);

        // An unpaid purchase of the first item grants nothing, so the gem count stays at 10.
        var unpaid = game.Do("click itemTemplate 1", "wait 1");
        Assert.True(game.Logged("[log] Purchase not paid, nothing granted: gems_50"));
        Assert.Contains("toolbarPanel/gems: \"10\"", unpaid);

        AppStore.Pays = true;
        // The paid 150-gem purchase is validated: 10 + 150 = 160 appears in the toolbar and in the
        // saved file under GE.
        var paid = game.Do("click itemTemplate 2", "wait 1");
        Assert.True(game.Logged("[log] Purchase validated: gems_150"));
        Assert.Contains("toolbarPanel/gems: \"160\"", paid);
        Assert.Contains("\"GE\": 160", game.Saved);
    }

    [Fact]
    public void Upsell_SaysWhatIsShort_OpensGemPurchases_AndClosingChoosesNothing()
    {
        using var game = new Session();
        game.Play();
        // Tapping through and entering a name reaches card a12, whose third choice costs gems.
        game.TapTo("a08");
        game.Do("type input Ann", "click completeButton");
        game.TapTo("a12");

        var upsell = game.Do("click choiceTemplate 3");
        // The upsell compares the 15-gem cost with the 10 gems held.
        Assert.Contains("upsellUI/message: \"You need 15 gems, you have 10\"", upsell);
        Assert.Contains("\"Buy Theo a coffee (15 gems)\"", upsell);
        Assert.Contains("choiceTemplate: [button, not interactable]", upsell);

        Assert.Contains("label: \"50 Gems\"", game.Do("click purchaseButton"));
        // The first close leaves the purchase screen and the second leaves the upsell; no a13
        // afterwards shows closing chose nothing.
        var closed = game.Do("click closeButton", "click closeButton", "wait 2");
        Assert.DoesNotContain("upsellUI", closed);
        Assert.DoesNotContain("purchaseScreenUI", closed);
        Assert.DoesNotContain("not interactable", closed);
        Assert.Contains("dialogueBox/text: \"Well?\"", closed);
        Assert.False(game.Logged("Executed Card: a13 "));
    }

    [Fact]
    public void AccountSettings_OpensAndCloses_AndItsAudioSwitchIsKeptBetweenStarts_OffPausesTheSoundAtAChapterStart()
    {
        using var game = new Session();
        Assert.Contains("accountScreenUI/audioToggle/slider: slider=1", game.Do("click settingsButton"));
        Assert.Contains("audioToggle/slider: slider=0", game.Do("click toggleButton"));
        Assert.DoesNotContain("accountScreenUI", game.Do("click closeButton"));
        game.Play();
        Assert.True(game.Logged("Executed Card: a01 "));
        // With audio switched off, starting a chapter leaves AudioListener paused.
        Assert.True(AudioListener.pause);

        // A fresh Player started over the same data folder still shows the switch off, so the
        // setting was saved.
        new Player().StartGame();
        Assert.Contains("accountScreenUI/audioToggle/slider: slider=0", game.Do("wait 2", "click settingsButton"));
        Assert.Contains("audioToggle/slider: slider=1", game.Do("click toggleButton"));
        game.Do("click closeButton");
        game.Play();
        Assert.False(AudioListener.pause);
    }
}
