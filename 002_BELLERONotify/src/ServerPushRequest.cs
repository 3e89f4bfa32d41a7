/*
 * Builds the request body a view push sends to the server: the view's id, server, owner,
 * permissions, description, metadata and file contents as FileBlob lists. The first constructor,
 * marked JsonConstructor so Json.NET also uses it when deserializing, takes the spreadsheet and
 * data contents directly, puts each in a one-element list and serializes the table settings into a
 * Metadata JSON string; it leaves id unset. The second copies a PushRequest and reads each listed
 * file from disk, turning its text into a Base64 string of either Util.Encrypt's output or a
 * DataEncrypt JSON wrapper marked SymmetricAlgorithmEnum.NONE, depending on the encryption flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BELLERO.Client.Common;
using static BELLERO.Notify.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BELLERO.Notify 
{
    /// <summary>
    /// Wrapper class for 
    /// <see cref="I:BELLERO.Notify.ServerPushRequest.id"/>     and  
    /// <see cref="I:BELLERO.Notify.PushRequest.files"/>        through  
    /// <see cref="I:BELLERO.Notify.ServerPushRequest.fileList"/>     that will be sent to server
    /// </summary>
    public class ServerPushRequest 
    {
        /// <summary>
        /// View's id
        /// </summary>
        public string id;

        public String viewServer;

        /// <summary>
        /// List of Xls File
        /// </summary>
        public List<FileBlob> optionalFileList;

        /// <summary>
        /// List of obfuscated files to send to server
        /// </summary>
        public List<FileBlob> fileList;

        /// <summary>
        /// Owner of view
        /// </summary>
        public string owner;

        /// <summary>
        /// List of Permissions
        /// </summary>
        public List<UserPermissionWs> usersPermission;

        /// <summary>
        /// View's Description
        /// </summary>
        public string description;

        /// <summary>
        /// Is request from add-in?
        /// </summary>
        public bool fromAddin;

        /// <summary>
        /// A JSON string, not an object: the first constructor serializes a Metadata instance into
        /// it and the second copies PushRequest.metadata unchanged.
        /// </summary>
        public string metadata;

        [JsonConstructor]
        public ServerPushRequest(String xlsFile, String dataFile, string description, string owner, List<UserPermissionWs> usersPermission, bool is_table, bool has_headers, String viewServer, int rows, int cols, bool fromAddin, ExcelType excelType, int unlockedRow, int unlockedColumn, int unlockedRows, int unlockedCols, bool  exportFormula)
        {
            optionalFileList = new List<FileBlob>();
            optionalFileList.Add(new FileBlob(ObfuscateSequence.xlsFile, 0, xlsFile, FileType.OLD_XLS_FILE));
            fileList = new List<FileBlob>();
            fileList.Add(new FileBlob(null, 0, dataFile, FileType.VIEW_FILE));

            this.description = description;
            this.owner = owner;
            this.usersPermission = usersPermission;
            this.viewServer = viewServer;
            this.fromAddin = fromAddin;
            // The false and null arguments are fixed here; only the table shape, Excel type,
            // unlocked range and exportFormula come from the caller.
            this.metadata = JsonConvert.SerializeObject(new Metadata(is_table, has_headers, rows, cols, excelType, false, unlockedRow, unlockedColumn, unlockedRows, unlockedCols, null, null, exportFormula));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pushRequest">Push Request</param>
        /// <param name="encryption">procedo con la criptazione dei file durante la push?</param>
        public ServerPushRequest(PushRequest pushRequest, bool encryption, PublicKeysResponse publicKeys)
        {
            id = pushRequest.id;
            viewServer = pushRequest.viewServer;
            
            // When PushRequest has no optional list the field stays null rather than empty; the
            // same holds for files below.
            if (pushRequest.optionalFileList != null)
            {
                optionalFileList = new List<FileBlob>();
                foreach (FileDescpript file in pushRequest.optionalFileList)
                {
                    string content = null;
                    // A file that does not exist leaves content null, and that null still goes
                    // through encryption or the DataEncrypt wrapper.
                    if (System.IO.File.Exists(file.filepath))
                    {
                        content = System.IO.File.ReadAllText(file.filepath);
                    }
                    if (encryption)
                    {
                        // Encrypted path: the string from Util.Encrypt is UTF-8 encoded and then
                        // Base64 encoded before it is stored in the blob.
                        content = Convert.ToBase64String(Encoding.UTF8.GetBytes(Util.Encrypt(content, publicKeys)));
                    }
                    else {
                        // Unencrypted path still wraps the text in a DataEncrypt marked not
                        // encrypted, with no key and algorithm NONE, then Base64-encodes its JSON,
                        // so both paths yield a Base64 string.
                        DataEncrypt dataEncrypt = new DataEncrypt(false, null, content, SymmetricAlgorithmEnum.NONE);
                        
                        content = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dataEncrypt)));
                    }
                    // Each blob keeps the source file's name, sequence number and type; only the
                    // content is transformed.
                    optionalFileList.Add(new FileBlob(file.filename, file.sequenceNumber, content, file.type));
                }
            }
            // Same read, wrap and encode steps as the optional list, applied to the main files.
            if (pushRequest.files != null)
            {
                fileList = new List<FileBlob>();
                foreach (FileDescpript file in pushRequest.files)
                {
                    String content = null;
                    if (System.IO.File.Exists(file.filepath))
                    {
                        content = System.IO.File.ReadAllText(file.filepath);
                    }
                    
                    if (encryption)
                    {
                        content = Convert.ToBase64String(Encoding.UTF8.GetBytes(Util.Encrypt(content, publicKeys)));
                    }
                    else {
                        DataEncrypt dataEncrypt = new DataEncrypt(false, null, content, SymmetricAlgorithmEnum.NONE);

                        content = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dataEncrypt)));
                    }

                    FileBlob blob = new FileBlob(file.filename, file.sequenceNumber, content, file.type);
                    
                    fileList.Add(blob);
                }
            }
            owner = pushRequest.owner;
            // Assigns the same list object, so later changes to pushRequest.usersPermission show
            // up here too.
            usersPermission = pushRequest.usersPermission;
            description = pushRequest.description;
            fromAddin = pushRequest.fromAddin;
            metadata = pushRequest.metadata;
        }
    }
}
