/*
 * References to one chapter card's texts, cover image and grayscale effect, which the chapter
 * picker fills in.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChapterModalPanel : MonoBehaviour
{
    public Text chapterTitle;
    public Text chapterDescription;
    public RawImage chapterImage;
    public Text chapterNumber;
    public Text chapterTotal;
    public GrayscaleSprite grayscaleSprite;
}
