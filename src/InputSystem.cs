/*
 * Emits, via UniRx, on each frame the primary mouse button goes down.
 */
using UnityEngine;
using Zenject;
using UniRx;

using System;
using Newtonsoft.Json;

public class InputSystem
{
    public readonly IObservable<long> clickStream = Observable.EveryUpdate().Where(_ => Input.GetMouseButtonDown(0));
}
