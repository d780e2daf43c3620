/*
 * Option sets for configuring network layers and training: activation functions, weight
 * initializers, optimizers, and convolution padding modes. Their members have no explicit values,
 * so they are numbered in declaration order from zero.
 */
namespace Pug.Neural_Networks
{
    public enum ActivationType
    {
        None,
        ReLu,
        Sigmoid,
        Softmax,
        Tanh,
    }

    public enum InitializerType
    {
        None,
        Ones,
        Zeros,
        Constant,
        RandomUniform,
        RandomNormal,
        TruncatedNormal,
        GlorotUniform,
        HeNormal,
    }

    public enum OptimizerType
    {
        Adam,
        RMSprop,
        SGD,
    }

    public enum PaddingType
    {
        valid, same
    }
}
