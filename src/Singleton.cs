namespace SysaVo.WinForms.Internal
{
    /// <summary>
    /// Implements the singleton pattern.
    /// </summary>
    public abstract class Singleton<T>
        where T : Singleton<T>, new()
    {
        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static volatile T m_Instance;

        /// <summary>
        /// Synchronization object.
        /// </summary>
        private static readonly object m_SyncRoot;

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static T Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once created, the inner
                // one stops two threads that both saw null from each creating an instance.
                if(m_Instance == null)
                {
                    lock(m_SyncRoot)
                    {
                        if(m_Instance == null)
                        {
                            // The field is volatile so other threads see the finished instance
                            // rather than a partly published one.
                            m_Instance = new T();
                        }
                    }
                }
                return m_Instance;
            }
        }

        /// <summary>
        /// Prevents clients from instantiating the singleton.
        /// </summary>
        protected Singleton() {}
        static Singleton()
        {
            // The lock object is per closed generic type, so each T has its own lock and its own
            // instance.
            m_SyncRoot = new object();
        }
    }
}
