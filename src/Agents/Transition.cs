/*
 * One recorded step: the state before and after, the action's index, its reward, and whether the
 * episode ended there. DQNAgent.Train drops the future-value term when Done is true.
 */
using Tensorflow.NumPy;

namespace Pug.Agents
{
    public class Transition
    {
        public NDArray CurrentState { get; set; }
        public NDArray NewState { get; set; }
        public int Action { get; set; }
        public double Reward { get; set; }
        public bool Done { get; set; }
        public Transition(NDArray current_state, NDArray new_state, int action, double reward, bool done)
        {
            CurrentState = current_state;
            NewState = new_state;
            Action = action;
            Reward = reward;
            Done = done;
        }
    }
}
