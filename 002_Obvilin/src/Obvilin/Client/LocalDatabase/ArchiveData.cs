/*
 * Plain data holder pairing a Guid and a type string with a timestamp and raw payload bytes.
 */
namespace Obvilin.Client.LocalDatabase
{
    public class ArchiveData
    {
        public System.Guid ArchiveDataID { get; set; }
        public string Type { get; set; }
        public System.DateTime Timestamp { get; set; }
        public byte[] Payload { get; set; }
    }
}
