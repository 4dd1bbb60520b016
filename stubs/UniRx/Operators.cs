// Stand-in for UniRx (not served by any registry here): the operators src/ chains, on the engine's frame loop.
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public static partial class Observable
    {
        /// Runs a caller's function; what it throws ends the sequence with that error.
        static bool Try<T, R>(Sink<T> s, Func<R> f, out R result)
        {
            try { result = f(); return true; }
            catch (Exception e) { result = default; s.OnError(e); return false; }
        }

        static bool Try<T>(Sink<T> s, Action a) => Try(s, () => { a(); return true; }, out _);

        public static IObservable<R> Select<T, R>(this IObservable<T> source, Func<T, R> selector)
            => Make<R>(s => s.Listen(source, x => { if (Try(s, () => selector(x), out var r)) s.OnNext(r); }));

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
            => Make<T>(s => s.Listen(source, x => { if (Try(s, () => predicate(x), out var ok) && ok) s.OnNext(x); }));

        /// Every inner sequence's values; completes once the source and every inner one completed.
        public static IObservable<R> SelectMany<T, R>(this IObservable<T> source, Func<T, IObservable<R>> selector) => Make<R>(s =>
        {
            var all = new CompositeDisposable();
            var active = 1;
            void Done() { if (--active == 0) s.OnCompleted(); }
            all.Add(s.Listen(source, x =>
            {
                if (!Try(s, () => selector(x), out var inner)) return;
                active++;
                IDisposable d = null;
                var finished = false;
                d = s.Listen(inner, s.OnNext, null, () => { finished = true; all.Remove(d); Done(); });
                if (!finished) all.Add(d);
            }, null, Done));
            return all;
        });

        public static IObservable<R> SelectMany<T, R>(this IObservable<T> source, Func<T, IEnumerable<R>> selector)
            => source.SelectMany(x => selector(x).ToObservable());

        /// Follows the latest inner sequence only.
        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) => Make<T>(s =>
        {
            IDisposable inner = null;
            var latest = 0;
            bool outerDone = false, innerLive = false;
            var outer = s.Listen(sources, source =>
            {
                inner?.Dispose();
                var id = ++latest;
                innerLive = true;
                inner = s.Listen(source, x => { if (id == latest) s.OnNext(x); }, null, () =>
                {
                    if (id != latest) return;
                    innerLive = false;
                    if (outerDone) s.OnCompleted();
                });
            }, null, () => { outerDone = true; if (!innerLive) s.OnCompleted(); });
            return Disposable.Create(() => { outer?.Dispose(); inner?.Dispose(); });
        });

        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Make<T>(s =>
        {
            var left = count;
            if (left <= 0) { s.OnCompleted(); return null; }
            return s.Listen(source, x =>
            {
                if (left <= 0) return;
                left--;
                s.OnNext(x);
                if (left == 0) s.OnCompleted();
            });
        });

        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value)
            => Make<T>(s => { s.OnNext(value); return s.Live ? s.Listen(source, s.OnNext) : null; });

        public static IObservable<T> Distinct<T>(this IObservable<T> source)
            => Make<T>(s => { var seen = new HashSet<T>(); return s.Listen(source, x => { if (seen.Add(x)) s.OnNext(x); }); });

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => Make<T>(s =>
        {
            var has = false;
            T last = default;
            return s.Listen(source, x =>
            {
                if (has && EqualityComparer<T>.Default.Equals(last, x)) return;
                has = true;
                last = x;
                s.OnNext(x);
            });
        });

        /// The accumulated value, once the source completes.
        public static IObservable<A> Aggregate<T, A>(this IObservable<T> source, A seed, Func<A, T, A> accumulator) => Make<A>(s =>
        {
            var acc = seed;
            return s.Listen(source, x => { if (Try(s, () => accumulator(acc, x), out var r)) acc = r; }, null, () => { s.OnNext(acc); s.OnCompleted(); });
        });

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext)
            => Make<T>(s => s.Listen(source, x => { if (Try(s, () => onNext(x))) s.OnNext(x); }));

        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError)
            => Make<T>(s => s.Listen(source, s.OnNext, e => { if (Try(s, () => onError(e))) s.OnError(e); }));

        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted)
            => Make<T>(s => s.Listen(source, s.OnNext, null, () => { if (Try(s, onCompleted)) s.OnCompleted(); }));

        /// Runs on completion or error (not on dispose), before passing it on.
        public static IObservable<T> DoOnTerminate<T>(this IObservable<T> source, Action onTerminate)
            => Make<T>(s => s.Listen(source, s.OnNext, e => { if (Try(s, onTerminate)) s.OnError(e); }, () => { if (Try(s, onTerminate)) s.OnCompleted(); }));

        /// An error of that type goes on as the sequence the handler gives; other errors pass on.
        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler)
            where TException : Exception => Make<T>(s =>
        {
            var all = new CompositeDisposable();
            all.Add(s.Listen(source, s.OnNext, e =>
            {
                if (!(e is TException error)) s.OnError(e);
                else if (Try(s, () => errorHandler(error), out var next)) all.Add(s.Listen(next, s.OnNext));
            }));
            return all;
        });

        /// Values and completion come that much game time later; an error at once.
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan delay) => Make<T>(s =>
        {
            var seconds = (float)delay.TotalSeconds;
            return s.Listen(source, x => FrameLoop.After(seconds, () => s.OnNext(x)), null, () => FrameLoop.After(seconds, s.OnCompleted));
        });

        /// Values and completion come that many frames later.
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frames)
            => Make<T>(s => s.Listen(source, x => FrameLoop.Post(() => s.OnNext(x), frames), null, () => FrameLoop.Post(s.OnCompleted, frames)));

        /// A debounce: the last value once no other came for that much game time.
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan quiet) => Make<T>(s =>
        {
            IDisposable timer = null;
            T last = default;
            var has = false;
            void Flush() { timer = null; if (!has) return; has = false; s.OnNext(last); }
            var d = s.Listen(source, x =>
            {
                timer?.Dispose();
                last = x;
                has = true;
                timer = FrameLoop.After((float)quiet.TotalSeconds, Flush);
            }, null, () => { timer?.Dispose(); Flush(); s.OnCompleted(); });
            return Disposable.Create(() => { timer?.Dispose(); d?.Dispose(); });
        });

        /// Completes once other emits.
        public static IObservable<T> TakeUntil<T, U>(this IObservable<T> source, IObservable<U> other) => Make<T>(s =>
        {
            var all = new CompositeDisposable();
            all.Add(s.Listen(other, _ => s.OnCompleted(), null, () => { }));
            if (s.Live) all.Add(s.Listen(source, s.OnNext));
            return all;
        });

        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, GameObject target) => source.TakeUntil(Destroyed(target));

        static IObservable<Unit> Destroyed(GameObject target) => Make<Unit>(s =>
        {
            if (target == null) { s.OnNext(Unit.Default); return null; }
            Action destroyed = () => s.OnNext(Unit.Default);
            target.Destroyed += destroyed;
            return Disposable.Create(() => target.Destroyed -= destroyed);
        });

        /// Completes when the object goes from active to inactive (polled each frame).
        public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, GameObject target)
            => source.TakeUntil(Disabled(() => target != null && target.activeInHierarchy));

        public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, Component target)
            => source.TakeUntil(Disabled(() => target != null && (target is Behaviour b ? b.isActiveAndEnabled : target.gameObject.activeInHierarchy)));

        /// <summary>
        /// UniRx completes TakeUntilDisable on the OnDisable message itself, through a trigger
        /// component it adds to the object, whereas this stub samples the state once per frame. A
        /// disable followed by a re-enable within the same frame therefore goes unseen here, and
        /// completion can arrive up to a frame later than in UniRx.
        /// </summary>
        static IObservable<Unit> Disabled(Func<bool> enabled) => Make<Unit>(s =>
        {
            var was = enabled();
            return FrameLoop.EveryFrame(() =>
            {
                var now = enabled();
                if (was && !now) s.OnNext(Unit.Default);
                was = now;
            });
        });

        /// Subscribes again after each completion; stops (completes) when the source completes during
        /// its subscribe without a value.
        public static IObservable<T> RepeatSafe<T>(this IObservable<T> source) => Make<T>(s =>
        {
            IDisposable current = null;
            void Pass()
            {
                while (s.Live)
                {
                    bool subscribing = true, got = false, again = false;
                    current = s.Listen(source, x => { got = true; s.OnNext(x); }, null, () =>
                    {
                        if (!subscribing) Pass();
                        else if (got) again = true;
                        else s.OnCompleted();
                    });
                    subscribing = false;
                    if (!s.Live) current?.Dispose();
                    if (!again) return;
                }
            }
            Pass();
            return Disposable.Create(() => current?.Dispose());
        });
    }
}
