/*
 * Saved reader progress per book and per chapter, deserialised from PlayFab user data and replaced
 * with fresh instances when none is stored.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UniRx;

public class RuntimeBookData {
    public string currentChapter;
    public BoolReactiveProperty chapterFinished = new BoolReactiveProperty();
    public uint? version;
    public Dictionary<string, string> properties = new Dictionary<string, string>();
    public CharacterData playerCharacter;

    /// <summary>
    /// Reads and writes go through the reactive property, so chapterFinished subscribers see
    /// changes.
    /// </summary>
    public bool currentChapterFinished {get{return chapterFinished.Value;} set{chapterFinished.Value = value;}}
}

public class RuntimeChapterData {   
	public string id;
	public string currentCard;
	public uint version;
    public bool isFinished;
}
