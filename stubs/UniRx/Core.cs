// Stand-in for UniRx (not served by any registry here): the core types, single-threaded on the engine's frame loop.
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = Create(null);
        public static IDisposable Create(Action dispose) => new ActionDisposable(dispose);

        sealed class ActionDisposable : IDisposable
        {
            Action action;
            public ActionDisposable(Action action) { this.action = action; }
            public void Dispose() { var a = action; action = null; a?.Invoke(); }
        }
    }

    public class CompositeDisposable : IDisposable
    {
        readonly List<IDisposable> items = new List<IDisposable>();
        bool disposed;
        public void Add(IDisposable item) { if (item == null) return; if (disposed) item.Dispose(); else items.Add(item); }
        public bool Remove(IDisposable item) => items.Remove(item);
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            var all = items.ToArray();
            items.Clear();
            foreach (var item in all) item.Dispose();
        }
    }

    /// Whether an observer still has someone listening at the end of its chain.
    interface ILive { bool Live { get; } }

    /// The observer a subscribe function gets. It forwards while its subscriber listens; once the
    /// sequence ends, or the subscription is disposed, it disposes what the function returned.
    sealed class Sink<T> : IObserver<T>, IDisposable, ILive
    {
        IObserver<T> target;
        IDisposable resource;
        bool stopped;

        public Sink(IObserver<T> target) { this.target = target; }
        public bool Live => !stopped && target != null && (!(target is ILive l) || l.Live);
        public void OnNext(T value) { if (Live) target.OnNext(value); }
        public void OnError(Exception error) { var t = target; if (End()) try { t.OnError(error); } finally { Dispose(); } }
        public void OnCompleted() { var t = target; if (End()) try { t.OnCompleted(); } finally { Dispose(); } }
        bool End() { if (Live) return stopped = true; Dispose(); return false; }
        internal void Attach(IDisposable d) { if (target == null) d?.Dispose(); else resource = d; }
        public void Dispose() { target = null; var r = resource; resource = null; r?.Dispose(); }

        /// Subscribes to another sequence for this one: its callbacks run only while this sink is live;
        /// errors and completion go to this sink unless handled.
        internal IDisposable Listen<U>(IObservable<U> source, Action<U> onNext, Action<Exception> onError = null, Action onCompleted = null)
            => source.Subscribe(new Obs<U>(this, onNext, onError ?? OnError, onCompleted ?? OnCompleted));
    }

    sealed class Obs<T> : IObserver<T>, ILive
    {
        readonly ILive parent;
        readonly Action<T> onNext;
        readonly Action<Exception> onError;
        readonly Action onCompleted;
        bool done;

        public Obs(ILive parent, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.parent = parent; this.onNext = onNext; this.onError = onError; this.onCompleted = onCompleted;
        }
        public bool Live => !done && (parent == null || parent.Live);
        public void OnNext(T value) { if (Live) onNext?.Invoke(value); }
        public void OnCompleted() { if (!Live) return; done = true; onCompleted?.Invoke(); }
        public void OnError(Exception error)
        {
            if (!Live) return;
            done = true;
            if (onError == null) ExceptionDispatchInfo.Capture(error).Throw();   // no handler: rethrown, the frame loop logs it
            onError(error);
        }
    }

    sealed class AnonymousObservable<T> : IObservable<T>
    {
        readonly Func<Sink<T>, IDisposable> subscribe;
        public AnonymousObservable(Func<Sink<T>, IDisposable> subscribe) { this.subscribe = subscribe; }
        public IDisposable Subscribe(IObserver<T> observer)
        {
            var sink = new Sink<T>(observer);
            sink.Attach(subscribe(sink));
            return sink;
        }
    }

    public class Subject<T> : IObservable<T>, IObserver<T>
    {
        readonly List<IObserver<T>> observers = new List<IObserver<T>>();
        bool stopped;
        Exception error;

        public void OnNext(T value) { foreach (var o in Current()) o.OnNext(value); }
        public void OnError(Exception e) { if (stopped) return; stopped = true; error = e; foreach (var o in Current()) o.OnError(e); observers.Clear(); }
        public void OnCompleted() { if (stopped) return; stopped = true; foreach (var o in Current()) o.OnCompleted(); observers.Clear(); }
        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (stopped)
            {
                if (error != null) observer.OnError(error); else observer.OnCompleted();
                return Disposable.Empty;
            }
            observers.Add(observer);
            return Disposable.Create(() => observers.Remove(observer));
        }
        IObserver<T>[] Current() { observers.RemoveAll(o => o is ILive l && !l.Live); return observers.ToArray(); }
    }

    public static class ObservableExtensions
    {
        /// Without onError an error is rethrown to whoever sent it (in the end the frame loop, which logs it).
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext = null, Action<Exception> onError = null, Action onCompleted = null)
            => source.Subscribe(new Obs<T>(null, onNext, onError, onCompleted));
    }
}
