/*
 * Shows a two-button prompt and returns its choice as a stream: true for restart, false for
 * cancel.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class RestartBookUI : MonoBehaviour
{
    public Button restartBook;

    public Button cancel;

    public IObservable<bool> Setup()
    {
        gameObject.SetActive(true);
        return this.restartBook.OnClickAsObservable()
        .Select(_ => true)
        .Merge(
           this.cancel.OnClickAsObservable()
               .Select(_ => false)
        ).Do(_ => { this.gameObject.SetActive(false); });
    }
}
