/*
 * Reads a whole zip file into memory when constructed, one ZipEntryData per entry, each split into
 * folder, file name and bytes. Folder entries have an empty file name and null content. The
 * entries are then read by index and count, and each can write itself under a target folder with
 * Unpack.
 */
using System.Collections.Generic;
using System.IO;
using Aladdin.HASP.Envelope;
using ICSharpCode.SharpZipLib.Zip;

[EnvelopeMethodProtectionAttributes(Protect = true)]
sealed class ZipPackage
    {
            private readonly ZipEntryData[] entries;

            public ZipPackage(string path)
            {
                using (ZipInputStream zipStream = new ZipInputStream(new FileStream(path, FileMode.Open, FileAccess.Read)))
                {
                    List<ZipEntryData> entryList = new List<ZipEntryData>();
                    ZipEntry entry;
                    // GetNextEntry returns null after the last entry, and Read returns 0 at the
                    // end of the current entry. Example: a 5000-byte file is read as 2048, 2048
                    // and 904 bytes.
                    while ((entry = zipStream.GetNextEntry()) != null)
                    {
                        // For "docs/" the folder is "docs" and the file name is empty, so no bytes
                        // are read; null results become empty strings.
                        string directory = Path.GetDirectoryName(entry.Name) ?? string.Empty;
                        string fileName = Path.GetFileName(entry.Name) ?? string.Empty;
                        byte[] content = null;
                        if (fileName.Length > 0)
                        {
                            using (MemoryStream collected = new MemoryStream())
                            {
                                byte[] chunk = new byte[2048];
                                int read;
                                while ((read = zipStream.Read(chunk, 0, chunk.Length)) > 0)
                                    collected.Write(chunk, 0, read);
                                content = collected.ToArray();
                            }
                        }
                        entryList.Add(new ZipEntryData(directory, fileName, content));
                    }
                    this.entries = entryList.ToArray();
                }
            }


    public ZipEntryData this[int index]
    {
	    get{
      			// An index outside 0 to count minus one throws.
      			return entries[index];
      	}
    }


            public int GetEntryCount()
            {
                return entries.Length;
            }
                
        
        
    public sealed class ZipEntryData 
    {
        public readonly string FileName;
        public readonly string Directory;
        public readonly byte[] Content;
      
        public ZipEntryData(string directory, string fileName, byte[] content = null) 
        {
            if (fileName == null || directory == null)
                throw new System.ArgumentNullException();
  	        FileName = fileName;
  	        Directory = directory;
  	        Content = content;
        }

        /// <summary>
        /// Writes the entry under the target folder, keeping its folder inside the package. A
        /// directory entry only creates its folder; an existing file is replaced only when
        /// overwrite is set.
        /// </summary>
        public void Unpack(string targetDirectory, bool overwrite)
        {
            // Example: target "out", folder "a\b", file "c.txt" writes out\a\b\c.txt; an empty
            // folder writes directly under the target.
            string folder = Path.Combine(targetDirectory, Directory);
            System.IO.Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, FileName);
            if (FileName.Length > 0 && (overwrite || !File.Exists(path)))
                File.WriteAllBytes(path, Content);
        }
    }
}
