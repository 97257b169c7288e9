using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.IO;

namespace AssetBundles
{
    /// <summary>
    /// Implements IEnumerator so it can be yielded in a coroutine or stepped by hand; Current is
    /// always null.
    /// </summary>
    public class AssetBundleDownloader : IEnumerator
    {
        /// <summary> Downloaded data is copied into blocks of this size. This avoids loading the whole file into memory and garbage collection. </summary>
        private const int DOWNLOAD_BUFFER_SIZE = 400 * 1024;
        
        // Avaible statuses
        public enum DownloadStatus
        {
            /// <summary> Asset bundle is up to date and ready for use </summary>
            Available,
            /// <summary> Asset bundle required data to use. Can you preload to download </summary>
            Missing,
            /// <summary> Asset bundle has local cache but the remote data does not match, 
            /// preload is required to update local cache </summary>
            UpdateRequired
        };

        /// <summary>
        /// Only changed through SetStatus. Until then it holds the first enum value, Available,
        /// while IsDone is still false.
        /// </summary>
        public DownloadStatus status { get; private set; }

        /// <summary> Is this download component finished. Could be successful or failed. </summary>
        public bool IsDone { get; private set; }
        /// <summary> Did the download succeed. </summary>
        public bool Success { get; private set; }
        /// <summary> Text error info if download fails. </summary>
        public string error { get; private set; }
        
        /// <summary> The name of the asset bundle this downloader represents. </summary>
        public readonly string assetBundle;
        /// <summary> The online remote data path for the asset bundle. </summary>
        public readonly string remotePath;
        /// <summary> The local data path for the asset bundle. </summary>
        internal readonly string localPath;
        
        private readonly string _tempPath;                      // Temporary folder path for in-progress and corrupt files.
        private UnityWebRequest _request;                       // Our UnityWebRequest, mednat for downloading AssetBundles from the internet.
        private bool _movingFile;                               // True when we're in the process of moving the temp file.

        /// <summary> The downloader progress, between 0 and 1. </summary>
        public float progress {
            get {
                // Reports 1 once finished, whether the download succeeded or failed.
                if (IsDone)
                    return 1;
                // 0 before StartDownload and after the request has been disposed.
                return (_request != null) ? _request.downloadProgress : 0;
            }
        }

        public AssetBundleDownloader(string assetBundle, string remotePath, string localPath, string tempPath)
        {
            this.assetBundle = assetBundle;
            this.remotePath = remotePath;
            this.localPath = localPath;
            this._movingFile = false;
            this._tempPath = tempPath;
        }

        public object Current
        {
            get { return null; }
        }

        /// <summary>
        /// Start the download. This will enable other update calls in the component
        /// </summary>
        public void StartDownload()
        {
            // A finished downloader does nothing here; Reset must run first to download again.
            if (IsDone)
                return;
            
            // Here we create our DownloadHandler, because there may be a lot of data this reduces the amount 
            // of memory    used by the download by writing to a file as it comes in.
            var downloadHandler = new DownloadHandlerFile(_tempPath, DOWNLOAD_BUFFER_SIZE, FileShare.ReadWrite);

            // Set up for a new download.
            _request = new UnityWebRequest(remotePath, "GET", downloadHandler, null);
            // Disposing the request also disposes the file handler, so the temp file stream is
            // released when the request is cleared below.
            _request.disposeDownloadHandlerOnDispose = true;
            _request.SendWebRequest();
        }

        /// <summary>
        /// Stepped update inside a coroutine this class should work with. Once called the download manager will work 
        /// correctly without editing the mono.
        /// </summary>
        public bool MoveNext()
        {
            // Second phase, reached only after a successful response.
            if (_movingFile)
            {
                // This is important. The file handler will taken a while to close after all the data have been added,
                // this avoids attempting to move the file before it has unlocked.
                DownloadHandlerFile downloader = (_request.downloadHandler as DownloadHandlerFile);
                // While the stream is still open, nothing moves and MoveNext keeps returning true,
                // so the move is retried on the next call.
                if (downloader.IsStreamClosed)
                {
                    // Move the file from temp to persistent data, overwriting as necessary.
                    try
                    {
                        // In case dependency folders don't exist (They shouldn't).
                        string localDirectory = Path.GetDirectoryName(localPath);
                        // Callers build localPath by adding the bundle name to the local folder,
                        // so this folder normally exists already.
                        if (!Directory.Exists(localDirectory))
                            Directory.CreateDirectory(localDirectory);
                        
                        // File move.
                        if (File.Exists(localPath))
                            File.Delete(localPath);
                        // File.Move does not overwrite an existing target, so the old file is
                        // deleted first.
                        File.Move(_tempPath, localPath);
                    }
                    catch (System.Exception exception)
                    {
                        // A failed move makes the whole download a failure even though the HTTP
                        // request succeeded.
                        Success = false;
                        error = exception.Message;
                        
                        // can be useful for red, I mainly have this here becuase normal exception displaying in the 
                        // console is inconsistent.
                        Debug.LogException(exception);
                    }
                    finally
                    {
                        // Runs whether the move worked or not, so the request is always released
                        // once the move has been tried.
                        IsDone = true;
                        _request.Dispose();
                        _request = null;
                    }
                }
            }
            else 
            {
                // Still downloading
                if (_request != null && _request.isDone)
                {
                    // HTTP error codes and network failures both count as failure. The error is
                    // copied here because the request may be disposed just below.
                    Success = !(_request.isHttpError || _request.isNetworkError);
                    error = _request.error;
                    if (Success)
                    {
                        // Not done yet: the temp file still has to be moved on a later call.
                        _movingFile = true;
                    }
                    else
                    {
                        IsDone = true;
                        _request.Dispose();
                        _request = null;
                    }
                }
            }
            // Ready for another update call in the coroutine.
            return !IsDone;
        }

        /// <summary>
        /// Abort the current download, and make the download completely reset and available to become a fresh download.
        /// </summary>
        public void Reset()
        {
            // Clears all results so the downloader can be queued and started again from scratch.
            IsDone = false;
            Success = false;
            error = null;
            _movingFile = false;
            if (_request != null)
            {
                // Abort stops a transfer still in flight before the request is disposed.
                _request.Abort();
                _request.Dispose();
                _request = null;
            }
            // Removes any partly written temp file so the next attempt starts from an empty file.
            if (File.Exists(_tempPath))
            {
                File.Delete(_tempPath);
            }
        }

        /// <summary>
        /// Sets the status of the download. If set to available, the downloader will be marked as completed too.
        /// </summary>
        internal void SetStatus(DownloadStatus status)
        {
            // Missing and UpdateRequired leave IsDone and Success as they were; only Available
            // marks the downloader finished.
            this.status = status;
            if (status == DownloadStatus.Available)
            {
                IsDone = true;
                Success = true;
                error = null;
            }
        }
    }
}
