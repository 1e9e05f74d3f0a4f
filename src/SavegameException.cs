using System;

namespace ProjectAutomata
{
    /// <summary>
    /// Encapsulates exception information for the savegames.
    /// </summary>
    public class SavegameException : Exception
    {
        /// <summary>
        /// Contructor for a savegame exception with a message.
        /// </summary>
        /// <param name="message"></param>
        public SavegameException(string message) : base(message) { }
    }
}
