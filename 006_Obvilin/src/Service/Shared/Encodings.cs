using System.Text;

namespace Obvilin.Service.Shared
{
    /// <summary>
    /// Shared text encoding for the service.
    /// </summary>
    public static class Encodings
    {
        /// <summary>
        /// Use this by default for all code in this project.
        /// </summary>
        public static UTF8Encoding UTF8WithoutBOM
        {
            get
            {
                return _utf8EncodingWithoutByteOrderMark;
            }
        }

        private static readonly UTF8Encoding _utf8EncodingWithoutByteOrderMark;

        static Encodings()
        {
            // Passing false means GetBytes output and StreamWriter output get no byte-order-mark
            // prefix.
            _utf8EncodingWithoutByteOrderMark = new UTF8Encoding(false);
        }
    }
}
