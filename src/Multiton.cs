using System.Collections.Generic;

namespace SysaVo.WinForms.Internal
{
    /// <summary>
    /// Multiton design pattern base class.
    /// </summary>
    public abstract class Multiton<T> where T : Multiton<T>, new()
    {
        // Fields
        private static object syncRoot;

        private static Dictionary<string, T> instances;
        private string multitonKey;

        // Methods
        static Multiton()
        {
            Multiton<T>.syncRoot = new object();
            Multiton<T>.instances = new Dictionary<string, T>();
        }

        /// <summary>
        /// Returns an instance of class T with the specified key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>Instance of class T with this key.</returns>
        public static T GetInstance(string key)
        {
            // One lock covers both the lookup and the insert, so two threads asking for the same
            // new key get the same instance rather than two.
            lock (syncRoot)
            {
                T t;
                if (!instances.TryGetValue(key, out t))
                {
                    // The new() constraint lets the base class build T itself; the key is set
                    // after construction, so it is still null inside T's constructor.
                    t = new T();
                    t.MultitonKey = key;
                    // Instances are never removed, so every key ever requested stays alive for the
                    // life of the process.
                    instances.Add(key, t);
                }
                return t;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        protected Multiton()
        {
        }

        /// <summary>
        /// Returns the key of this instance.
        /// </summary>
        public string MultitonKey
        {
            get { return multitonKey; }
            private set { multitonKey = value; }
        }
    }
}
