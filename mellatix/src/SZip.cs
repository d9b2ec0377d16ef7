using ICSharpCode.SharpZipLib.Zip; // Using https://github.com/icsharpcode/SharpZipLib
using System;
using System.IO;
using System.IO.Compression;

namespace mellatix
{
    /// <summary>
    /// Class for the SharpDevelop library.<br/>
    /// Provides zip file operations using SharpZipLib(C#).<br/>
    /// ※SharpZipLib https://github.com/icsharpcode/SharpZipLib
    /// </summary>
    public class SZip
    {
        SPath _sourcePath;
        SPath _targetPath;
        string _password;
        bool _compressMode;
        bool _isTemporarySource;
        bool _isTemporaryTarget;
        SPath _originalTargetPath;

        /// <summary>
        /// Constructor for the SZip class.
        /// </summary>
        /// <param name="sourcePath">The source(compressed) path.</param>
        /// <param name="targetPath">The taget(decompress) path.</param>
        public SZip(string sourcePath, string targetPath) : this(sourcePath, targetPath, false)
        {
        }

        /// <summary>
        /// Constructor for the SZip class.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="targetPath">The taget path.</param>
        /// <param name="isTargetFile">If true, target path is file.</param>
        public SZip(string sourcePath, string targetPath, bool isTargetFile)
            : this(sourcePath, targetPath, isTargetFile, (new SPath(targetPath)).Extension == "zip")
        {
        }

        /// <summary>
        ///  Constructor for the SZip class.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="targetPath">The taget path.</param>
        /// <param name="isTargetFile">If true, target path is file.</param>
        /// <param name="compressMode">If true, the mode"compress".<br/>
        /// If false, the mode"decompress".
        /// </param>
        public SZip(string sourcePath, string targetPath, bool isTargetFile, bool compressMode)
        {
            // Both paths are resolved before any branch runs, so the temporary-path helpers below
            // can replace them while the originals stay in sourceFile and _originalTargetPath.
            _sourcePath = SPath.FromPath(sourcePath);
            _targetPath = SPath.FromPath(targetPath);
            _compressMode = compressMode;
            if (_compressMode)
            {
                // Compress mode: When the source target is a file, create a directory temporarily.
                SPath sourceFile = new SPath(_sourcePath);
                // FastZip zips a directory tree, so a single source file is copied into a fresh
                // temporary directory, which then becomes _sourcePath.
                if (sourceFile.IsFile)
                {
                    CreateTemporarySourcePath();
                    // sourceFile still holds the original file path, while _sourcePath now points
                    // at the temporary directory made on the line above.
                    File.Copy(sourceFile, Path.Combine(_sourcePath, sourceFile.Name));
                }
            }
            else
            {
                // Decompress mode: If you specify a file as the target, create a directory temporarily.
                if (isTargetFile)
                {
                    // The archive is extracted into a temporary directory and afterwards only the
                    // entry named like the original target file is copied out to that file.
                    CreateTemporaryTargetPath();
                }
            }
        }

        /// <summary>
        /// Constructor for the SZip class.
        /// </summary>
        /// <param name="targetPath">The taget path.</param>
        public SZip(string targetPath)
        {
            _targetPath = SPath.FromPath(targetPath);
            if (_targetPath.Extension != "zip")
            {
                throw new ArgumentException("The target path should be zip file.");
            }
            // This constructor always compresses from an empty temporary directory, and DoCompress
            // deletes that directory after the archive is written.
            CreateTemporarySourcePath();
            _compressMode = true;
        }

        protected void CreateTemporarySourcePath()
        {
            _sourcePath = SPath.FromTempBase("SZip");
            // The temporary directory is cleared first so that nothing left from an earlier run
            // with the same path ends up in the archive.
            FileUtil.Delete(_sourcePath);
            Directory.CreateDirectory(_sourcePath);
            _isTemporarySource = true;
        }

