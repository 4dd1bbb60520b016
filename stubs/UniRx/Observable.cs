// Stand-in for UniRx (not served by any registry here): the sequences src/ starts from, on the engine's frame loop.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace UniRx
{
    public static partial class Observable
    {
        internal static IObservable<T> Make<T>(Func<Sink<T>, IDisposable> subscribe) => new AnonymousObservable<T>(subscribe);

        /// Once the sequence completes or fails, what subscribe returned is disposed.
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Make<T>(subscribe);

        public static IObservable<T> Return<T>(T value) => Make<T>(s => { s.OnNext(value); s.OnCompleted(); return null; });

        public static IObservable<Unit> ReturnUnit() => Return(Unit.Default);

        public static IObservable<T> Empty<T>() => Make<T>(s => { s.OnCompleted(); return null; });

        public static IObservable<T> ToObservable<T>(this IEnumerable<T> source) => Make<T>(s =>
        {
            foreach (var item in source)
            {
                if (!s.Live) return null;
                s.OnNext(item);
            }
            s.OnCompleted();
            return null;
        });

        /// Each frame's Update phase, the frame count.
        public static IObservable<long> EveryUpdate() => Make<long>(s => Every(FrameLoop.EveryFrame, s));

        /// Each frame's FixedUpdate phase, the frame count.
        public static IObservable<long> EveryFixedUpdate() => Make<long>(s => Every(FrameLoop.EveryFixedFrame, s));

        static IDisposable Every(Func<Action, IDisposable> schedule, Sink<long> s)
        {
            IDisposable d = null;
            d = schedule(() => { if (s.Live) s.OnNext(FrameLoop.Frame); else d?.Dispose(); });
            return d;
        }

        /// The coroutine runs on the engine; it takes no further step once the subscription is disposed
        /// or the sequence ended (it is not stopped from outside, as that may happen during its own step).
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine) => Make<T>(s => Run(coroutine(s), s));

        static IDisposable Run(IEnumerator routine, ILive owner)
        {
            FrameLoop.StartCoroutine(While(owner, routine));
            return null;
        }

        static IEnumerator While(ILive owner, IEnumerator routine)
        {
            while (owner.Live && routine.MoveNext()) yield return routine.Current;
        }

        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] others) => Make<T>(s =>
        {
            var sources = others.Prepend(first).ToArray();
            var left = sources.Length;
            var all = new CompositeDisposable();
            foreach (var source in sources)
                if (s.Live) all.Add(s.Listen(source, s.OnNext, null, () => { if (--left == 0) s.OnCompleted(); }));
            return all;
        });

        /// Once every source completed, the array of each one's last value (default for a source that had none).
        public static IObservable<T[]> WhenAll<T>(params IObservable<T>[] sources) => Make<T[]>(s =>
        {
            var values = new T[sources.Length];
            var left = sources.Length;
            var all = new CompositeDisposable();
            if (left == 0) { s.OnNext(values); s.OnCompleted(); }
            for (var i = 0; i < sources.Length && s.Live; i++)
            {
                var k = i;
                all.Add(s.Listen(sources[k], x => values[k] = x, null, () => { if (--left == 0) { s.OnNext(values); s.OnCompleted(); } }));
            }
            return all;
        });

        public static IObservable<Unit> WhenAll(params IObservable<Unit>[] sources) => WhenAll<Unit>(sources).Select(_ => Unit.Default);

        /// Waits (polling each frame) until the operation is done, then emits it.
        public static IObservable<T> AsAsyncOperationObservable<T>(this T operation) where T : AsyncOperation
            => Make<T>(s => Run(WaitFor(operation, s), s));

        static IEnumerator WaitFor<T>(T operation, IObserver<T> observer) where T : AsyncOperation
        {
            while (!operation.isDone) yield return null;
            observer.OnNext(operation);
            observer.OnCompleted();
        }

        /// Subscribes at once; a coroutine can yield it to wait for the end of the sequence.
        public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source, bool throwOnError = true)
            => new ObservableYieldInstruction<T>(source, throwOnError);
    }

    /// MoveNext is true until the sequence ends; it throws the sequence's error if asked to.
    public class ObservableYieldInstruction<T> : IEnumerator
    {
        readonly bool throwOnError;
        public T Result { get; private set; }
        public Exception Error { get; private set; }
        public bool HasError => Error != null;
        public bool IsDone { get; private set; }

        internal ObservableYieldInstruction(IObservable<T> source, bool throwOnError)
        {
            this.throwOnError = throwOnError;
            source.Subscribe(x => Result = x, e => { Error = e; IsDone = true; }, () => IsDone = true);
        }

        public object Current => null;
        public bool MoveNext()
        {
            if (HasError && throwOnError) ExceptionDispatchInfo.Capture(Error).Throw();
            return !IsDone;
        }
        public void Reset() => throw new NotSupportedException();
    }

    public static class ObservableWWW
    {
        public static IObservable<AssetBundle> LoadFromCacheOrDownload(string url) => Observable.FromCoroutine<AssetBundle>(o => Load(url, o));

        static IEnumerator Load(string url, IObserver<AssetBundle> observer)
        {
            var www = new WWW(url);
            yield return www;
            if (!string.IsNullOrEmpty(www.error)) observer.OnError(new Exception(www.error));
            else { observer.OnNext(www.assetBundle); observer.OnCompleted(); }
        }
    }
}
