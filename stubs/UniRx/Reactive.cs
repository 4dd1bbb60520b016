// Stand-in for UniRx (not served by any registry here): reactive properties and collections.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace UniRx
{
    /// Emits its value on subscribe, then each change. Serializable as a component field: the value
    /// is copied by Instantiate, the subscribers are not.
    [Serializable]
    public class ReactiveProperty<T> : IObservable<T>
    {
        [SerializeField] T value;
        [NonSerialized] Subject<T> changed;

        public ReactiveProperty() { }
        public ReactiveProperty(T initialValue) { value = initialValue; }

        public T Value
        {
            get => this.value;
            set { if (!EqualityComparer<T>.Default.Equals(this.value, value)) SetValueAndForceNotify(value); }
        }

        public void SetValueAndForceNotify(T newValue)
        {
            this.value = newValue;
            changed?.OnNext(newValue);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var subscription = (changed ??= new Subject<T>()).Subscribe(observer);
            observer.OnNext(this.value);
            return subscription;
        }
    }

    [Serializable] public class BoolReactiveProperty : ReactiveProperty<bool> { }
    [Serializable] public class IntReactiveProperty : ReactiveProperty<int> { }
    [Serializable] public class FloatReactiveProperty : ReactiveProperty<float> { public FloatReactiveProperty() { } public FloatReactiveProperty(float initialValue) : base(initialValue) { } }

    /// <summary>
    /// A plain Collection here: unlike UniRx's ReactiveCollection, it raises no add, remove or
    /// reset events and has no Observe methods.
    /// </summary>
    public class ReactiveCollection<T> : Collection<T> { }

    public struct DictionaryAddEvent<TKey, TValue>
    {
        public TKey Key { get; }
        public TValue Value { get; }
        public DictionaryAddEvent(TKey key, TValue value) { Key = key; Value = value; }
    }

    /// <summary>
    /// Only adding, lookup and clearing are offered; UniRx's ReactiveDictionary also has removal, a
    /// settable indexer, Count and change streams for them.
    /// </summary>
    public class ReactiveDictionary<TKey, TValue>
    {
        readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();
        Subject<DictionaryAddEvent<TKey, TValue>> added;
        Subject<Unit> reset;

        public TValue this[TKey key] => items[key];
        public bool TryGetValue(TKey key, out TValue value) => items.TryGetValue(key, out value);

        public void Add(TKey key, TValue value)
        {
            items.Add(key, value);
            added?.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
        }
        public void Clear() { items.Clear(); reset?.OnNext(Unit.Default); }
        public IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd() => added ??= new Subject<DictionaryAddEvent<TKey, TValue>>();
        public IObservable<Unit> ObserveReset() => reset ??= new Subject<Unit>();
    }
}
