using System;

namespace SysaVo.WinForms.Internal
{
    /// <summary>
    /// Property manager change event args abstract base class.
    /// </summary>
    public abstract class PropertyManagerChangeEventArgs : EventArgs
    {
        // Fields
        private string propertyName;
        private int propertyIndex;

        // Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="propertyIndex">Property index.</param>
        /// <param name="propertyName">Property name.</param>
        public PropertyManagerChangeEventArgs(int propertyIndex, string propertyName)
        {
            // Both setters are private, so index and name are fixed once the event args are built
            // and every listener sees the same values.
            this.PropertyIndex = propertyIndex;
            this.PropertyName = propertyName;
        }

        // Properties
        /// <summary>
        /// Property name.
        /// </summary>
        public string PropertyName
        {
            get { return propertyName; }
            private set { propertyName = value; }
        }

        /// <summary>
        /// Property index.
        /// </summary>
        public int PropertyIndex
        {
            get { return propertyIndex; }
            private set { propertyIndex = value; }
        }

        /// <summary>
        /// Property value.
        /// </summary>
        public abstract object Value { get; }
    }

    /// <summary>
    /// Generic version of PropertyManagerChangeEventArgs.
    /// </summary>
    /// <typeparam name="T">Type of value.</typeparam>
    public class PropertyManagerChangeEventArgs<T> : PropertyManagerChangeEventArgs
    {
        // Fields
        private T newValue;

        // Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="propertyIndex">Property index.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="newValue">New value.</param>
        public PropertyManagerChangeEventArgs(int propertyIndex,
            string propertyName, T newValue)
            : base(propertyIndex, propertyName)
        {
            // No check is made on the value, so null or default(T) passes through unchanged to
            // listeners.
            this.NewValue = newValue;
        }

        // Properties
        /// <summary>
        /// New value.
        /// </summary>
        public T NewValue
        {
            get { return newValue; }
            private set { newValue = value; }
        }

        /// <summary>
        /// Current value.
        /// </summary>
        public override object Value
        {
            // Returns the typed new value boxed, so listeners that only hold the non-generic base
            // can still read it without knowing T.
            get { return NewValue; }
        }
    }
}
