/*
 * Fills one catalogue row: it sets the title and adds a card per book, each with cover art from
 * the asset store and a reading-progress slider. It returns a stream that emits the book of each
 * clicked card.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;

public class CategoryScrollUI : MonoBehaviour
{
    public Text categoryTitle;
    public Transform contentPanel;
    public GameObject chapterSelectionTemplate;

    public IObservable<BookData> SetupCategory(string title, IObservable<BookData> books, AssetBundleDataStore dataStore)
    {
        chapterSelectionTemplate.SetActive(false);
        categoryTitle.text = title;
        
        return books.SelectMany(
            book =>
            {
                var chapterSelector = Instantiate(chapterSelectionTemplate, contentPanel);
                chapterSelector.SetActive(true);
                UnityEngine.Object image = null;
                // Cover art is looked up by book id; if there is no entry, the template's texture
                // stays.
                if (dataStore.store.TryGetValue(book.id, out image))
                {
                    chapterSelector.GetComponentInChildren<RawImage>().texture = image as Texture2D;
                }
                chapterSelector.GetComponentInChildren<Text>().text = book.name;
                // Re-runs whenever chapterFinished changes; a book without runtime data keeps an
                // empty slider.
                book.runtimeData?.chapterFinished.Subscribe((chapterFinished) =>
                {
                    float slider = 0;
                    if (book.runtimeData != null)
                    {
                        for (int i = 0; i < book.chapters.Count; i++)
                        {
                            if (book.chapters[i].id == book.runtimeData.currentChapter)
                            {
                                if (chapterFinished)
                                {
                                    // The bar runs over chapter count plus one steps. With 4
                                    // chapters and the second one current, it reads 2/5 = 0.4
                                    // while that chapter is unfinished and 3/5 = 0.6 once it is
                                    // finished; finishing the last chapter gives 1. If no chapter
                                    // matches, the value stays 0.
                                    slider = ((i + 2) * 1.0f) / (book.chapters.Count + 1);
                                    break;
                                }
                                else {
                                    slider = ((i + 1) * 1.0f) / (book.chapters.Count + 1);
                                    break;
                                }
                            }
                        }
                    }
                    chapterSelector.GetComponentInChildren<Slider>(true).value = slider;
                });
                // SelectMany merges the clicks from every card into one stream.
                return chapterSelector.GetComponent<Button>().OnClickAsObservable().Select(_ => book);
            }
        );
    }
}
