/*
 * A deep Q-learning agent that builds or adopts a Keras model network and a second target network
 * of the same layers, picks actions epsilon-greedily from the model network, and trains on
 * minibatches of transitions. Train takes future values from the target network and fits the model
 * network to the resulting targets. The target network gets the model's weights when the agent is
 * built, after Load, and after every UpdateTargetEvery calls to Train. Save writes only the model
 * network's weights, because Load copies them back into the target.
 */
using Pug.Neural_Networks;
using Pug.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tensorflow;
using Tensorflow.Keras.Engine;
using Tensorflow.NumPy;
using static Tensorflow.Binding;
using static Tensorflow.KerasApi;

namespace Pug.Agents
{
    internal class DQNAgent : Agent
    {
        /// <summary>
        /// Counts Train calls since the last copy into the target network, and is reset to 0 after
        /// each copy.
        /// </summary>
        int target_update_counter;
        // One generator for every draw, so calls in quick succession do not share a clock seed.
        static readonly Random random = new Random();

        /// <summary>
        /// Gamma in the target reward + Discount * max future Q; it is applied only to transitions
        /// that are not Done.
        /// </summary>
        public double Discount { get; set; }
        public float LearningRate { get; set; }
        /// <summary>
        /// Number of Train calls between weight copies into the target network, 25 by default.
        /// </summary>
        public int UpdateTargetEvery { get; set; }

        /// <summary>
        /// Passed to fit, so each Train call runs this many passes over its one minibatch.
        /// </summary>
        public int Epochs { get; set; }

        /// <summary>
        /// Width of the output layer; it also bounds the random action in GetAction.
        /// </summary>
        int number_actions;
        /// <summary>
        /// Used to reshape a single state into a one-row batch.
        /// </summary>
        int observation_size;
        public ANN ModelNetwork { get; set; }
        public ANN TargetlNetwork { get; set; }
        public bool New { get; set; }
        public List<int> HiddenUnits { get; set; }
        public ReplayMemory ReplayMemory { get; set; }

        /// <summary>
        /// Sets the default hyperparameters; the other two constructors chain here first.
        /// </summary>
        public DQNAgent() {
            GHWriter.Activate = true;
            Discount = 0.99;
            LearningRate = 0.01f;
            UpdateTargetEvery = 25;
            Epochs = 1;
            New = true;
        }

