using System;

namespace SwissArmyKnife.Log
{
    public interface ILog
    {
        /// <summary>
        /// Notice.
        /// </summary>
        void N(string message);

        /// <summary>
        /// Information.
        /// </summary>
        void I(string message);

        /// <summary>
        /// Warning.
        /// </summary>
        void W(string message);

        void W(string source, string message, Exception exception);

        /// <summary>
        /// Error.
        /// </summary>
        void E(string message, Exception exception);
    }
}
