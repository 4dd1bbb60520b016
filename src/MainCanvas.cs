/*
 * Gathers references to the scene's UI panels in one component so other code can reach them, and
 * on Awake points its canvas at the main camera.
 */
using UnityEngine;

public class MainCanvas : MonoBehaviour {
    public DialogueBox dialogueBox;
    public CharacterCreationUI characterCreationUI;
    public OutfitSelectionUI outfitSelectionUI;
    public BookCatalogueUI bookCatalogueUI;
    public ChapterLoadModalUI chapterLoadModalUI;
    public PurchaseScreenUI purchaseScreenUI;
    public LoadingScreenUI loadingScreenUI;
    public ToolbarPanel toolbarPanel;
    public BackgroundImageUI backgroundImageUI;
    public UpsellUI upsellUI;
    public AccountScreenUI accountScreenUI;

    public GameOverlayUI gameOverlayUI;
    public CharacterPresetUI characterPresetUI;
    public NarrationUI narrationUI;
    public PlayerNameUI playerNameUI;
    public NarrationUI titleUI;
    public Canvas secondCanvas;

    public GameObject loadingBackgroundImage;

    void Awake() {
        // This needs a Canvas on the same object; Camera.main finds the camera tagged MainCamera.
        GetComponent<Canvas>().worldCamera = Camera.main;
    }
}
