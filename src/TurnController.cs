/*
 * Schedules turn-based actors in rounds. A persistent roster of contenders is copied into a queue
 * at the start of each round, then Tick dequeues actors one at a time, lets each process an action
 * point, and waits across calls while the actor is still processing or animating. Extra entries
 * can be spliced into the current round's queue; those added as one-turn contenders stay valid
 * only until the queue is rebuilt. Tick itself only sets IsProcessing to true, so it advances past
 * an actor only once both flags are cleared elsewhere.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [RegisterInState]
    public class TurnController
    {
        private ITurnable _current;

        public ITurnable CurrentProcessable => _current;

        /// <summary>
        /// Peeks the next queued actor; when the round's queue is empty it reports the roster's
        /// first entry, which would lead the rebuilt round, or null when the roster is empty too.
        /// </summary>
        public ITurnable NextProcessable
        {
            get
            {
                if (_turnQueue.Count > 0)
                {
                    return _turnQueue.Peek();
                }

                if (_turnContenders.Count > 0)
                {
                    return _turnContenders[0];
                }

                return null;
            }
        }

        private readonly List<ITurnable> _turnContenders = new List<ITurnable>(50);

        private readonly List<ITurnable> _oneTurnContenders = new List<ITurnable>(8);
        private readonly Queue<ITurnable> _turnQueue = new Queue<ITurnable>(50);
        private readonly List<ITurnable> _cacheList = new List<ITurnable>(15);
        public event Action<ITurnable> OnTurnChanged = delegate { };
        public event Action<ITurnable> OnActionPointsProcessed = delegate { };

        public void RemoveContender(ITurnable turnable)
        {
            // Removes every copy from both lists but leaves queued entries in place; Tick skips
            // those when they are dequeued because it finds them in neither list.
            _turnContenders.RemoveAll(t => t.Equals(turnable));
            _oneTurnContenders.RemoveAll(t => t.Equals(turnable));
        }

        public void AddContender(ITurnable turnable)
        {
            _turnContenders.Add(turnable);
        }

        public void InsertFirstContender(ITurnable turnable)
        {
            _turnContenders.Insert(0, turnable);
        }

        /// <summary>
        /// Queues only the roster entries after the forced actor's first position and makes it
        /// current, e.g. roster [A,B,C,D] forcing B gives queue [C,D]; if forced is absent its
        /// index is -1 and the whole roster is queued.
        /// </summary>
        public void ForceTurn(ITurnable forced)
        {
            var forcedIndex = _turnContenders.IndexOf(forced);
            _turnQueue.Clear();
            for (var i = 0; i < _turnContenders.Count; i++)
            {
                if (i <= forcedIndex) continue;
                _turnQueue.Enqueue(_turnContenders[i]);
            }

            _current = forced;
            _current.IsProcessing = true;
        }

        public int GetContendersCountInQueue(ITurnable turnable, bool ignoreOneTurnContenders = false)
        {
            var count = 0;

            foreach (var contender in _turnQueue)
            {
                if (contender.Equals(turnable))
                {
                    count++;
                }
            }

            if (!ignoreOneTurnContenders)
            {
                foreach (var contender in _oneTurnContenders)
                {
                    if (contender.Equals(turnable))
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Puts one entry at the front of the queue by copying it and the old queue through the
        /// cache list, then marks it as a one-turn contender so Tick will not skip it.
        /// </summary>
        public void InsertAfterCurrent(ITurnable toInsert)
        {
            _cacheList.Clear();
            _cacheList.Add(toInsert);
            _cacheList.AddRange(_turnQueue);

            _turnQueue.Clear();
            for (var i = 0; i < _cacheList.Count; i++)
            {
                _turnQueue.Enqueue(_cacheList[i]);
            }

            _oneTurnContenders.Add(toInsert);
            _cacheList.Clear();
        }

        public void InsertNext(ITurnable toInsert, int countToInsert = 1)
        {
            _cacheList.Clear();

            while (_turnQueue.Count > 0)
            {
                _cacheList.Add(_turnQueue.Dequeue());
            }

            for (var i = 0; i < countToInsert; i++)
            {
                _turnQueue.Enqueue(toInsert);
            }

            for (var i = 0; i < _cacheList.Count; i++)
            {
                _turnQueue.Enqueue(_cacheList[i]);
            }

            _oneTurnContenders.Add(toInsert);
            _cacheList.Clear();
        }

        /// <summary>
        /// In the queue, copies go after each run of the after actor that is followed by a
        /// different actor, e.g. [A,X,X,B] with after X gives [A,X,X,T,B], and a run that ends the
        /// queue gets none. In the roster the copies go after the run of the current actor, not
        /// after the after parameter, or at the roster's end when the current actor is not in it.
        /// </summary>
        public void AddAfter(ITurnable after, ITurnable toInsert, int countToInsert = 1)
        {
            _cacheList.Clear();

            void AddToQueue(ITurnable toAdd, Queue<ITurnable> queue, int count)
            {
                for (var i = 0; i < count; i++)
                {
                    queue.Enqueue(toAdd);
                }
            }
            
            if (_turnQueue.Count > 0)
            {
                var q = _turnQueue.ToArray();
                _turnQueue.Clear();
                _turnQueue.Enqueue(q[0]);
                for (int i = 1; i < q.Length; i++)
                {
                    if (q[i - 1] == after && q[i] != after)
                    {
                        AddToQueue(toInsert, _turnQueue, countToInsert);
                    }

                    _turnQueue.Enqueue(q[i]);
                }
            }

            var idx = _turnContenders.IndexOf(_current);
            if (idx != -1)
            {
                for (var i = idx; i < _turnContenders.Count; i++)
                {
                    if (_turnContenders[i] != _current)
                    {
                        break;
                    }
                    idx = i;
                }

                for (var i = 0; i < countToInsert; i++)
                {
                    _turnContenders.Insert(idx + 1, toInsert);
                }
            }
            else
            {
                for (var i = 0; i < countToInsert; i++)
                {
                    _turnContenders.Add(toInsert);
                }
            }
            _cacheList.Clear();
        }

        public void InsertAsLast(ITurnable toInsert, int countToInsert = 1)
        {
            for (var i = 0; i < countToInsert; i++)
            {
                _turnQueue.Enqueue(toInsert);
            }

            _oneTurnContenders.Add(toInsert);
        }

        public void Tick()
        {
            // An actor that is still processing or animating keeps its turn, and Tick returns here
            // until both flags are cleared.
            if(_current != null && (_current.IsProcessing || _current.IsAnimationInProgress))
                return;

            while (_turnContenders.Count > 0)
            {
                // An empty queue starts a new round: one-turn entries expire, the roster is queued
                // in order with nulls skipped, and NextTurnStarted runs once per distinct actor
                // even when it appears several times.
                if (_turnQueue.Count == 0)
                {
                    _oneTurnContenders.Clear();
                    _cacheList.Clear();
                    foreach (var creature in _turnContenders)
                    {
                        if (creature == null) continue;
                        _turnQueue.Enqueue(creature);
                        if (_cacheList.Contains(creature) == false)
                            _cacheList.Add(creature);
                    }

                    bool beginOfPlayerTurn = false;
                    foreach (var creature in _cacheList)
                    {
                        if (creature is Player)
                            beginOfPlayerTurn = true;
                        creature.NextTurnStarted();
                    }

                    _cacheList.Clear();
                    // Without a Player in the round the queue stays filled, and processing starts
                    // on the next Tick.
                    if (beginOfPlayerTurn == false) return;
                }

                while (_turnQueue.Count > 0)
                {
                    if (_current != null)
                    {
                        OnTurnChanged(_current);
                    }

                    // Fires before the dequeue, so it receives the actor that just finished, or
                    // null on the first step when no actor was current.
                    OnActionPointsProcessed(_current);
                    _current = _turnQueue.Dequeue();

                    // Because && binds tighter than ||, the entry is skipped when it is null or
                    // when it is in neither the roster nor the one-turn list.
                    if (_current == null || _turnContenders.IndexOf(_current) == -1 && _oneTurnContenders.IndexOf(_current) == -1)
                    {
                        continue;
                    }

                    _current.IsProcessing = true;
                    _current.ProcessActionPoint();
                    
                    // Returns to wait when the actor is still busy after ProcessActionPoint;
                    // otherwise the loop moves straight to the next entry in the same call.
                    if(_current == null || _current.IsProcessing || _current.IsAnimationInProgress)
                        return;
            
                }
            }
        }
    }
}
