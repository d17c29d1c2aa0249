using System;

namespace TELNOREN.Shared.Scripting
{
    /// <summary>
    /// The event arguments for a buffered stream event
    /// </summary>
    public class StreamEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the StreamEventArgs class. Encapsulates
        /// the output from an event
        /// </summary>
        /// <param name="line">The line of output read from stream</param>
        public StreamEventArgs(string line)
        {
            Line = line;
        }

        /// <summary>
        /// Gets or sets the output captured from the buffered stream
        /// </summary>
        public string Line { get; private set; }
    }
}
