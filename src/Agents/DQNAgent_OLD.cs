/*
 * Deep Q-learning agent with an online network and a target network of the same shape. GetAction
 * picks a random action with probability epsilon and otherwise takes the argmax of the online
 * network's Q-values. Train builds Bellman targets from the target network's Q-values for the next
 * states and fits the online network on them. Every UpdateTargetEvery calls to Train, it copies
 * the online weights to the target network by saving them to a file next to the plugin assembly
 * and loading them back. CreateModel also records the observation and action counts that GetAction
 * relies on.
 */
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;  
using System.Windows.Forms.Design;
using Tensorflow;
using Tensorflow.Keras.Engine;
using Tensorflow.NumPy;
using static Tensorflow.Binding;
using static Tensorflow.KerasApi;
using Tensorflow.Keras.Losses;
using Tensorflow.Keras.Optimizers;
using Pug.Utilities;

namespace Pug.Agents 
{
    internal class DQNAgent_OLD : IGrassPug 
    {
        // One generator for every draw, so calls in quick succession do not share a clock seed.
        static readonly Random generator = new Random();

        #region Properties

        /// <summary>
        /// Gamma in the target reward + Discount * max future Q.
        /// </summary>
        public double Discount { get; set; }
        public float LearningRate { get; set; }
        /// <summary>
        /// Counted in calls to Train, not in environment steps.
        /// </summary>
        public int UpdateTargetEvery { get; set; }
        public int Epochs { get; set; }
        public string ModelName { get; set; }
        /// <summary>
        /// Online network: it picks actions and is the only one fitted.
        /// </summary>
        public IModel ModelNetwork { get; set; }
        /// <summary>
        /// Target network: it supplies the future Q-values and changes only through weight copies
        /// in Train.
        /// </summary>
        public IModel TargetlNetwork { get; set; }
        public bool New { get; set; }

        public int TrainingCounter { get; set; }
        public Guid Guid { get; set; }

        public ReplayMemory_OLD ReplayMemory { get; set; }

        /// <summary>
        /// Counts Train calls since the last target copy and resets to 0 after each copy.
        /// </summary>
        private int target_update_counter;
        /// <summary>
        /// number_actions and observation_size are set by CreateModel and read by GetAction.
        /// </summary>
        private int number_actions;
        private int observation_size;
        #endregion

        /// <summary>
        /// ModelName and LearningRate are set before the networks are built, because CreateModel
        /// names and compiles each model with them.
        /// </summary>
        public DQNAgent_OLD(int input_size, List<int> hidden_siez, int output_size)
        {
            ModelName = "DQN";
            Discount = 0.99;
            LearningRate = 0.01f;
            UpdateTargetEvery = 25;
            Epochs = 1;
            New = true;
            ModelNetwork = CreateModel(input_size, hidden_siez, output_size);
            TargetlNetwork = CreateModel(input_size, hidden_siez, output_size);

            this.Guid = Guid.NewGuid(); 
        }

        #region Save & Load
        public void Save(string file)
        {
            ModelNetwork.save_weights(file);
        }

        public void Load(string file_path)
        {        
            ModelNetwork.load_weights(file_path);
        }
        #endregion

        public int GetAction(NDArray state, double epsilon) 
        {
            int action = 0;
            // generator.Next(0,100)/100.0 yields steps of 0.01 in [0, 0.99], so epsilon 0 never
            // explores and epsilon 1 or more always explores.
            if((generator.Next(0,100) / 100.0) < epsilon)
            {
                // Uniform over 0 to number_actions - 1.
                action = generator.Next(0, number_actions);
            }
            else
            {
                // Wraps the single state as a batch of one, then takes the argmax of the first
                // output row.
                state = state.reshape((1, observation_size));
                action = (int)np.argmax(ModelNetwork.Apply(state).numpy()[0]);
            }

            return action;
        }

