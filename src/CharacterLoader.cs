/*
 * Builds a layered 2D character from asset-bundle data, where each named layer (body, head, eyes,
 * hair and so on) is an ImageRendererProxy that receives an image and a color. Construct runs
 * through the Zenject factory with a CharacterData. It builds the lookup tables, resolves each
 * body-part asset id in the datastore manifest and runs LoadFiles. LoadFiles turns every file into
 * a layer key with a per-category predicate and hands it to a setter that fetches the object from
 * the datastore store. Eye and mouth images go into an expression table to be swapped later.
 * Clothing sets and colors are applied last, so they override the plain part images.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.U2D;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Zenject;
using UnityEngine.Profiling;
using Newtonsoft.Json;

public partial class CharacterLoader : MonoBehaviour
{
    private EventMessenger eventMessenger;
    private AssetBundleDataStore datastore;

    public CharacterConfig femaleConfig;
    public CharacterConfig maleConfig;

    public ImageRendererProxy bodyBase = new ImageRendererProxy();
    public ImageRendererProxy bodyHighlights = new ImageRendererProxy();
    public ImageRendererProxy bodyGradient = new ImageRendererProxy();
    public ImageRendererProxy bodyShadows = new ImageRendererProxy();

    public ImageRendererProxy headBase = new ImageRendererProxy();
    public ImageRendererProxy headGradient = new ImageRendererProxy();
    public ImageRendererProxy headHighlight = new ImageRendererProxy();
    public ImageRendererProxy headShadow = new ImageRendererProxy();
    public ImageRendererProxy headBlush = new ImageRendererProxy();
    public ImageRendererProxy headFacialHair = new ImageRendererProxy();
    public ImageRendererProxy headRimlight = new ImageRendererProxy();

    public ImageRendererProxy shirtFront = new ImageRendererProxy();

    public ImageRendererProxy shirtBack = new ImageRendererProxy();
    public ImageRendererProxy eyes = new ImageRendererProxy();
    public ImageRendererProxy mouth = new ImageRendererProxy();
    public ImageRendererProxy nose = new ImageRendererProxy();
    public ImageRendererProxy faceDeco = new ImageRendererProxy();
    public ImageRendererProxy earringsFront = new ImageRendererProxy();
    public ImageRendererProxy earringsBack = new ImageRendererProxy();
    public ImageRendererProxy hairFront = new ImageRendererProxy();
    public ImageRendererProxy hairFrontShadow = new ImageRendererProxy();
    public ImageRendererProxy hairFrontHighlight = new ImageRendererProxy();
    public ImageRendererProxy hairBack = new ImageRendererProxy();
    public ImageRendererProxy hairBackShadow = new ImageRendererProxy();
    public ImageRendererProxy hairBackHighlight = new ImageRendererProxy();

    public CharacterConfigRaw femaleRawConfig;
    public CharacterConfigRaw maleRawConfig;

    /// <summary>
    /// Maps layer keys to proxies; singular and plural spellings such as "BodyShadow" and
    /// "BodyShadows" point at the same proxy, so either form produced from file metadata finds it.
    /// </summary>
    private Dictionary<string, ImageRendererProxy> sprites;
    /// <summary>
    /// Expression images keyed by "Eyes" or "Mouth" plus the expression name, e.g. "EyesNeutral";
    /// filled by SetExpression and shown by the expression setters.
    /// </summary>
    private Dictionary<string, UnityEngine.Object> expressions;
    /// <summary>
    /// Layer key to color, built by LoadColors from the character's color set and applied by
    /// SetDefaultColors.
    /// </summary>
    private Dictionary<string, Color> defaultColors;
    /// <summary>
    /// Maps the front and back layer prefixes to the category they share.
    /// </summary>
    private Dictionary<string, string> keyFinder;
    /// <summary>
    /// Expands a category used in color sets into the front and back layer prefixes that share its
    /// colors.
    /// </summary>
    private Dictionary<string, List<string>> reverseKeyFinder;

    /// <summary>
    /// Per category, turns a file's metadata into a layer key from its layer, shading or expression
    /// entry; each reads index 0, so those lists must be non-empty for that category.
    /// </summary>
    private Dictionary<string, Func<FileData, string>> predicateMap;
    /// <summary>
    /// Per category, the action that takes a (layer key, file name) pair, used by AssignAsset; Eyes
    /// and Mouth fill the expression table instead of a layer.
    /// </summary>
    private Dictionary<string, Action<string, string>> setterMap;

    /// <summary>
    /// Keyed by the outfit id passed to AddOutfit; the set's own name field is separate and is what
    /// SetDefaultClothingSet searches.
    /// </summary>
    public Dictionary<string, ClothingSet> clothingSets;

    /// <summary>
    /// An outfit's images and colors per layer key, applied over the current layers by
    /// SetClothingSet.
    /// </summary>
    public class ClothingSet
    {
        public string name;
        public Dictionary<string, UnityEngine.Object> spriteMapping;
        public Dictionary<string, Color> colorMapping;

        public ClothingSet()
        {
            this.spriteMapping = new Dictionary<string, UnityEngine.Object>();
            this.colorMapping = new Dictionary<string, Color>();
        }
    }

    [Inject]
    public void Construct(EventMessenger eventMessenger, AssetBundleDataStore datastore, CharacterData character)
    {
        this.eventMessenger = eventMessenger;
        this.datastore = datastore;

        // Any gender other than exactly "Male" uses the female raw config; the copy is parented to
        // this object's transform.
        if (character.gender == "Male")
        {
            CharacterConfigRaw raw = Instantiate<CharacterConfigRaw>(maleRawConfig, this.transform);
            raw.SetCharacterData(this);
        }
        else
        {
            CharacterConfigRaw raw = Instantiate<CharacterConfigRaw>(femaleRawConfig, this.transform);
            raw.SetCharacterData(this);
        }


        this.expressions = new Dictionary<string, UnityEngine.Object>();

        this.sprites = new Dictionary<string, ImageRendererProxy>();
        this.keyFinder = new Dictionary<string, string>();
        this.defaultColors = new Dictionary<string, Color>();
        this.reverseKeyFinder = new Dictionary<string, List<string>>();

        this.clothingSets = new Dictionary<string, ClothingSet>();

        this.predicateMap = new Dictionary<string, Func<FileData, string>>();
        // Example: a hair file with layer "Hair(Front)" and shading "Shadow" yields
        // "Hair(Front)Shadow", which sprites maps to hairFrontShadow.
        this.predicateMap.Add("Hair", (file) =>
        {
            return file.layer[0] + file.shading[0];
        });

        this.predicateMap.Add("Shirt", (file) =>
        {
            return file.layer[0];
        });

        this.predicateMap.Add("Body", (file) =>
        {
            return "Body" + file.shading[0];
        });

        this.predicateMap.Add("Head", (file) =>
        {
            return "Head" + file.shading[0];
        });

        // Eyes and Mouth keys carry the expression, e.g. "EyesNeutral", so they index expressions
        // rather than sprites.
        this.predicateMap.Add("Eyes", (file) =>
        {
            return "Eyes" + file.expression[0];
        });

        this.predicateMap.Add("Nose", (file) =>
        {
            return "Nose";
        });

        this.predicateMap.Add("Mouth", (file) =>
        {
            return "Mouth" + file.expression[0];
        });

        this.predicateMap.Add("FaceDeco", (file) =>
        {
            return "FaceDeco";
        });

        this.predicateMap.Add("Earrings", (file) =>
        {
            return file.layer[0];
        });

        this.sprites.Add("BodyBase", bodyBase);
        this.sprites.Add("BodyShadows", bodyShadows);
        this.sprites.Add("BodyShadow", bodyShadows);
        this.sprites.Add("BodyHighlights", bodyHighlights);
        this.sprites.Add("BodyHighlight", bodyHighlights);
        this.sprites.Add("BodyGradient", bodyGradient);

        this.sprites.Add("HeadBase", headBase);
        this.sprites.Add("HeadGradient", headGradient);
        this.sprites.Add("HeadShadow", headShadow);
        this.sprites.Add("HeadShadows", headShadow);
        this.sprites.Add("HeadBlush", headBlush);
        this.sprites.Add("HeadHighlights", headHighlight);
        this.sprites.Add("HeadHighlight", headHighlight);
        this.sprites.Add("HeadRimlight", headRimlight);
        this.sprites.Add("HeadRimlights", headRimlight);
        this.sprites.Add("HeadFacialHair", headFacialHair);

        this.sprites.Add("FaceDeco", this.faceDeco);
        this.sprites.Add("Earrings(Front)", earringsFront);
        this.sprites.Add("Earrings(Back)", earringsBack);

        this.sprites.Add("Shirt(Front)", shirtFront);
        this.sprites.Add("Shirt(Back)", shirtBack);
        this.sprites.Add("Eyes", this.eyes);

        this.sprites.Add("Nose", this.nose);
        this.sprites.Add("Mouth", this.mouth);
        this.sprites.Add("Hair(Front)Base", hairFront);
        this.sprites.Add("Hair(Front)Shadow", hairFrontShadow);
        this.sprites.Add("Hair(Front)Shadows", hairFrontShadow);
        this.sprites.Add("Hair(Front)Highlights", hairFrontHighlight);
        this.sprites.Add("Hair(Front)Highlight", hairFrontHighlight);
        this.sprites.Add("Hair(Back)Base", hairBack);
        this.sprites.Add("Hair(Back)Shadow", hairBackShadow);
        this.sprites.Add("Hair(Back)Shadows", hairBackShadow);
        this.sprites.Add("Hair(Back)Highlights", hairBackHighlight);
        this.sprites.Add("Hair(Back)Highlight", hairBackHighlight);

        this.keyFinder.Add("Hair(Front)", "Hair");
        this.keyFinder.Add("Hair(Back)", "Hair");
        this.keyFinder.Add("Earrings(Front)", "Earrings");
        this.keyFinder.Add("Earrings(Back)", "Earrings");

        this.reverseKeyFinder.Add("Hair", new List<string>() { "Hair(Front)", "Hair(Back)" });
        this.reverseKeyFinder.Add("Earrings", new List<string>() { "Earrings(Front)", "Earrings(Back)" });

        this.setterMap = new Dictionary<string, Action<string, string>>();
        this.setterMap.Add("Body", SetSprite);
        this.setterMap.Add("Head", SetSprite);
        this.setterMap.Add("Eyes", (spriteType, filename) =>
        {
            SetExpression(spriteType, filename);
        });
        this.setterMap.Add("Mouth", (spriteType, filename) =>
        {
            SetExpression(spriteType, filename);
        });
        this.setterMap.Add("Nose", SetSprite);
        this.setterMap.Add("Shirt", SetSprite);
        this.setterMap.Add("Hair", SetSprite);

        // Without a body the loader stays empty: the tables exist but no part, clothing set or
        // color is loaded.
        if (character.Body == null)
        {
            return;
        }

        AssetData bodyAsset = null;
        AssetData headAsset = null;
        AssetData eyesAsset = null;
        AssetData noseAsset = null;
        AssetData mouthAsset = null;
        AssetData earringsAsset = null;
        AssetData faceDecoAsset = null;

        // A null or unknown id is logged and leaves the asset null, so only that part is skipped
        // below.
        if (character.Body != null && this.datastore.manifestData.assets.ContainsKey(character.Body)) { bodyAsset = this.datastore.manifestData.assets[character.Body]; }
        else { Debug.LogError(character.Body); }


        if (character.Head != null && this.datastore.manifestData.assets.ContainsKey(character.Head)) { headAsset = this.datastore.manifestData.assets[character.Head]; }
        else { Debug.LogError(character.Head); }

        if (character.Eyes != null && this.datastore.manifestData.assets.ContainsKey(character.Eyes)) { eyesAsset = this.datastore.manifestData.assets[character.Eyes]; }
        else { Debug.LogError(character.Eyes); }

        if (character.Nose != null && this.datastore.manifestData.assets.ContainsKey(character.Nose)) { noseAsset = this.datastore.manifestData.assets[character.Nose]; }
        else { Debug.LogError(character.Nose); }

        if (character.Mouth != null && this.datastore.manifestData.assets.ContainsKey(character.Mouth)) { mouthAsset = this.datastore.manifestData.assets[character.Mouth]; }
        else { Debug.LogError(character.Mouth); }

        if (character.Earrings != null && this.datastore.manifestData.assets.ContainsKey(character.Earrings)) { earringsAsset = this.datastore.manifestData.assets[character.Earrings]; }
        else { Debug.LogError("Earrings: " + character.Earrings); }

        if (character.FaceDeco != null && this.datastore.manifestData.assets.ContainsKey(character.FaceDeco)) { faceDecoAsset = this.datastore.manifestData.assets[character.FaceDeco]; }
        else { Debug.LogError("Face Deco: " + character.FaceDeco); }

        AssetData hairAsset = null;
        if (character.Hair != null && this.datastore.manifestData.assets.ContainsKey(character.Hair)) { hairAsset = this.datastore.manifestData.assets[character.Hair]; }
        else { Debug.Log(character.Hair); }

        // Each part loads only if its asset resolved; body files are keyed by shading, e.g.
        // shading "Base" gives "BodyBase".
        if (bodyAsset != null)
        {
            LoadFiles(bodyAsset.files, string.Empty, predicateMap["Body"], SetSprite);
        }

        if (headAsset != null)
        {
            LoadFiles(headAsset.files, string.Empty, predicateMap["Head"], SetSprite);
        }

        if (eyesAsset != null)
        {
            // Eye files fill the expression table; the neutral one, if present, becomes the
            // visible eye image.
            LoadFiles(eyesAsset.files, string.Empty, predicateMap["Eyes"], SetExpression);
            if (expressions.ContainsKey("EyesNeutral")) SetSprite("Eyes", expressions["EyesNeutral"]);
        }

        if (noseAsset != null)
        {
            LoadFiles(noseAsset.files, string.Empty, predicateMap["Nose"], SetSprite);
        }

        if (mouthAsset != null)
        {
            LoadFiles(mouthAsset.files, string.Empty, predicateMap["Mouth"], SetExpression);
            if (expressions.ContainsKey("MouthNeutral")) SetSprite("Mouth", expressions["MouthNeutral"]);
        }

        if (earringsAsset != null)
        {
            LoadFiles(earringsAsset.files, string.Empty, predicateMap["Earrings"], SetSprite);
        }

        if (faceDecoAsset != null)
        {
            LoadFiles(faceDecoAsset.files, string.Empty, predicateMap["FaceDeco"], SetSprite);
        }

        if (hairAsset != null)
        {
            LoadFiles(hairAsset.files, string.Empty, predicateMap["Hair"], SetSprite);
        }

        // Clothing sets must exist before the default set is applied, and default colors go first
        // so a set's own colors override them. Any exception, such as two files mapping to one
        // layer in an outfit, stops the remaining steps and is only logged.
        try
        {
            LoadClothingSets(character.clothingSets);
            this.LoadColors(this.ParseColors(character.colorSet), ref this.defaultColors);
            this.SetDefaultColors();
            this.SetDefaultClothingSet();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

    }

    /// <summary>
    /// Rebuilds the color table from a new color set; SetDefaultColors only touches layers whose
    /// key is present, so a layer absent from the new set keeps its previous color.
    /// </summary>
    public void AssignColorSet(CharacterData character)
    {
        this.defaultColors.Clear();
        Debug.Log("Cleared Colors");
        Debug.Log(JsonConvert.SerializeObject(this.defaultColors));
        this.LoadColors(this.ParseColors(character.colorSet), ref this.defaultColors);
        this.SetDefaultColors();
    }

    /// <summary>
    /// The asset's second category picks both the predicate and the setter; a category missing from
    /// either map, such as Earrings or FaceDeco which have no setter, throws KeyNotFoundException.
    /// Eyes and Mouth assets only refresh the expression table and leave the visible image as it
    /// is.
    /// </summary>
    public void AssignAsset(AssetData asset)
    {
        string category = asset.categories[1];
        Debug.Log("Assign Asset: " + asset.name + " " + category);
        LoadFiles(asset.files, string.Empty, predicateMap[category], setterMap[category]);
    }

    /// <summary>
    /// Builds a clothing set stored under name, replacing any set with that id. outfitData holds a
    /// "name" entry plus category-to-asset-id pairs; without "name" nothing is stored, and asset
    /// ids absent from the manifest are skipped.
    /// </summary>
    public void AddOutfit(string name, IDictionary<string, string> outfitData)
    {
        string clothingSetName = string.Empty;
        if (!outfitData.TryGetValue("name", out clothingSetName))
        {
            Debug.Log("No name in add outfit");
            return;
        }

        ClothingSet set = new ClothingSet { name = clothingSetName };

        if (this.clothingSets.ContainsKey(name))
        {
            this.clothingSets[name] = set;
        }
        else
        {
            this.clothingSets.Add(name, set);
        }

        foreach (KeyValuePair<string, string> clothingSetPair in outfitData)
        {
            if (clothingSetPair.Key == "name") continue;

            if (!this.datastore.manifestData.assets.ContainsKey(clothingSetPair.Value)) continue;

            AssetData data = this.datastore.manifestData.assets[clothingSetPair.Value];

            // Categories without a predicate use the category itself as the layer key, so a key
            // that already names a layer, like "Shirt(Front)", maps straight to it.
            Func<FileData, string> predicate = this.predicateMap.ContainsKey(clothingSetPair.Key) ? this.predicateMap[clothingSetPair.Key] : (file) => { return clothingSetPair.Key; };

            this.LoadFiles(data.files, string.Empty, predicate, (spriteType, filename) =>
            {
                // Only files present in the store and layers known to sprites are recorded; a
                // second file resolving to the same layer makes Add throw ArgumentException.
                if (this.datastore.store.ContainsKey(filename) && this.sprites.ContainsKey(spriteType))
                {
                    set.spriteMapping.Add(spriteType, this.datastore.store[filename]);
                }
            });
        }
    }

    /// <summary>
    /// Each outer key is an outfit id and each inner dictionary its outfitData for AddOutfit.
    /// </summary>
    private void LoadClothingSets(Dictionary<string, Dictionary<string, string>> rawClothingSets)
    {

        foreach (KeyValuePair<string, Dictionary<string, string>> pair in rawClothingSets)
        {
            this.AddOutfit(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// The default set is the one whose name field is "default", not the one with that dictionary
    /// key.
    /// </summary>
    private void SetDefaultClothingSet()
    {
        if (this.clothingSets.Count() > 0)
        {
            KeyValuePair<string, ClothingSet> first = this.clothingSets.FirstOrDefault((clothingSet) => { return clothingSet.Value.name == "default"; });
            // FirstOrDefault yields a pair with a null Key when nothing matches, so this check
            // means a set was found.
            if (first.Key != null)
            {
                this.SetClothingSet(first.Key);
            }
        }
    }

    /// <summary>
    /// Null or empty falls back to the neutral image; an unknown expression leaves the current eyes
    /// unchanged. Example: "Happy" looks up "EyesHappy".
    /// </summary>
    public void SetEyeExpressionSet(string expression)
    {
        if (string.IsNullOrEmpty(expression))
        {
            if (this.expressions.ContainsKey("EyesNeutral"))
            {
                this.SetSprite("Eyes", this.expressions["EyesNeutral"]);
            }
        }
        else
        {
            if (this.expressions.ContainsKey("Eyes" + expression))
            {
                this.SetSprite("Eyes", this.expressions["Eyes" + expression]);
            }

        }
    }

    /// <summary>
    /// Same rules as the eye setter, on keys prefixed "Mouth".
    /// </summary>
    public void SetMouthExpressionSet(string expression)
    {

        if (string.IsNullOrEmpty(expression))
        {
            if (this.expressions.ContainsKey("MouthNeutral"))
            {
                this.SetSprite("Mouth", this.expressions["MouthNeutral"]);
            }
        }
        else
        {
            if (this.expressions.ContainsKey("Mouth" + expression))
            {
                this.SetSprite("Mouth", this.expressions["Mouth" + expression]);
            }
        }
    }

    /// <summary>
    /// Falls back to the set whose dictionary key is "default" when the id is unknown. Images are
    /// applied before colors; spriteMapping keys were checked against sprites in AddOutfit,
    /// colorMapping keys are checked here.
    /// </summary>
    public void SetClothingSet(string clothingSetId)
    {
        Debug.Log(clothingSetId);
        ClothingSet set;
        if (this.clothingSets.TryGetValue(clothingSetId, out set))
        {
            foreach (KeyValuePair<string, UnityEngine.Object> pair in set.spriteMapping)
            {
                this.sprites[pair.Key].SetImage(pair.Value);
            }

            foreach (KeyValuePair<string, Color> pair in set.colorMapping)
            {
                if (this.sprites.ContainsKey(pair.Key))
                {
                    this.sprites[pair.Key].SetColor(pair.Value);
                }
            }
        }
        else if (this.clothingSets.TryGetValue("default", out set))
        {
            foreach (KeyValuePair<string, UnityEngine.Object> pair in set.spriteMapping)
            {
                this.sprites[pair.Key].SetImage(pair.Value);
            }

            foreach (KeyValuePair<string, Color> pair in set.colorMapping)
            {
                if (this.sprites.ContainsKey(pair.Key))
                {
                    this.sprites[pair.Key].SetColor(pair.Value);
                }
            }
        }
        else
        {
            Debug.LogError("Cloud not find clothing set id: " + clothingSetId);
        }
    }

    /// <summary>
    /// Walks every layer key, aliases included, and colors the proxy when the key has an entry, so
    /// both "BodyShadow" and "BodyShadows" may color the same proxy.
    /// </summary>
    public void SetDefaultColors()
    {
        foreach (KeyValuePair<string, ImageRendererProxy> pair in this.sprites)
        {
            string key = pair.Key;
            ImageRendererProxy proxy = pair.Value;
            if (this.defaultColors.ContainsKey(key))
            {
                proxy.SetColor(this.defaultColors[key]);
            }
        }

    }

    /// <summary>
    /// colorSet maps category to element to an HTML color string, and keys are category plus
    /// element. Example: {"Hair": {"Base": "#FF0000"}} expands through reverseKeyFinder to
    /// "Hair(Front)Base" and "Hair(Back)Base", both red, while a "Body" category gives "BodyBase".
    /// Existing keys are overwritten.
    /// </summary>
    private void LoadColors(Dictionary<string, Dictionary<string, string>> colorSet, ref Dictionary<string, Color> colors)
    {
        foreach (KeyValuePair<string, Dictionary<string, string>> categoryPair in colorSet)
        {
            foreach (KeyValuePair<string, string> elementPair in categoryPair.Value)
            {
                Color color = Color.white;
                ColorUtility.TryParseHtmlString(elementPair.Value, out color);
                if (this.reverseKeyFinder.ContainsKey(categoryPair.Key))
                {
                    List<string> categories = this.reverseKeyFinder[categoryPair.Key];
                    foreach (string category in categories)
                    {
                        if (!colors.ContainsKey(category + elementPair.Key))
                        {
                            colors.Add(category + elementPair.Key, color);
                        }
                        else
                        {
                            colors[category + elementPair.Key] = color;
                        }
                    }
                }
                else if (!colors.ContainsKey(categoryPair.Key + elementPair.Key))
                {
                    colors.Add(categoryPair.Key + elementPair.Key, color);
                }
                else
                {
                    colors[categoryPair.Key + elementPair.Key] = color;
                }
            }
        }
    }

    /// <summary>
    /// Dispatches on runtime type: exactly Texture2D goes to the texture overload, and anything
    /// else is cast to Sprite, so another type throws InvalidCastException, which the string
    /// overload catches and logs.
    /// </summary>
    private void SetSprite(string spriteType, UnityEngine.Object sprite)
    {
        if (sprite.GetType() == typeof(Texture2D))
        {
            this.sprites[spriteType].SetImage((Texture2D)sprite);
        }
        else
        {
            this.sprites[spriteType].SetImage((Sprite)sprite);
        }
    }

    private void SetSprite(string spriteType, Texture2D sprite)
    {
        this.sprites[spriteType].SetImage(sprite);
    }

    private void SetSprite(string spriteType, Sprite sprite)
    {
        this.sprites[spriteType].SetImage(sprite);
    }

    /// <summary>
    /// Needs both the file in the store and the layer key in sprites. If only the file is missing
    /// and the store has an "Atlas" entry, a fallback sprite from that atlas is shown instead; an
    /// unknown layer key does nothing.
    /// </summary>
    private void SetSprite(string spriteType, string filename)
    {
        if (this.datastore.store.ContainsKey(filename) && this.sprites.ContainsKey(spriteType))
        {
            try
            {
                SetSprite(spriteType, this.datastore.store[filename]);
            }
            catch (Exception e)
            {
                // Logs the layer, the stored object's type and the file name to show which cast
                // failed.
                Debug.Log(spriteType + ":" + this.datastore.store[filename].GetType().ToString() + ":" + filename);
                Debug.LogException(e);
            }

        }
        else if (this.datastore.store.ContainsKey("Atlas") && this.sprites.ContainsKey(spriteType))
        {
            try
            {
                SpriteAtlas atlas = (SpriteAtlas)this.datastore.store["Atlas"];
                Sprite sprite = atlas.GetSprite("baddata");
                SetSprite(spriteType, sprite);
                Debug.Log("TRied to load " + filename);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Stores the file's object under its expression key, replacing any earlier one with that key;
    /// it is not shown until an expression setter or Construct picks it.
    /// </summary>
    private void SetExpression(string spriteType, string filename)
    {
        UnityEngine.Object texture = null;
        if (this.datastore.store.ContainsKey(filename))
        {
            texture = this.datastore.store[filename];
        }

        if (texture == null)
        {
            Debug.LogError("Sprite not found");
            return;
        }

        if (!this.expressions.ContainsKey(spriteType))
        {
            this.expressions.Add(spriteType, texture);
        }
        else
        {
            this.expressions[spriteType] = this.datastore.store[filename];
        }
    }

    /// <summary>
    /// bodyType is put in front of every key; all callers pass an empty string. The ".png"
    /// extension is removed so that file names match the store keys.
    /// </summary>
    private void LoadFiles(Dictionary<string, FileData> files, string bodyType, Func<FileData, string> predicate, Action<string, string> action)
    {
        // Each file triggers one action call; with two files mapping to the same layer, the one
        // visited later wins for SetSprite.
        foreach (KeyValuePair<string, FileData> pair in files)
        {
            FileData fileData = pair.Value;

            // Replace strips ".png" wherever it occurs, e.g. "EyesHappy.png" becomes "EyesHappy".
            string filename = fileData.name.Replace(".png", string.Empty);
            string spriteType = bodyType + predicate(fileData);
            action(spriteType, filename);
        }
    }

    /// <summary>
    /// Zenject factory taking a CharacterData, which Construct receives as its injected argument.
    /// </summary>
    public class Factory : Factory<CharacterData, CharacterLoader>
    {
    }
}
