using System;
using System.Collections.Generic;
using Tensorflow;
using Tensorflow.Keras;
using Pug.Utilities;
using static Tensorflow.KerasApi;

namespace Pug.Neural_Networks
{
    /// <summary>
    /// A layer of a network, kept as a description until ToKeras builds its keras layer.
    /// UpstreamLayers holds every layer above this one, parents first, so the output layer alone
    /// describes the whole model.
    /// </summary>
    public abstract class Layer : IGrassPug
    {
        public abstract string Name { get; }
        public abstract Guid ID { get; }
        public List<Layer> UpstreamLayers { get; set; }
        public ActivationType ActivationType { get; set; }

        /// <summary>
        /// Builds the keras layer on the tensor of its parent, found in tensors at the parent's
        /// index in layers.
        /// </summary>
        public abstract Tensorflow.Tensor ToKeras(List<Tensorflow.Tensor> tensors, List<Layer> layers, ref Dictionary<string, int> layer_indexes);

        /// <summary>
        /// A keras name from the layer's kind and its counter, e.g. "dense_2", counting the
        /// counter up so the next layer of the kind gets the next number.
        /// </summary>
        public string GenerateName(ref Dictionary<string, int> layer_indexes)
        {
            int index = layer_indexes[Name];
            layer_indexes[Name] = index + 1;
            return Name.ToLower().Replace(" ", "_") + "_" + index;
        }

        /// <summary>
        /// The text of the "Values" inputs; GetInitializer uses the same defaults.
        /// </summary>
        public static string GetInitializersDefaultValues()
        {
            return "Values of the initializer, in order (defaults in brackets): Constant: value (0). " +
                "RandomUniform: minval, maxval (-0.05, 0.05). RandomNormal, TruncatedNormal: mean, stddev (0, 0.05). " +
                "None, Ones, Zeros, GlorotUniform, HeNormal: no values.";
        }

        /// <summary>
        /// The keras initializer of a type with its values, missing values taking the defaults
        /// above. None gives null, leaving the library's default.
        /// </summary>
        public static IInitializer GetInitializer(InitializerType type, List<double> values)
        {
            float Value(int i, double default_value) => (float)(i < values.Count ? values[i] : default_value);

            switch (type)
            {
                case InitializerType.Ones:
                    return keras.initializers.Ones();
                case InitializerType.Zeros:
                    return keras.initializers.Zeros();
                case InitializerType.Constant:
                    return keras.initializers.Constant(Value(0, 0));
                case InitializerType.RandomUniform:
                    return keras.initializers.RandomUniform(Value(0, -0.05), Value(1, 0.05));
                case InitializerType.RandomNormal:
                    return keras.initializers.RandomNormal(Value(0, 0), Value(1, 0.05));
                case InitializerType.TruncatedNormal:
                    return keras.initializers.TruncatedNormal(Value(0, 0), Value(1, 0.05));
                case InitializerType.GlorotUniform:
                    return keras.initializers.GlorotUniform();
                case InitializerType.HeNormal:
                    return keras.initializers.HeNormal();
            }
            return null;
        }

        /// <summary>
        /// The keras activation of a type; None is linear.
        /// </summary>
        public static Activation GetActivation(ActivationType type)
        {
            switch (type)
            {
                case ActivationType.ReLu:
                    return keras.activations.Relu;
                case ActivationType.Sigmoid:
                    return keras.activations.Sigmoid;
                case ActivationType.Softmax:
                    return keras.activations.Softmax;
                case ActivationType.Tanh:
                    return keras.activations.Tanh;
            }
            return keras.activations.Linear;
        }
    }
}
