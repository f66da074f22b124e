using System;
using System.Reflection;

namespace SysaVo.WinForms.Internal
{
    /// <summary>
    /// Arguments for the "create serialized object" event.
    /// </summary>
    public class CreateSerializedObjectEventArgs
        : EventArgs
    {
        private Type m_Type;
        private Assembly m_MainAssembly;
        private object m_Object;

        /// <summary>
        /// The type to serialize.
        /// </summary>
        public Type Type
        {
            get { return m_Type; }
            private set { m_Type = value; }
        }

        /// <summary>
        /// The main assembly.
        /// </summary>
        public Assembly MainAssembly
        {
            get { return m_MainAssembly; }
            private set { m_MainAssembly = value; }
        }

        /// <summary>
        /// The object being serialized.
        /// </summary>
        public object Object
        {
            get { return m_Object; }
            // Left null until a handler assigns it; callers should treat null as no object
            // created.
            set { m_Object = value; }
        }

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public CreateSerializedObjectEventArgs(Type type, Assembly mainAssembly)
        {
            // Type and MainAssembly are fixed at construction; only Object can be set afterwards,
            // so a handler fills it in.
            Type = type;
            MainAssembly = mainAssembly;
        }
    }
}
