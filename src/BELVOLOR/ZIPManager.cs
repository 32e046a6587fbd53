/*
 * Extracts zip archives into a folder and builds zip archives from files and folders, using
 * SharpZipLib streams. Extraction comes in a blocking form, UnzipFile for a path or a stream, and
 * a coroutine form: UnzipFileAsync hands CoroutineAsyncUnzipFile to CoroutineManager, which yields
 * after each extracted file. Both forms read entries through TryGetNextEntry and check each target
 * with IsInsideOutputPath. Zipping goes from Zip through ZipDirectory and ZipFile, which all write
 * into one ZipOutputStream. An optional callback can skip entries before they are handled, hears
 * about each finished entry, and receives the overall result.
 */
using System.IO;

using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

using UnityEngine;
using System.Collections;
using MMLib;

namespace BELVOLOR {
    public class ZIPManager : MMLib.MMSingleton<ZIPManager> {
        /// <summary>
        /// Opens the archive and creates the output folder now, then leaves the reading to the
        /// coroutine. The result reaches the caller only through the callback.
        /// </summary>
        public void UnzipFileAsync(string _filePathName, string _outputPath, string _password = null, IUnzipCallback _unzipCallback = null) {
            Stream _iStream = null;
            if (!string.IsNullOrEmpty(_filePathName) && !string.IsNullOrEmpty(_outputPath)) {
                _iStream = File.OpenRead(_filePathName);
            }

            // _iStream stays null only when a path argument is empty. A missing or unreadable file
            // makes File.OpenRead throw to the caller, with no callback.
            if (_iStream == null) {
                if (_unzipCallback != null) {
                    _unzipCallback.OnFinishedUnzip(false);
                }
                return;
            }

            if (!Directory.Exists(_outputPath)) {
                Directory.CreateDirectory(_outputPath);
            }

            MMSingleton<CoroutineManager>.Instance.StartCoroutine(CoroutineAsyncUnzipFile(_iStream, _outputPath, _password, _unzipCallback));
        }

        /// <summary>
        /// Reads the next entry. A corrupt or non-zip stream throws here: that is logged, the unzip
        /// ends with one OnFinishedUnzip(false) and false is returned.
        /// </summary>
        private static bool TryGetNextEntry(ZipInputStream _zipInputStream, IUnzipCallback _unzipCallback, out ZipEntry _entry) {
            try {
                _entry = _zipInputStream.GetNextEntry();
                return true;
            }
            catch (System.Exception _ex) {
                MMLogger.LogError("[ZipUtility.UnzipFile]: " + _ex);
                if (_unzipCallback != null) {
                    _unzipCallback.OnFinishedUnzip(false);
                }
                _entry = null;
                return false;
            }
        }

