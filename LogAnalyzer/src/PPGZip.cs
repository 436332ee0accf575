/*
 * Packs a directory tree into a single gzip-compressed stream and unpacks it again, using its own
 * record layout rather than a zip archive. Each file becomes one record: a 4-byte character count,
 * the relative path as 2-byte chars, a 4-byte content length, then the raw bytes, all in the
 * machine's byte order via BitConverter. The compress methods walk every file under a folder and
 * call CompressFile for each one. The decompress methods call DecompressFile repeatedly until it
 * finds no further record. Paths are resolved relative to the target folder, and records that
 * would land outside it are skipped.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace LogAnalyzer
{
    public class PPGZip
    {
        /// <summary>
        /// Called with each relative path as it is packed or unpacked.
        /// </summary>
        public delegate void ProgressDelegate(string sMessage);

        /// <summary>
        /// Example: "a\b.log" holding 10 bytes writes 4 + 14 + 4 + 10 = 32 bytes before
        /// compression.
        /// </summary>
        public static void CompressFile(string sDir, string sRelativePath, GZipStream zipStream)
        {
            //Compress file name
            char[] chars = sRelativePath.ToCharArray();
            zipStream.Write(BitConverter.GetBytes(chars.Length), 0, sizeof(int));
            foreach (char c in chars)
                zipStream.Write(BitConverter.GetBytes(c), 0, sizeof(char));

            //Compress file content
            string sFilePath = Path.Combine(sDir, sRelativePath);
            sFilePath = sFilePath.Replace("\\", "/");
            byte[] bytes = File.ReadAllBytes(sFilePath);
            zipStream.Write(BitConverter.GetBytes(bytes.Length), 0, sizeof(int));
            zipStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Returns false only when the 4-byte name length cannot be read, which is how callers
        /// detect the end of the stream; every other record, including a skipped one, returns true.
        /// </summary>
        public static bool DecompressFile(string sDir, GZipStream zipStream, ProgressDelegate progress)
        {
            //Decompress file name
            byte[] bytes = new byte[sizeof(int)];
            int Readbytes = ReadFully(zipStream, bytes, sizeof(int));
            if (Readbytes < sizeof(int))
                return false;

            int nFileNameLength = BitConverter.ToInt32(bytes, 0);
            bytes = new byte[sizeof(char)];
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < nFileNameLength; ++i)
            {
                ReadFully(zipStream, bytes, sizeof(char));
                char c = BitConverter.ToChar(bytes, 0);
                sb.Append(c);
            }
            string sFileName = sb.ToString();

            if (progress != null)
                progress(sFileName);

            //Decompress file content
            bytes = new byte[sizeof(int)];
            ReadFully(zipStream, bytes, sizeof(int));
            int nFileLength = BitConverter.ToInt32(bytes, 0);
            bytes = new byte[nFileLength];
            int nTotalRead = 0;
            // Keeps reading until the declared length is reached or the stream ends.
            while (nTotalRead < nFileLength)
            {
                int nRead = zipStream.Read(bytes, nTotalRead, nFileLength - nTotalRead);
                if (nRead <= 0)
                    break;
                nTotalRead += nRead;
            }

            string sFilePath = Path.Combine(sDir, sFileName);
            sFilePath = sFilePath.Replace("\\", "/");

            // A record rejected here has already been read in full, so returning true moves on to
            // the next record without writing anything.
            if (!IsInsideDirectory(sDir, sFilePath))
                return true;

            string sFileDir = Path.GetDirectoryName(sFilePath);
            // Creates nested folders named in the relative path, so "sub\x.log" makes sub first.
            if (!Directory.Exists(sFileDir))
                Directory.CreateDirectory(sFileDir);

            // FileMode.Create replaces an existing file of the same name.
            using (FileStream outFile = new FileStream(sFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                outFile.Write(bytes, 0, nFileLength);
            }

            return true;
        }

        // A decompressing stream may return fewer bytes than asked for, so each field is read
        // until it is complete or the stream ends.
        private static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            int nTotalRead = 0;
            while (nTotalRead < count)
            {
                int nRead = stream.Read(buffer, nTotalRead, count - nTotalRead);
                if (nRead <= 0)
                    break;
                nTotalRead += nRead;
            }
            return nTotalRead;
        }

        private static bool IsInsideDirectory(string sDir, string sFilePath)
        {
            // An empty or null target means the current directory.
            string sBase = Path.GetFullPath(string.IsNullOrEmpty(sDir) ? "." : sDir);
            // The trailing separator stops a sibling such as C:\out2 from passing as inside
            // C:\out; with base C:\out\, the name ..\x.txt resolves to C:\x.txt and is rejected.
            if (!sBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                sBase += Path.DirectorySeparatorChar;
            string sFull = Path.GetFullPath(sFilePath);
            // The comparison ignores case, as Windows paths do.
            return sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase);
        }


        public static void CompressDirectory(string sInDir, string sOutFile, ProgressDelegate progress)
        {
            string[] sFiles = Directory.GetFiles(sInDir, "*.*", SearchOption.AllDirectories);
            // Cuts off the folder prefix and its separator: for both C:\logs (7 chars) and
            // C:\logs\ the skip is 8, so C:\logs\a.txt yields a.txt.
            int nSkipLength = (sInDir[sInDir.Length - 1] == Path.DirectorySeparatorChar) ? sInDir.Length : sInDir.Length + 1;
            FileStream sourceFile = null;
            try
            { 
            // Replaces any existing output file.
            sourceFile = File.Create(sOutFile);
            using (GZipStream outFile = new GZipStream(sourceFile, CompressionMode.Compress))
            {
                foreach (string sFilePath in sFiles)
                {
                    string sRelativePath = sFilePath.Substring(nSkipLength);
                    if (progress != null)
                        progress(sRelativePath);

                    //Write the name length into the output file
                    CompressFile(sInDir, sRelativePath, outFile);
                }

                //Close the file streams now that we are done
                outFile.Flush();
                sourceFile.Flush();
            }
            }
            catch(Exception ex)
            {
                // Logged, then passed on: the caller must not take the archive as complete.
                CommonLog.ExceptionHandler.HandleException("PPGZip", ex);
                throw;
            }
            finally
            {
                if (sourceFile != null)
                    sourceFile.Dispose();
            }
        }


        /// <summary>
        /// Errors are logged and not rethrown, so files unpacked before a failure stay in place and
        /// the caller gets no signal.
        /// </summary>
        public static void DecompressToDirectory(string sCompressedFile, string sDir, ProgressDelegate progress)
        {
            try
            {
                using (FileStream inFile = new FileStream(sCompressedFile, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // leaveOpen is true here because the FileStream is closed by its own using
                    // block.
                    using (GZipStream zipStream = new GZipStream(inFile, CompressionMode.Decompress, true))
                    {
                        while (DecompressFile(sDir, zipStream, progress)) ;
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("PPGZip", ex);
            }
        }

        public static void CompressDirectoryToMemory(string sInDir, MemoryStream gzMemoryStream, ProgressDelegate progress)
        {
            string[] sFiles = Directory.GetFiles(sInDir, "*.*", SearchOption.AllDirectories);
            int nSkipLength = (sInDir[sInDir.Length - 1] == Path.DirectorySeparatorChar) ? sInDir.Length : sInDir.Length + 1;
            // Without leaveOpen, disposing the gzip stream writes its final block and also closes
            // gzMemoryStream; the bytes remain available through ToArray, but the stream can no
            // longer be read or seeked.
            using (GZipStream outFile = new GZipStream(gzMemoryStream, CompressionMode.Compress))
            {
                foreach (string sFilePath in sFiles)
                {
                    string sRelativePath = sFilePath.Substring(nSkipLength);
                    if (progress != null)
                        progress(sRelativePath);

                    //Write the name length into the output file
                    CompressFile(sInDir, sRelativePath, outFile);
                }
            }
        }

        public static void DecompressToDirectoryFromStream(Stream gzStream, string sDir, ProgressDelegate progress)
        {
            // leaveOpen keeps the caller's stream open after unpacking, so the caller still owns
            // it; exceptions here pass straight to the caller.
            using (GZipStream zipStream = new GZipStream(gzStream, CompressionMode.Decompress, true))
            {
                while (DecompressFile(sDir, zipStream, progress)) ;
            }
        }

    }
}
