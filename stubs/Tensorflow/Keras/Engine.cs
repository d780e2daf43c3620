// Stand-in for TensorFlow.NET's Tensorflow.Keras.Engine: the layer base, the nodes that symbolic
// Apply calls record, and the functional Model built over them (compile, fit, predict, summary,
// weight files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tensorflow.Keras.Losses;
using Tensorflow.Keras.Optimizers;
using Tensorflow.NumPy;
using static Tensorflow.Binding;

namespace Tensorflow.Keras.Engine
{
    /// <summary>
    /// A symbolic tensor: a shape with the batch dimension None (-1) and no values, made by an
    /// Input or by applying a layer to another symbolic tensor.
    /// </summary>
    internal class KerasTensor : Tensor
    {
        internal Node Node;

        internal KerasTensor(int[] dims) : base(null, dims)
        {
        }

        public override string ToString() => $"KerasTensor(shape={shape}, layer={Node.Layer.Name})";
    }

    /// <summary>
    /// One symbolic call of a layer: its input (null for an Input layer) and its output.
    /// </summary>
    public class Node
    {
        public Layer Layer { get; }
        internal Tensor Input;
        public Tensor Outputs { get; }

        internal Node(Layer layer, Tensor input, KerasTensor output)
        {
            Layer = layer;
            Input = input;
            Outputs = output;
            output.Node = this;
            layer.InboundNodes.Add(this);
        }
    }

    public abstract class Layer
    {
        static readonly Dictionary<string, int> nameCounts = new Dictionary<string, int>();
        internal readonly List<ResourceVariable> Weights = new List<ResourceVariable>();
        bool built;

        public string Name { get; }
        public List<Node> InboundNodes { get; } = new List<Node>();
        public List<IVariableV1> TrainableVariables => Weights.Where(w => w.trainable).Cast<IVariableV1>().ToList();

        /// <summary>
        /// Without a name the layer gets its kind with a counter, e.g. "dense", "dense_1".
        /// </summary>
        protected Layer(string name, string kind)
        {
            if (name == null)
            {
                nameCounts.TryGetValue(kind, out var count);
                nameCounts[kind] = count + 1;
                name = count == 0 ? kind : kind + "_" + count;
            }
            Name = name;
        }

        /// <summary>
        /// On a symbolic tensor, creates the weights (first call) and records a node with the
        /// output's shape; on values, computes the layer.
        /// </summary>
        public Tensors Apply(Tensors inputs, bool training = false)
        {
            var x = inputs[0];
            if (!built)
            {
                Build(x.Dims);
                built = true;
            }
            if (x is KerasTensor)
            {
                var output = new KerasTensor(OutputShape(x.Dims));
                new Node(this, x, output);
                return output;
            }
            return Call(x, training);
        }

        protected virtual void Build(int[] inputDims)
        {
        }

        internal abstract int[] OutputShape(int[] inputDims);

        internal abstract Tensor Call(Tensor x, bool training);

        protected ResourceVariable AddWeight(string name, int[] dims, IInitializer initializer, bool trainable = true)
        {
            var weight = new ResourceVariable(initializer.Generate(dims), dims, Name + "/" + name, trainable);
            Weights.Add(weight);
            return weight;
        }
    }

    public interface IModel
    {
        string Name { get; }
        List<Layer> Layers { get; }
        List<IVariableV1> TrainableVariables { get; }
        void compile(IOptimizer optimizer, ILossFunc loss, string[] metrics);
        void fit(NDArray x, NDArray y, ref List<double> history, int batch_size = -1, int epochs = 1, int verbose = 1, object callbacks = null, float validation_split = 0f);
        void fit(NDArray x, NDArray y, int batch_size = -1, int epochs = 1, int verbose = 1);
        Tensors Apply(Tensors inputs, bool training = false);
        Tensors predict(Tensor x);
        void summary();
        void save_weights(string path);
        void load_weights(string path);
    }

    /// <summary>
    /// A functional model: the nodes between its Input tensors and its outputs, run in order.
    /// </summary>
    public class Model : IModel
    {
        const string FileTag = "Pug keras weights 1";
        readonly Tensor[] inputs, outputs;
        readonly List<Node> nodes = new List<Node>();
        IOptimizer optimizer;
        ILossFunc loss;
        string[] metrics;

