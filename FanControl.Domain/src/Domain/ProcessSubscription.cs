/*
 * Tracks how many instances of one process are running and passes start and stop transitions on to
 * a list of actions. Actions run only when the count moves from 0 to 1 (Start) or from 1 to 0
 * (Stop). For example, when two instances start, the actions get a single Start, and Stop fires
 * only after both have exited.
 */
using System;
using System.Collections.Generic;

namespace FanControl.Domain
{
    public class ProcessSubscription
    {
        private List<Action<ProcessEvent>> _actions = new List<Action<ProcessEvent>>();
        private int _startStopCounter;

        public ProcessSubscription(int initialCount = 0)
        {
            _startStopCounter = initialCount;
        }

        public ProcessSubscription(Action<ProcessEvent> action, int initialCount = 0) : this(initialCount)
        {
            AddAction(action);
        }

        /// <summary>
        /// A late subscriber is told Start right away when instances are already running.
        /// </summary>
        public void AddAction(Action<ProcessEvent> action)
        {
            _actions.Add(action);
            if (_startStopCounter > 0)
                action.Invoke(ProcessEvent.Start);
        }

        public void RemoveAction(Action<ProcessEvent> action)
        {
            _actions.Remove(action);
        }

        public bool IsEmpty => _actions.Count == 0;

        /// <summary>
        /// The lock is held while the actions run, so a slow action delays the handling of further
        /// events.
        /// </summary>
        public void Event(ProcessEvent processEvent)
        {
            lock (_actions)
            {
                if (processEvent == ProcessEvent.Start)
                {
                    _startStopCounter++;
                    if (_startStopCounter == 1)
                        RunActions(processEvent);
                }
                else if (processEvent == ProcessEvent.Stop)
                {
                    _startStopCounter--;
                    if (_startStopCounter == 0)
                        RunActions(processEvent);
                }
            }
        }

        void RunActions(ProcessEvent processEvent)
        {
            foreach (var action in _actions)
            {
                action.Invoke(processEvent);
            }
        }
    }
}
