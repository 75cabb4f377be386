/*
 * Reads firmware image data like BinaryReader, but makes ReadBytes strict: a short read throws
 * EndOfStreamException instead of returning a truncated array.
 */
using System.IO;
using System.Text;

namespace BiosUpdateTool
{
    internal class FwImageReader : BinaryReader
    {
        public FwImageReader(Stream input) : base(input)
        {

        }

        public FwImageReader(Stream input, Encoding encoding) : base(input, encoding)
        {

        }

        public FwImageReader(Stream input, Encoding encoding, bool leaveOpen) : base(input, encoding, leaveOpen)
        {

        }

        public override byte[] ReadBytes(int count)
        {
            byte[] bytes = base.ReadBytes(count);
            // At the end of the stream, base.ReadBytes returns fewer bytes than asked; asking for
            // 16 with 10 left yields 10, which would otherwise reach the caller unnoticed.
            if (bytes.Length < count)
            {
                throw new EndOfStreamException();
            }

            return bytes;
        }
    }
}
