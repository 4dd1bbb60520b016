// Stand-in for UniRx (not served by any registry here): the UI components' events as observables.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button) => Observable.Create<Unit>(o =>
        {
            UnityAction call = () => o.OnNext(Unit.Default);
            button.onClick.AddListener(call);
            return Disposable.Create(() => button.onClick.RemoveListener(call));
        });

        /// The current text first, then each change.
        public static IObservable<string> OnValueChangedAsObservable(this InputField field) => Changes(field.onValueChanged, () => field.text);

        /// The current value first, then each change.
        public static IObservable<float> OnValueChangedAsObservable(this Slider slider) => Changes(slider.onValueChanged, () => slider.value);

        /// Each change of the scroll position (no first value).
        public static IObservable<Vector2> OnValueChangedAsObservable(this ScrollRect scrollRect) => Changes(scrollRect.onValueChanged, null);

        static IObservable<T> Changes<T>(UnityEvent<T> changed, Func<T> current) => Observable.Create<T>(o =>
        {
            if (current != null) o.OnNext(current());
            UnityAction<T> call = o.OnNext;
            changed.AddListener(call);
            return Disposable.Create(() => changed.RemoveListener(call));
        });

        public static IDisposable SubscribeToText<T>(this Text text, IObservable<T> source) => source.Subscribe(x => text.text = x?.ToString());
    }
}

namespace UniRx.Triggers
{
    /// Only so that `using UniRx.Triggers;` compiles: nothing of that namespace is used.
    static class Placeholder { }
}
