using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class CharacterCreationUI : MonoBehaviour {
    public Text slotTitleTemplate;
    public Button assetButtonTemplate;
    public Button doneButton;

    readonly List<GameObject> choiceInstances = new List<GameObject>();

    /// <summary>
    /// Lists each slot's title followed by a button per asset of that slot (both templates share
    /// a parent). Emits every pick and completes when Done is clicked; then the choices are
    /// destroyed and the screen hides.
    /// </summary>
    public IObservable<AssetData> GenerateAssetChoices(IDictionary<string, IList<AssetData>> assets) {
        this.gameObject.SetActive(true);
        this.slotTitleTemplate.gameObject.SetActive(false);
        this.assetButtonTemplate.gameObject.SetActive(false);
        var picks = new List<IObservable<AssetData>>();
        foreach (var slot in assets) {
            var title = Instantiate(this.slotTitleTemplate, this.slotTitleTemplate.transform.parent);
            title.gameObject.SetActive(true);
            title.text = slot.Key;
            choiceInstances.Add(title.gameObject);
            foreach (var asset in slot.Value) {
                var assetButton = Instantiate(this.assetButtonTemplate, this.assetButtonTemplate.transform.parent);
                assetButton.gameObject.SetActive(true);
                assetButton.GetComponentInChildren<Text>().text = asset.name;
                choiceInstances.Add(assetButton.gameObject);
                picks.Add(assetButton.OnClickAsObservable().Select(_click => asset));
            }
        }
        return picks.ToObservable().SelectMany(pick => pick)
            .TakeUntil(this.doneButton.OnClickAsObservable())
            .DoOnTerminate(() => {
                foreach (var choiceInstance in choiceInstances) {
                    Destroy(choiceInstance);
                }
                choiceInstances.Clear();
                this.gameObject.SetActive(false);
            });
    }
}
