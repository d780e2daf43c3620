/*
 * Abstract base for agents: each one saves and loads weights, describes itself as text and exposes
 * its Keras models.
 */
using Tensorflow.Keras.Engine;
using Pug.Utilities;

namespace Pug.Agents
{
    public abstract class Agent : IGrassPug
    {
        protected Agent() { }    

        public abstract void Save(string path);

        public abstract void Load(string path);

        public abstract override string ToString();

        public abstract IModel[] GetNeuralNetworks();
    }
}
