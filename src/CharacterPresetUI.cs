using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class CharacterPresetUI : MonoBehaviour {
    public Button presetButtonTemplate;
    public Button confirmButton;

    /// <summary>
    /// The preset's parts and colours over a copy of the given character; parts the preset leaves
    /// out keep the character's.
    /// </summary>
    static CharacterData Dress(CharacterData character, CharacterData preset) {
        var result = JsonConvert.DeserializeObject<CharacterData>(JsonConvert.SerializeObject(character));
        result.Body = preset.Body ?? result.Body;
        result.Eyes = preset.Eyes ?? result.Eyes;
        result.FaceDeco = preset.FaceDeco ?? result.FaceDeco;
        result.Head = preset.Head ?? result.Head;
        result.Hair = preset.Hair ?? result.Hair;
        result.Mouth = preset.Mouth ?? result.Mouth;
        result.Nose = preset.Nose ?? result.Nose;
        result.Shirt = preset.Shirt ?? result.Shirt;
        result.Hat = preset.Hat ?? result.Hat;
        result.Earrings = preset.Earrings ?? result.Earrings;
        // Card data names a character's colours colorSets, as CharacterPresetCardEditor reads them;
        // each colour category the preset sets replaces the character's.
        foreach (var colors in preset.colorSet ?? preset.colorSets ?? new Dictionary<string, JToken>()) {
            result.colorSet = result.colorSet ?? new Dictionary<string, JToken>();
            result.colorSet[colors.Key] = colors.Value;
        }
        return result;
    }

    /// <summary>
    /// One button per preset. Confirm is enabled once a preset is picked, and the last picked one
    /// is emitted once on confirm; then this screen's buttons are destroyed. The screen stays shown
    /// for the next one; hiding it ends the choice without a value.
    /// </summary>
    public IObservable<CharacterData> SetupChoiceScreen(CharacterData character, IList<CharacterData> presets) {
        this.gameObject.SetActive(true);
        this.presetButtonTemplate.gameObject.SetActive(false);
        this.confirmButton.interactable = false;
        var presetInstances = new List<GameObject>();
        return presets.ToObservable().SelectMany(preset => {
                var presetButton = Instantiate(this.presetButtonTemplate, this.presetButtonTemplate.transform.parent);
                presetButton.gameObject.SetActive(true);
                presetButton.GetComponentInChildren<Text>().text = preset.name;
                presetInstances.Add(presetButton.gameObject);
                return presetButton.OnClickAsObservable().Select(_click => {
                    this.confirmButton.interactable = true;
                    return this.confirmButton.OnClickAsObservable().Take(1).Select(_confirm => Dress(character, preset));
                });
            })
            .Switch()
            .Take(1)
            .TakeUntilDisable(this.gameObject)
            .DoOnTerminate(() => {
                foreach (var presetInstance in presetInstances) {
                    Destroy(presetInstance);
                }
            });
    }
}
