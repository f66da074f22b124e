using System.Diagnostics;

namespace SysaVo.WinForms.Internal
{
    /// <summary>
    /// Static trace manager.
    /// </summary>
    public static class TraceManager
    {
        private static volatile TraceSource source;

        internal static TraceSource Source
        {
            get
            {
                // The null check is not locked, so two threads may each create a source; one of
                // them is kept and the other is dropped.
                if (source == null)
                {
                    // By default only Warning and more severe events are written; lower levels are
                    // filtered out.
                    source = new TraceSource("SysaVo", SourceLevels.Warning);
                }
                return source;
            }
        }

        /// <summary>
        /// Initialises a new trace source.
        /// </summary>
        /// <param name="name">Source name.</param>
        [Conditional("TRACE")]
        public static void Initialize(string name)
        {
            // This replaces any source in use. Because of Conditional("TRACE"), the call is
            // removed when the caller is built without TRACE, and the default source stays.
            source = new TraceSource(name);
        }

        /// <summary>
        /// Outputs an event with an ID and arguments.
        /// </summary>
        /// <param name="eventType">The trace event type.</param>
        /// <param name="id">The trace event ID.</param>
        /// <param name="format">Format to use.</param>
        /// <param name="args">Format arguments.</param>
        [Conditional("TRACE")]
        public static void TraceEvent(TraceEventType eventType, int id,
            string format, params object[] args)
        {
            // All overloads end here, so every event passes through the one shared source and its
            // switch level.
            Source.TraceEvent(eventType, id, format, args);
        }

        /// <summary>
        /// Outputs an event with arguments.
        /// </summary>
        /// <param name="eventType">The trace event type.</param>
        /// <param name="format">Format to use.</param>
        /// <param name="args">Format arguments.</param>
        [Conditional("TRACE")]
        public static void TraceEvent(TraceEventType eventType,
            string format, params object[] args)
        {
            // Events given without an ID are written with ID 0.
            TraceEvent(eventType, 0, format, args);
        }

        /// <summary>
        /// Outputs an event with an ID and arguments.
        /// </summary>
        /// <param name="eventType">The trace event type.</param>
        /// <param name="id">The trace event ID.</param>
        /// <param name="e">Exception.</param>
        /// <param name="titleFormat">Title format to use.</param>
        /// <param name="args">Title format arguments.</param>
        [Conditional("TRACE")]
        public static void TraceEvent(TraceEventType eventType, int id,
            System.Exception e,
            string titleFormat, params object[] args)
        {
            // The title is formatted first and the exception text is passed as an argument, so
            // braces in e.ToString() are written as they are.
            TraceEvent(eventType, id, "{0}\n{1}",
                string.Format(System.Globalization.CultureInfo.InvariantCulture, titleFormat, args), e.ToString());
        }

        /// <summary>
        /// Outputs an event with an ID and arguments.
        /// </summary>
        /// <param name="eventType">The trace event type.</param>
        /// <param name="e">Exception.</param>
        /// <param name="titleFormat">Title format to use.</param>
        /// <param name="args">Title format arguments.</param>
        [Conditional("TRACE")]
        public static void TraceEvent(TraceEventType eventType,
            System.Exception e,
            string titleFormat, params object[] args)
        {
            TraceEvent(eventType, 0, e, titleFormat, args);
        }
    }
}
