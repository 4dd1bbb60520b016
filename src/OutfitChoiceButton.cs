/*
 * Holds the premium badge that OutfitSelectionUI shows on priced outfit choices.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Zenject;

public class OutfitChoiceButton : MonoBehaviour {
    public GameObject premium;
}
