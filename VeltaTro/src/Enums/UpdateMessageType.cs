/*
 * Byte-backed enum with three kinds of update message: a confirmation, an informational notice and
 * an error.
 */
namespace VeltaTro.Enums
{
    internal enum UpdateMessageType : byte
    {
        Confirmation,

        Info,

        Error
    }
}
