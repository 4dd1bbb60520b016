using System.Collections.Generic;
using System.IO;
using System.Linq;
using PlayFab;
using UnityEngine;
using UnityEngine.Purchasing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A game started through the Player as a reader starts it, with its own data folder (and its own
/// title folder where a test needs one); collects the Debug output.
/// </summary>
public sealed class Session : IDisposable
{
    public static readonly string Title = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/Title"));
    public readonly List<string> Log = new List<string>();
    public readonly Player Player;
    public readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    public Session(string title = null, bool login = false, string playerJson = null)
    {
        Directory.CreateDirectory(Data);
        if (playerJson != null) File.WriteAllText(Path.Combine(Data, "player.json"), playerJson);
        PlayFabSettings.TitleFolder = title ?? Title;
        PlayFabSettings.DataFolder = Data;
        AppStore.Pays = false;
        Debug.Logged += Log.Add;
        Player = new Player();
        if (login) Player.StartLogin(); else Player.StartGame();
    }

    /// <summary>Runs the commands; returns the screen after them.</summary>
    public string Do(params string[] commands)
    {
        foreach (var command in commands) Player.Command(command);
        return Player.Screen();
    }

    public bool Logged(string text) { return Log.Any(line => line.Contains(text)); }

    /// <summary>The ids of the cards run so far, in order.</summary>
    public string[] Executed => Log.Where(l => l.Contains("Executed Card: ")).Select(l => l.Split("Executed Card: ")[1].Split(' ')[0]).ToArray();

    /// <summary>Taps until the card has run (at most 80 taps).</summary>
    public string TapTo(string cardId)
    {
        for (int i = 0; i < 80 && !Logged("Executed Card: " + cardId + " "); i++) Player.Command("tap");
        Assert.True(Logged("Executed Card: " + cardId + " "), "card " + cardId + " never ran");
        return Player.Screen();
    }

    /// <summary>From the catalogue: opens the book's picker and plays the selected chapter.</summary>
    public string Play() { return Do("click chapterSelectionTemplate", "click playChapterButton", "wait 4"); }

    public string Saved => File.ReadAllText(Path.Combine(Data, "player.json"));

    public void Dispose()
    {
        Debug.Logged -= Log.Add;
        Directory.Delete(Data, true);
    }
}