        /// <summary>
        /// Builds an Input layer, then one ReLU Dense layer per entry of hidden_units, each linked
        /// to the previous layer's ID, then the output layer. For example, input 4, hidden {24, 24}
        /// and output 2 give layers 0 to 3, with the output at index 3.
        /// </summary>
        public DQNAgent(int input_size, List<int> hidden_units, int output_size,string name= "DQN") : this()
        {
            tf.Context.reset_context();
            observation_size = input_size;
            number_actions = output_size;
            HiddenUnits = hidden_units;
            ModelNetwork = new ANN();
            ModelNetwork.Name = name;
            ModelNetwork.Layers = new List<Neural_Networks.Layer>();
            var input_layer = new InputLayer(new List<int> { input_size });
            ModelNetwork.Layers.Add(input_layer);
            for(int i=0; i<hidden_units.Count; i++) {
                var hidden_layer = new DenseLayer(ModelNetwork.Layers[i].ID,hidden_units[i],null, keras.activations.Relu);
                ModelNetwork.Layers.Add(hidden_layer);
            }
            // No activation is passed, so the outputs are unbounded Q-values.
            // Layers[hidden_units.Count] is the last hidden layer, or the input layer when the
            // list is empty.
            var output_layer= new DenseLayer(ModelNetwork.Layers[hidden_units.Count].ID, number_actions);
            ModelNetwork.Layers.Add(output_layer);
            ModelNetwork.input_layer_indexes = new List<int> { 0 };
            ModelNetwork.output_layer_indexes = new List<int> { hidden_units.Count + 1 };
            ModelNetwork.CreateModel(name);
            ModelNetwork.Model.summary();
            ModelNetwork.CompileModel(keras.losses.MeanSquaredError(), new string[] { "mae" });
            // When get_layers_units returns a suffix, the name becomes for example
            // "DQN_4_24_24_2". The target is derived after this, so both networks share that base
            // name.
            ModelNetwork.Name = ModelNetwork.Name + "_" + get_layers_units();
            // The target is created from the model's layer description as a separate Keras model,
            // then given the same starting weights.
            TargetlNetwork = new ANN(ModelNetwork);
            TargetlNetwork.CreateModel(name);
            TargetlNetwork.CopyWeights(ModelNetwork);
            TargetlNetwork.Name = ModelNetwork.Name + "_Target";
            ModelNetwork.Name = ModelNetwork.Name + "_Model";
        }
        /// <summary>
        /// Adopts a described network. The action and observation sizes are read from its layers
        /// after both Keras models exist. The casts expect the layout that CheckANN tests.
        /// </summary>
        public DQNAgent(ANN ann) : this()
        {
            tf.enable_eager_execution();
            ModelNetwork = ann;
            HiddenUnits = null;
            if (ModelNetwork.Name == "")
            {
                ModelNetwork.Name = "DQN";
            }
            ModelNetwork.CreateModel(ModelNetwork.Name);
            ModelNetwork.Model.summary();
            ModelNetwork.CompileModel(keras.losses.MeanSquaredError(), new string[] { "mae" });
            TargetlNetwork = new ANN(ModelNetwork);
            TargetlNetwork.CreateModel(ModelNetwork.Name);
            TargetlNetwork.CopyWeights(ModelNetwork);
            TargetlNetwork.Name = ModelNetwork.Name + "_Target";
            ModelNetwork.Name = ModelNetwork.Name + "_Model";
            var final_layer = ann.Layers[ann.Layers.Count - 1] as DenseLayer;
            // The action count is read from the size of the last Dense layer, the observation
            // size from the input layer.
            number_actions = final_layer.Size;
            observation_size = (ann.Layers[ann.input_layer_indexes[0]] as InputLayer).GetSize();
        }

        /// <summary>
        /// Only the model network is written; Load rebuilds the target from it.
        /// </summary>
        public override void Save(string path)
        {
            string file_path = "";
            // A path that is not an .hd5 file is a folder, made when missing.
            if (path.EndsWith(".hd5"))
            {
                file_path = path;
            }
            else
            {
                Directory.CreateDirectory(path);
                // For example, the folder "runs" gives "runs\<model name>.hd5", and the name ends
                // in "_Model".
                file_path = path + "\\" + ModelNetwork.Name + ".hd5";
            }
            ModelNetwork.Model.save_weights(file_path);
        }

        public override void Load(string file_path)
        {
            ModelNetwork.Model.load_weights(file_path);
            // Keeps the target in step with the loaded weights, so the next Train uses matching
            // future values.
            TargetlNetwork.CopyWeights(ModelNetwork);
        }

        public int GetAction(NDArray state,double epsilon)
        {
            int action=0;
            // random.Next(0,100)/100.0 takes values 0.00 to 0.99 in steps of 0.01. With epsilon
            // 0.1, the draws 0 to 9 explore, which is 10%. Epsilon 0 never explores, and epsilon 1
            // always does.
            if(random.Next(0,100)/100.0 < epsilon)
            {
                action = random.Next(0,number_actions);
            }
            else
            {
                if (ModelNetwork.ImplicitNetwork)
                {
                    // Only implicit networks get the one-row reshape; otherwise the caller's state
                    // shape goes to the model unchanged.
                    state = state.reshape((1, observation_size));
                }
                // Takes the best action from the first row. On ties, argmax returns the lowest
                // index.
                action = (int)np.argmax(ModelNetwork.Model.Apply(state).numpy()[0]);
            }
            return action;
        }

