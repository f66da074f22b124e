/*
 * Wraps a Dictionary behind a ReaderWriterLock so that several threads can read at once while a
 * write runs alone. Each lookup, write, removal, clear and count first takes the lock through
 * AcquireReaderLock or AcquireWriterLock, which retry short timed waits and return false instead
 * of throwing. On false the member returns a neutral result such as false, 0 or default(TValue).
 * Exceptions from the inner dictionary are traced as warnings and swallowed, and the lock is
 * released in a finally block. Enumeration is a hand-written state machine that holds a reader
 * lock from the first MoveNext until the end or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Diagnostics;

namespace SysaVo.WinForms.Internal
{
    /// <summary>
    /// Dictionary with thread synchronisation.
    /// </summary>
    public class ThreadSafeDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Number of timed waits before giving up: with the 200 ms writer and 100 ms reader
        /// timeouts below, a caller waits at most about 1 s for a writer lock and 0.5 s for a
        /// reader lock.
        /// </summary>
        private const int AttemptsToGetLock = 5;

        /// <summary>
        /// ReaderWriterLock is thread-affine, so each release must run on the thread that acquired
        /// the lock; every member pairs its acquire with a release in a finally on the same call.
        /// </summary>
        private ReaderWriterLock syncLock;
        private Dictionary<TKey, TValue> dict;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ThreadSafeDictionary()
        {
            this.syncLock = new ReaderWriterLock();
            this.dict = new Dictionary<TKey, TValue>();
        }

        /// <summary>
        /// Returns true with the writer lock held, or false after five failed waits; callers
        /// release the lock only after true.
        /// </summary>
        private bool AcquireWriterLock()
        {
            // i counts attempts 1 to 5; when it reaches 6 the method gives up with false.
            for (int i = 1; true; ++i)
            {
                if (i > AttemptsToGetLock)
                    return false;
                try
                {
                    // On timeout AcquireWriterLock throws ApplicationException rather than
                    // returning, so reaching the next line means the lock is held.
                    this.syncLock.AcquireWriterLock(200);
                    return true;
                }
                catch (ApplicationException)
                {
                    // Attempts 1 to 4 are traced as warnings; the fifth, after which the method
                    // gives up, is traced as an error.
                    TraceManager.TraceEvent(i < AttemptsToGetLock ?
                        TraceEventType.Warning :
                        TraceEventType.Error,
                        "ThreadSafeDictionary: Timeout acquiring writer lock ({0}/{1})",
                        i, AttemptsToGetLock);
                }
            }
        }

        /// <summary>
        /// Same retry scheme as AcquireWriterLock, with a 100 ms wait per attempt.
        /// </summary>
        private bool AcquireReaderLock()
        {
            for (int i = 1; true; ++i)
            {
                if (i > AttemptsToGetLock)
                    return false;
                try
                {
                    this.syncLock.AcquireReaderLock(100);
                    return true;
                }
                catch (ApplicationException)
                {
                    TraceManager.TraceEvent(i < AttemptsToGetLock ?
                        TraceEventType.Warning :
                        TraceEventType.Error,
                        "ThreadSafeDictionary: Timeout acquiring reader lock ({0}/{1})",
                        i, AttemptsToGetLock);
                }
            }
        }

        /// <summary>
        /// Indexer.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>Value.</returns>
        public TValue this[TKey key]
        {
            get
            {
                // A lock timeout and a missing key both yield default(TValue), so the getter alone
                // cannot tell absence from contention.
                if (!this.AcquireReaderLock())
                    return default(TValue);
                TValue value;
                try
                {
                    // TryGetValue sets value to default(TValue) when the key is missing, so an
                    // absent key is not treated as an error.
                    dict.TryGetValue(key, out value);
                    return value;
                }
                catch (Exception e)
                {
                    TraceManager.TraceEvent(TraceEventType.Warning, "Cannot read from ThreadSafeDictionary ({0})", e.Message);
                }
                finally
                {
                    this.syncLock.ReleaseReaderLock();
                }
                // Reached only when the lookup threw, for example on a null key.
                return default(TValue);
            }
            set
            {
                // If the writer lock cannot be taken, the assignment is dropped and only the retry
                // trace records it.
                if (this.AcquireWriterLock())
                {
                    try
                    {
                        // Indexer assignment adds a new key or overwrites an existing one, so a
                        // duplicate key never throws.
                        this.dict[key] = value;
                    }
                    catch (Exception e)
                    {
                        TraceManager.TraceEvent(TraceEventType.Warning, "Cannot write to ThreadSafeDictionary ({0})", e.Message);
                    }
                    finally
                    {
                        this.syncLock.ReleaseWriterLock();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the value with the specified key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>True if successful.</returns>
        public bool Remove(TKey key)
        {
            // False means either that the lock timed out or that the key was absent.
            if (!this.AcquireWriterLock())
                return false;
            bool result = false;
            try
            {
                result = this.dict.Remove(key);
            }
            catch (Exception e)
            {
                TraceManager.TraceEvent(TraceEventType.Warning, "Cannot remove from ThreadSafeDictionary ({0})", e.Message);
            }
            finally
            {
                this.syncLock.ReleaseWriterLock();
            }

            return result;
        }

        /// <summary>
        /// Obtains the value associated with the specified key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <returns>True if successful.</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            if (!this.AcquireReaderLock())
            {
                // Out parameters must be assigned on every path, including the lock timeout.
                value = default(TValue);
                return false;
            }
            bool result = false;
            try
            {
                result = this.dict.TryGetValue(key, out value);
            }
            catch (Exception e)
            {
                value = default(TValue);
                TraceManager.TraceEvent(TraceEventType.Warning, "Cannot read from ThreadSafeDictionary ({0})", e.Message);
            }
            finally
            {
                this.syncLock.ReleaseReaderLock();
            }
            return result;
        }

        /// <summary>
        /// Removes all keys and values.
        /// </summary>
        public void Clear()
        {
            if (!this.AcquireWriterLock())
                return;
            try
            {
                this.dict.Clear();
            }
            catch (Exception e)
            {
                TraceManager.TraceEvent(TraceEventType.Warning, "Cannot clear ThreadSafeDictionary ({0})", e.Message);
            }
            finally
            {
                this.syncLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Determines whether the specified key is present.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>True if the key is present.</returns>
        public bool ContainsKey(TKey key)
        {
            if (!this.AcquireReaderLock())
                return false;
            bool result = false;
            try
            {
                result = this.dict.ContainsKey(key);
            }
            catch (Exception e)
            {
                TraceManager.TraceEvent(TraceEventType.Warning, "Cannot perform key lookup in ThreadSafeDictionary ({0})", e.Message);
            }
            finally
            {
                this.syncLock.ReleaseReaderLock();
            }

            return result;
        }

        /// <summary>
        /// Returns the number of key-value pairs.
        /// </summary>
        public int Count
        {
            get
            {
                if (!this.AcquireReaderLock())
                    return 0;
                int result = 0;
                try
                {
                    result = this.dict.Count;
                }
                catch (Exception e)
                {
                    TraceManager.TraceEvent(TraceEventType.Warning, "Cannot obtain count ThreadSafeDictionary ({0})", e.Message);
                }
                finally
                {
                    this.syncLock.ReleaseReaderLock();
                }
                return result;
            }
        }

        /// <summary>
        /// Creates the enumerator in state 0; no lock is taken until the first MoveNext, so
        /// creating an enumerator and never moving it holds nothing.
        /// </summary>
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            PairEnumerator e = new PairEnumerator(0);
            e.owner = this;
            return e;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<TKey, TValue>>)this).GetEnumerator();
        }

        /// <summary>
        /// States: 0 not started, 1 lock held and about to advance, 2 positioned on an element, -1
        /// finished or between steps. The reader lock is held in states 1 and 2 and blocks writers
        /// meanwhile, so the enumerator must be run to its end or disposed, on the thread that
        /// called MoveNext.
        /// </summary>
        private sealed class PairEnumerator : IEnumerator<KeyValuePair<TKey, TValue>>
        {
            KeyValuePair<TKey, TValue> current;
            int state;

            KeyValuePair<TKey, TValue> IEnumerator<KeyValuePair<TKey, TValue>>.Current
            {
                [DebuggerHidden]
                get
                {
                    return this.current;
                }
            }

            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            void IDisposable.Dispose()
            {
                // Only states 1 and 2 own the reader lock and the inner enumerator; in any other
                // state there is nothing to release, so a Dispose after the end does nothing.
                switch (this.state)
                {
                    case 1:
                    case 2:
                        this.Finally();
                        this.owner.syncLock.ReleaseReaderLock();
                        break;
                    default:
                        break;
                }
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get
                {
                    return this.current;
                }
            }

            [DebuggerHidden]
            public PairEnumerator(int state) { this.state = state; }

            public ThreadSafeDictionary<TKey, TValue> owner;
            public KeyValuePair<TKey, TValue> entry;
            public Dictionary<TKey, TValue>.Enumerator innerEnumerator;

            private void Finally()
            {
                // Setting -1 first means a later Dispose or MoveNext sees a finished enumerator
                // and does not release the lock a second time.
                this.state = -1;
                this.innerEnumerator.Dispose();
            }

            bool IEnumerator.MoveNext()
            {
                // completed stays false only if an exception escapes the switch or the inner
                // MoveNext; the finally block then disposes, which releases the lock.
                bool completed = false;
                try
                {
                    switch (this.state)
                    {
                        case 0:
                            // State is -1 while the lock is being taken, so a failed or throwing
                            // acquire leaves nothing for Dispose to release.
                            this.state = -1;
                            if (!this.owner.AcquireReaderLock())
                            {
                                completed = true;
                                // Lock timeout makes the enumeration look empty rather than
                                // throwing.
                                return false;
                            }
                            this.innerEnumerator = this.owner.dict.GetEnumerator();
                            this.state = 1;
                            break;
                        // Going from 2 back to 1 keeps the state marked as owning the lock, so if
                        // the inner MoveNext throws, Dispose still releases it.
                        case 2:
                            this.state = 1;
                            break;
                        default:
                            completed = true;
                            return false;
                    }

                    // For two entries: first call goes 0 to 1 to 2 and returns true; second goes 2
                    // to 1 to 2, true; third goes 2 to 1, the inner MoveNext fails, Finally sets
                    // -1 and the lock is released, false; a fourth hits the default case, false.
                    if (this.innerEnumerator.MoveNext())
                    {
                        this.entry = this.innerEnumerator.Current;
                        this.current = this.entry;
                        this.state = 2;
                        completed = true;
                        return true;
                    }

                    // At end of data the lock is released here, so the later Dispose from foreach
                    // finds state -1 and does nothing.
                    this.Finally();
                    this.owner.syncLock.ReleaseReaderLock();
                    completed = true;
                    return false;
                }
                finally
                {
                    if (!completed)
                        ((IDisposable)this).Dispose();
                }
            }
        }
    }
}
