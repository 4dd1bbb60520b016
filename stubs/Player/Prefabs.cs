// Stand-in for the prefabs that the Unity editor would hold: built from each behaviour's serialized
// fields, each pointing to an object of its type with the components that the code looks up on it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class Prefabs
{
    readonly GameObject holder;

    /// <summary>Fields that point to prefabs of their own rather than to children.</summary>
    static readonly HashSet<string> separate = new HashSet<string> {
        "CharacterLoader.femaleConfig", "CharacterLoader.maleConfig", "CharacterLoader.femaleRawConfig", "CharacterLoader.maleRawConfig" };

    /// <summary>Components that the code looks up on a field's object ("Type") or among its children ("/Type").</summary>
    static readonly Dictionary<string, string[]> extras = new Dictionary<string, string[]> {
        ["MainCanvas.loadingBackgroundImage"] = new[] { "Image" },
        ["CategoryScrollUI.chapterSelectionTemplate"] = new[] { "Button", "/RawImage", "/Text", "/Slider" },
        ["ChapterLoadModalUI.CostPanel"] = new[] { "/Text" },
        ["OutfitSelectionUI.costPanel"] = new[] { "/Text" },
        ["BackgroundImageUI.backgroundTemplate"] = new[] { "Image" },
        ["BackgroundImageUI.backgroundRawTemplate"] = new[] { "RawImage" },
        ["OutfitSelectionUI.outfitButtonTemplate"] = new[] { "Button", "/Text" },
        ["SliderToggle.onText"] = new[] { "Text" },
        ["SliderToggle.offText"] = new[] { "Text" },
        ["ChapterLoadModalUI.carousel"] = new[] { "ScrollRect" },
        ["ChapterLoadModalUI.chapterPanel"] = new[] { "CarouselItem" },
        ["PurchaseScreenUI.itemTemplate"] = new[] { "Button" },
        ["GameOverlayUI.tapToContinue"] = new[] { "/Text" },
        ["OutfitChoiceButton.premium"] = new[] { "Text" },
    };

    /// <summary>Fields that point to a component on their owner's object (".") or on another field's object.</summary>
    static readonly Dictionary<string, string> sameAs = new Dictionary<string, string> {
        ["ChapterModalPanel.grayscaleSprite"] = "chapterImage",
        ["Carousel.scrollRect"] = ".",
    };

    /// <summary>Objects that the editor holds inactive until the code shows them.</summary>
    static readonly HashSet<string> hidden = new HashSet<string> { "ChapterLoadModalUI.restartBookPanel", "GameOverlayUI.tapToContinue", "DialogueBox.choiceTemplate" };

    /// <summary>Texts that the editor holds on a field's object.</summary>
    static readonly Dictionary<string, string> labels = new Dictionary<string, string> {
        ["GameOverlayUI.tapToContinue"] = "Tap to continue", ["OutfitChoiceButton.premium"] = "Premium", ["ChapterLoadModalUI.CostPanel"] = "1",
        ["SliderToggle.onText"] = "On", ["SliderToggle.offText"] = "Off" };

    /// <summary>Fields whose object sits under another field's object of the same owner.</summary>
    static readonly Dictionary<string, string> under = new Dictionary<string, string> {
        ["MainCanvas.toolbarPanel"] = "bookCatalogueUI",
        ["ChapterLoadModalUI.chapterPanel"] = "ChapterContentPanel",
        ["ChapterLoadModalUI.ChapterContentPanel"] = "carousel",
        ["DialogueBox.choiceTemplate"] = "choicePanel",
    };

    public Prefabs()
    {
        holder = new GameObject("Prefabs");
        holder.SetActive(false);
    }

    public GameObject Canvas()
    {
        var canvas = Root("MainCanvas");
        canvas.AddComponent<Canvas>();
        Add(canvas, typeof(MainCanvas));
        foreach (var screen in canvas.GetComponent<MainCanvas>().GetType().GetFields())
            if (typeof(MonoBehaviour).IsAssignableFrom(screen.FieldType) && !under.ContainsKey("MainCanvas." + screen.Name) && screen.Name != "backgroundImageUI")
                ((Component)screen.GetValue(canvas.GetComponent<MainCanvas>())).gameObject.SetActive(false);
        return canvas;
    }

    public GameObject Character()
    {
        var character = Root("Character");
        Add(character, typeof(CharacterLoader));
        return character;
    }

    GameObject Root(string name)
    {
        var go = new GameObject(name, typeof(CanvasGroup));
        go.transform.SetParent(holder.transform, false);
        return go;
    }

    static bool Own(Type type) { return type.Assembly == typeof(MainCanvas).Assembly; }

    Component Add(GameObject go, Type type)
    {
        if (type == typeof(GameObject)) return null;
        if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
        var component = go.GetComponent(type) ?? go.AddComponent(type);
        if (type == typeof(Button) && go.GetComponentInChildren<Text>(true) == null) Child(go, "Text").AddComponent<Text>();
        if (Own(type)) Fill(component);
        return component;
    }

    void Fill(Component owner)
    {
        var built = new Dictionary<string, GameObject>();
        // Only object and component fields get filled. Numbers, strings and lists keep the values
        // their declarations give, where a Unity prefab holds whatever the editor serialized.
        var fields = owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(f => Own(f.DeclaringType) && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)
                        && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)));
        foreach (var field in fields)
        {
            var key = owner.GetType().Name + "." + field.Name;
            var go = sameAs.TryGetValue(key, out var other) ? (other == "." ? owner.gameObject : built[other])
                : separate.Contains(key) ? Root(field.Name) : Child(owner.gameObject, field.Name);
            built[field.Name] = go;
            if (extras.TryGetValue(key, out var parts))
                foreach (var part in parts)
                    Add(part.StartsWith("/") ? Child(go, part.Substring(1)) : go, Type(part.TrimStart('/')));
            var value = Add(go, field.FieldType);
            field.SetValue(owner, field.FieldType == typeof(GameObject) ? go : (object)value);
            if (labels.TryGetValue(key, out var label)) go.GetComponentInChildren<Text>(true).text = label;
            if (hidden.Contains(key)) go.SetActive(false);
        }
        foreach (var pair in under)
        {
            var parts = pair.Key.Split('.');
            if (parts[0] == owner.GetType().Name && built.ContainsKey(parts[1]) && built.ContainsKey(pair.Value))
                built[parts[1]].transform.SetParent(built[pair.Value].transform, false);
        }
    }

    static Type Type(string name)
    {
        return typeof(Text).Assembly.GetTypes().Concat(typeof(MainCanvas).Assembly.GetTypes())
            .First(t => t.Name == name && (Own(t) || t.Namespace != null && t.Namespace.StartsWith("UnityEngine")));
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name, typeof(CanvasGroup));
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
