/*
 * Runs one registered state at a time. States add themselves when constructed, so registration
 * order sets their indices and the first one added is entered first. Shift only records a target;
 * the next PreUpdate applies it before passing each frame phase on to the active state.
 */
using System;
using System.Collections.Generic;

namespace IndieEngine.Components
{

    public class StateMachineComponent : GameObjectComponent
    {
        float timeInActiveState;
        public float TimeInActiveState { get { return timeInActiveState; } }

        int activeStateIndex = -1;
        int targetStateIndex = -1;

        public StateMachineComponent(GameObject owner) : base(owner){hasPriority = true;}
        public StateMachineComponent(){hasPriority = true;}

        List<State> states = new List<State>();
        /// <summary>
        /// Records which AfterOnce thresholds have already fired in the current state. It is keyed
        /// only by the time value, so calls with equal times share one entry, and it is cleared on
        /// each transition.
        /// </summary>
        Dictionary<float,bool> wasAfterTriggered = new Dictionary<float,bool>(10);
        public class State
        {
            protected StateMachineComponent machine;
            protected T MachineAs<T>() where T : StateMachineComponent
            {
                return machine as T;
            }
            public State(StateMachineComponent machine)
            {
                this.machine = machine;
                machine.AddState(this);
            }
            public virtual void OnEnter(State previousState) {}
            public virtual void OnLeave(State nextState) {}
            public virtual void PreUpdate() {}
            public virtual void Update(TimeSpan timeSpan) { }
            public virtual void PostUpdate() { }
            protected void Shift(Type targetStateType)
            {
                machine.Shift(targetStateType);
            }
            public virtual void ProcessAction(string action) { }
            /// <summary>
            /// Returns true on the first check at which the timer has reached time, then false
            /// until the state changes. For example, AfterOnce(2f) fires once, on the first frame
            /// the accumulated time is at least 2.
            /// </summary>
            protected bool AfterOnce(float time)
            {
                if (machine.TimeInActiveState >= time && !machine.wasAfterTriggered.ContainsKey(time))
                {
                    machine.wasAfterTriggered[time] = true;
                    return true;
                }
                return false;
            }
            public bool After(float time)
            {
                return machine.TimeInActiveState >= time;
            }
        }

        public override void PreUpdate()
        {
            if (states.Count == 0)
                throw new Exception("State machine has no states");
            // A pending Shift is applied here, so OnLeave sees the target and OnEnter sees the old
            // state. If several Shifts ran since the last PreUpdate, only the last target is used.
            if (targetStateIndex != -1)
            {
                if (activeStateIndex != -1)
                    states[activeStateIndex].OnLeave(states[targetStateIndex]);
                int previousIndex = activeStateIndex;
                activeStateIndex = targetStateIndex;
                int nextIndex = targetStateIndex;
                targetStateIndex = -1;
                if (previousIndex != -1)
                    states[nextIndex].OnEnter(states[previousIndex]);
                else states[nextIndex].OnEnter(null);
                timeInActiveState = 0;
                wasAfterTriggered.Clear();
            }
            // Only before any state was active: index 0 is entered with a null previous state.
            if(activeStateIndex == -1)
            {
                activeStateIndex = 0;
                states[activeStateIndex].OnEnter(null);
                timeInActiveState = 0;
            }
            states[activeStateIndex].PreUpdate();
        }
        public override void Update(TimeSpan timeSpan)
        {
            if (activeStateIndex == -1)
                return;
            timeInActiveState += timeSpan.TotalSecondsF();
            states[activeStateIndex].Update(timeSpan);
        }
        public override void PostUpdate()
        {
            if (activeStateIndex == -1)
                return;
            states[activeStateIndex].PostUpdate();
        }
        public void AddState(State state)
        {
            states.Add(state);
        }
        /// <summary>
        /// Matches the exact runtime type, not subclasses, and throws if no registered state has
        /// that type.
        /// </summary>
        public void Shift(Type targetStateType)
        {
            for (int i = 0; i < states.Count; i++)
                if (states[i].GetType() == targetStateType)
                {
                    targetStateIndex = i;
                    return;
                }
            throw new Exception("Target state "+targetStateType.Name+" not found in machine "+GetType().Name);
        }
        public void ProcessAction(String action)
        {
            states[activeStateIndex].ProcessAction(action);
        }
        public T FindStateByType<T>() where T : State
        {
            Type type = typeof(T);
            for (int i = 0; i < states.Count; i++)
                if (states[i].GetType()==type || states[i].GetType().IsSubclassOf(type))
                    return (T)states[i];
            return null;
        }
        public State CurrentState
        {
            get
            {
                if (activeStateIndex != -1)
                    return states[activeStateIndex];
                return null;
            }
        }
        /// <summary>
        /// Runs the three phases in order in one call, so a Shift made during Update takes effect
        /// in the next call's PreUpdate.
        /// </summary>
        public void SynchronousUpdate(TimeSpan timeSpan)
        {
            PreUpdate();
            Update(timeSpan);
            PostUpdate();
        }
    }
}
