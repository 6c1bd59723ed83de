using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using SellaTro.Utilities.FileIO;
using Convert = System.Convert;
using SevenZip.Compression.LZMA;
using Debug = SellaTro.CS_DebugModule;

namespace SellaTro.Utilities.FileIO
{
    public static class CS_LoadSaveCompressionModule
    {
        // Template for compression progress delegate.
		public delegate void ProgressDelegate(string _Message, char _Ticker);

        /// <summary>
        /// Compresses a file and appends it to the current zip file
        /// </summary>
        /// <param name="sDir">Root directory containing compression files</param>
        /// <param name="sRelativePath">Relative file to compression root</param>
        /// <param name="zipStream">GZ sream to add file to</param>
        private static void CompressFile(string sDir, string sRelativePath, GZipStream zipStream)
        {
            //Compress file name
            char[] chars = sRelativePath.ToCharArray();
            zipStream.Write(BitConverter.GetBytes(chars.Length), 0, sizeof(int));
            foreach (char c in chars)
                zipStream.Write(BitConverter.GetBytes(c), 0, sizeof(char));

            //Compress file content
            byte[] bytes = File.ReadAllBytes(Path.Combine(sDir, sRelativePath));
            zipStream.Write(BitConverter.GetBytes(bytes.Length), 0, sizeof(int));
            zipStream.Write(bytes, 0, bytes.Length);
        }