        public string Name { get; }
        public List<Layer> Layers { get; } = new List<Layer>();
        public List<IVariableV1> TrainableVariables => Layers.SelectMany(l => l.TrainableVariables).ToList();

        internal Model(IEnumerable<Tensor> inputs, IEnumerable<Tensor> outputs, string name)
        {
            this.inputs = inputs.ToArray();
            this.outputs = outputs.ToArray();
            Name = name ?? "model";
            foreach (KerasTensor output in this.outputs)
            {
                Visit(output.Node);
            }
        }

        /// <summary>
        /// Adds a node after the nodes that feed it, so nodes and layers run parents first.
        /// </summary>
        void Visit(Node node)
        {
            if (nodes.Contains(node))
            {
                return;
            }
            if (node.Input != null)
            {
                Visit(((KerasTensor)node.Input).Node);
            }
            nodes.Add(node);
            if (!Layers.Contains(node.Layer))
            {
                Layers.Add(node.Layer);
            }
        }

        Tensors Run(Tensors x, bool training)
        {
            var values = new Dictionary<Tensor, Tensor>();
            for (int i = 0; i < inputs.Length; i++)
            {
                values[inputs[i]] = x[i];
            }
            foreach (var node in nodes.Where(n => !values.ContainsKey(n.Outputs)))
            {
                values[node.Outputs] = node.Layer.Call(values[node.Input], training);
            }
            return new Tensors(outputs.Select(o => values[o]));
        }

        /// <summary>
        /// Runs the model, by default in inference mode (no dropout, batch normalization by moving
        /// statistics).
        /// </summary>
        public Tensors Apply(Tensors inputs, bool training = false) => Run(inputs, training);

        public Tensors predict(Tensor x) => Run(x, false);

        public void compile(IOptimizer optimizer, ILossFunc loss, string[] metrics)
        {
            this.optimizer = optimizer;
            this.loss = loss;
            this.metrics = metrics;
        }

        public void fit(NDArray x, NDArray y, int batch_size = -1, int epochs = 1, int verbose = 1)
        {
            var history = new List<double>();
            fit(x, y, ref history, batch_size, epochs, verbose);
        }

        /// <summary>
        /// Holds out the last validation_split of the samples, trains on the rest in shuffled
        /// minibatches (32 when batch_size is not given) and appends to history, per epoch, the
        /// training value of the first metric (the loss without metrics). callbacks is not used.
        /// </summary>
        public void fit(NDArray x, NDArray y, ref List<double> history, int batch_size = -1, int epochs = 1, int verbose = 1, object callbacks = null, float validation_split = 0f)
        {
            batch_size = batch_size > 0 ? batch_size : 32;
            var n = x.Dims[0];
            var nTrain = (int)(n * (1 - validation_split));
            var metric = metrics != null && metrics.Length > 0 ? metrics[0] : null;
            var variables = TrainableVariables;
            for (int epoch = 0; epoch < epochs; epoch++)
            {
                var order = Enumerable.Range(0, nTrain).OrderBy(i => np.random.Rng.Next()).ToArray();
                double lossSum = 0, metricSum = 0;
                for (int start = 0; start < nTrain; start += batch_size)
                {
                    var batch = new ArraySegment<int>(order, start, Math.Min(batch_size, nTrain - start)).ToArray();
                    var yb = Rows(y, batch);
                    Tensor output, value;
                    Tensor[] gradients;
                    using (var tape = tf.GradientTape())
                    {
                        output = Run(Rows(x, batch), true)[0];
                        value = loss.Call(yb, output);
                        gradients = tape.gradient(value, variables);
                    }
                    optimizer.apply_gradients(zip(gradients, variables.Select(v => v as ResourceVariable)));
                    lossSum += value.Data[0] * batch.Length;
                    metricSum += Metric(metric, yb, output) * batch.Length;
                }
                var line = $"Epoch {epoch + 1}/{epochs} - loss: {lossSum / nTrain:0.0000}";
                if (metric != null)
                {
                    line += $" - {metric}: {metricSum / nTrain:0.0000}";
                }
                if (nTrain < n)
                {
                    var held = Enumerable.Range(nTrain, n - nTrain).ToArray();
                    var yv = Rows(y, held);
                    var outputV = Run(Rows(x, held), false)[0];
                    line += $" - val_loss: {loss.Call(yv, outputV).Data[0]:0.0000}";
                    if (metric != null)
                    {
                        line += $" - val_{metric}: {Metric(metric, yv, outputV):0.0000}";
                    }
                }
                history.Add(metric != null ? metricSum / nTrain : lossSum / nTrain);
                if (verbose > 0)
                {
                    print(line);
                }
            }
        }