        /// <summary>
        /// Extracts one entry per step and yields after each file written, so a large archive
        /// spreads over many frames. Unlike UnzipFileAsync, it does not create _outputPath itself,
        /// though each file's folder is still made below. Example: entries 'a/', 'a/b.txt' and
        /// 'c.txt' give progress 1, 2 and 3 but only two yields inside the loop, since folder
        /// entries and skipped entries continue without yielding.
        /// </summary>
        public IEnumerator CoroutineAsyncUnzipFile(Stream _inputStream, string _outputPath, string _password = null, IUnzipCallback _unzipCallback = null) {
            ZipEntry _entry = null;
            using (var _zipInputStream = new ZipInputStream(_inputStream)) {
                if (!string.IsNullOrEmpty(_password)) {
                    _zipInputStream.Password = _password;
                }

                int _nIndex = 0;
                while (true) {
                    // A false return means TryGetNextEntry has already logged and reported the
                    // failure, so the coroutine just stops. A null entry is the normal end of the
                    // archive.
                    if (!TryGetNextEntry(_zipInputStream, _unzipCallback, out _entry)) {
                        yield break;
                    }
                    if (_entry == null) {
                        break;
                    }
                    if (_unzipCallback != null) {
                        // The pre-increment makes the count one-based, so the first entry reports
                        // 1. Every entry read is counted, including ones skipped below for an
                        // empty name, a callback veto or an outside path.
                        _unzipCallback.OnProgressUnzip(_entry, ++_nIndex);
                    }

                    if (string.IsNullOrEmpty(_entry.Name)) {
                        continue;
                    }
                    // OnPreUnzip returning false skips the entry quietly, and no OnPostUnzip
                    // follows for it.
                    if (_unzipCallback != null && !_unzipCallback.OnPreUnzip(_entry)) {
                        continue;
                    }
                    var _filePathName = Path.Combine(_outputPath, _entry.Name);
                    // Path.Combine returns the entry name alone when that name is rooted, and '..'
                    // parts can climb upward, so the resolved path is checked. Such entries are
                    // logged and skipped, not treated as failure.
                    if (!IsInsideOutputPath(_outputPath, _filePathName)) {
                        MMLogger.LogError("[ZipUtility.UnzipFile]: entry outside output path: " + _entry.Name);
                        continue;
                    }
                    if (_entry.IsDirectory) {
                        Directory.CreateDirectory(_filePathName);
                        continue;
                    }

                    try {
                        // Archives need not hold folder entries, so the file's folder is made here.
                        Directory.CreateDirectory(Path.GetDirectoryName(_filePathName));
                        using (FileStream _fileStream = File.Create(_filePathName)) {
                            byte[] _dataBuffers = new byte[1024];
                            while (true) {
                                // Read returns bytes of the current entry only, and 0 at its end.
                                // Example: a 2500-byte entry is copied as 1024, 1024 and 452
                                // bytes, then the 0 read fires OnPostUnzip.
                                int _readLen = _zipInputStream.Read(_dataBuffers, 0, _dataBuffers.Length);
                                if (_readLen > 0) {
                                    _fileStream.Write(_dataBuffers, 0, _readLen);
                                }
                                else {
                                    if (_unzipCallback != null) {
                                        _unzipCallback.OnPostUnzip(_entry);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    catch (System.Exception _ex) {
                        // A write or folder error stops the whole extraction after one failure
                        // report. Files already written stay on disk, including the partly written
                        // one.
                        MMLogger.LogError("[ZipUtility.UnzipFile]: " + _ex);
                        if (_unzipCallback != null) {
                            _unzipCallback.OnFinishedUnzip(false);
                        }
                        yield break;
                    }

                    // Kept outside the try above, since C# forbids yield return inside a try block
                    // that has a catch clause. Reached only after a file is written.
                    yield return null;
                }

            }

            // One more frame passes after the archive stream is disposed, before success is
            // reported.
            yield return null;

            if (_unzipCallback != null) {
                _unzipCallback.OnFinishedUnzip(true);
            }
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="_filePathName"></param>
        /// <param name="_outputPath"></param>
        /// <param name="_password"></param>
        /// <param name="_unzipCallback"></param>
        /// <returns></returns>
        public bool UnzipFile(string _filePathName, string _outputPath, string _password = null, IUnzipCallback _unzipCallback = null) {
            // Empty arguments fail before any file is touched. Otherwise the file is opened and
            // passed to the stream overload; whatever escapes that call, such as an open error or
            // an exception from a callback, is logged and reported as failure below.
            if (string.IsNullOrEmpty(_filePathName) || string.IsNullOrEmpty(_outputPath)) {
                if (_unzipCallback != null) {
                    _unzipCallback.OnFinishedUnzip(false);
                }
                return false;
            }

            try {
                return UnzipFile(File.OpenRead(_filePathName), _outputPath, _password, _unzipCallback);
            }
            catch (System.Exception _ex) {
                MMLogger.LogError("[ZipUtility.UnzipFile]: " + _ex);
                if (_unzipCallback != null) {
                    _unzipCallback.OnFinishedUnzip(false);
                }
            }
            return false;
        }

        /// <summary>
        /// 解压文件流
        /// </summary>
        /// <param name="_inputStream"></param>
        /// <param name="_outputPath"></param>
        /// <param name="_password"></param>
        /// <param name="_unzipCallback"></param>
        /// <returns></returns>
        public bool UnzipFile(Stream _inputStream, string _outputPath, string _password = null, IUnzipCallback _unzipCallback = null) {
            // Works like CoroutineAsyncUnzipFile and skips entries by the same rules, but it runs
            // to the end in one call, never calls OnProgressUnzip, and creates _outputPath first.
            if (_inputStream == null || string.IsNullOrEmpty(_outputPath)) {
                if (_unzipCallback != null) {
                    _unzipCallback.OnFinishedUnzip(false);
                }
                return false;
            }

            if (!Directory.Exists(_outputPath)) {
                Directory.CreateDirectory(_outputPath);
            }

            ZipEntry _entry = null;
            using (var _zipInputStream = new ZipInputStream(_inputStream)) {
                if (!string.IsNullOrEmpty(_password)) {
                    _zipInputStream.Password = _password;
                }

                while (true) {
                    // TryGetNextEntry has already reported the failure, so only the return value
                    // is left to give.
                    if (!TryGetNextEntry(_zipInputStream, _unzipCallback, out _entry)) {
                        return false;
                    }
                    if (_entry == null) {
                        break;
                    }
                    if (string.IsNullOrEmpty(_entry.Name)) {
                        continue;
                    }
                    if (_unzipCallback != null && !_unzipCallback.OnPreUnzip(_entry)) {
                        continue;
                    }
                    var _filePathName =  Path.Combine(_outputPath, _entry.Name);
                    if (!IsInsideOutputPath(_outputPath, _filePathName)) {
                        MMLogger.LogError("[ZipUtility.UnzipFile]: entry outside output path: " + _entry.Name);
                        continue;
                    }
                    if (_entry.IsDirectory) {
                        Directory.CreateDirectory(_filePathName);
                        continue;
                    }

                    // A failure on one file ends the extraction, and the files written before it
                    // remain.
                    try {
                        Directory.CreateDirectory(Path.GetDirectoryName(_filePathName));
                        using (FileStream _fileStream = File.Create(_filePathName)) {
                            byte[] _dataBuffers = new byte[1024];
                            while (true) {
                                int _readLen = _zipInputStream.Read(_dataBuffers, 0, _dataBuffers.Length);
                                if (_readLen > 0) {
                                    _fileStream.Write(_dataBuffers, 0, _readLen);
                                }
                                else {
                                    if (_unzipCallback != null) {
                                        _unzipCallback.OnPostUnzip(_entry);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    catch (System.Exception _ex) {
                        MMLogger.LogError("[ZipUtility.UnzipFile]: " + _ex);
                        if (_unzipCallback != null) {
                            _unzipCallback.OnFinishedUnzip(false);
                        }
                        return false;
                    }
                }

            }

            // Reached only after GetNextEntry returns null, that is, when every entry has been
            // read.
            if (_unzipCallback != null) {
                _unzipCallback.OnFinishedUnzip(true);
            }
            return true;
        }

        /// <summary>
        /// Compares fully resolved paths with trailing separators trimmed, so 'out' and 'out/' give
        /// the same base. A match needs the base itself, or the base followed by a separator. With
        /// base /data/out, /data/out/a.txt passes, but /data/outer/a.txt fails, and so does
        /// /data/a.txt coming from '../a.txt'. The comparison is ordinal, so case differences
        /// count.
        /// </summary>
        private static bool IsInsideOutputPath(string _outputPath, string _filePathName) {
            string _basePath = Path.GetFullPath(_outputPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string _fullPath = Path.GetFullPath(_filePathName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.Equals(_fullPath, _basePath, System.StringComparison.Ordinal)) {
                return true;
            }
            return _fullPath.StartsWith(_basePath + Path.DirectorySeparatorChar, System.StringComparison.Ordinal)
                || _fullPath.StartsWith(_basePath + Path.AltDirectorySeparatorChar, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Writes a folder entry for _path, then its files, then recurses into its subfolders, all
        /// named below _parentRelPath. Example: _path 'C:/src/Assets' with an empty parent gives
        /// 'Assets/', then 'Assets/a.png', then 'Assets/Sub/' and its contents. A veto from
        /// OnPreZip on the folder returns true, so the folder and everything in it are left out
        /// without failing the zip. OnPostZip for the folder comes after all its contents.
        /// </summary>
        private bool ZipDirectory(string _path, string _parentRelPath, ZipOutputStream _zipOutputStream, IZipCallback _zipCallback = null) {
            ZipEntry _entry = null;
            // Entry names join with '/' whatever the platform separator is, as ZipFile's do.
            string _relPath = string.IsNullOrEmpty(_parentRelPath) ? Path.GetFileName(_path) : _parentRelPath + '/' + Path.GetFileName(_path);
            try {
                // The trailing '/' marks the entry as a folder in the archive, and its size is
                // zero since it carries no data.
                string _entryName = _relPath + '/';
                _entry = new ZipEntry(_entryName);
                _entry.DateTime = System.DateTime.Now;
                _entry.Size = 0L;

                if (_zipCallback != null && !_zipCallback.OnPreZip(_entry)) {
                    return true;
                }

                _zipOutputStream.PutNextEntry(_entry);
                _zipOutputStream.Flush();

                string[] _files = Directory.GetFiles(_path);
                for(int i = 0; i < _files.Length; ++i) {
                    var _file = _files[i];
                    // A failed file inside the directory is logged by ZipFile and fails the directory.
                    if (!ZipFile(_file, _relPath, _zipOutputStream, _zipCallback)) {
                        return false;
                    }
                }
            }
            catch (System.Exception _ex) {
                MMLogger.LogError("[ZipUtility.ZipDirectory]: " + _ex);
                return false;
            }

            string[] _directories = Directory.GetDirectories(_path);
            for (int i = 0; i < _directories.Length; ++i) {
                var _directory = _directories[i];
                if(!ZipDirectory(_directory,  _relPath, _zipOutputStream, _zipCallback)) {
                    return false;
                }
            }

            if (_zipCallback != null) {
                _zipCallback.OnPostZip(_entry);
            }
            return true;
        }

        /// <summary>
        /// With bIncludeRoot, the folder itself is the only item, so its name prefixes every entry.
        /// Without it, its subfolders and then its files become top-level items. Example: 'Build'
        /// holding 'Sub' and 'a.txt' gives 'Build/', 'Build/a.txt' and 'Build/Sub/' with the root,
        /// or else 'Sub/' and 'a.txt'.
        /// </summary>
        public bool Zip(string directoryPath, string _outputPathName, bool bIncludeRoot, int level = 6, string _password = null, IZipCallback _zipCallback = null) {
            System.Collections.Generic.List<string> _fileArray = new System.Collections.Generic.List<string>();
            if (bIncludeRoot) {
                _fileArray.Add(directoryPath);
            }
            else {
                foreach (var _directory in Directory.GetDirectories(directoryPath)) {
                    _fileArray.Add(_directory);
                }

                foreach (var _file in Directory.GetFiles(directoryPath)) {
                    _fileArray.Add(_file);
                }
            }

            return Zip(_fileArray.ToArray(), _outputPathName, level, _password, _zipCallback);
        }

        /// <summary>
        /// Each path becomes a top-level item. A path that is neither an existing folder nor an
        /// existing file leaves bRes false and fails the whole call, and the first failing item
        /// stops the loop.
        /// </summary>
        public bool Zip(string[] _fileOrDirectoryArray, string _outputPathName, int level = 6, string _password = null, IZipCallback _zipCallback = null) {
            // An empty array passes this check and yields an archive with no entries.
            if (_fileOrDirectoryArray == null || string.IsNullOrEmpty(_outputPathName)) {
                if (_zipCallback != null) {
                    _zipCallback.OnFinished(false);
                }
                return false;
            }

            // File.Create replaces any existing file at _outputPathName.
            ZipOutputStream _zipOutputStream = new ZipOutputStream(File.Create(_outputPathName));
            _zipOutputStream.SetLevel(level);

            if (!string.IsNullOrEmpty(_password)) {
                _zipOutputStream.Password = _password;
            }
            // The stream is closed on every way out, a failure or an exception included.
            try {
                for (int i = 0; i < _fileOrDirectoryArray.Length; ++i) {
                    bool bRes = false;

                    string path = _fileOrDirectoryArray[i];
                    if (Directory.Exists(path)) {
                        bRes = ZipDirectory(path, string.Empty, _zipOutputStream, _zipCallback);
                    }
                    else if (File.Exists(path)) {
                        bRes = ZipFile(path, string.Empty, _zipOutputStream, _zipCallback);
                    }

                    // On failure the archive keeps the entries written so far; finally closes it.
                    if (!bRes) {
                        if (_zipCallback != null) {
                            _zipCallback.OnFinished(false);
                        }
                        return false;
                    }
                }


                // Finish writes the archive's closing directory. It is reached only when every
                // item succeeded.
                _zipOutputStream.Finish();
            }
            finally {
                _zipOutputStream.Close();
            }

            // Success is reported only after the stream has been closed.
            if (_zipCallback != null) {
                _zipCallback.OnFinished(true);
            }
            return true;
        }


        /// <summary>
        /// Adds one file as an entry named by its file name below _parentRelPath. The whole file is
        /// read into one buffer, so its size and CRC-32 are set on the entry before PutNextEntry
        /// writes the header. A veto from OnPreZip returns true with nothing written. An error is
        /// logged and returns false, with no OnPostZip.
        /// </summary>
        private bool ZipFile(string _filePathName, string _parentRelPath, ZipOutputStream _zipOutputStream, IZipCallback _zipCallback = null) {
            Crc32 _crc32 = new Crc32();
            ZipEntry _entry = null;
            FileStream _fileStream = null;
            try {
                string _entryName = string.Empty;
                if (string.IsNullOrEmpty(_parentRelPath)) {
                    _entryName = Path.GetFileName(_filePathName);
                }
                else {
                    _entryName = _parentRelPath + '/' + Path.GetFileName(_filePathName);
                }

                _entry = new ZipEntry(_entryName);
                _entry.DateTime = System.DateTime.Now;

                if (_zipCallback != null && !_zipCallback.OnPreZip(_entry)) {
                    return true;
                }

                _fileStream = File.OpenRead(_filePathName);
                // The buffer is as long as the file, so the whole file is held in memory at once.
                byte[] _dataBuffer = new byte[_fileStream.Length];
                _fileStream.Read(_dataBuffer, 0, _dataBuffer.Length);
                _fileStream.Close();

                _entry.Size = _dataBuffer.Length;
                _crc32.Reset();
                _crc32.Update(_dataBuffer);
                _entry.Crc = _crc32.Value;

                _zipOutputStream.PutNextEntry(_entry);
                _zipOutputStream.Write(_dataBuffer, 0, _dataBuffer.Length);
            }
            catch (System.Exception _ex) {
                MMLogger.LogError("[ZipUtility.ZipFile]: " + _ex);
                return false;
            }
            finally {
                if (_fileStream != null) {
                    _fileStream.Close();
                    _fileStream.Dispose();
                }
            }

            if (_zipCallback != null) {
                _zipCallback.OnPostZip(_entry);
            }
            return true;
        }

        /// <summary>
        /// 获得压缩包内的文件总数
        /// </summary>
        public static int FileInZipCount(string strFilePath) {
            // Opens read-only; a missing or non-zip file throws, and the method returns 0.
            FileStream _fs = null;
            // ZipFile here is SharpZipLib's class, not the ZipFile method of this class.
            ZipFile _zipFile = null;

            try {
                _fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read);
                _zipFile = new ZipFile(_fs);

                // Convert.ToInt32 throws on a count beyond int's range, and the catch turns that
                // into 0.
                return System.Convert.ToInt32(_zipFile.Count);
            }
            catch (System.Exception) {
                MMLogger.LogError("获取压缩包内资源数量出错");
                return 0;
            }
            finally {
                // The archive is closed first, then the file stream it reads from.
                if (_zipFile != null) {
                    if (_zipFile.IsUpdating) {
                        _zipFile.CommitUpdate();
                    }
                    _zipFile.Close();
                }

                if (_fs != null) {
                    _fs.Close();
                }

            }
        }
    }
}