        /// <summary>
        /// Decompress a file from an archive at the current position
        /// </summary>
        /// <param name="sDir">Directory to place files into</param>
        /// <param name="zipStream">Stream to compression archiev</param>
        /// <param name="progress">Progress reporting delegate</param>
        /// <returns>If a file was written to the disk</returns>
        private static bool DecompressFile(string sDir, GZipStream zipStream, ProgressDelegate progress)
        {
            //Read the file name.
            byte[] bytes = new byte[sizeof(int)];
            int Readed = zipStream.ReadAtLeast(bytes, sizeof(int), false);
            if (Readed < sizeof(int))
                return false;

            //Read in the name of the file
            int FileNameLength = BitConverter.ToInt32(bytes, 0);
            bytes = new byte[sizeof(char)];
            StringBuilder FileName = new StringBuilder();
            for (int i = 0; i < FileNameLength; i++)
            {
                zipStream.ReadExactly(bytes, 0, sizeof(char));
                char c = BitConverter.ToChar(bytes, 0);
                if (c == '\\' || c == '/')
                    c = CS_UtilitiesFileIO.FolderSeparator;
                FileName.Append(c);
            }
            string sRelativePath = FileName.ToString().TrimStart(CS_UtilitiesFileIO.FolderSeparator);
            progress?.Invoke(sRelativePath, ' ');

            //Read in the length of the file.
            bytes = new byte[sizeof(int)];
            zipStream.ReadExactly(bytes, 0, sizeof(int));
            int FileLength = BitConverter.ToInt32(bytes, 0);
            bytes = new byte[FileLength];
            zipStream.ReadExactly(bytes, 0, bytes.Length);

            string sFinalPath = CS_UtilitiesFileIO.FilePathCombine(sDir, sRelativePath);

            //Entries that would land outside the target directory are skipped.
            if (!IsInsideFolder(sDir, sFinalPath))
                return true;

            //Check the folder paths, and create them if needed.
            string sFolderPath = CS_UtilitiesFileIO.FileGetFolderName(sFinalPath);
            if (!CS_UtilitiesFileIO.DirectoryExists(sFolderPath))
                CS_UtilitiesFileIO.DirectoryCreate(sFolderPath);

            //Write the file to the disk.
            using (FileStream outFile = new FileStream(sFinalPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                outFile.Write(bytes, 0, FileLength);
            }

            return true;
        }

        private static bool IsInsideFolder(string sDir, string sPath)
        {
            string sBase = Path.GetFullPath(string.IsNullOrEmpty(sDir) ? "." : CS_UtilitiesFileIO.ReplaceMainFilePath(sDir));
            sBase = CS_UtilitiesFileIO.FilePathAddSeparator(sBase);
            string sFull = Path.GetFullPath(sPath);
            return sFull.StartsWith(sBase, StringComparison.Ordinal);
        }

        /// <summary>
        /// Full Compression Of File List
        /// </summary>
        /// <param name="_FileList">Directory Listing of Files to Compress</param>
        /// <param name="progress">Compression Progress Delegate</param>
        /// <returns>Compressed Archive Bytes</returns>
        public static byte[] CompressDirectoryList(List<string> _FileList, ProgressDelegate progress)
        {
            char[] _Ticker = { '|', '/', '-', '\\', '|', '/', '-', '\\' };
            int _TickPosition = 0;

            using MemoryStream outFile = new MemoryStream();
            using (GZipStream str = new GZipStream(outFile, CompressionMode.Compress))
            {
                foreach (string sFilePath in _FileList)
                {
                    string sRelativePath = CS_UtilitiesFileIO.FileGetFileName(sFilePath);
                    progress?.Invoke(sRelativePath, _Ticker[_TickPosition]);
                    CompressFile(CS_UtilitiesFileIO.FileGetFolderName(sFilePath), sRelativePath, str);

                    if (_TickPosition >= _Ticker.Length - 1)
                        _TickPosition = 0;
                    else
                        _TickPosition++;
                }
            }

            return outFile.ToArray();
        }

        public static IEnumerator CompressDirectoryList(string _Filename, List<string> _FileList, ProgressDelegate progress)
        {
            char[] _Ticker = { '|', '/', '-', '\\', '|', '/', '-', '\\' };
            int _TickPosition = 0;

            using (FileStream outFile = new FileStream(_Filename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (GZipStream str = new GZipStream(outFile, CompressionMode.Compress))
                {
                    foreach (string sFilePath in _FileList)
                    {
                        string sRelativePath = CS_UtilitiesFileIO.FileGetFileName(sFilePath);
                        progress?.Invoke(sRelativePath, _Ticker[_TickPosition]);
                        CompressFile(CS_UtilitiesFileIO.FileGetFolderName(sFilePath), sRelativePath, str);

                        if (_TickPosition >= _Ticker.Length - 1)
                            _TickPosition = 0;
                        else
                            _TickPosition++;

                        yield return null;
                    }
                }
            }
        }

        /// <summary>
        /// Full Compression of Folder
        /// </summary>
        /// <param name="sInDir">Directory to Compress</param>
        /// <param name="sOutFile">Archive File to Create</param>
        /// <param name="progress">Compression Progress Delegate</param>
        /// <returns>Compression Co-Routine Enumerator</returns>
        public static IEnumerator CompressDirectoryNew(string sInDir, string sOutFile, ProgressDelegate progress, string[] _ExcludeFilesFolders = null, string[] _IncludeFilesFolders = null, string[] _ExcludeFiles = null)
        {
            if(!CS_UtilitiesFileIO.DirectoryExists(CS_UtilitiesFileIO.FileGetFolderName(sOutFile)))
                CS_UtilitiesFileIO.DirectoryCreate(CS_UtilitiesFileIO.FileGetFolderName(sOutFile));
            
            sInDir = CS_UtilitiesFileIO.ReplaceMainFilePath(sInDir);
            sOutFile = CS_UtilitiesFileIO.ReplaceMainFilePath(sOutFile);

            IEnumerable<string> _FileEnumerator;

            if(_ExcludeFilesFolders != null && _IncludeFilesFolders != null)
                _FileEnumerator = CS_UtilitiesFileIO.FileGetAll(sInDir, "*.*", SearchOption.AllDirectories).Where(x => Array.Exists(_IncludeFilesFolders, x2 => x.StartsWith(x2, StringComparison.OrdinalIgnoreCase)) && !Array.Exists(_ExcludeFilesFolders, x2 => x.StartsWith(x2, StringComparison.OrdinalIgnoreCase)));
            else if(_ExcludeFilesFolders != null)
                _FileEnumerator = CS_UtilitiesFileIO.FileGetAll(sInDir, "*.*", SearchOption.AllDirectories).Where(x => !Array.Exists(_ExcludeFilesFolders, x2 => x.StartsWith(x2, StringComparison.OrdinalIgnoreCase)));
            else if (_IncludeFilesFolders != null)
                _FileEnumerator = CS_UtilitiesFileIO.FileGetAll(sInDir, "*.*", SearchOption.AllDirectories).Where(x => Array.Exists(_IncludeFilesFolders, x2 => x.StartsWith(x2, StringComparison.OrdinalIgnoreCase)));
            else
                _FileEnumerator = CS_UtilitiesFileIO.FileGetAll(sInDir, "*.*", SearchOption.AllDirectories);

            if(_ExcludeFiles != null)
                _FileEnumerator = _FileEnumerator.Where(x => !Array.Exists(_ExcludeFiles, x2 => x.Contains(x2, StringComparison.OrdinalIgnoreCase)));

            int offset = sInDir.Length;
            string sCurrentRel = "";
            char[] _Ticker = { '|', '/', '-', '\\', '|', '/', '-', '\\' };
            int _TickPosition = 0;

            using (FileStream outFile = new FileStream(sOutFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (GZipStream str = new GZipStream(outFile, CompressionMode.Compress))
                {
                    foreach (string sFilePath in _FileEnumerator)
                    {
                        sCurrentRel = sFilePath.Substring(offset);
                        progress?.Invoke(sCurrentRel, _Ticker[_TickPosition]);
                        CompressFile(sInDir, sCurrentRel, str);

                        if (_TickPosition >= _Ticker.Length - 1)
                            _TickPosition = 0;
                        else
                            _TickPosition++;

                        yield return null;
                    }
                }
            }
        }

        /// <summary>
        /// Fully decompress byte array to directory
        /// </summary>
        /// <param name="_Data">Byte array of archive</param>
        /// <param name="sDir">Fully decompress byte array to directory</param>
        /// <param name="progress">Compression Progress Delegate</param>
        /// <returns>Decompression Co-Routine Enumerator</returns>
        public static IEnumerator DecompressToDirectory(byte[] _Data, string sDir, ProgressDelegate progress)
        {
            sDir = CS_UtilitiesFileIO.ReplaceMainFilePath(sDir);

            using (MemoryStream _CompressedStream = new MemoryStream(_Data))
            {
                using (GZipStream zipStream = new GZipStream(_CompressedStream, CompressionMode.Decompress, true))
                {
                    while (DecompressFile(sDir, zipStream, progress))
                        yield return null;
                }
            }
        }

        /// <summary>
        /// Fully decompress byte array to directory
        /// </summary>
        /// <param name="sCompressedFile">Archive File to Expand</param>
        /// <param name="sDir">Directory to Store Files</param>
        /// <param name="progress">Compression Progress Delegate</param>
        /// <returns>Decompression Co-Routine Enumerator</returns>
        public static IEnumerator DecompressToDirectory(string sCompressedFile, string sDir, ProgressDelegate progress)
        {
            sCompressedFile = CS_UtilitiesFileIO.ReplaceMainFilePath(sCompressedFile);
            sDir = CS_UtilitiesFileIO.ReplaceMainFilePath(sDir);

            using (FileStream inFile = new FileStream(sCompressedFile, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                using (GZipStream zipStream = new GZipStream(inFile, CompressionMode.Decompress, true))
                {
                    while (DecompressFile(sDir, zipStream, progress))
                        yield return null;
                }
            }
        }
        
	    /// <summary>
	    /// Compresses A String Into A String
	    /// </summary>
	    /// <param name="_InString">String To Compress</param>
	    public static string CompressString(string _InString)
	    {
	    	byte[] _InputBytes = Encoding.UTF8.GetBytes(_InString);
	    	return CompressString(_InputBytes);
        }

	    /// <summary>
	    /// Decompresses A String Into A String
	    /// </summary>
	    /// <param name="_InString">String To Decompress</param>
	    public static string DeCompressString(string _InString)
	    {
	    	byte[] _InputBytes = Convert.FromBase64String(_InString);
	    	return DeCompressString(_InputBytes);
        }

	    /// <summary>
	    /// Compress A Byte Array Into A String
	    /// </summary>
	    /// <param name="_InputBytes">Byte Array To Compress</param>
	    public static string CompressString(byte[] _InputBytes)
	    {
		    return CompressStringGZip(_InputBytes);
        }

	    /// <summary>
	    /// Decompresses A Byte Array Into A String
	    /// </summary>
	    /// <param name="_InputBytes">Byte Array To Decompresses</param>
	    public static string DeCompressString(byte[] _InputBytes)
	    {
		    return DeCompressStringGZip(_InputBytes);
	    }

	    private static string CompressStringGZip(byte[] _InputBytes)
	    {
		    Debug.Debug(string.Format("OLD Original data is {0} bytes", _InputBytes.Length), false, false);
		    using (MemoryStream outFile = new MemoryStream())
		    {
			    using (GZipStream Compress = new GZipStream(outFile, CompressionMode.Compress))
			    {
				    Compress.Write(_InputBytes, 0, _InputBytes.Length);
			    }
			    byte[] CompressedData = outFile.ToArray();
			    Debug.Debug(string.Format("OLD Compressed data is {0} bytes", CompressedData.Length), false, false);
			    return Convert.ToBase64String(CompressedData);
		    }
        }

	    private static string DeCompressStringGZip(byte[] _InputBytes)
	    {
		    using (MemoryStream inFile = new MemoryStream(_InputBytes))
		    {
			    using (var Decompress = new GZipStream(inFile, CompressionMode.Decompress))
			    {
				    using (StreamReader readerOfProperUtfBytes = new StreamReader(Decompress))
					    return readerOfProperUtfBytes.ReadToEnd();
			    }
		    }
        }

	    private static string CompressString7Zip(byte[] _InputBytes)
	    {
		    Debug.Debug(string.Format("7ZIP Original data is {0} bytes", _InputBytes.Length), false, false);
		    byte[] CompressedData = SevenZipHelper.Compress(_InputBytes);
		    Debug.Debug(string.Format("7ZIP Compressed data is {0} bytes", CompressedData.Length), false, false);
		    return Convert.ToBase64String(CompressedData);
        }

	    private static string DeCompressString7Zip(byte[] _InputBytes)
	    {
		    byte[] DecompressedData = SevenZipHelper.Decompress(_InputBytes);
		    return Encoding.UTF8.GetString(DecompressedData);
	    }
	    
    }
}
