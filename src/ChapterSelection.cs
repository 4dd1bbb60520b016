/*
 * Holds only a reference to a progress slider.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChapterSelection : MonoBehaviour
{
    public Slider progressBar;
}
