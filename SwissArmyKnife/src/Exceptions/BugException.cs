using System;

namespace SwissArmyKnife.Exceptions
{
    /// <summary>
    /// Thrown where the code reaches a state that only a programming error can cause.
    /// </summary>
    public class BugException : Exception
    {
        public BugException(string message) : base(message)
        {
        }
    }
}
