/*
 * Carries one file's contents inline as a string, together with its file name, sequence number and
 * FileType; the constructor only copies them.
 */
namespace BELLERO.Client.Common
{
    public class FileBlob
    {
        public string filename;
        public long sequenceNumber;
        public string data;
        public FileType type;

        public FileBlob(string filename, long sequenceNumber, string data, FileType type)
        {
            this.filename = filename;
            this.sequenceNumber = sequenceNumber;
            this.data = data;
            this.type = type;
        }
    }
}
