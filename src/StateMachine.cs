/*
 * Keeps one current state and switches it by condition. Each Update fires at most one transition:
 * the earliest-added one leaving the current state whose predicate holds. It then updates
 * whichever state is now current. SetState must run before Update or FixedUpdate, which call the
 * current state unchecked.
 */
using System;
using System.Collections.Generic;

namespace StateMachineSystem
{
    public class StateMachine
    {
        private readonly List<(BaseState from, BaseState to, FuncPredicate condition)> transitions = new List<(BaseState, BaseState, FuncPredicate)>();
        private BaseState current;

        public void AddTransition(BaseState from, BaseState to, FuncPredicate condition)
        {
            transitions.Add((from, to, condition));
        }

        public void SetState(BaseState state)
        {
            // The null check lets the first SetState run with no state yet. Passing the state that
            // is already current still runs its OnExit and OnEnter.
            current?.OnExit();
            current = state;
            current.OnEnter();
        }

        public void Update()
        {
            foreach (var transition in transitions)
            {
                if (transition.from == current && transition.condition.Evaluate())
                {
                    SetState(transition.to);
                    break;
                }
            }

            current.Update();
        }

        public void FixedUpdate()
        {
            current.FixedUpdate();
        }
    }

    public abstract class BaseState
    {
        protected readonly StateMachine stateMachine;

        protected BaseState(StateMachine stateMachine)
        {
            this.stateMachine = stateMachine;
        }

        public virtual void OnEnter() { }
        public virtual void Update() { }
        public virtual void FixedUpdate() { }
        public virtual void OnExit() { }
    }

    public class FuncPredicate
    {
        private readonly Func<bool> func;

        public FuncPredicate(Func<bool> func)
        {
            this.func = func;
        }

        public bool Evaluate()
        {
            return func();
        }
    }
}
