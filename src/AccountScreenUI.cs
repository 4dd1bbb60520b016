using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class AccountScreenUI : MonoBehaviour {
    public Button closeButton;
    public SliderToggle audioToggle;

    [Inject]
    StoryRenderer storyRenderer;

    /// <summary>
    /// Start, not Awake: SliderToggle replaces its property in its own Awake. The switch starts
    /// from PlayerPrefs "Audio" (1 by default, as the chapter start reads it) and stores each change.
    /// </summary>
    void Start() {
        this.closeButton.OnClickAsObservable().Subscribe(_ => storyRenderer.HideAccountSettings());
        this.audioToggle.toggle.Value = PlayerPrefs.GetInt("Audio", 1) == 1;
        this.audioToggle.toggle.Subscribe(on => PlayerPrefs.SetInt("Audio", on ? 1 : 0));
    }
}
