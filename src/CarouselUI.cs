/*
 * Holds only a reference to the carousel's content transform.
 */
using UnityEngine;

public class CarouselUI : MonoBehaviour
{
    public Transform contentPanel;
}