        protected void CreateTemporaryTargetPath()
        {
            // The requested file path is kept here because DoDecompress needs its name and
            // location after the extraction.
            _originalTargetPath = new SPath(_targetPath);
            _targetPath = SPath.FromTempBase("SZip");
            _isTemporaryTarget = true;
        }

        /// <summary>
        /// 圧縮パス。
        /// </summary>
        public string SourcePath
        {
            get { return _sourcePath; }
        }

        /// <summary>
        /// Password.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                // An empty password is stored as null, so Do never sets FastZip.Password to an
                // empty string.
                if (value != null && value.Length == 0)
                {
                    _password = null; return;
                }

                _password = value;
            }
        }

        /// <summary>
        /// Do process.
        /// </summary>
        public bool Do()
        {
            if (_compressMode)
            {
                return DoCompress();
            }
            else
            {
                return DoDecompress();
            }
        }

        private bool DoCompress()
        {
            // A false return means nothing was written: the source directory was missing, or it
            // was a file.
            if (!_sourcePath.IsExists || !_sourcePath.IsDirectory)
            {
                return false;
            }

            if (_targetPath.IsExists)
            {
                // Any existing archive at the target is removed first, so the result holds only
                // the current source.
                File.Delete(_targetPath);
            }

            var zip = new FastZip();
            zip.CreateEmptyDirectories = true;
            // Dynamic switches to Zip64 only when an entry needs it, so archives of small files
            // stay in the plain format.
            zip.UseZip64 = UseZip64.Dynamic;
            if (_password != null)
            {
                zip.Password = _password;
            }

            // True means recurse into subdirectories, and a null filter takes every file.
            zip.CreateZip(_targetPath, _sourcePath, true, null);

            if (_isTemporarySource)
            {
                // The temporary directory is removed only after a successful CreateZip, because an
                // exception there skips this line and leaves it behind.
                FileUtil.Delete(_sourcePath);
            }
            return true;
        }

        private bool DoDecompress()
        {
            if (!_sourcePath.IsExists || !_sourcePath.IsFile)
            {
                return false;
            }

            if (_targetPath.IsExists)
            {
                // Deleting the target first means extraction starts from an empty directory.
                FileUtil.Delete(_targetPath);
            }

            var zip = new FastZip();
            zip.RestoreAttributesOnExtract = true;
            zip.RestoreDateTimeOnExtract = true;
            zip.CreateEmptyDirectories = true;
            if (_password != null)
            {
                zip.Password = _password;
            }

            // An empty filter extracts every entry.
            zip.ExtractZip(_sourcePath, _targetPath, "");

            if (_isTemporaryTarget)
            {
                // This requires the archive to contain an entry at its root named exactly like the
                // original target file, or File.Copy throws.
                string fromFilePath = Path.Combine(_targetPath, _originalTargetPath.Name);
                if (_originalTargetPath.IsExists)
                {
                    File.Delete(_originalTargetPath);
                }
                File.Copy(fromFilePath, _originalTargetPath);
                FileUtil.Delete(_targetPath);
            }
            return true;
        }

        /// <summary>
        /// GZip compress.
        /// </summary>
        /// <param name="data">data.</param>
        /// <returns>Compressed data.</returns>
        public static byte[] GZipCompress(byte[] data)
        {
            using (var stream = new MemoryStream())
            using (var gZipStream = new GZipStream(stream, CompressionMode.Compress))
            {
                gZipStream.Write(data, 0, data.Length);
                // The gzip stream must be closed before ToArray, because the final block and the
                // trailer are only written on close. MemoryStream.ToArray still works after the
                // stream is closed.
                gZipStream.Close();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// GZip compress from file.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>Compressed data.</returns>
        public static byte[] GZipCompressFromFile(string path)
        {
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var stream = new MemoryStream())
            using (var gZipStream = new GZipStream(stream, CompressionMode.Compress))
            {
                // The data is copied in 32768-byte chunks, so the whole file is never loaded at
                // once.
                FileUtil.StreamCopy(fileStream, gZipStream, 32768);
                gZipStream.Close();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// GZip decompress.
        /// </summary>
        /// <param name="data">data.</param>
        /// <returns>Decompressed data.</returns>
        public static byte[] GZipDecompress(byte[] data)
        {
            try
            {
                using (var stream = new MemoryStream(data))
                using (var gZipStream = new GZipStream(stream, CompressionMode.Decompress))
                using (var outStream = new MemoryStream())
                {
                    // Only InvalidDataException, meaning corrupt gzip data, becomes null. A null
                    // array or other I/O errors still throw.
                    gZipStream.CopyTo(outStream);
                    return outStream.ToArray();
                }
            }
            catch (InvalidDataException)
            {
                // Callers have to tell this null apart from a valid empty result.
                return null;
            }
        }

        /// <summary>
        /// GZip decompress to file.
        /// </summary>
        /// <param name="data">data.</param>
        /// <param name="path">File path.</param>
        /// <returns>Return "true" if succeded, "false" otherwise.</returns>
        public static bool GZipDecompressToFile(byte[] data, string path)
        {
            try
            {
                using (var stream = new MemoryStream(data))
                using (var gZipStream = new GZipStream(stream, CompressionMode.Decompress))
                using (var outStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    gZipStream.CopyTo(outStream);
                    return true;
                }
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }

        /// <summary>
        /// Extracts the ZIP file to the directory.
        /// </summary>
        /// <param name="zipFile">Zip file.</param>
        /// <param name="destinationDirectory">Destination directory.</param>
        /// <param name="deleteZipFile">"true" to delete a zip file after decompress.</param>
        /// <param name="expandIfSingleDir">"true" if want to expand the directory if single directory.<br/>
        /// e.g. "orign/tmp/file" to "origin/file". If there's a "tmp" single directory which will be deleted.<br/>
        /// Does not apply when the directory has two or more directories.</param>
        /// <returns>If succeded, "true" is returned. Otherwise "false" is returned.</returns>
        public static bool ExtractZipFileToDirectory(string zipFile, string destinationDirectory, bool deleteZipFile = false, bool expandIfSingleDir = true)
        {
            try
            {
                // Whatever is already at the destination is removed, because ExtractToDirectory
                // fails on files that already exist.
                FileUtil.Delete(destinationDirectory);

                System.IO.Compression.ZipFile.ExtractToDirectory(zipFile, destinationDirectory);
                if (expandIfSingleDir)
                {
                    string singleDir = null;
                    // The callback only records a directory path and always continues.
                    // findResult.Value is then used as the count of top-level entries.
                    var findResult = FileUtil.FindFirstFile(destinationDirectory, true, false, (path, kind) =>
                    {
                        if (kind == FileKind.Dir)
                        {
                            singleDir = path.FullPath;
                        }
                        return FindFirstFileReturn.Continue;
                    });

                    // Exactly one entry that is a directory, for example dest/tmp/file, is
                    // flattened to dest/file by copying through a temporary folder.
                    if (findResult.Value == 1 && singleDir != null)
                    {
                        string tmp = Path.Combine(Path.GetTempPath(), "mellatix_zip" + Guid.NewGuid().ToString("N"));
                        string tmp2 = Path.Combine(tmp, "temp");

                        FileUtil.Copy(singleDir, tmp2);
                        FileUtil.Delete(destinationDirectory);
                        FileUtil.Copy(tmp2, destinationDirectory);
                        // The temporary folder is new for each call, so neither another extraction
                        // nor leftovers of an earlier one mix into it; it is deleted at the end.
                        FileUtil.Delete(tmp);
                    }
                }
                if (deleteZipFile)
                {
                    FileUtil.Delete(zipFile);
                }
                return true;
            }
            catch (Exception)
            {
                // Every exception, including a partial extraction, is reported only as false.
                return false;
            }
        }
    }
}