        static Tensor Rows(Tensor t, int[] rows)
        {
            var size = t.Data.Length / t.Dims[0];
            var data = new float[rows.Length * size];
            for (int r = 0; r < rows.Length; r++)
            {
                Array.Copy(t.Data, rows[r] * size, data, r * size, size);
            }
            var dims = (int[])t.Dims.Clone();
            dims[0] = rows.Length;
            return new Tensor(data, dims, t.dtype);
        }

        /// <summary>
        /// "accuracy": the share of samples whose largest output is at their integer label;
        /// "mae": the mean absolute difference of outputs and targets, value for value.
        /// </summary>
        static double Metric(string name, Tensor y, Tensor output)
        {
            float[] yd = y.Data, od = output.Data;
            if (name != "accuracy")
            {
                return Enumerable.Range(0, od.Length).Average(i => Math.Abs(od[i] - yd[i]));
            }
            var classes = od.Length / yd.Length;
            var hits = 0;
            for (int i = 0; i < yd.Length; i++)
            {
                var best = 0;
                for (int c = 1; c < classes; c++)
                {
                    best = od[i * classes + c] > od[i * classes + best] ? c : best;
                }
                hits += best == (int)yd[i] ? 1 : 0;
            }
            return (double)hits / yd.Length;
        }

        public void summary()
        {
            var rule = new string('_', 65);
            print($"Model: \"{Name}\"");
            print(rule);
            print(" Layer (type)                Output Shape              Param #");
            print(new string('=', 65));
            foreach (var layer in Layers)
            {
                var type = $"{layer.Name} ({layer.GetType().Name})";
                var count = layer.Weights.Sum(w => w.Data.Length);
                print($" {type,-27} {layer.InboundNodes[0].Outputs.shape,-25} {count}");
            }
            var weights = Layers.SelectMany(l => l.Weights).ToList();
            print(new string('=', 65));
            print($"Total params: {weights.Sum(w => w.Data.Length)}");
            print($"Trainable params: {weights.Where(w => w.trainable).Sum(w => w.Data.Length)}");
            print($"Non-trainable params: {weights.Where(w => !w.trainable).Sum(w => w.Data.Length)}");
            print(rule);
        }

        /// <summary>
        /// Writes every weight (trainable or not) of every layer, in layer order: a tag, the
        /// count, then for each weight its rank, dimensions and values.
        /// </summary>
        public void save_weights(string path)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                var weights = Layers.SelectMany(l => l.Weights).ToList();
                writer.Write(FileTag);
                writer.Write(weights.Count);
                foreach (var w in weights)
                {
                    writer.Write(w.Dims.Length);
                    Array.ForEach(w.Dims, writer.Write);
                    Array.ForEach(w.Data, writer.Write);
                }
            }
        }

        /// <summary>
        /// Reads a file of save_weights into this model's weights; a file of another format or
        /// with other shapes is refused before any weight changes.
        /// </summary>
        public void load_weights(string path)
        {
            var weights = Layers.SelectMany(l => l.Weights).ToList();
            var values = new List<float[]>();
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.ReadString() != FileTag)
                {
                    throw new InvalidDataException($"{path} is not a weights file of save_weights.");
                }
                var count = reader.ReadInt32();
                if (count != weights.Count)
                {
                    throw new InvalidDataException($"{path} holds {count} weights, model {Name} has {weights.Count}.");
                }
                foreach (var w in weights)
                {
                    var dims = new int[reader.ReadInt32()];
                    for (int i = 0; i < dims.Length; i++)
                    {
                        dims[i] = reader.ReadInt32();
                    }
                    if (!dims.SequenceEqual(w.Dims))
                    {
                        throw new InvalidDataException($"{path} holds a weight of shape {new Shape(dims)} where {w.Name} of model {Name} has shape {w.shape}.");
                    }
                    var data = new float[w.Data.Length];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = reader.ReadSingle();
                    }
                    values.Add(data);
                }
            }
            for (int i = 0; i < weights.Count; i++)
            {
                weights[i].Data = values[i];
            }
        }
    }
}
