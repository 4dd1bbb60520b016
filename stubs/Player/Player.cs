// Stand-in for the Unity player (the host's part): builds the game or login scene as the editor holds
// it, runs frames, takes the reader's commands and prints the screen as text.
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class Player
{
    public readonly Prefabs prefabs;
    GameObject scene;

    public Player()
    {
        FrameLoop.Reset();
        prefabs = new Prefabs();
    }

    public void StartGame()
    {
        var installer = SceneObject("SceneContext").AddComponent<TestInstaller>();
        installer.canvasPrefab = prefabs.Canvas();
        installer.characterPrefab = prefabs.Character();
        var game = SceneObject("Game");
        game.AddComponent<LoadAssetTests>();
        game.AddComponent<PlayFabLogin>();
        Run(installer);
    }

    public void StartLogin()
    {
        var installer = SceneObject("SceneContext").AddComponent<LoginInstaller>();
        SceneObject("Game").AddComponent<PlayFabLogin>();
        Run(installer);
    }

    GameObject SceneObject(string name)
    {
        if (scene == null)
        {
            scene = new GameObject("Scene");
            scene.SetActive(false);
        }
        var go = new GameObject(name);
        go.transform.SetParent(scene.transform, false);
        return go;
    }

    void Run(MonoInstaller installer)
    {
        var context = installer.gameObject.AddComponent<SceneContext>();
        context.Installers.Add(installer);
        // PlayerPrefs are read from a JSON file in the PlayFab data folder at each start, where
        // the Unity player loads them from the platform's own storage without being asked.
        PlayerPrefs.Load(System.IO.Path.Combine(PlayFab.PlayFabSettings.DataFolder, "playerprefs.json"));
        context.Run();
        scene.SetActive(true);
        FrameLoop.RunSeconds(1);
    }

    /// <summary>Runs one command; returns what it prints, or null to quit.</summary>
    public string Command(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return string.Empty;
        switch (words[0])
        {
            case "quit": return null;
            case "tap": FrameLoop.Tap(); break;
            case "click":
                var index = words.Length > 2 ? int.Parse(words[2]) : 1;
                var button = Find<Button>(words[1]).Where(b => b.interactable).Skip(index - 1).FirstOrDefault();
                if (button == null) return "no button " + words[1] + "\n";
                FrameLoop.Tap(button.onClick.Invoke);
                break;
            case "type":
                var input = Find<InputField>(words[1]).FirstOrDefault();
                if (input == null) return "no input " + words[1] + "\n";
                FrameLoop.Input(() => input.text = words.Length > 2 ? words[2] : string.Empty);
                break;
            case "scroll":
                var scroll = Find<ScrollRect>(words[1]).FirstOrDefault();
                if (scroll == null) return "no scroll view " + words[1] + "\n";
                var position = float.Parse(words[2], CultureInfo.InvariantCulture);
                FrameLoop.Input(() => scroll.horizontalNormalizedPosition = position);
                break;
            case "wait":
                FrameLoop.RunSeconds(float.Parse(words[1], CultureInfo.InvariantCulture));
                return string.Empty;
            case "screen": return Screen();
            default: return "unknown command " + words[0] + "\n";
        }
        FrameLoop.RunSeconds(1);
        return string.Empty;
    }

    static string Plain(string name) { return name.Replace("(Clone)", string.Empty); }

    System.Collections.Generic.IEnumerable<T> Find<T>(string name) where T : Component
    {
        return GameObject.GetRootGameObjects().Where(r => r.activeInHierarchy)
            .SelectMany(r => r.GetComponentsInChildren<T>()).Where(c => Plain(c.name) == name);
    }

    /// <summary>Every active object that shows something: its path and what it shows.</summary>
    public string Screen()
    {
        var text = new StringBuilder();
        foreach (var root in GameObject.GetRootGameObjects().Where(r => r.activeInHierarchy)) Print(root, string.Empty, text);
        return text.ToString();
    }

    static void Print(GameObject go, string path, StringBuilder text)
    {
        if (!go.activeInHierarchy) return;
        path = path + "/" + Plain(go.name);
        var shown = new StringBuilder();
        foreach (var c in go.GetComponents<Component>())
        {
            switch (c)
            {
                case Text t when !string.IsNullOrEmpty(t.text): shown.Append(" \"" + t.text + "\""); break;
                case RawImage r when r.texture != null: shown.Append(" texture=" + r.texture.name); break;
                case Image i when i.sprite != null: shown.Append(" sprite=" + i.sprite.name); break;
                case Slider s: shown.Append(" slider=" + s.value.ToString("0.##", CultureInfo.InvariantCulture)); break;
                case Button b: shown.Append(b.interactable ? " [button]" : " [button, not interactable]"); break;
                case InputField f: shown.Append(" input=\"" + f.text + "\""); break;
                case AudioSource a when a.isPlaying: shown.Append(" playing=" + a.clip?.name + (AudioListener.pause ? " (paused)" : "")); break;
            }
        }
        if (shown.Length > 0) text.Append(path).Append(':').Append(shown).Append('\n');
        foreach (Transform child in go.transform) Print(child.gameObject, path, text);
    }
}
