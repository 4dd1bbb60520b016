/*
 * Opens the chapter picker for one book. It fades in, rebuilds one carousel panel per chapter,
 * selects the reader's current or next chapter, and keeps the Play button, its label and the cost
 * panel in step with the carousel index. The returned stream ends after its first result. That
 * result is null when the picker is dismissed with the background or home button, or the book once
 * a chosen chapter is free, affordable with one key, or passed through the upsell. Ending the
 * stream stops index tracking and fades the picker out.
 */
using DG.Tweening;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ChapterLoadModalUI : MonoBehaviour
{
    [Inject] private GameEventMessengerWrapper eventMessenger;
    [Inject] private StoryRenderer storyRenderer;
    [Inject] private DataPipeline dataPipeline;
    [Inject] private AssetBundleDataStore dataStore;
    [Inject] private RuntimePlayerData playerData;

    public Button backgroundPanel;
    public Image chapterImage;
    public Button playChapterButton;
    public GameObject CostPanel;
    public Button pinButton;
    public Button chapterRestartButton;
    /// <summary>
    /// Panels made by the latest Setup; the next Setup destroys them before it builds new ones.
    /// </summary>
    private List<ChapterModalPanel> chapterModals = new List<ChapterModalPanel>();
    public ChapterModalPanel chapterPanel;
    public Carousel carousel;
    public Transform ChapterContentPanel;
    public RestartBookUI restartBookPanel;
    public CanvasGroup canvasGroup;

    /// <summary>
    /// True when any inventory item has a ChapterId custom data value equal to the given id; an
    /// empty inventory gives false.
    /// </summary>
    private bool OwnsChapter(string currentChapter)
    {
        foreach (var item in this.playerData.inventory)
        {
            if (item.CustomData.ContainsKey("ChapterId") && item.CustomData["ChapterId"] == currentChapter)
            {
                return true;
            }
        }
        return false;
    }
    public IObservable<BookData> Setup(BookData data, bool nextChapter = false)
    {
        // Taken from this GameObject on every call, so it replaces any value set in the inspector.
        canvasGroup = this.gameObject.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1, 0.5f);
        foreach (var item in this.chapterModals)
        {
            UnityEngine.Object.Destroy(item.gameObject);
        }
        chapterModals.Clear();
        this.gameObject.SetActive(true);
        this.pinButton.gameObject.SetActive(false);
        this.chapterPanel.gameObject.SetActive(false);
        var index = 1;
        // Reset before any panel exists; the build step below may move it to the reader's chapter.
        this.carousel.carouselIndex.Value = 0;
        // Panels are built a frame later. Until then the index subscription below sees no panels
        // and does nothing, and the completion handler then renews the index.
        data.chapters.ToObservable().DelayFrame(1).Subscribe(chapter =>
        {
            if(chapter == null)
            {
                // A null chapter gets no panel and does not advance the chapter number.
                return;
            }
            var panel = Instantiate(chapterPanel, chapterPanel.transform.parent);
            chapterModals.Add(panel);
            panel.gameObject.SetActive(true);

            panel.chapterTitle.text = chapter.name;
            panel.chapterDescription.text = chapter.description;
            panel.chapterTotal.text = "of " + data.chapters.Count;
            // Every panel starts fully grayscale; the completion handler clears the effect on the
            // selected one.
            panel.grayscaleSprite.effectAmount.Value = 1.0f;

            UnityEngine.Object image = null;
            if (dataStore.store.TryGetValue(data.id, out image))
            {
                panel.chapterImage.texture = image as Texture2D;
            }

            if (data.runtimeData != null && chapter.id == data.runtimeData.currentChapter)
            {
                if (!data.runtimeData.currentChapterFinished)
                {
                    // index is 1-based here. An unfinished current chapter selects its own panel,
                    // and a finished one selects the next, or its own when it is the last.
                    this.carousel.carouselIndex.Value = index - 1;
                }
                else
                {
                    // With 5 chapters and the third one finished, this gives Min(3, 4) = 3, which
                    // is the fourth panel.
                    this.carousel.carouselIndex.Value = Math.Min(index, data.chapters.Count - 1);
                }
            }
            panel.chapterNumber.text = "Chapter " + (index++);
        }, (Exception err) => {
            Debug.LogError(err);
        }, () => {
            // The guard keeps the lookup inside the panel list; only the selected panel loses its
            // grayscale.
            if(this.chapterModals.Count - 1 >= this.carousel.carouselIndex.Value) {
                this.chapterModals[this.carousel.carouselIndex.Value].grayscaleSprite.effectAmount.Value = 0;
            }
            
            if (nextChapter)
            {
                // Moves to the following chapter, capped at the last panel.
                this.carousel.carouselIndex.Value = Math.Min(this.carousel.carouselIndex.Value + 1, this.chapterModals.Count - 1);
            }
            else
            {
                // Forcing the notification reruns the button logic even when the index didn't
                // change, as happens when the selection stays on the first panel.
                this.carousel.carouselIndex.SetValueAndForceNotify(this.carousel.carouselIndex.Value);
            }
        });

        // Follows the index until this opening's picker closes.
        var indexSubscription = carousel.carouselIndex.Subscribe( carouselIndex =>
        {
            // Indexes beyond the built panels are ignored, which covers the time before the panels
            // exist.
            if (carouselIndex < this.chapterModals.Count)
            {
                ChapterData chapter = data.chapters[carouselIndex];
                if (data.runtimeData != null && data.runtimeData.currentChapter != null)
                {
                    // From the second chapter on, a chapter is playable when it is the current
                    // one, or when the chapter before it is current and finished. The cost panel
                    // then shows unless the chapter is owned. For example, if the second chapter
                    // is current and finished, index 2 is playable and index 3 is locked.
                    if (carouselIndex > 0)
                    {
                        ChapterData previousChapter = data.chapters[carouselIndex - 1];
                        if (data.runtimeData.currentChapter == previousChapter.id && data.runtimeData.currentChapterFinished)
                        {
                            playChapterButton.interactable = true;
                            this.CostPanel.SetActive(!this.OwnsChapter(chapter.id));
                        }
                        else if (data.runtimeData.currentChapter == chapter.id)
                        {
                            playChapterButton.interactable = true;
                            this.CostPanel.SetActive(!this.OwnsChapter(chapter.id));
                        }
                        else
                        {
                            playChapterButton.interactable = false;
                            this.CostPanel.SetActive(false);
                        }
                    }
                    else
                    {
                        // The first chapter is playable only while it is current and unfinished,
                        // and it never shows a cost.
                        if (data.runtimeData.currentChapter == chapter.id)
                        {
                            if (!data.runtimeData.currentChapterFinished)
                            {
                                playChapterButton.interactable = true;
                                this.CostPanel.SetActive(false);
                            }
                            else
                            {
                                playChapterButton.interactable = false;
                                this.CostPanel.SetActive(false);
                            }
                        } else
                        {
                            playChapterButton.interactable = false;
                            this.CostPanel.SetActive(false);
                        }
                    }
                }
                else
                {
                    // With no progress recorded, only the first chapter can be played.
                    playChapterButton.interactable = carouselIndex == 0;
                    this.CostPanel.SetActive(false);
                }

                if (playChapterButton.interactable)
                {
                    playChapterButton.GetComponentInChildren<Text>().text = "Play";
                } else
                {
                    playChapterButton.GetComponentInChildren<Text>().text = "Locked";
                }
                chapterRestartButton.gameObject.SetActive(true);
            }
        });

        // Background clicks and home events dismiss the picker with null; play clicks and
        // confirmed restarts go through the chapter checks.
        return backgroundPanel.OnClickAsObservable().Select(_ => (BookData)null)
            .Merge(
                playChapterButton.OnClickAsObservable()
                    .Merge(chapterRestartButton.OnClickAsObservable().SelectMany((_) => restartBookPanel.Setup().Where(x => x).Select((x) => { eventMessenger.RestartBook(data); data.restartBook = true; carousel.carouselIndex.Value = 0;  return Unit.Default; })))
                    .SelectMany(_ => {
                        // Records which chapter was chosen before deciding how it is paid for.
                        data.purchaseChapterState = data.chapters[carousel.carouselIndex.Value].id;
                        //If it is the first chapter then it is free
                        if (carousel.carouselIndex.Value == 0)
                        {
                            return Observable.Return(data);
                        }

                        //If they already have a key then they can come play
                        if (dataPipeline.CanPurchaseItem(1, "KE"))
                        {
                            return Observable.Return(data);
                        }

                        // Otherwise we present an upsell
                        return storyRenderer.SetupUpsellPurchaseModal(1, "KE", "keys", this.playChapterButton).Select((_res) => { return data; });
                    })
                )
            .Merge(eventMessenger.EventStream<HomeButtonEvent>().Select(_ => (BookData)null))
            .Take(1).DoOnTerminate(() =>
                 {
                    indexSubscription.Dispose();
                    this.canvasGroup.DOFade(0, 0.5f).OnComplete(() => {
                        this.gameObject.SetActive(false);
                     });
                 });
    }
}
