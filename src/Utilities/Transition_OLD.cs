/*
 * Stores one step of an interaction as settable properties: the state before and after, the action
 * index taken, the reward received, and whether the step finished the run.
 */
using System;
using Tensorflow;
using Tensorflow.NumPy;

namespace Pug.Utilities
{
    public class Transition_OLD
    {
        public NDArray CurrentState { get; set; }
        public NDArray NewState { get; set; }
        public int Action { get; set; }

        public double Reward { get; set; }

        public bool Done { get; set; }

        public Transition_OLD(NDArray current_state, NDArray new_state, int action, double reward, bool done)
        {
            CurrentState = current_state;
            NewState = new_state;
            Action = action;
            Reward = reward;
            Done = done;
        }
    }




}