        /// <summary>
        /// Returns false with the first failing rule in msg. The rules are: one output layer, a
        /// last layer that is Dense with no activation, and one input index pointing at an
        /// InputLayer. A null tensor skips the shape checks. The element count is always compared,
        /// and the exact shape only for networks that are not implicit.
        /// </summary>
        public static bool CheckANN(ANN ann, Neural_Networks.Tensor input_tensor,out string msg)
        {
            msg = "";
            if (ann.output_layer_indexes.Count != 1)
            {
                msg = "There can be jsut one output layer. ";
                return false;
            }
            var last_layer = ann.Layers[ann.Layers.Count - 1] as DenseLayer;
            if (last_layer == null)
            {
                msg = "The output layer must be a Dense layer. ";
                return false;
            }
            else
            {
                if(last_layer.ActivationType != ActivationType.None)
                {
                    msg = "The last layer mustn't have an activation function. ";
                    return false;
                }
            }
            if(ann.input_layer_indexes.Count != 1)
            {
                msg = "There can be just one input layer in a DQN model. ";
                return false;
            }
            var input_layer= ann.Layers[ann.input_layer_indexes[0]] as InputLayer;
            if(input_layer == null) 
            {
                msg = "The input layer must be an Input Layer. ";
                return false;
            }
            if(input_tensor==null) { return true; }
            if (input_tensor.GetSize() != input_layer.GetSize())
            {
                msg = "The input tensor is not compatible with the input shape. ";
                return false;
            }
            if (!ann.ImplicitNetwork && !input_layer.Shape.SequenceEqual(input_tensor.Shape))
            {
                msg = "The input tensor is not compatible with the input shape. ";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fits the model network toward Bellman targets. Row indx of each prediction batch belongs
        /// to minibatch[indx], so each stored state must add exactly one row when concatenated.
        /// </summary>
        public void Train(Transition[] minibatch)
        {
            if (minibatch == null) { 
                return; 
            }

            NDArray current_states = np.concatenate(minibatch.Select(x => x.CurrentState).ToArray());
            NDArray current_qs_list = ModelNetwork.Model.Apply(current_states).numpy();
            NDArray new_current_states= np.concatenate(minibatch.Select(x => x.NewState).ToArray());
            // Future values come from the slower-moving target network, not from the model being
            // fitted.
            NDArray future_qs_list=TargetlNetwork.Model.Apply(new_current_states).numpy();
            for (int indx=0;indx< minibatch.Length; indx++)
            {   
                 float new_q=0;
                if (minibatch[indx].Done == false)
                {
                    var max_future_q = HelperLibrary.Max(future_qs_list[indx]);
                    // For example, reward 1, Discount 0.99 and a max future Q of 2 give new_q =
                    // 2.98.
                    new_q = (float)(minibatch[indx].Reward + Discount * max_future_q);
                }
                else
                {
                    new_q = (float)minibatch[indx].Reward;
                }
                var current_q_values = current_qs_list[indx];
                // Only the taken action's column is replaced. The other columns keep the model's
                // own predictions, so they add no error to the fit.
                current_q_values[minibatch[indx].Action] = new_q;
                current_qs_list[indx] = current_q_values;
            }
            // With the batch size set to the minibatch length, each epoch is a single gradient
            // step.
            ModelNetwork.Model.fit(current_states, current_qs_list, batch_size: minibatch.Length, epochs: Epochs);
            // The counter advances once per Train call, not once per transition.
            target_update_counter++;
            if(target_update_counter >= UpdateTargetEvery)
            {
                TargetlNetwork.CopyWeights(ModelNetwork);
                target_update_counter = 0;
            }
        }
        public string get_layers_units()
        {
            // The unit suffix exists only for networks built from unit counts; explicit or missing
            // networks give an empty string.
            if (ModelNetwork == null || !ModelNetwork.ImplicitNetwork) { return "";  }
            // The format is observation_hidden..._actions, for example "4_24_24_2".
            string text = observation_size.ToString()+"_";
            for(int k=0; k<HiddenUnits.Count; k++)
            {
                text =text+ HiddenUnits[k] + "_";
            }
            text = text + number_actions.ToString();
            return text;
        }
        public override string ToString()
        {
            return "DQN Agent -> Layers:" + ModelNetwork.get_layers_description();
        }

        public override IModel[] GetNeuralNetworks()
        {
            // The model network comes first and the target network second.
            return new IModel[] { ModelNetwork.Model, TargetlNetwork.Model };
        }
    }
}
