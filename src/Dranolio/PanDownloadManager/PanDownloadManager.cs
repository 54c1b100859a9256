/*
 * Downloads a batch of remote files one at a time through Unity's WWW and returns each result as a
 * typed PanDownloadedFile. DownloadFiles resets the queue and results, enqueues each request and
 * starts two coroutines by name. DownloadAndCache takes the queue head, watches progress for
 * stalls, retries up to MaxTryCount and then starts another pass for the next file. ControlLoop
 * polls each frame until the queue is empty. The _isLocked flag lets only one pass work at a time
 * while the others wait. Each finished file raises DownloadCompleted, which
 * HandleDownloadCompletion uses to collect results before AllDownloadsAreCompleted reports them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Dranolio.PanDownloadManager;
using Dranolio.PanLog;
using UnityEngine;

namespace Dranolio.PanDownloadManager
{
    public class PanDownloadManager : MonoBehaviour
    {
        public PanLog.PanLog Log = new PanLog.PanLog(typeof(PanDownloadManager).Name, DebugLevels.Error);
        /// <summary>
        /// Raised once per dequeued request. The file is null when the request failed on its last
        /// try, when IsSilenced skipped decoding, or when the response type was not recognised.
        /// </summary>
        public event Action<PanDownloadRequest, PanDownloadedFile> DownloadCompleted;
        public event Action<Dictionary<PanDownloadRequest, PanDownloadedFile>> AllDownloadsAreCompleted;
        /// <summary>
        /// Raised when a request fails on its last allowed try, just before DownloadCompleted
        /// reports that request with a null file.
        /// </summary>
        public event Action ConnectionLost;

        /// <summary>
        /// Pending requests. The head is the file being downloaded and is dequeued only after it
        /// succeeds or uses up its tries, so the count reaching zero is what ends the batch in
        /// ControlLoop.
        /// </summary>
        private Queue<PanDownloadRequest> _downloadQueue;
        /// <summary>
        /// Results of the current batch keyed by request. Failed, silenced and unrecognised
        /// requests never enter it.
        /// </summary>
        private Dictionary<PanDownloadRequest, PanDownloadedFile> _downloadedFiles;
        /// <summary>
        /// Taken by the DownloadAndCache pass that owns the queue head, and released when it
        /// finishes or gives up. Other passes spin on it, and DownloadFiles refuses a new batch
        /// while it is set.
        /// </summary>
        private bool _isLocked;
        public PanDownloadRequest CurrentDownloadRequest;
        [HideInInspector]
        public float CurrentProgress;
        /// <summary>
        /// Length of each stall-check window. A download times out only when its progress has grown
        /// by less than 0.02 since the baseline recorded at the end of the previous window.
        /// </summary>
        public float TimeoutDuration; // in secs
        /// <summary>
        /// Counts retries after the first attempt. _tryCount starts at 0 and failure becomes final
        /// when it equals MaxTryCount, so a value of 2 allows three attempts.
        /// </summary>
        public int MaxTryCount; // per file
        
        private DateTime _downloadStartedOn;
        private float _lastProgress;
        private bool _isTimeOut;
        /// <summary>
        /// When true, the next pass keeps the current request and try count instead of taking a
        /// fresh queue head.
        /// </summary>
        private bool _willRetry;
        private int _tryCount;

        #region MonoBehaviour Callbacks

        /// <summary>
        /// The collections exist only after Awake, so DownloadFiles and DownloadFile need it to
        /// have run first.
        /// </summary>
        protected void Awake()
        {
            _downloadQueue = new Queue<PanDownloadRequest>();
            _downloadedFiles = new Dictionary<PanDownloadRequest, PanDownloadedFile>();
            
            Log.Debug(string.Empty, "Awake");
        }
        
        protected void Start()
        {
        }

        protected void OnDestroy()
        {
            // StopCoroutine with a name stops every coroutine started under that name on this
            // component, so all waiting passes end, not only the active one.
            StopCoroutine("DownloadAndCache");
        }

        #endregion

        #region Public Methods 
        /// <summary>
        /// Sums FileSize over the requests still queued, including the one in progress. For
        /// example, queued sizes of 300 and 700 give 1000. It returns -1 (unknown) when the queue
        /// is missing or any request reports -1.
        /// </summary>
        public int GetTotalDownloadSize()
        {
            if (_downloadQueue == null)
                return -1;

            var totalSize = 0;
            
            foreach (var downloadRequest in _downloadQueue)
            {
                if (downloadRequest.FileSize == -1)
                    return -1;
                
                totalSize += downloadRequest.FileSize;
            }

            return totalSize;
        }

        /// <summary>
        /// Adds the full size of every collected result plus the in-progress share of the current
        /// request while it is still queued. For example, one finished file of size 300 and a
        /// current file of size 700 at progress 0.5 give 300 + 350 = 650.
        /// </summary>
        public int GetDownloadedFileSize()
        {
            if (_downloadedFiles == null)
                return -1;

            var downloadedSize = 0;
            
            foreach (var downloadedFile in _downloadedFiles)
            {
                if (downloadedFile.Key.FileSize == -1)
                    return -1;
                
                downloadedSize += downloadedFile.Key.FileSize;
            }

            if (CurrentDownloadRequest != null && _downloadQueue.Contains(CurrentDownloadRequest))
                downloadedSize += Mathf.RoundToInt((CurrentDownloadRequest.FileSize) * CurrentProgress);
                    
            return downloadedSize;
        }

        /// <summary>
        /// Divides the collected size by the queued size plus the collected results' sizes; for
        /// example, 650 over 700 + 300 gives 0.65. It returns -1 when either size is unknown or the
        /// total is zero.
        /// </summary>
        public float GetTotalDownloadProgress()
        {
            var totalSize = GetTotalDownloadSize();
            var downloadedFileSize = GetDownloadedFileSize();
            // Collected files have left the queue, so their sizes are added back to the total.
            if (totalSize != -1)
                foreach (var downloadedFile in _downloadedFiles)
                    totalSize += downloadedFile.Key.FileSize;

            if (totalSize > 0f && downloadedFileSize > -1f)
                return (float)downloadedFileSize / totalSize;
            
            return -1f;
        } 
        
        public void ControlCachedFiles()
        {
            
        }

        /// <summary>
        /// Refuses a new batch while a pass holds the lock; otherwise it clears the queue and the
        /// previous results before enqueueing. allAreCached is cleared for every request, so it
        /// stays true only for an empty list, which gets an empty response at once.
        /// </summary>
        public bool DownloadFiles(List<PanDownloadRequest> requestedFiles)
        {
            Log.Debug(string.Format("{0} files will be downloaded", requestedFiles.Count));
            
            if (_isLocked)
            {
                Log.Warning("Download system is LOCKED!", "DownloadFiles");
                return false;
            }
            
            _downloadQueue.Clear();
            _downloadQueue.TrimExcess();
            _downloadedFiles.Clear();
            // If caching is ready, the pass started here runs straight through to taking the lock
            // and then waits for the loop below to fill the queue. Each DownloadFile call starts
            // one more pass, and those extra passes wait on the lock.
            StartCoroutine("DownloadAndCache");
            var allAreCached = true;
            foreach (var downloadRequest in requestedFiles)
            {
                DownloadFile(downloadRequest);
                allAreCached = false;
            }
            
            if (allAreCached)
            {
                Log.Debug("All files are already downloaded. No need to download anything.");
                RespondDownloadRequest();
                return true;
            }

            // The handler is added per batch and removed in RespondDownloadRequest, so results are
            // collected only while a batch runs.
            DownloadCompleted += HandleDownloadCompletion;
            StartCoroutine("ControlLoop");
            
            return true;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Rechecks once per frame by starting a fresh copy of itself. The chain ends when the
        /// queue is empty, which sends the batch response.
        /// </summary>
        private IEnumerator ControlLoop()
        {
            if (_downloadQueue.Count > 0)
            {
                yield return null;
                StartCoroutine("ControlLoop");
            }
            else
            {
                RespondDownloadRequest();
            }
        }

        /// <summary>
        /// Removes the handler, releases the lock and stops every pass by name, then hands
        /// listeners the live dictionary. The next DownloadFiles call clears that dictionary.
        /// </summary>
        private void RespondDownloadRequest()
        {
            DownloadCompleted -= HandleDownloadCompletion;
            _isLocked = false;
            StopCoroutine("ControlLoop");
            StopCoroutine("DownloadAndCache");
            
            Log.Debug("Response is sent. Downloaded File Count: " + _downloadedFiles.Count);
            AllDownloadsAreCompleted?.Invoke(_downloadedFiles);
        }

        /// <summary>
        /// Skips a request that Queue.Contains already finds in the queue; otherwise it starts
        /// another pass and enqueues the request. Called outside DownloadFiles, it adds to the
        /// current queue without adding the result handler.
        /// </summary>
        public void DownloadFile(PanDownloadRequest downloadRequest)
        {
            if (_downloadQueue.Contains(downloadRequest))
            {
                Log.Debug(string.Format("File is already in queue: {0}", downloadRequest.Uri.LocalPath), "DownloadFile");
                return;
            }
            
            StartCoroutine("DownloadAndCache");
            _downloadQueue.Enqueue(downloadRequest);
            
            Log.Debug(string.Format("File is added to queue: {0}", downloadRequest.Uri.LocalPath), "DownloadFile");
        }
        
        /// <summary>
        /// One pass handles the queue head. It waits for the cache system, the lock, a non-empty
        /// queue and network reachability, then downloads with stall checks. Finally it schedules a
        /// retry, gives up, or dequeues and reports the file and starts the next pass.
        /// </summary>
        private IEnumerator DownloadAndCache()
        {
            while (!Caching.ready)
                yield return null;
            
            while (_isLocked)
                yield return null;
            
            _isLocked = true;

            while (_downloadQueue.Count == 0)
                yield return new WaitForSecondsRealtime(0.1f);
            
            // Check for connection
            while (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Log.Debug("Internet is NOT reachable!", "DownloadAndCache");
                yield return new WaitForSeconds(1f);
            }

            if (_downloadQueue.Count > 0)
            {
                // A retry reuses the request and try count left by the failed pass.
                if (!_willRetry)     // if not retrying
                {
                    CurrentDownloadRequest = null;
                    CurrentDownloadRequest = _downloadQueue.Peek();
                    CurrentProgress = 0f;
                    _tryCount = 0;
                    _lastProgress = 0;
                    _isTimeOut = false;
                    _downloadStartedOn = DateTime.Now;
                }
                
                Log.Debug(string.Format("Downloading File: {0} - {1}", CurrentDownloadRequest, CurrentDownloadRequest.Uri.OriginalString), "DownloadAndCache");

                var www = new WWW(CurrentDownloadRequest.Uri.OriginalString);

                _downloadStartedOn = DateTime.Now;
                // Each try is a new download, so it starts without a timeout or a baseline.
                _isTimeOut = false;
                _lastProgress = 0;

                while (!www.isDone)
                {
                    var timePassed = DateTime.Now.Subtract(_downloadStartedOn);
                    if (www.progress < 1)
                    {
                        CurrentProgress = www.progress;
                        CurrentDownloadRequest.CurrentProgress = CurrentProgress;
                        
                        Log.Debug("Last Progress > " + _lastProgress + " Current Progress > " + CurrentProgress);
                        Log.Debug("Time Passed > Total Seconds > " + timePassed.TotalSeconds);
                    }

                    // When a window closes, a baseline is recorded if none has yet reached 0.001;
                    // once a baseline exists, each window compares against it and then moves it
                    // to the current progress. For example, with a 10-second window, progress
                    // 0.30 becomes the baseline; 0.31 ten seconds later is a gain of 0.01, under
                    // 0.02, so the download times out.
                    if (timePassed.TotalSeconds > TimeoutDuration)
                    {
                        if (_lastProgress < 0.001)
                        {
                            _lastProgress = CurrentProgress;
                        }
                        else
                        {
                            var progressDiff = CurrentProgress - _lastProgress;
                            if (progressDiff < 0.02f)
                            {
                                Log.Warning("TimeOut");
                                _isTimeOut = true;
                                break;
                            }
                            Log.Debug($"Check for timeout ->  + Current: {CurrentProgress} --- Last: {_lastProgress} --- Diff: {progressDiff}");
                            _lastProgress = CurrentProgress;
                        }

                        _downloadStartedOn = DateTime.Now;
                    }
                    
                    yield return new WaitForSecondsRealtime(0.1f);
                }
                
                if (www.isDone)
                {
                    CurrentProgress = 1;
                    CurrentDownloadRequest.CurrentProgress = 1;
                }
                
                // After the control loop (completed or timeout)
                if (!_isTimeOut)
                {
                    yield return www;
                }

                // A request fails on timeout, or when WWW reports an error and this URL and
                // version are not in Unity's cache. A cached copy lets an erroring request pass,
                // and GetDownloadedFile then sees the error and yields a null file.
                if (_isTimeOut || (!AlreadyDownloaded(CurrentDownloadRequest) && !string.IsNullOrEmpty(www.error)))
                {
                    _isLocked = false;
                    _willRetry = false;

                    // Final failure drops the queue head and reports it with a null file. No new
                    // pass is started here, so the remaining requests depend on passes already
                    // waiting on the lock.
                    if (_tryCount == MaxTryCount)
                    {
                        Log.Error("Error while downloading: " + _downloadQueue.Dequeue().Uri);
                        ConnectionLost?.Invoke();
                        DownloadCompleted?.Invoke(CurrentDownloadRequest, null);
                    }
                    else
                    {
                        _tryCount++;
                        _willRetry = true;
                        // The new pass runs to its first yield at once, so it takes the released
                        // lock before any waiting pass resumes on the next frame.
                        StartCoroutine("DownloadAndCache");
                    }
                    www.Dispose();
                    yield break;
                }
                
                _willRetry = false;
                PanDownloadedFile downloadedFile = null;
                // Silenced requests are downloaded and dequeued as usual but reported with a null
                // file, so they never enter the results dictionary.
                if (!CurrentDownloadRequest.IsSilenced)
                {
                    downloadedFile = GetDownloadedFile(www);
                }
                
                Log.Debug(string.Format("Download Completed. File: {0}", CurrentDownloadRequest.Uri), "DownloadAndCache");

                // Dequeuing and unlocking happen before DownloadCompleted, so handlers see the
                // updated queue and ControlLoop can end on an empty one.
                _downloadQueue.Dequeue();
                _isLocked = false;
                
                DownloadCompleted?.Invoke(CurrentDownloadRequest, downloadedFile);
                    
                // The next pass runs to its first yield immediately and takes the lock ahead of
                // any waiting pass. If the queue is empty, it then waits while holding the lock
                // until RespondDownloadRequest releases it.
                StartCoroutine("DownloadAndCache");
                
                www.Dispose();
            }
            
            yield return new WaitForFixedUpdate();
        }

        /// <summary>
        /// Resumes the current head as a retry without resetting its try count. It releases the
        /// lock even if another pass holds it.
        /// </summary>
        public void ContinueDownloadAndCache()
        {
            _willRetry = true;
            _isLocked = false;
            StartCoroutine("DownloadAndCache");
        }
        
        /// <summary>
        /// One-entry memo for AlreadyDownloaded, keyed only by URL: repeated checks of the same URL
        /// return the first answer, even if the version asked for differs.
        /// </summary>
        private string _previousUrl = string.Empty;
        private bool _previousCachingState;
        
        /// <summary>
        /// Asks Unity's Caching whether this URL and version are stored, reusing the memo when the
        /// URL matches the previous check.
        /// </summary>
        public bool AlreadyDownloaded(PanDownloadRequest downloadRequest)
        {
            var url = downloadRequest.Uri.ToString();
            
            if (_previousUrl == url)
                return _previousCachingState;
            
            _previousUrl = url;
            _previousCachingState = Caching.IsVersionCached(url, downloadRequest.Version);
            return _previousCachingState;
        }

        /// <summary>
        /// Collects successful results for the batch. Null files are logged and skipped, and a
        /// request that is already present keeps its first result.
        /// </summary>
        private void HandleDownloadCompletion(PanDownloadRequest downloadRequest, PanDownloadedFile downloadedFile)
        {
            Log.Debug(string.Format("[PanDownloadManager] File downloaded: {0}", downloadRequest.Uri.LocalPath), "HandleDownloadCompletion");
            
            if (downloadedFile == null)
            {
                Log.Warning("Downloaded file is NULL. File: " + downloadRequest.Uri.LocalPath);
                return;
            }

            if (!_downloadedFiles.ContainsKey(downloadRequest))
            {
                _downloadedFiles.Add(downloadRequest, downloadedFile);
            }
        }

        /// <summary>
        /// Picks the result type from the Content-Type header by exact match: application/json
        /// becomes text, image/png becomes a texture, and anything else becomes an asset bundle if
        /// WWW can load one. A header with parameters, such as application/json; charset=utf-8,
        /// fails the exact match and falls through to the asset bundle check. Unmatched and
        /// headerless responses return null.
        /// </summary>
        private PanDownloadedFile GetDownloadedFile(WWW www)
        {
            PanDownloadedFile downloadedFile = null;

            if (!String.IsNullOrEmpty(www.error))
            {
                // Some error occurred while downloading
                Log.Error("----->" + www.error);
                return null;
            }
            
            if (www.responseHeaders.ContainsKey("Content-Type"))
            {
                var contentType = www.responseHeaders["Content-Type"];

                if (contentType == "application/json")
                {
                    downloadedFile = new PanDownloadedText(www.text);
                }
                else if (contentType == "image/png")
                {
                    // LoadImageIntoTexture replaces the size and contents, so the initial 2x2
                    // dimensions are not kept.
                    var image = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                    www.LoadImageIntoTexture(image);
                    
                    downloadedFile = new PanDownloadedTexture2D(image);
                }
                else if (www.assetBundle != null)
                {
                    downloadedFile = new PanDownloadedAssetBundle(www.assetBundle);
                }
                else
                {
                    Log.Error("UNKNOWN_FILE_TYPE");
                }
            }
            else
            {
                Log.Error("UNKNOWN_FILE_TYPE");
            }

            return downloadedFile;
        }
        #endregion
    }
}
