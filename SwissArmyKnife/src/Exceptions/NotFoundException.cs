using System;

namespace SwissArmyKnife.Exceptions
{
    /// <summary>
    /// Thrown when something looked up does not exist.
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }
}
