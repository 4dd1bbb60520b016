/*
 * One book entry from the catalogue, plus what is attached to it at runtime: the reader's saved
 * progress and the asset bundle of the chapter being read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine.Networking;
using UnityEngine.Advertisements;
using PlayFab.ClientModels;
using DG.Tweening;
using Zenject;

public class BookData {
    public string id;
	public string name;
	/// <summary>
	/// Order matters: the chapter after the saved one is taken by position, and a new book starts
	/// at the first.
	/// </summary>
	public IList<ChapterData> chapters;
	public IList<string> tags;
    public string bookCover;
    public RuntimeBookData runtimeData;
    public string purchaseChapterState;
	internal AssetBundle chapterBundle;
    public IDisposable player;
    public bool restartBook;
}
