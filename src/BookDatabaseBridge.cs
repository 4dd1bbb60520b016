/*
 * Persists story progress by turning game events into PlayFab user-data writes and player events.
 * The constructor subscribes once to eight event streams from the messenger. Each handler changes
 * the book's runtime data or the chapter object in place, serializes it to JSON with Newtonsoft,
 * and sends it keyed by the book or chapter id. Where a write returns, its DataVersion is copied
 * back onto the object. Choice streams are throttled so bursts collapse to their last event, and
 * chapter saves also go to PlayerPrefs under the same key as the remote record.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Bridge between PlayFab calls to update UI and update user data.
/// </summary>
public class BookDatabaseBridge
{
    /// <summary>
    /// All work happens in these subscriptions. The object keeps no fields and never disposes the
    /// subscriptions, so the handlers keep running for as long as the streams emit.
    /// </summary>
    public BookDatabaseBridge(PlayFabWrapper playfab,
                              GameEventMessengerWrapper eventMessenger,
                              StoryRenderer storyRenderer)
    {
        // Stores the entered player name as the book's "player_name" property, logs a Player_Name
        // event, then writes the whole book record.
        eventMessenger.EventStream<PlayerNameEvent>()
            .Subscribe(e =>
            {
                var book = e.book.runtimeData;
                // Without runtime data there is nothing to store, so the handler throws before any
                // write is sent.
                if (book == null)
                {
                    throw new System.Exception("Runtime book data not initialized");
                }

                // The name is overwritten if it exists and added on first entry, so the properties
                // hold at most one name.
                if (book.properties.ContainsKey("player_name"))
                {
                    // Update Choice
                    book.properties["player_name"] = e.name;
                }
                else
                {
                    book.properties.Add("player_name", e.name);
                }

                // The book is serialized before the write is sent, so the JSON carries the version
                // the object had before this save.
                string bookData = JsonConvert.SerializeObject(e.book.runtimeData);
                playfab.WritePlayerEvent("Player_Name", e.name).Subscribe();
                playfab.SendUpdateUserData(new Dictionary<string, string>() { { e.book.id, bookData } })
                       .Subscribe((arg) =>
                       {
                           // Keeps the local copy's version in step with the record PlayFab now
                           // holds.
                           e.book.runtimeData.version = arg.DataVersion;
                       });
            });

        // A restart clears the current chapter and its finished flag, saves the book, and asks
        // PlayFab to restart it.
        eventMessenger.EventStream<RestartBookEvent>()
            .Subscribe(e =>
            {
                RuntimeBookData book = e.book.runtimeData;
                book.currentChapter = string.Empty;
                book.currentChapterFinished = false;
                Debug.Log("restart book");

                string bookData = JsonConvert.SerializeObject(book);
                // The save and the restart call below are started one after the other, and neither
                // waits for the other.
                playfab.SendUpdateUserData(new Dictionary<string, string>() { { e.book.id, bookData } })
                       .Subscribe();


                playfab.RestartBook(e.book)
                       .Subscribe(_result =>
                       {
                       // The user's inventory is refreshed only after the restart call has emitted
                       // a result.
                       playfab.FetchUserInventory();
                           
                       });
            });

        // UniRx Throttle passes an event on only after one quiet second, so quick repeated outfit
        // taps send just the last one.
        eventMessenger.EventStream<OutfitChoice>()
                      .Throttle(System.TimeSpan.FromSeconds(1)) //Poor Mans Debounce, Just throttle the user
                      .Subscribe(e =>
                      {
                          var book = e.book.runtimeData;
                          if (book == null)
                          {
                              throw new System.Exception("Runtime book data not initialized");
                          }

                          // Choices are keyed by card id, so a later pick on the same card
                          // replaces the earlier one.
                          if (book.properties.ContainsKey(e.cardId))
                          {
                            // Update Choice
                            book.properties[e.cardId] = e.choiceName;
                          }
                          else
                          {
                              book.properties.Add(e.cardId, e.choiceName);
                          }

                          string bookData = JsonConvert.SerializeObject(e.book.runtimeData);
                          playfab.SendUpdateUserData(new Dictionary<string, string>() { { e.book.id, bookData } })
                                 .Subscribe((arg) =>
                                 {
                                     e.book.runtimeData.version = arg.DataVersion;
                                 });
                      });


        // This handler changes nothing itself. It serializes and saves the book's runtime data as
        // it stands, one quiet second after the last event.
        eventMessenger.EventStream<CreateCharacter>()
                      .Throttle(System.TimeSpan.FromSeconds(1)) //Poor Mans Debounce, Just throttle the user
                      .Subscribe(e =>
                      {
                          string bookData = JsonConvert.SerializeObject(e.book.runtimeData);
                          playfab.SendUpdateUserData(new Dictionary<string, string>() { { e.book.id, bookData } })
                                 .Subscribe((arg) =>
                                 {
                                     e.book.runtimeData.version = arg.DataVersion;
                                 });
                      });

        // Chapter choice cards add data to a dictionary of properties on the user object.
        // We do not want to blocking until its written to playfab.
        // This assumes that these are the last choices of every chapter.
        eventMessenger.EventStream<ChapterChoice>()
                      .Throttle(System.TimeSpan.FromSeconds(1)) //Poor Mans Debounce, Just throttle the player
                      .Subscribe(e =>
                      {
                          // This check runs before the properties are touched. The properties
                          // dictionary is created on the next step if it was never set.
                          if (e.book.runtimeData == null)
                          {
                              throw new System.Exception("No Book Data Found");
                          }

                          RuntimeBookData book = e.book.runtimeData;
                          if (book.properties == null) book.properties = new Dictionary<string, string>();

                          if (book.properties.ContainsKey(e.cardId))
                          {
                            // Update Choice
                            book.properties[e.cardId] = e.choice;
                          }
                          else
                          {
                            // Add Choice Data
                            book.properties.Add(e.cardId, e.choice);
                          }

                          // Write to PlayFab
                          string bookData = JsonConvert.SerializeObject(book);
                          playfab.SendUpdateUserData(new Dictionary<string, string>() { { e.book.id, bookData } })
                                 .Subscribe((arg) =>
                                 {
                                     // book is the same object as e.book.runtimeData, so the next
                                     // save of this book serializes the new version.
                                     book.version = arg.DataVersion;
                                 });
                      });

        // Writes to player prefs then writes chapter object to playfab database.
        // This should never get blocked.
        eventMessenger.EventStream<RunCard>()
                      .Throttle(System.TimeSpan.FromSeconds(2)) //Poor Mans Debounce, Just throttle the player
                      .Subscribe(e =>
                      {
                          // Only two quiet seconds let an event through, so while cards advance
                          // quickly only the last card reached is logged and saved. A missing
                          // chapter throws before any event or write.
                          if (e.chapter == null)
                          {
                              throw new System.Exception("No Chapter Data Found");
                          }


                        // Capture Player Progress
                        playfab.WritePlayerEvent("Last_Chapter_Card", new Dictionary<string, object>() {
                            { "BookName", e.book.name },
                            { "BookId", e.book.id },
                            { "ChapterId", e.chapter.id },
                            { "CardId", e.cardId }
                        }).Subscribe();

                          //ClientScript write chapter
                          string chapterValue = JsonConvert.SerializeObject(e.chapter);
                          // The local copy is written first, under the chapter id that also keys
                          // the PlayFab record, so it is stored even if the remote write fails.
                          PlayerPrefs.SetString(e.chapter.id, chapterValue);
                          playfab.SendUpdateUserData(new Dictionary<string, string>() { { e.chapter.id, chapterValue } })
                                 .Subscribe((arg) =>
                                 {
                                     e.chapter.version = arg.DataVersion;
                                 });
                      });



        // Initial Write up the chapter
        eventMessenger.EventStream<StartChapter>()
                      .Subscribe(e =>
                      {
                          // Not throttled, so every chapter start is saved.
                          if (e.chapter == null)
                          {
                              throw new System.Exception("No Chapter Data Found");
                          }
                          Debug.Log("Start Chapter");

                          // Capture Player Progress
                          playfab.WritePlayerEvent("Chapter_Started", new Dictionary<string, object>() {
                            { "BookName", e.book.name },
                            { "BookId", e.book.id },
                            { "ChapterId", e.chapter.id }
                        }).Subscribe();


                          // Prepare values for local and playfab.
                          e.chapter.currentCard = string.Empty;
                          // currentCard and isFinished are reset before serializing, so both the
                          // local and remote copies begin the chapter at its start.
                          e.chapter.isFinished = false;
                          string chapterValue = JsonConvert.SerializeObject(e.chapter);
                          // The book record goes in the same request as the chapter, so both are
                          // sent together.
                          string bookValue = JsonConvert.SerializeObject(e.book.runtimeData);

                          // Save progress to local
                          PlayerPrefs.SetString(e.chapter.id, chapterValue);
                          playfab.SendUpdateUserData(new Dictionary<string, string>() {
                              {e.chapter.id, chapterValue},
                              {e.book.id, bookValue}
                          })
                                 .Subscribe((arg) =>
                                 {
                                 });
                      });


        //Write Chapter complete Event to playfab.
        eventMessenger.EventStream<FinishChapter>()
                      .Subscribe(e =>
                      {
                          // Chapter and book are marked finished and the current card is cleared
                          // before serializing, so the saved copies describe a completed chapter.
                          e.chapter.isFinished = true;
                          e.book.runtimeData.currentChapterFinished = true;
                          e.chapter.currentCard = string.Empty;
                          var chapterValue = JsonConvert.SerializeObject(e.chapter);
                          var bookValue = JsonConvert.SerializeObject(e.book.runtimeData);
                          // The local copy is saved at once, while the remote records are written
                          // only after CompleteChapter emits.
                          PlayerPrefs.SetString(e.chapter.id, chapterValue);

                          // Capture Player Progress
                          playfab.WritePlayerEvent("Chapter_Completed", new Dictionary<string, object>() {
                            { "BookName", e.book.name },
                            { "BookId", e.book.id },
                            { "ChapterId", e.chapter.id }
                        }).Subscribe();

                        // Tell PlayFab Client Api Chapter Complete
                        playfab.CompleteChapter(e.chapter.id)
                               .Subscribe((_) =>
                               {
                               // On Completed write chapter data record
                               playfab.SendUpdateUserData(new Dictionary<string, string>() {
                                       { e.chapter.id, chapterValue },
                                       { e.book.id, bookValue },
                                   })
                                         .Subscribe();
                              });
                      });


    }
}
