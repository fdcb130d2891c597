/*
 * Groups four unsigned 32-bit values as public fields in one value type.
 */
namespace Zenvanor.Web.Upload.Lib.Utils
{
    internal struct ABCDStruct
    {
        public uint A;
        public uint B;
        public uint C;
        public uint D;
    }
}
