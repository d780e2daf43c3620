/*
 * Holds experience in one of two modes, chosen by the constructor. One mode is a bounded first-in,
 * first-out list of transitions sampled in random batches. The other is plain per-step lists of
 * states, actions and rewards. Each constructor creates only its own mode's collections, so an
 * instance must use the Update overload that matches how it was built.
 */
using Pug.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Tensorflow.NumPy;

namespace Pug.Agents
{
    public class ReplayMemory_OLD
    {
        public int MinSize { get; set; }
        public int MaxSize { get; set; }
        public int BatchSize { get; set; }

        private List<Transition_OLD> memory;

        public List<float> ActionProbsHistory;
        public List<float> CriticValuesHistory;
        public List<float> RewardsHistory;
        public List<NDArray> States;
        public List<int> Actions;

        public int Length
        {
            // Takes the larger of the two stores, counting a missing one as 0, so it works in
            // either mode.
            get { return Math.Max(memory == null ? 0 : memory.Count, RewardsHistory == null ? 0 : RewardsHistory.Count);  }
        }

        public ReplayMemory_OLD(int min_size, int max_size, int batch_size)
        {
            MinSize = min_size;
            MaxSize = max_size;
            BatchSize = batch_size;

            memory = new List<Transition_OLD>();
        }

        public ReplayMemory_OLD()
        {
            ActionProbsHistory = new List<float>();
            CriticValuesHistory = new List<float>();
            RewardsHistory = new List<float>(); 
            States = new List<NDArray>();
            Actions = new List<int>(); 
        }

        public void Update(Transition_OLD experience)
        {
            // At capacity the oldest transition is dropped before the new one is added.
            if (memory.Count == MaxSize) 
                memory.RemoveAt(0);

            memory.Add(experience);
        }

        public void Update(NDArray state, int action, float reward)
        {
            States.Add(state);
            Actions.Add(action);
            RewardsHistory.Add(reward);
        }

        public Transition_OLD[] GetBatch()
        {
            // Returns null until MinSize transitions exist, and Train treats that as nothing to
            // learn from.
            if (memory.Count < MinSize)
                return null;

            List<int> indexes = new List<int>();
            for (int i = 0; i < memory.Count; i++)
                indexes.Add(i);

            Random random = new Random((int)DateTime.Now.Ticks);
            List<int> batch_indexes = new List<int>();

            // Draws without replacement by removing each chosen index. With 5 stored transitions
            // and BatchSize 3, three distinct positions are picked, so BatchSize must not exceed
            // the stored count.
            for (int i = 0; i < BatchSize; i++)
            {
                int index = random.Next(0, indexes.Count);
                batch_indexes.Add(indexes[index]);
                indexes.RemoveAt(index);
            }

            Transition_OLD[] minibatch = new Transition_OLD[BatchSize];
            for (int i = 0; i < batch_indexes.Count; i++)
                minibatch[i] = memory[batch_indexes[i]];

            return minibatch;
        }       
    }
}