        #region Build Model and Network
        /// <summary>
        /// Resets the TensorFlow context, then builds input, ReLU hidden layers, and a linear
        /// output with one Q-value per action. hidden_size needs at least one entry because
        /// hidden_size[0] is read unconditionally.
        /// </summary>
        public IModel CreateModel(int input_size, List<int> hidden_size, int output_size)
        {
            // Reset TF session
            tf.Context.reset_context();

            var inputs = keras.Input(input_size);
            observation_size = input_size;
            // Hidden kernels use variance scaling with scale 2.0, fan_in and a truncated normal,
            // which is He initialization.
            var x = keras.layers.Dense(hidden_size[0],
                activation: keras.activations.Relu,
                kernel_initializer: tf.variance_scaling_initializer(2.0f, "fan_in", "truncated_normal", null, TF_DataType.TF_FLOAT)
                ).Apply(inputs);
            for (int i = 1; i < hidden_size.Count; i++)
                x = keras.layers.Dense(hidden_size[i],
                    activation: keras.activations.Relu,
                    kernel_initializer: tf.variance_scaling_initializer(2.0f, "fan_in", "truncated_normal", null, TF_DataType.TF_FLOAT)
                    ).Apply(x);

            var output = keras.layers.Dense(output_size,
                activation: keras.activations.Linear,
                kernel_initializer: tf.random_normal_initializer(0, 0.015f, null, TF_DataType.DtInvalid),
                bias_initializer: tf.constant_initializer(-0.2f)
                ).Apply(x);

            // Overwritten on every call, so it reflects the most recently built model.
            number_actions = output_size;

            var model = keras.Model(inputs, output, ModelName);
            model.summary();

            // Compiled with Adam at the current LearningRate, mean squared error loss and an MAE
            // metric.
            model.compile(optimizer: keras.optimizers.Adam(LearningRate),
                loss: keras.losses.MeanSquaredError(),
                new string[] { "mae" });

            tf.global_variables_initializer();

            return model;
        }

        /// <summary>
        /// Recompiles both networks with the given rate; the LearningRate property itself is not
        /// changed.
        /// </summary>
        public void CompileModel(float learning_rate)
        {
            ModelNetwork.compile(optimizer: keras.optimizers.Adam(learning_rate),
                loss: keras.losses.MeanSquaredError(),
                new string[] { "mae" });

            TargetlNetwork.compile(optimizer: keras.optimizers.Adam(learning_rate),
                loss: keras.losses.MeanSquaredError(),
                new string[] { "mae" });
        }
        #endregion

        #region Update & Train
        public void Train(Transition_OLD[] minibatch)
        {
            // A null minibatch, which GetBatch returns while memory is below MinSize, skips
            // training.
            if (minibatch == null)
                return;

            var current_states = minibatch.Select(x => x.CurrentState).ToNDArray();
            // The online network's own predictions start as the targets, so actions that were not
            // taken keep zero error and only the taken action's value is trained.
            var current_q_values = ModelNetwork.Apply(current_states).numpy();

            var new_states = minibatch.Select(x => x.NewState).ToNDArray();
            var future_q_values = TargetlNetwork.Apply(new_states).numpy();

            for (int index = 0; index < minibatch.Length; index++)
            {
                float updated_q_values;

                if (!minibatch[index].Done)
                {
                    double max_future_q_values = HelperLibrary.Max(future_q_values[index]);
                    // For example, reward 1, Discount 0.99 and a largest future Q of 2 give 1 +
                    // 0.99 * 2 = 2.98.
                    updated_q_values = (float)(minibatch[index].Reward + Discount * max_future_q_values);
                }
                else
                    updated_q_values = (float)minibatch[index].Reward;

                var q_values = current_q_values[index];
                q_values[minibatch[index].Action] = updated_q_values;
                current_q_values[index] = q_values;
            }

            // The whole minibatch is fitted as one batch.
            ModelNetwork.fit(current_states, current_q_values, minibatch.Length, Epochs, verbose: 1);

            target_update_counter++;
            if (target_update_counter >= UpdateTargetEvery)
            {
                Guid assembly_guid = new PugRH8Info().Id;
                // The weights go to ModelName_weights in the directory of the assembly found by
                // the PugRH8Info id.
                string model_weight_path = Path.GetDirectoryName(Instances.ComponentServer.FindAssembly(assembly_guid).Location) + "\\" + ModelName + "_weights";

                try
                {
                    ModelNetwork.save_weights(model_weight_path);
                }
                catch(Exception EX)
                {
                    throw EX;
                }
                // Loading the just-saved online weights makes the target an exact copy.
                TargetlNetwork.load_weights(model_weight_path);
                target_update_counter = 0;
            }
        }
        #endregion 
    }
}
