/*
 * A generative adversarial agent over images. It validates a generator and a discriminator against
 * the image tensor's shape, builds their Keras models, and trains them together with a
 * hand-written gradient-tape loop. The generator results kept for prediction and saving are in
 * TrainedGeneratorModels: either the live generator, or one snapshot per training step.
 * CreateGeneratorAndDiscriminator, or the copy constructor, must run before Train. Train or Load
 * must run before Predict(tensor) or Save, since those two read TrainedGeneratorModels.
 */
using Pug.Neural_Networks;
using Pug.Utilities;
using Rhino;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tensorflow;
using Tensorflow.Keras;
using Tensorflow.Keras.Engine;
using Tensorflow.Keras.Optimizers;
using Tensorflow.NumPy;
using static Tensorflow.Binding;
using static Tensorflow.KerasApi;
using Console = System.Console;

namespace Pug.Agents
{
    public class GANAgent : Agent
    {
        /// <summary>
        /// Width of the noise vector fed to the generator, read from its input layer.
        /// </summary>
        public int LatentDim { get; set; }

        public ANN Generator { get; set; }
        public ANN Discriminator { get; set; }
        /// <summary>
        /// With one entry, the entry is the live generator model. With several, each one is a
        /// separate copy taken after one training step.
        /// </summary>
        public IModel[] TrainedGeneratorModels { get; set; }

        public GANAgent() { GHWriter.Activate = true; }
        /// <summary>
        /// Builds fresh networks from the other agent's descriptions. Only the trained generator
        /// snapshots receive the other agent's weights, through CopyWeights.
        /// </summary>
        public GANAgent(GANAgent other ) :this()
        {
            LatentDim = other.LatentDim;
            Generator = new ANN(other.Generator);
            Discriminator = new ANN(other.Discriminator);
            ResetModel();
            if (other.TrainedGeneratorModels == null) { return; }
            TrainedGeneratorModels = new IModel[other.TrainedGeneratorModels.Length];
            for (int i = 0; i < other.TrainedGeneratorModels.Length; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                var gen = new ANN(Generator);
                gen.CreateModel(gen.Name + "_" + (i + 1).ToString());
                // A bare ANN wrapping the source model, so CopyWeights has something to read from.
                var other_ann = new ANN();
                other_ann.Model = other.TrainedGeneratorModels[i];
                gen.CopyWeights(other_ann);
                TrainedGeneratorModels[i] = gen.Model;
            }
        }

        /// <summary>
        /// Compares only the first trainable variable of the first snapshot. It returns false
        /// whenever either side has no snapshots.
        /// </summary>
        public bool Equals(GANAgent other)
        {
            if (TrainedGeneratorModels == null || TrainedGeneratorModels.Length==0 || other.TrainedGeneratorModels == null || other.TrainedGeneratorModels.Length == 0)
            {
                return false;
            }
            return other.TrainedGeneratorModels[0].TrainableVariables[0].numpy().SequenceEqual(TrainedGeneratorModels[0].TrainableVariables[0].numpy());
        }

        /// <summary>
        /// Checks the images, then the generator, then the discriminator, and msg holds the first
        /// failure. If both networks already have models and match in layers, optimizer, learning
        /// rate and name, nothing is rebuilt, so earlier training is kept.
        /// </summary>
        public bool CreateGeneratorAndDiscriminator(ANN generator, ANN discriminator, Neural_Networks.Tensor input_tensor, out string msg,bool silent =false)
        {
            msg = "";
            if (!CheckInputImages(input_tensor, out msg)) { return false; }
            if (!CheckGenerator(generator, input_tensor, out msg)) { return false; }
            if (!CheckDiscriminator(discriminator, input_tensor, out msg)) { return false; }
            if (Generator != null && Generator.Model != null && generator.Layers.SequenceEqual(Generator.Layers) && Generator.OptimizerType == generator.OptimizerType && Generator.LearningRate == generator.LearningRate && Generator.Name == generator.Name && Discriminator != null && Discriminator.Model != null && discriminator.Layers.SequenceEqual(Discriminator.Layers) && Discriminator.OptimizerType == discriminator.OptimizerType && Discriminator.LearningRate == discriminator.LearningRate && Discriminator.Name == discriminator.Name)
            {
                return true;
            }
        
            tf.enable_eager_execution();
            Generator = generator;
            // Reads Layers[0], the layer CheckGenerator requires to have a one-dimensional shape
            // when it is the input layer.
            LatentDim = (Generator.Layers[0] as InputLayer).Shape[0];
            if (Generator.Name == "")
            {
                Generator.Name = "Generator_Model";
            }
            Generator.CreateModel(Generator.Name);
            if (!silent) { Generator.Model.summary(); }
            Discriminator = discriminator;
            if (Discriminator.Name == "")
            {
                Discriminator.Name = "Discriminator_Model";
            }
            Discriminator.CreateModel(Discriminator.Name);
            if (!silent) { Discriminator.Model.summary(); }
            return true;
        }

