/*
 * Provides one shared BinaryFormatter, created on the first GetInstance call, whose binder limits
 * which types it will resolve.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace Pug.Utilities
{
    public class PugSerializer
    {
        
        private static PugSerializer instance;
        private IFormatter formatter;

        public IFormatter Formatter { get { return formatter; } }
        PugSerializer()
        {
            formatter = new BinaryFormatter()
            {
                Binder = new ActiveTypeBinder()
            };
        }
        /// <summary>
        /// Creates the instance lazily on the first call and returns that same instance afterward.
        /// </summary>
        public static PugSerializer GetInstance()
        {
            if (instance == null)
            {
                instance = new PugSerializer();
            }
            return instance;
        }
    }
    

    /// <summary>
    /// Resolves types only from this add-in's own assembly. Names from any other assembly are
    /// refused.
    /// </summary>
    sealed class ActiveTypeBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Compares the full assembly name, which includes version, culture and public key
            // token, so data naming another version of this assembly is refused.
            if (this.GetType().Assembly.FullName.Equals(assemblyName))
            {
                // Returns null when this assembly has no type of that name.
                return this.GetType().Assembly.GetType(typeName);
            }
            throw new SerializationException("Type " + typeName + " from " + assemblyName + " is not allowed.");
        }
    }
}
