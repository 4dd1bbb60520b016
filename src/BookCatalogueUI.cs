/*
 * Shows the catalogue and builds one scrolling row per distinct book tag. Each book click, and
 * each DisplayChapterModal event from the messenger, opens the chapter picker, and the picker
 * results make up the returned stream. Rows are instantiated only when that stream is subscribed,
 * and again for each further subscription.
 */
using DG.Tweening;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class BookCatalogueUI : MonoBehaviour
{
    [Inject] private GameEventMessengerWrapper eventMessenger;
    [Inject] private StoryRenderer storyRenderer;
    [Inject] private AssetBundleDataStore dataStore;
    public Transform contentPanel;
    public CategoryScrollUI categoryTemplate;
    public CarouselUI carousel;

    public IObservable<BookData> SetupCatalogue(BookCatalogueData data)
    {
        this.gameObject.SetActive(true);
        storyRenderer.HideLoadingBackground();
        // A book with several tags appears in the row for each of them.
        var bookByCategory = data.books.ToObservable().SelectMany(book => book.tags).Distinct().Select(
            (tag) => new BookCategoryGroup{ categoryName = tag, books = data.books.ToObservable().Where(book => book.tags.Contains(tag)) }
        );

        categoryTemplate.gameObject.SetActive(false);

        var categories = bookByCategory.SelectMany((group) =>
        {
            var category = Instantiate(categoryTemplate, contentPanel);
            category.gameObject.SetActive(true);
            return category.SetupCategory(group.categoryName, group.books, dataStore).Select(arg => new DisplayChapterModal { book = arg });
        }).Merge(eventMessenger.EventStream<DisplayChapterModal>());

        // SelectMany lets several picker flows run at once and merges all of their results into
        // one stream.
        return 
            categories.SelectMany(bookChapter => storyRenderer.DisplayChapterLoadModal(bookChapter.book));
    }

    public class BookCategoryGroup{
        public string categoryName;
        public IObservable<BookData> books;
    }
}
