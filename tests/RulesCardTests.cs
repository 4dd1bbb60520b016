/*
 * Checks the rules under card play: the chapter player's order and jumps, GotoCard comparisons,
 * BookDatabaseBridge writes, CharacterLoader layering and ManifestData parsing. Play swaps the
 * cards of chapter 1 in a temporary copy of the stub title and resumes with the given properties.
 * It then reduces the log to a sequence of card ids, indices and labels, and the card builders
 * make the JSON it takes. The other tests drive the classes directly with hand-made data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The rules that card play rests on: play order, gotos, saved progress, character layers, manifest parsing.</summary>
public class RulesCardTests
{
    /// <summary>
    /// Path to the stub title's chapter 1, which is read here but only ever written in copies.
    /// </summary>
    static readonly string Chapter1 = Path.Combine(Session.Title, "chapters", "book1_ch1");

    /// <summary>
    /// Card JSON builders. A Label's label equals its id, so Jump and Goto name their target by
    /// that id.
    /// </summary>
    static string Wait(string id) { return "{type:'WaitEditor',id:'" + id + "'}"; }
    static string Label(string id) { return "{type:'LabelCommandEditor',id:'" + id + "',label:'" + id + "'}"; }
    static string Jump(string id, string label) { return "{type:'JumpCommandEditor',id:'" + id + "',label:'" + label + "'}"; }
    static string Goto(string id, string property, string logic, string condition, string label)
    {
        return "{type:'GotoCardEditor',id:'" + id + "',property:'" + property + "',logic:'" + logic + "',condition:'" + condition + "',label:'" + label + "'}";
    }

    /// <summary>A temporary copy of stubs/Title; the caller deletes it.</summary>
    internal static string CopyTitle()
    {
        // A GUID in the name gives each copy its own folder under the temp path.
        var title = Path.Combine(Path.GetTempPath(), "game-tests-title-" + Guid.NewGuid().ToString("N"));
        // Copies every file with its relative path, creating each folder on the way.
        foreach (var file in Directory.GetFiles(Session.Title, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(title, Path.GetRelativePath(Session.Title, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        return title;
    }

    /// <summary>Plays chapter 1 of a temporary copy of stubs/Title whose cards are these; returns the ids of the cards run.</summary>
    static string[] Play(string properties, params string[] cards)
    {
        var title = CopyTitle();
        try
        {
            var manifest = JObject.Parse(File.ReadAllText(Path.Combine(Chapter1, "manifest.json")));
            // Keeps the rest of the manifest and replaces only its cards.
            manifest["cards"] = JArray.Parse("[" + string.Join(",", cards) + "]");
            File.WriteAllText(Path.Combine(title, "chapters", "book1_ch1", "manifest.json"), manifest.ToString());
            // Resumes with the given properties, so Goto cards have values to compare.
            using var game = new Session(title, playerJson: CardTests.ResumeAt("", properties));
            game.Play();
            // Takes the first word after the last ": " of each matching line. Run cards give their
            // id, index changes the index, the chapter data line the chapter id, and a failed
            // lookup the label. Distinct drops repeats and keeps the order in which they first
            // appear.
            return game.Log.Where(l => l.Contains("Executed Card: ") || l.Contains("Setting index: ") || l.Contains("Chapter Data: ")
                                       || l.Contains("Unable to find index")).Select(l => l.Split(": ").Last().Split(' ', '\n')[0]).Distinct().ToArray();
        }
        finally { Directory.Delete(title, true); }
    }

    [Fact]
    public void ChapterPlayer_RunsCardsInOrder_JumpsToTheLabelsIndex_AndFinishesWithoutRunningTheLastCard()
    {
        // Indices run w1 0, j1 1, w2 2, L 3, j2 4, w3 5, end 6. j1 sets index 3, so w2 is skipped.
        // j2 sets index 6, and the chapter finishes without running end.
        Assert.Equal(new[] { "w1", "j1", "3", "L", "j2", "6", "book1_ch1" },
            Play("{}", Wait("w1"), Jump("j1", "L"), Wait("w2"), Label("L"), Jump("j2", "end"), Wait("w3"), Label("end")));
        // Without jumps the final label still isn't run.
        Assert.Equal(new[] { "w1", "w2", "book1_ch1" }, Play("{}", Wait("w1"), Wait("w2"), Label("end")));
    }

    [Fact]
    public void GotoCardPlayer_JumpsWhenTheTestPasses_ComparesNumbersAsNumbers_AndFailsOnAMissingLabel()
    {
        // With s=x and n=10, g1 passes and jumps to index 2, L1, skipping no1. g2 fails, so yes2
        // runs. g3 passes because 10 > 9 as numbers (as text "10" < "9"), jumping to 8. g4 fails.
        // An unset property doesn't equal x. g5's lookup for nowhere fails, and nothing is logged
        // after it.
        Assert.Equal(new[] { "g1", "2", "L1", "g2", "yes2", "L2", "g3", "8", "L3", "g4", "yes4", "L4", "g0", "yes0", "L0", "g5", "nowhere" },
            Play("{'s':'x','n':'10'}",
                Goto("g1", "s", "is", "x", "L1"), Wait("no1"), Label("L1"),
                Goto("g2", "s", "is not", "x", "L2"), Wait("yes2"), Label("L2"),
                Goto("g3", "n", "is greater than", "9", "L3"), Wait("no3"), Label("L3"),
                Goto("g4", "n", "is less than", "9", "L4"), Wait("yes4"), Label("L4"),
                Goto("g0", "unset", "is", "x", "L0"), Wait("yes0"), Label("L0"),
                Goto("g5", "s", "is", "x", "nowhere"), Wait("no5"), Label("end")));
    }

    [Fact]
    public void BookDatabaseBridge_WritesEachEventsProgressToTheServiceAndPlayerPrefs()
    {
        using var game = new Session();
        var events = new GameEventMessengerWrapper(new EventMessenger());
        // The bridge is kept only through the events it listens to, and its writes are checked
        // through Saved and PlayerPrefs.
        new BookDatabaseBridge(new PlayFabWrapper(), events, null);
        var book = new BookData { id = "bk", name = "Book", runtimeData = new RuntimeBookData { playerCharacter = new CharacterData { Hair = "hair_b" } } };
        var chapter = new RuntimeChapterData { id = "ch", currentCard = "c9", isFinished = true };
        JToken Saved(string key) { return JObject.Parse((string)JObject.Parse(game.Saved)["UserData"][key]["Value"]); }

        // StartChapter resets the chapter's currentCard and isFinished and writes the reset to
        // PlayerPrefs at once.
        events.StartChapter(book, chapter);
        Assert.Equal(("", false), (chapter.currentCard, chapter.isFinished));
        Assert.Contains("\"currentCard\":\"\"", PlayerPrefs.GetString("ch"));
        events.ChoosePlayerName("Ann", book);
        // The name, the choice and the outfit all land in book properties under player_name or
        // their key. After the wait, the book and the chapter records are both in UserData.
        events.ChapterChoice(book, chapter, "k1", "2");
        events.OutfitChoice(book, "k2", null, "Gala");
        events.PlayerCharacterCreate(book, book.runtimeData.playerCharacter);
        chapter.currentCard = "c3";
        events.RunCard(book, chapter, "c3", 3);
        game.Do("wait 3");
        Assert.Equal(new Dictionary<string, string> { ["player_name"] = "Ann", ["k1"] = "2", ["k2"] = "Gala" },
            Saved("bk")["properties"].ToObject<Dictionary<string, string>>());
        Assert.Equal("hair_b", (string)Saved("bk")["playerCharacter"]["Hair"]);
        Assert.Equal("c3", (string)Saved("ch")["currentCard"]);
        Assert.Contains("\"currentCard\":\"c3\"", PlayerPrefs.GetString("ch"));

        // FinishChapter marks both the chapter and the book finished and adds the chapter id to
        // Completed.
        events.FinishChapter(book, chapter);
        game.Do("wait 1");
        Assert.True(chapter.isFinished && book.runtimeData.currentChapterFinished);
        Assert.True((bool)Saved("ch")["isFinished"]);
        Assert.Equal(new[] { "ch" }, JObject.Parse(game.Saved)["Completed"].ToObject<string[]>());
    }

    [Fact]
    public void CharacterLoader_DrawsEachFileOnItsLayer_ColoursFromTheColourSet_AndTheDefaultClothingSetFirst()
    {
        var prefab = new Player().prefabs.Character();
        var store = new AssetBundleDataStore { manifestData = JsonConvert.DeserializeObject<ManifestData>(File.ReadAllText(Path.Combine(Chapter1, "manifest.json"))) };
        // Each png of the chapter goes into the store as a 1x1 texture under its file name, so
        // every drawn layer can be named by its texture.
        foreach (var name in Directory.GetFiles(Chapter1, "*.png").Select(Path.GetFileNameWithoutExtension))
            store.store[name] = new Texture2D(1, 1) { name = name };
        var loader = UnityEngine.Object.Instantiate(prefab).GetComponent<CharacterLoader>();
        // The character has a colour set and two clothing sets; the one named default is drawn
        // first, though it is listed second.
        loader.Construct(new EventMessenger(), store, JsonConvert.DeserializeObject<CharacterData>(
            "{gender:'Female',Body:'body',Head:'head',Eyes:'eyes_a',Mouth:'mouth',Nose:'nose',Hair:'hair_a',Earrings:'earrings',FaceDeco:'facedeco'," +
            "colorSet:{Body:{Base:'#F00'},Hair:{Base:'#00FF0080'}},clothingSets:{gala:{name:'gala',Shirt:'shirt_b'},k:{name:'default',Shirt:'shirt_a'}}}"));
        var layers = loader.GetComponentsInChildren<RawImage>(true).ToDictionary(image => image.name);
        string Drawn(params string[] names) { return string.Join(" ", names.Select(n => layers[n].texture?.name)); }

        // Eyes and mouth resolve to their neutral files, and hairFrontHighlight gets no texture,
        // which is the empty entry.
        Assert.Equal("body body head eyes_a_neutral mouth_neutral nose hair_a hair_a  earrings earrings facedeco shirt_a shirt_a",
            Drawn("bodyBase", "bodyShadows", "headBase", "eyes", "mouth", "nose", "hairFront", "hairBack", "hairFrontHighlight",
                "earringsFront", "earringsBack", "faceDeco", "shirtFront", "shirtBack"));
        // #F00 expands to red, and #00FF0080 carries an alpha of 0x80, that is 128/255, on both
        // hair layers.
        Assert.Equal(new Color(1, 0, 0), layers["bodyBase"].color);
        Assert.Equal(new Color(0, 1, 0, 128 / 255f), layers["hairFront"].color);
        Assert.Equal(new Color(0, 1, 0, 128 / 255f), layers["hairBack"].color);

        // An unknown set name leaves gala drawn. Once an outfit is added under the key default,
        // the same unknown name falls back to it.
        loader.SetClothingSet("gala");
        loader.SetClothingSet("unknown");
        Assert.Equal("shirt_b", Drawn("shirtFront"));
        loader.AddOutfit("default", new Dictionary<string, string> { ["name"] = "any", ["Shirt"] = "shirt_a" });
        loader.SetClothingSet("unknown");
        Assert.Equal("shirt_a", Drawn("shirtFront"));

        // Expression sets pick the matching file, and null goes back to neutral.
        loader.SetEyeExpressionSet("Happy");
        loader.SetMouthExpressionSet("Smile");
        Assert.Equal("eyes_a_happy mouth_smile", Drawn("eyes", "mouth"));
        loader.SetEyeExpressionSet(null);
        Assert.Equal("eyes_a_neutral", Drawn("eyes"));

        // eyes_h has only a Happy file, and a character built with it still draws its hair.
        store.manifestData.assets["eyes_h"] = JsonConvert.DeserializeObject<AssetData>("{uid:'eyes_h',files:{happy:{name:'eyes_a_happy.png',expression:['Happy']}}}");
        var sleepy = UnityEngine.Object.Instantiate(prefab).GetComponent<CharacterLoader>();
        sleepy.Construct(new EventMessenger(), store, JsonConvert.DeserializeObject<CharacterData>("{gender:'Female',Body:'body',Eyes:'eyes_h',Hair:'hair_a'}"));
        Assert.Equal("hair_a", sleepy.GetComponentsInChildren<RawImage>(true).First(image => image.name == "hairFront").texture?.name);
    }

    [Fact]
    public void ManifestData_BuildsEachCardAsItsTypesData_AndMapsEveryIdToItsIndex()
    {
        var manifest = JsonConvert.DeserializeObject<ManifestData>(File.ReadAllText(Path.Combine(Chapter1, "manifest.json")));
        // The stub chapter uses 18 card types and maps 49 ids, and every map entry points at the
        // card with that id.
        Assert.Equal(18, manifest.Cards.Select(card => card.GetType()).Distinct().Count());
        Assert.Equal("TitleCardData TitleCardData BackgroundCardData BackgroundCardData PlayMusicCardData NarrationCardData NarrationCardData PlayerNameCardData DialogueCardData",
            string.Join(" ", manifest.Cards.Take(9).Select(card => card.GetType().Name)));
        Assert.Equal(49, manifest.CardIndexMap.Count);
        Assert.All(manifest.CardIndexMap, pair => Assert.Equal(pair.Key, manifest.Cards[pair.Value].id));
        // The dialogue card at index 11 parses each option's label, jump target and price.
        var option = ((DialogueCardData)manifest.Cards[11]).options[2];
        Assert.Equal(("Buy Theo a coffee", "3", 15), (option.label, option.jumpTo, option.price));
        // An unknown card type makes deserialisation throw.
        Assert.ThrowsAny<Exception>(() => JsonConvert.DeserializeObject<ManifestData>("{cards:[{type:'NoSuchEditor',id:'x'}]}"));
    }
}
