/*
 * Stores agent experience in one of two modes that the constructor picks: a bounded list of
 * Transitions sampled in random batches, or parallel per-step lists of states, actions and
 * rewards. Each constructor creates only its own mode's lists, so only the Update overload for
 * that mode can be called. Length counts whichever store is filled.
 */
using System.Collections.Generic;
using Tensorflow.NumPy;
using System;

namespace Pug.Agents
{
    public class ReplayMemory
    {
        private List<Transition> memory = null;
        public List<float> ActionProbsHistory;
        public List<float> CriticValuesHistory;
        public List<float> RewardsHistory;
        public List<NDArray> States;
        public List<int> Actions;
        public int MinSize { get; set; }
        public int MaxSize { get; set; }
        public int BatchSize { get; set; }

        public int Length
        {
            get
            {
                // The null checks let Length work in either mode, where the other mode's list
                // stays null.
                return Math.Max(memory == null ? 0 : memory.Count, RewardsHistory == null ? 0 : RewardsHistory.Count);
            }
        }

        public ReplayMemory(int min_size, int max_size, int batch_size)
        {
            MinSize = min_size;
            MaxSize = max_size;
            BatchSize = batch_size;
            memory = new List<Transition>();
        }

        public ReplayMemory()
        {
            ActionProbsHistory = new List<float>();
            CriticValuesHistory = new List<float>();
            RewardsHistory = new List<float>();
            States = new List<NDArray>();
            Actions = new List<int>();
        }

        public void Update(Transition experience)
        {
            // When the memory is full, the oldest entry is dropped first. With MaxSize 3, adding a
            // fourth transition removes the first one, so the count stays at 3.
            if (memory.Count == MaxSize)
            {
                memory.RemoveAt(0);
            }
            memory.Add(experience);
        }

        public void Update(NDArray state, int action, float reward)
        {
            States.Add(state);
            Actions.Add(action);
            RewardsHistory.Add(reward);
        }

        //Return a Batch of experiences (transitions).
        public Transition[] GetBatch()
        {
            // Returns null until MinSize transitions are stored.
            if (memory.Count < MinSize)
            {
                return null;
            }

            //get random list of indexes
            List<int> indexes = new List<int>();
            for (int i = 0; i < memory.Count; i++)  indexes.Add(i);
            // The seed comes from the clock ticks, so each call draws a different sequence.
            Random rn = new Random((int)DateTime.Now.Ticks);
            List<int> random_indexes = new List<int>();
            // Indexes are drawn without replacement, so a batch never repeats a transition. If
            // BatchSize exceeds the stored count, the candidate list runs empty and indexing it
            // throws.
            for(int i = 0; i < BatchSize; i++)
            {
                int index = rn.Next(0, indexes.Count);
                random_indexes.Add(indexes[index]);
                indexes.RemoveAt(index);
            }

            Transition[] batch = new Transition[BatchSize];
            for (int i = 0; i < random_indexes.Count; i++)
            {
                batch[i] = memory[random_indexes[i]];
            }

            return batch;
        }
    }
}
