/*
 * Fetches a versioned AssetBundle of extra levels, shows a progress, permission and error screen
 * made of this object's renderers, and enables LoadExtraScenes once content is ready.
 * StartDownloading chooses between asking the player, waiting for the online version number from
 * FindCurrentVersions, and starting the LoadLevels coroutine, whose callback writes _progress,
 * _status and _Downloading. Update turns those fields into UI and calls StartDownloading again on
 * taps. Static members keep the loaded bundle and a list of streamed level names whose indices
 * follow the built-in scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

	public class StreamingLevels : MonoBehaviour 
	{
	
		/// <summary>
		/// User_Permission waits for a tap before downloading; Error waits for a tap and then
		/// restarts from Idle.
		/// </summary>
		public enum DownloadStatus
		{
			Idle,
			In_Progress,
			User_Permission,
			Done,
			Error
		}
		public const string CFileName = "Assets/Data/StreamingLevels.txt";
		/// <summary>
		/// Version of the last bundle loaded from cache or network; c_UpdateKey holds the newest
		/// version reported online.
		/// </summary>
		public const string c_VersionKey = "CurrentVersion";
		public const string c_UpdateKey = "UpdateVersion";
	
        public TextAsset m_StreamingFile;
		public bool m_DisableStreaming = false;
		public SpriteText m_ProgressText;
		public UIButton m_RetryButton;
		public UIProgressBar m_ProgressBar;
	
		public string _StreamingURLPrefix = "http://content.example/StreamingLevels";
		/// <summary>
		/// Floor for the stored version: a lower stored value is replaced by this one at the next
		/// StartDownloading.
		/// </summary>
		public static int _RequiredVersion = 23;

		private static string _loadedLevelName = null;
        private static int _loadedLevel = -1;
		private static bool StreamingDisabled = false;
		private static string[] Levels = null;
		private static bool LevelsLoaded = false;
		private static AssetBundle LoadedBundle;
		private DownloadStatus _status = DownloadStatus.Idle;
		private float _progress;
		private bool _textShown = false;
		private int _CurrentVersion = 0;
		private bool _FoundCurrentVersion = false;
		private bool _Downloading = false;
		private string _URL;
		private bool _Loaded = false;

		/// <summary>
		/// While the level list is loaded, these properties return what was assigned, starting at
		/// null and -1; otherwise they return Unity's own loaded level. Assignments are dropped
		/// when the list cannot be loaded.
		/// </summary>
		public static string loadedLevelName
		{
			get
			{
                if(null != Levels)
                return _loadedLevelName;
                else
                return Application.loadedLevelName;
			}
			set 
			{
				LoadLevelList();
                if(null != Levels)
				    _loadedLevelName = value;
			}
		}


        public static int loadedLevel
        {
            get
            {
                if (null != Levels)
                    return _loadedLevel;
                else
                    return Application.loadedLevel;
            }
            set
            {
                LoadLevelList();
                if (null != Levels)
                    _loadedLevel = value;           
            }
        }

		private void Start()
		{
			// Copied into a static so the static list and bundle loaders see it too; with
			// streaming off, extra scenes are enabled at once.
			StreamingDisabled = m_DisableStreaming;
			if(false == StreamingDisabled)
			{
				StartDownloading();
			}
			else
			{
				GetComponent<LoadExtraScenes>().enabled = true;
			}
			// The status screen stays hidden until Update shows it while downloading or asking
			// permission.
			EnableRenderers(gameObject, false);
		}

		/// <summary>
		/// Used before another version is loaded. Each scene in LoadExtraScenes.m_Scenes that
		/// MakeSingleton registered has its object destroyed and its entry removed. The bundle is
		/// then unloaded along with the objects loaded from it, and LevelsLoaded is cleared so
		/// LoadLevels fetches again.
		/// </summary>
		private void UnloadCachedObjects()
		{
			Debug.Log("Unloading Bundle to download again!");
			string[] Scenes = GetComponent<LoadExtraScenes>().m_Scenes;
			foreach (string scene in Scenes)
			{
				if(MakeSingleton._LoadedSingletons.Contains(scene))
				{
						Destroy(GameObject.Find(scene));
						MakeSingleton._LoadedSingletons.Remove(scene);
				}
			}
				LoadedBundle.Unload(true);
				LoadedBundle = null;
				LevelsLoaded = false;
		}
		
		public void StartDownloading()
		{
			// Editors fetch a device bundle: Windows uses the Android name and macOS the iPhone
			// player name, and enum values are appended by their names.
			_URL = _StreamingURLPrefix;
			if(Application.platform == RuntimePlatform.WindowsEditor)
			{
				_URL += RuntimePlatform.Android;
			}
			else if(Application.platform == RuntimePlatform.OSXEditor)
			{
				_URL += RuntimePlatform.IPhonePlayer;
			}
			else
			{
				_URL += Application.platform;
			}
			// A stored version below _RequiredVersion is raised and saved, so with the default a
			// stored 20 becomes 23 and the bundle address ends in the platform name followed by
			// 23.
			_CurrentVersion = PlayerPrefs.GetInt(c_VersionKey, _RequiredVersion);
            if (_CurrentVersion < _RequiredVersion)
			{
				Debug.Log("Ignoring stored version - updating to new version.");
				_CurrentVersion = _RequiredVersion;
				PlayerPrefs.SetInt(c_VersionKey, _RequiredVersion);
				PlayerPrefs.Save();
			}
			
			if(!_FoundCurrentVersion)
			{
				StartCoroutine(FindCurrentVersions());
			}
			
					
			bool Cached = Caching.IsVersionCached(_URL + _CurrentVersion, _CurrentVersion);
			bool HaveUpdate = (PlayerPrefs.GetInt(c_UpdateKey) > _CurrentVersion);
			// Only from Idle. A missing or outdated bundle while online asks permission. An
			// outdated cached bundle while offline switches to In_Progress and calls again, so the
			// cached copy loads past this block. A missing bundle while offline is an error, and
			// each of these cases returns.
			if (_status == DownloadStatus.Idle)
			{
				if ((Cached == false) || HaveUpdate)
				{
					if(Application.internetReachability != NetworkReachability.NotReachable)
					{
						if(false == Cached)
						{
							 Debug.Log("Missing version:" + _CurrentVersion);
						}
						else
						{
							Debug.Log("Upgrading versions:" + PlayerPrefs.GetInt(c_UpdateKey));
						}
						_status = DownloadStatus.User_Permission;
					}
					else if(Cached == true)
					{
						Debug.LogWarning("No network connection to get update");
						_status = DownloadStatus.In_Progress;
						Invoke("StartDownloading", 0.001f);
					}
					else
					{
						_status = DownloadStatus.Error;
						Debug.LogError ("No network available");
					}
					return;
				}
			}
			// Prevents a second load while one runs or after content is ready.
			if(_Loaded || _Downloading)
			{
				return;
			}
			
			// Online with a known update but no version number yet: wait, because
			// FindCurrentVersions calls back once it has the number and the status is In_Progress.
			if(HaveUpdate && !_FoundCurrentVersion)
			{
				if(Application.internetReachability != NetworkReachability.NotReachable)
				{
					return;
				}
			}
			
			if(HaveUpdate || Cached || _FoundCurrentVersion)
			{
				// Loads the online version when known and the stored one otherwise; a loaded
				// bundle is unloaded first when the chosen version is not cached.
				int Version = _CurrentVersion;
				if(_FoundCurrentVersion)
				{
					Version = PlayerPrefs.GetInt(c_UpdateKey);
				}
			
				if((false == Caching.IsVersionCached(_URL + Version, Version)) && null != LoadedBundle)
				{
					UnloadCachedObjects();
				}
				
				StartCoroutine(LoadLevels(
					(result, status, downloading) =>
	                {
	                    _progress = result;
						_status = status;
						_Downloading = downloading;
	                },
					Version, _URL));
			}
		}
		
		public IEnumerator FindCurrentVersions()
		{
			// Requests the platform address plus .versions and expects its whole text to be one
			// integer; text that is not a number throws and is caught below.
			WWW VersionCheck = new WWW(_URL + ".versions");
			yield return VersionCheck;
			try
			{
				if(null == VersionCheck.error)
				{
					int Version = Convert.ToInt32(VersionCheck.text);
					PlayerPrefs.SetInt(c_UpdateKey, Version);
					PlayerPrefs.Save();
					_FoundCurrentVersion = true;
					// Resumes a StartDownloading that returned while waiting for this number.
					if(_status == DownloadStatus.In_Progress)
					{
						StartDownloading();
					}
					Debug.Log("Found version online:" + Version);
				}
				else if(!_Downloading && _status != DownloadStatus.Done && Application.internetReachability != NetworkReachability.NotReachable)
				{
					// Online, StartDownloading waits for the version, so the screen shows the error and
					// its retry. Offline it goes on with the cached content or has shown the error.
					_status = DownloadStatus.Error;
				}
			}
			catch(Exception e)
			{
		    	Debug.LogWarning("Failed to find version:" + e.Message);
				if(!_Downloading)
				{
				    _status = DownloadStatus.Error;
				}
			}
			VersionCheck.Dispose();
		}
	
		/// <summary>
		/// Toggles every Renderer on ParentObj and its children; GetComponentsInChildren without
		/// arguments skips inactive children.
		/// </summary>
		private void EnableRenderers(GameObject ParentObj, bool Enabled)
		{
			Component[] Renderers = ParentObj.GetComponentsInChildren<Renderer>();
			foreach (Renderer comp in Renderers)
			{
				comp.renderer.enabled = Enabled;
			}
		}

		private void Update()
		{
		    if (_status == DownloadStatus.Done)
		    {
		        // Done with full progress marks content ready and enables LoadExtraScenes; the
		        // status screen is hidden once.
		        if (_progress == 1.0f)
		        {
					_Loaded = true;
		            GetComponent<LoadExtraScenes>().enabled = true;
					if(_textShown)
					{
						_textShown = false;
						EnableRenderers(gameObject, false);
					}
		        }
		        // load text file
		        if ((null != m_StreamingFile) && (null == Levels))
		        {
		            // The TextAsset is only read while no list exists, so whichever source loads
		            // first is kept.
		            LoadLevelList(new StreamReader(new MemoryStream(m_StreamingFile.bytes)));
		        }
		
		    }
		    else if (_status == DownloadStatus.In_Progress)
		    {
				if(_textShown == false)
				{
					_textShown = true;
					EnableRenderers(gameObject, true);
					EnableRenderers(m_RetryButton.gameObject, false);
				}
		        // Shown with one decimal, so 0.456 gives 45.6%. LoadLevels first reports 1.0, so
		        // the unpacking text stays up until the first real progress value arrives.
		        string Output = String.Format("{0:0.0}%", _progress * 100);
		        if (_progress == 1.0f)
		        {
		            Output = "Unpacking content...";
		        }
		        if (m_ProgressText.Text != Output)
		        {
		            m_ProgressText.Text = Output;
					if(null != m_ProgressBar)
					{
						m_ProgressBar.Value = _progress;
					}
		        }
		
		    }
		    else if (_status == DownloadStatus.User_Permission)
		    {
				if(_textShown == false)
				{
					_textShown = true;
					EnableRenderers(gameObject, true);
					EnableRenderers(m_RetryButton.gameObject, true);
				}
		        // show ui to ask player if they want to download level set
		        if (null != m_RetryButton)
		        {
		            m_ProgressText.Text = "New content is available and required for play. Download now?";
		            EnableRenderers(m_RetryButton.gameObject, true);
		            SpriteText btnText = m_RetryButton.gameObject.GetComponentInChildren<SpriteText>();
		            if (null != btnText)
		            {
		                btnText.Text = "Download";
		            }
		            // Any press of the primary mouse button accepts, not only a click on the retry
		            // button.
		            if (Input.GetMouseButtonDown(0))
		            {
		                _status = DownloadStatus.In_Progress;
		                EnableRenderers(m_RetryButton.gameObject, false);
		                StartDownloading();
		            }
		        }
		
		    }
		    else if (_status == DownloadStatus.Error)
		    {
		        m_ProgressText.Text = "Error downloading!\nCheck your connection\nand try again.";
		        // show ui and allow player to try again
		        if (null != m_ProgressBar)
		        {
		            m_ProgressBar.Value = 0.0f;
		        }
		        if (null != m_RetryButton)
		        {
		            EnableRenderers(m_RetryButton.gameObject, true);
		            SpriteText btnText = m_RetryButton.gameObject.GetComponentInChildren<SpriteText>();
		            if (null != btnText)
		            {
		                btnText.Text = "Try Again";
		            }
		        }
		
		        // wait for tap to restart if not
		        if (Input.GetMouseButtonDown(0))
		        {
		            EnableRenderers(m_RetryButton.gameObject, false);
		            // Back to Idle, so StartDownloading reruns the whole check of cache, update
		            // and network.
		            _status = DownloadStatus.Idle;
		            StartDownloading();
		        }
		    }
		}

        /// <summary>
        /// Indices cover the built-in scenes first and then the streamed list, and wrap to 0 past
        /// the last one. With 5 built-in and 3 streamed levels, 4 gives 5 and 7 gives 0.
        /// </summary>
        public static int GetNextLevelIndex()
        {
            LoadLevelList();
            int Total = 0;
            if (null != Levels)
            {
                Total = Levels.Length;
            }
            int Current = loadedLevel;
            // Unity's own index is used whenever it is not -1; the stored loadedLevel is used only
            // otherwise.
            if (Application.loadedLevel > -1)
            {
                Current = Application.loadedLevel;
            }
            if ((Current + 1) > (Application.levelCount + Total - 1))
            {
                return 0;
            }
            else
            {
                return Current + 1;
            }
        }

        public static int GetIndexFromName(string LevelName)
        {
            LoadLevelList();
            if (null != Levels)
            {
                for (int x = 0; x < Levels.Length; x++)
                {
                    if (Levels[x] == LevelName)
                    {
                        // Streamed names come after the built-in scenes: with 5 built-in levels,
                        // list entry 2 is index 7, and unknown names or a missing list give -1.
                        return Application.levelCount + x;
                    }
                }
            }

            return -1;
        }

        public static string GetNameFromIndex(int LevelIndex)
        {
            LoadLevelList();
            if (null != Levels)
            {
                // Inverse of GetIndexFromName; built-in indices and indices past the list give an
                // empty string.
                int NewIndex = LevelIndex - Application.levelCount;
                if ((NewIndex > Levels.Length-1) || NewIndex < 0)
                {
                    return string.Empty;
                }
                else
                {
                    return Levels[LevelIndex - Application.levelCount];
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the list file once into the static array; on failure the error is logged and
        /// Levels stays null, so callers fall back to Unity's level data.
        /// </summary>
        private static void LoadLevelList()
        {
            if (null == Levels)
            {
                try
                {
                    using (StreamReader SceneList = new StreamReader(CFileName)) LoadLevelList(SceneList);
                }
                catch (Exception e)
                {
					Debug.LogError(e.Message);
                }
            }
        }

	    private static void LoadLevelList(StreamReader SceneList)
	    {
	        // Nothing is read while streaming is disabled, so Levels stays null.
	        if ((null == Levels) && !StreamingDisabled)
	        {
	            List<string> TmpLevels = new List<string>();
	            // The match starts at the first W or w and runs greedily to the last dot, and the
	            // line becomes an uppercase W plus the captured text, so W1-2.unity gives W1-2;
	            // lines with no match are kept as they are.
	            string Pattern = @"W(.+)\.";
	            Regex RegTest = new Regex(Pattern, RegexOptions.IgnoreCase);
	            string Line;
	            // Reading stops at the end of the stream or at the first empty line.
	            do
	            {
	                Line = SceneList.ReadLine();
	                {
	                    if (null != Line && Line.Length > 0)
	                    {
	                        Match RexMatch = RegTest.Match(Line);
	                        if (RexMatch.Success)
	                        {
	                            Line = string.Format("W{0}", RexMatch.Groups[1].Value);
	                        }
	                        TmpLevels.Add(Line);
	                    }
	                }
	            }
	            while (null != Line && Line.Length > 0);
	            Levels = TmpLevels.ToArray();
	        }
	    }

        public static IEnumerator LoadLevels(Action<float, DownloadStatus, bool> SetProgress, int Version, string URL)
        {
            // Runs once per loaded bundle: when content is already loaded it only reports Done,
            // and with streaming off it reports nothing.
            if ((false == LevelsLoaded) && !StreamingDisabled)
            {
                DownloadStatus status = DownloadStatus.In_Progress;
                SetProgress(1.0f, status, true);
                string DownloadFile = URL + Version;
                // clear cache if not downloaded
                if (Caching.IsVersionCached(DownloadFile, Version))
                {
                    // A cached copy reports Done while it loads; otherwise Caching.CleanCache
                    // clears every cached bundle before the download starts.
                    status = DownloadStatus.Done;
                }
                else
                {
                    Caching.CleanCache();
                }


                WWW Loader = WWW.LoadFromCacheOrDownload(DownloadFile, Version);
                while (!Loader.isDone)
                {
                    SetProgress(Loader.progress, status, true);
                    yield return new WaitForSeconds(0.5f);
                }

                if (null == Loader.error)
                {
                    // Success needs both a bundle and a cached copy; only then is the version
                    // stored, so a failed download keeps the previously stored version.
                    if (null != Loader.assetBundle && Caching.IsVersionCached(DownloadFile, Version))
                    {
						PlayerPrefs.SetInt(c_VersionKey, Version);
						PlayerPrefs.Save();
                        LoadedBundle = Loader.assetBundle;
                        SetProgress(1.0f, DownloadStatus.Done, false);
                        LevelsLoaded = true;
                    }
                    else
                    {
                        LoadedBundle = null;
                        SetProgress(Loader.progress, DownloadStatus.Error, false);
                        Caching.CleanCache();
                    }
                    Loader.Dispose();
                }
                else
                {
                    LoadedBundle = null;
                    Debug.LogError(Loader.error);
                    SetProgress(Loader.progress, DownloadStatus.Error, false);
                    Loader.Dispose();
                }
            }
            else if (LevelsLoaded)
            {
                SetProgress(1.0f, DownloadStatus.Done, false);
            }
        }
	}
