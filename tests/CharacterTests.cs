/*
 * Drives a whole game Session resumed at the character cards and checks the rendered screen text
 * and the saved player JSON. It covers asset-slot creation at a34, the preset screens at a33, the
 * outfit choice at a35 with gem costs and ownership, and the layered drawing of Theo and the
 * player from a09 to a11. Each test builds its Session from a player.json made by
 * CardTests.ResumeAt and calls Play to reach the card. It then sends scripted input through Do or
 * TapTo and reads the screen text these return. Book data sits inside Saved as an escaped JSON
 * string, so saved values are matched with backslash-escaped quotes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The player character's look, from play resumed at the card that makes it.</summary>
public class CharacterTests
{
    /// <summary>
    /// Keeps only the screen lines on the live player's female config. Outfit previews are drawn
    /// under outfitButtonTemplate/Character, which these lines don't match, so checks on the
    /// player's look ignore them.
    /// </summary>
    static string Player(string screen)
    {
        return string.Join("\n", screen.Split('\n').Where(l => l.StartsWith("/MainCanvas/secondCanvas/Character/femaleRawConfig/")));
    }

    [Fact]
    public void CreateCharacter_OffersEachSlotsAssets_ShowsEachPickAtOnce_AndSavesTheCharacter()
    {
        // The click index picks among all assetButtonTemplate copies on the screen. The textures
        // checked after each click show that 2 lands on a hair option and 6 on a shirt option.
        using var game = new Session(playerJson: CardTests.ResumeAt("a34"));
        var screen = game.Play();
        // Each slot title is followed directly by its first asset button, so every slot lists its
        // own assets under its heading.
        Assert.Contains("\"Hair\"\n/MainCanvas/characterCreationUI/assetButtonTemplate: [button]\n/MainCanvas/characterCreationUI/assetButtonTemplate/Text: \"Long hair\"", screen);
        Assert.Contains("\"Eyes\"\n", screen);
        Assert.Contains("\"Shirt\"\n", screen);
        Assert.Contains("assetButtonTemplate/Text: \"Jacket\"", screen);
        // Before any pick, the first hair asset is already drawn on the player.
        Assert.Contains("femaleRawConfig/hairFront: texture=hair_a", screen);
        // Each pick redraws the player at once, while the creation screen stays up.
        Assert.Contains("femaleRawConfig/hairFront: texture=hair_b", game.Do("click assetButtonTemplate 2"));
        Assert.Contains("femaleRawConfig/shirtFront: texture=shirt_b", game.Do("click assetButtonTemplate 6"));
        // Done leads on to the outfit selection screen. The wait comes before the Saved checks,
        // which expect the picks to be stored.
        Assert.Contains("outfitSelectionUI", game.Do("click doneButton", "wait 1"));
        // Picked slots keep the chosen asset, and the unpicked Eyes slot keeps eyes_a. The Shirt
        // is stored inside a clothing set named default under its own key, not at the top level.
        Assert.Contains("\\\"Hair\\\":\\\"hair_b\\\"", game.Saved);
        Assert.Contains("\\\"Eyes\\\":\\\"eyes_a\\\"", game.Saved);
        Assert.Contains("\\\"-L031c_-H4eapwjRY-OQ\\\":{\\\"name\\\":\\\"default\\\",\\\"Shirt\\\":\\\"shirt_b\\\"}", game.Saved);
    }

    [Fact]
    public void CharacterPresets_EachScreenStartsFromThePreviousResult_AndTheLookIsShownAndSaved()
    {
        // Confirm stays disabled until a preset is picked. Each confirm replaces the list with the
        // next screen's presets, so the second screen offers Raven and no longer Sporty.
        using var game = new Session(playerJson: CardTests.ResumeAt("a33"));
        var screen = game.Play();
        Assert.Contains("presetButtonTemplate/Text: \"Classic\"", screen);
        Assert.Contains("presetButtonTemplate/Text: \"Sporty\"", screen);
        Assert.Contains("confirmButton: [button, not interactable]", screen);
        screen = game.Do("click presetButtonTemplate 2", "click confirmButton");
        Assert.Contains("presetButtonTemplate/Text: \"Raven\"", screen);
        Assert.DoesNotContain("Sporty", screen);
        // After the second confirm the preset UI closes. The player shows hair_b, and the live
        // hair colour equals #1C1C1C.
        screen = game.Do("click presetButtonTemplate 2", "click confirmButton");
        Assert.DoesNotContain("characterPresetUI", screen);
        Assert.Contains("femaleRawConfig/hairFront: texture=hair_b", screen);
        // TryParseHtmlString turns #1C1C1C into a Color. It is compared with the hairFront colour
        // of the first CharacterConfigRaw whose name starts with female.
        ColorUtility.TryParseHtmlString("#1C1C1C", out var raven);
        Assert.Equal(raven, CardTests.All<CharacterConfigRaw>().First(c => c.name.StartsWith("female")).hairFront.color);
        // The wait comes before the checks on Saved, which expect the hair asset and the Base
        // colours of both Hair and Body.
        game.Do("wait 1");
        Assert.Contains("\\\"Hair\\\":\\\"hair_b\\\"", game.Saved);
        Assert.Contains("\\\"Hair\\\":{\\\"Base\\\":\\\"#1C1C1C\\\"}", game.Saved);
        Assert.Contains("\\\"Body\\\":{\\\"Base\\\":\\\"#8D5524\\\"}", game.Saved);
    }

    [Fact]
    public void OutfitChoice_PreviewsEachOutfit_UpsellsAnUnownedPaidOne_SavesTheChoice_BuysOneTheGemsCover_AndAnOwnedOneJumps()
    {
        // Three sessions resume at a35: a default player, one with 30 gems, and one that already
        // owns a35:Gala.
        using (var game = new Session(playerJson: CardTests.ResumeAt("a35")))
        {
            var screen = game.Play();
            // Selection is disabled until an outfit is picked. Each outfit button draws its own
            // preview character, and only the second shows the premium marker.
            Assert.Contains("selectionButton: [button, not interactable]", screen);
            Assert.Contains("outfitButtonTemplate/Character/femaleRawConfig/shirtFront: texture=shirt_a", screen);
            Assert.Contains("outfitButtonTemplate/Character/femaleRawConfig/shirtFront: texture=shirt_b", screen);
            Assert.Equal(new[] { false, true }, CardTests.All<OutfitChoiceButton>(false).Select(b => b.premium.activeSelf));
            screen = game.Do("click outfitButtonTemplate 2");
            Assert.Contains("outfitSelectionUI/outfitName: \"Gala\"", screen);
            Assert.Contains("costPanel/Text: \"20\"", screen);
            // Choosing the unowned 20-gem outfit with 10 gems raises the upsell message instead of
            // moving on.
            Assert.Contains("\"You need 20 gems, you have 10\"", game.Do("click selectionButton"));
            // Closing the upsell and choosing the first outfit plays on to a narration line. The
            // outfit name is stored under the card id a35.
            screen = game.Do("click closeButton", "click outfitButtonTemplate 1", "click selectionButton", "wait 1");
            Assert.Contains("narrationUI/text: \"Comfortable clothes for a long walk.\"", screen);
            Assert.Contains("\\\"a35\\\":\\\"Casual\\\"", game.Saved);
        }
        using (var buyer = new Session(playerJson: CardTests.ResumeAt("a35", gems: 30)))
        {
            buyer.Play();
            Assert.Contains("costPanel/Text: \"20\"", buyer.Do("click outfitButtonTemplate 2"));
            // With 30 gems, choosing Gala spends 20, leaving GE at 10, and records a35:Gala as
            // owned. No upsell appears, and play goes on to the dialogue line.
            var screen = buyer.Do("click selectionButton");
            Assert.Contains("dialogueBox/text: \"Tomorrow I find my sister.\"", screen);
            Assert.DoesNotContain("upsellUI", screen);
            Assert.Contains("\"GE\": 10", buyer.Saved);
            Assert.Contains("\"a35:Gala\"", buyer.Saved);
        }
        using (var owner = new Session(playerJson: CardTests.ResumeAt("a35", owned: "a35:Gala")))
        {
            owner.Play();
            // An owned outfit shows no cost panel, and choosing it leaves GE at the default 10.
            // The player draws shirt_b and play reaches the same dialogue without a36 being run.
            Assert.DoesNotContain("costPanel", owner.Do("click outfitButtonTemplate 2"));
            var screen = owner.Do("click selectionButton");
            Assert.Contains("dialogueBox/text: \"Tomorrow I find my sister.\"", screen);
            Assert.Contains("femaleRawConfig/shirtFront: texture=shirt_b", Player(screen));
            Assert.False(owner.Logged("Executed Card: a36 "));
            Assert.Contains("\"GE\": 10", owner.Saved);
        }
    }

    [Fact]
    public void CharactersInLayers_DrawEveryPartFromTheBundle_WithExpressionsOutfitsAndBaddataForAMissingFile()
    {
        // At a09 Theo is drawn on the male config, with every layer filled from the bundle and
        // expression variants for the eyes and mouth.
        using var game = new Session(playerJson: CardTests.ResumeAt("a09"));
        var theo = game.Play();
        // The trailing newline makes each check match an exact texture name rather than a prefix.
        foreach (var layer in new[] { "bodyBase: texture=body", "bodyShadows: texture=body", "headBase: texture=head", "eyes: texture=eyes_a_happy",
                     "mouth: texture=mouth_smile", "nose: texture=nose", "hairFront: texture=hair_b", "hairBack: texture=hair_b",
                     "faceDeco: texture=facedeco", "earringsFront: texture=earrings", "shirtFront: texture=shirt_b", "shirtBack: texture=shirt_b" })
            Assert.Contains("/secondCanvas/Character/maleRawConfig/" + layer + "\n", theo);
        // At a11 the player uses neutral expressions and the first assets. Its hairFrontHighlight
        // layer shows the baddata texture, and it has no faceDeco line at all.
        var player = Player(game.TapTo("a11"));
        foreach (var layer in new[] { "eyes: texture=eyes_a_neutral", "mouth: texture=mouth_neutral", "hairFront: texture=hair_a",
                     "hairFrontHighlight: texture=baddata", "hairBack: texture=hair_a", "shirtFront: texture=shirt_a" })
            Assert.Contains("femaleRawConfig/" + layer, player);
        Assert.DoesNotContain("faceDeco", player);
        // "femaleRawConfig" contains "maleRawConfig", so it is removed first. Only then can the
        // check show that no male config line is left among the player's lines.
        Assert.DoesNotContain("maleRawConfig", player.Replace("femaleRawConfig", ""));
    }
}
