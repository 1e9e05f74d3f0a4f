using System;
using JetBrains.Annotations;

namespace ProjectAutomata {
    /// <summary>
    /// Exception thrown when there is a problem with a content creation model.
    /// </summary>
    public class CCModelException : Exception {
        /// <summary>
        /// Thrown by content models; ContentLoader catches this type, logs it and skips only that
        /// file.
        /// </summary>
        public CCModelException()
        {
        }

        /// <summary>
        /// Serialization constructor so the exception can be rebuilt from serialized data.
        /// </summary>
        protected CCModelException([NotNull] System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public CCModelException(string message) : base(message)
        {
        }

        public CCModelException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
