/*
 * Describes a file by path and name rather than by contents, with its sequence number and
 * FileType; PushRequest holds lists of these.
 */
namespace BELLERO.Client.Common
{
    public class FileDescpript
    {
        public string filepath;
        public string filename;
        public long sequenceNumber;
        public FileType type;

        public FileDescpript(string filepath, string filename, long sequenceNumber, FileType type)
        {
            this.filepath = filepath;
            this.filename = filename;
            this.sequenceNumber = sequenceNumber;
            this.type = type;
        }
    }
}