        /// <summary>
        /// Besides the layer rules, the first Dense layer must hold height/4 * width/4 * 256 units.
        /// For a 28x28x1 image, integer steps give 28/4 = 7, 7 * 28 = 196, 196/4 = 49, and 49 * 256
        /// = 12544. A null tensor skips only that size test.
        /// </summary>
        public static bool CheckGenerator(ANN ann, Neural_Networks.Tensor input_tensor, out string msg)
        {
            msg = "";
            if (ann.Layers.Count < 3)
            {
                msg = "Not enough layers. Check Generator. ";
                return false;
            }
            if (ann.output_layer_indexes.Count != 1)
            {
                msg = "There can be jsut one output layer. Check Generator. ";
                return false;
            }
            if (ann.input_layer_indexes.Count != 1)
            {
                msg = "There can be just one input layer in a classification model. Check Generator. ";
                return false;
            }
            var input_layer = ann.Layers[ann.input_layer_indexes[0]] as InputLayer;
            if (input_layer == null)
            {
                msg = "The input layer must be an Input Layer. Check Generator. ";
                return false;
            }
            if(input_layer.Shape.Count != 1)
            {
                msg = "The input layer must have a one dimension shape. Check Generator. ";
                return false;
            }
            var dense_layer = ann.Layers[1] as DenseLayer;
            if (dense_layer == null)
            {
                msg = "The second layer must be a Dense Layer. Check Generator. ";
                return false;
            }
            if (dense_layer.ActivationType != ActivationType.None)
            {
                msg = "The second layer musn't have an activation function. Check Generator. ";
                return false;
            }

            if (input_tensor == null) { return true; }
            // CheckInputImages has already required multiples of 4, so the division order does not
            // drop a remainder.
            if (dense_layer.Size != input_tensor.Shape[0] / 4 * input_tensor.Shape[1] / 4 * 256)
            {
                msg = "The size of the first dense layer is wrong. Check Generator. ";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The discriminator must end in a single sigmoid unit, so its output is read as a
        /// probability by BinaryCrossentropy. Its second layer must be Conv2D and its input must
        /// match the image tensor.
        /// </summary>
        public static bool CheckDiscriminator(ANN ann, Neural_Networks.Tensor input_tensor, out string msg)
        {
            msg = "";
            if (ann.Layers.Count < 3)
            {
                msg = "Not enough layers. Check Discriminator. ";
                return false;
            }
            if (ann.output_layer_indexes.Count != 1)
            {
                msg = "There can be jsut one output layer. Check Discriminator. ";
                return false;
            }
            var last_layer = ann.Layers[ann.Layers.Count - 1] as DenseLayer;
            if (last_layer == null)
            {
                msg = "The output layer must be a Dense layer. Check Discriminator. ";
                return false;
            }
            if (last_layer.Size !=1)
            {
                msg = "The output layer must have one unit. Check Discriminator. ";
                return false;
            }
            if (last_layer.ActivationType!=ActivationType.Sigmoid)
            {
                msg = "The output layer must have a sigmoid activation function. Check Discriminator. ";
                return false;
            }
            if (ann.input_layer_indexes.Count != 1)
            {
                msg = "There can be just one input layer in a classification model. Check Discriminator. ";
                return false;
            }
            var input_layer = ann.Layers[ann.input_layer_indexes[0]] as InputLayer;
            if (input_layer == null)
            {
                msg = "The input layer must be an Input Layer. Check Discriminator. ";
                return false;
            }
            var conv_layer = ann.Layers[1] as Conv2DLayer;
            if (conv_layer == null)
            {
                msg = "The second layer must be a Conv2D Layer. Check Discriminator. ";
                return false;
            }
            if(input_tensor==null) { return true; }
            if (input_tensor.GetSize() != input_layer.GetSize())
            {
                msg = "The input tensor is not compatible with the input shape. Check Discriminator. ";
                return false;
            }
            // Implicit networks need only the same element count; explicit ones need the exact
            // shape.
            if (!ann.ImplicitNetwork && !input_layer.Shape.SequenceEqual(input_tensor.Shape))
            {
                msg = "The input tensor is not compatible with the input shape. Check Discriminator. ";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The image tensor must be three-dimensional, with height and width multiples of 4. For
        /// example, 28x28x1 passes and 30x30x1 fails.
        /// </summary>
        public static bool CheckInputImages(Neural_Networks.Tensor input_tensor, out string msg)
        {
            msg = "";
            if (input_tensor == null)
            {
                msg = "The input tensor is null. ";
                return false;
            }
            if (input_tensor.Shape.Count != 3)
            {
                msg = "The input tensor must have a three dimensional shape. ";
                return false;
            }
            if ((input_tensor.Shape[0] % 4 != 0) || (input_tensor.Shape[1] % 4) != 0)
            {
                msg = "The width and height of the image must be a multiple of 4. ";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rebuilds both Keras models from their layer descriptions.
        /// </summary>
        public void ResetModel()
        {
            Generator.CreateModel(Generator.Name);
            Discriminator.CreateModel(Discriminator.Name);
        }
        /// <summary>
        /// Each of the epochs is a single step on one random batch, not a pass over x_train. One
        /// loss value per step is appended to each list passed by ref.
        /// </summary>
        public void Train(NDArray x_train,ref List<double> loss_generator,ref List<double> loss_discriminator, int batch_size = 64, int epochs = 20,bool keep_all_models=false)
        {
            if (keep_all_models)
            {
                TrainedGeneratorModels = new IModel[epochs];
            }
            else
            {
                TrainedGeneratorModels = new IModel[1];
            }
            for (int step=0;step < epochs; step++)
            {
                // Draws batch_size indices uniformly, with repeats allowed, from 0 up to the
                // number of images minus one.
                NDArray random_array = np.random.randint(0, (int)x_train.shape[0], batch_size, TF_DataType.TF_INT32);
                NDArray images = x_train[random_array];
                Tensorflow.Tensor gen_loss;
                Tensorflow.Tensor real_loss;
                Tensorflow.Tensor fake_loss;
                float loss_real;
                float loss_fake;
                float loss_disc;
                float loss_gen;

                // The tape is persistent (true) because gradient is taken from it twice below.
                using (var tape=tf.GradientTape(true))
                {
                    var noise = np.random.normal(0.0f, 1.0f, new int[] { batch_size, LatentDim });
                    noise = noise.astype(np.float32);
                    var fake_images = Generator.Model.Apply(noise);
                    var fake_output = Discriminator.Model.Apply(fake_images);
                    var real_output = Discriminator.Model.Apply(images);

                    //loss functions
                    real_loss = BinaryCrossentropy(real_output, tf.ones_like(real_output, TF_DataType.TF_FLOAT));
                    fake_loss = BinaryCrossentropy(fake_output, tf.zeros_like(fake_output, TF_DataType.TF_FLOAT));
                    // The generator's loss labels its fakes as real, so it improves when the
                    // discriminator is fooled.
                    gen_loss = BinaryCrossentropy(fake_output, tf.ones_like(fake_output, TF_DataType.TF_FLOAT));
                    var disc_loss = real_loss + fake_loss;

                    // optimizer backpropagation
                    var gradients = tape.gradient(disc_loss, Discriminator.Model.TrainableVariables);
                    Discriminator.Optimizer.apply_gradients(zip(gradients, Discriminator.Model.TrainableVariables.Select(x => x as ResourceVariable)));
                    gradients = tape.gradient(gen_loss, Generator.Model.TrainableVariables);
                    Generator.Optimizer.apply_gradients(zip(gradients, Generator.Model.TrainableVariables.Select(x => x as ResourceVariable)));

                    loss_real = (float)tf.reduce_mean(real_loss).numpy();
                    loss_fake = (float)tf.reduce_mean(fake_loss).numpy();
                    loss_disc = (float)tf.reduce_mean(disc_loss).numpy();
                    loss_gen = (float)tf.reduce_mean(gen_loss).numpy();
                    print($"Step {step+1} - Discriminator Loss: {loss_disc} (Real: {loss_real} + Fake: {loss_fake}) Generator Loss: {loss_gen}");

                    loss_generator.Add(loss_gen);
                    loss_discriminator.Add(loss_disc);

                    // Copies the generator into a new model named with the step number from 1
                    // upward.
                    if (keep_all_models)
                    {
                        var gen = new ANN(Generator);
                        gen.CreateModel(gen.Name + "_" + (step + 1).ToString());
                        gen.CopyWeights(Generator);
                        TrainedGeneratorModels[step] = gen.Model;
                    }
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
            if (!keep_all_models) { 
                // This slot points at the live generator, so any later training changes it too.
                TrainedGeneratorModels[0] = Generator.Model;
            }
        }
        /// <summary>
        /// Mean binary cross-entropy: x holds the predictions and y the labels. Clipping to [1e-6,
        /// 1-1e-6] keeps log away from 0. For example, x = 0.9 and y = 1 give -log(0.9) ≈ 0.105.
        /// </summary>
        Tensorflow.Tensor BinaryCrossentropy(Tensorflow.Tensor x,Tensorflow.Tensor y)
        {
            var element_count= tf.reduce_prod(tf.shape(x, out_type: TF_DataType.TF_INT32));
            var cast_element_count= tf.cast(element_count,dtype:TF_DataType.TF_FLOAT);
            x = tf.clip_by_value(x, 1e-6f, 1.0f - 1e-6f);
            var binary_entropy=y*tf.log(x)+(1-y)*tf.log(1-x);
            return -1.0f/ cast_element_count * tf.reduce_sum(binary_entropy);
        }
        /// <summary>
        /// Runs a 5x5 grid, 25 noise vectors, through the live generator rather than a snapshot.
        /// </summary>
        public NDArray Predict()
        {
            int n = 5;
            int m= 5;
            var z = np.random.normal(0.0f, 1.0f, new int[] { n*m, LatentDim });
            z = z.astype(np.float32);
            return Generator.Model.predict(z).numpy();
        }

        /// <summary>
        /// Flattens each input to one row and runs it through the snapshot at the 0-based index
        /// step.
        /// </summary>
        public NDArray Predict(Neural_Networks.Tensor input_tensor, int step = 0)
        {
            var input_array = input_tensor.Array;
            input_array =input_array.reshape((input_tensor.BatchDim,input_tensor.GetSize()));
            return TrainedGeneratorModels[step].Apply(input_array).numpy();
        }

        public override void Save(string path)
        {
            string file_path = "";
            if (path.EndsWith(".hd5"))
            {
                file_path = path;
            }
            else
            {
                // Any other path is a folder, made when missing.
                Directory.CreateDirectory(path);
                file_path = path + "\\" + Generator.Model.Name + ".hd5";
            }
            // A single model is saved to file_path; several snapshots get file_path with numbers
            // from 1 upward before the extension.
            if (TrainedGeneratorModels.Length == 1)
            {
                TrainedGeneratorModels[0].save_weights(file_path);
                return;
            }
            for(int i=0;i<TrainedGeneratorModels.Length;i++)
            {
                // Substring drops ".hd5". For example, "runs\G.hd5" with three snapshots gives
                // "runs\G_1.hd5" to "runs\G_3.hd5".
                TrainedGeneratorModels[i].save_weights(file_path.Substring(0, file_path.Length - 4) + "_"+(i+1).ToString()+".hd5");
            }
        }

        public override void Load(string file_path)
        {
            // Loads into the live generator and makes it the only snapshot.
            TrainedGeneratorModels = new IModel[] { Generator.Model };
            TrainedGeneratorModels[0].load_weights(file_path);
        }

        public override string ToString()
        {
            return "GAN-Agent";
        }

        public override IModel[] GetNeuralNetworks()
        {
            // Snapshots are not included; these are only the live generator and discriminator.
            return new IModel[] { Generator.Model,Discriminator.Model };
        }

    }
}
