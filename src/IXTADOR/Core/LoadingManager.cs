/*
 * Runs app startup as a singleton MonoBehaviour that survives scene loads. Awake keeps the first
 * instance and calls Init, which creates storage folders, picks a quality level, loads the cached
 * checkin data and sets the state to APPBEHAVIOR. Update then runs a state machine: it loads the
 * loading scene and requests fresh checkin data, and the download callbacks either show
 * AlertOverlay or move to INIT. INIT registers analytics, sets up ratings, puzzle and ad managers,
 * and runs a one-time migration of native Android preferences, saved games and pack images. Once
 * managersInitialized is set, WAITING moves to GAME, and the game scene loads asynchronously after
 * LoadingTime runs out. The parts share the state field, managersInitialized, LoadingTime, the
 * indicator count and values saved through DataManager.Instance.gameGlobals.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using Pridedex;
using Pridedex.Logging;
using IXTADOR.Core.Data;
using Newtonsoft.Json;
using System;
using System.IO;
using Pridedex.Ratings;
using Firebase.Messaging;
using System.Text;

namespace IXTADOR.Core
{
    /// <summary>
    /// Also acts as the download listener for the checkin request that Update starts in the
    /// APPBEHAVIOR state, so the download callbacks below decide whether loading continues.
    /// </summary>
    public class LoadingManager : MonoBehaviour, IDownloadListener
    {
        #region Inspector Items

        // Game Specific Analytics
        public LeanplumAnalyticsProvider LeanplumAnalyticsProvider;
        /// <summary>
        /// Like the field above, this provider is registered in InitializeManagers only when it is
        /// assigned in the Inspector and its checkin flag equals the YES key.
        /// </summary>
        public FlurryAnalyticsProvider FlurryAnalyticsProvider;

        /// <summary>
        /// Built in Start with PuzzleDataManager as its only entry. InitializeManagers calls
        /// Initialize on every entry after migration has run, so Start must run before the INIT
        /// state is reached.
        /// </summary>
        private List<IDataManager> dataManagers;

        /// <summary>
        /// Implementations are notified from LoadLevelByName and LoadLevelByNameAsync after a scene
        /// load is requested or finished.
        /// </summary>
        public interface ScenesLoadedListener
        {
            void onScenesLoaded();
        }

        /// <summary>
        /// Backing field for Instance. It stays null until the getter or Awake resolves it.
        /// </summary>
        private static LoadingManager _instance = null;
        [Space( 5 )]
        [Header( "Kochava Debug" )]
        public bool DEBUGKochavaDayOne = false;
        public bool DEBUGKochavaDaySeven = false;

        /// <summary>
        /// Set to true at the end of InitializeManagers and read by the WAITING state to move on to
        /// GAME. The GAME state resets it to false, so the GAME transition happens once per
        /// initialization.
        /// </summary>
        bool managersInitialized = false;
        bool partialSceneLoaded = false;

        /// <summary>
        /// class holds the reference of the current checkinData. will be the cache or from the in code checkin data.
        /// </summary>
        public CheckinData CurrentCheckinData = null;
        /// <summary>
        /// Lazy lookup. It first searches the loaded scenes for an existing LoadingManager, and
        /// only if none is found does it instantiate the _LoadingManager prefab from Resources.
        /// Instantiating the prefab runs that copy's Awake, which also reads Instance and so sees
        /// itself as the singleton.
        /// </summary>
        public static LoadingManager Instance
        {
            get
            {
                if( _instance == null )
                {
                    // FindObjectOfType returns an active object that is already loaded, so a
                    // manager placed in a scene wins over the prefab.
                    _instance = FindObjectOfType( typeof( LoadingManager ) ) as LoadingManager;

                    // Game Prefab
                    if( _instance == null )
                    {
                        // If no prefab with this name exists under a Resources folder, obj is null
                        // and the Instantiate call below fails.
                        UnityEngine.Object obj = Resources.Load( "_LoadingManager", typeof( GameObject ) );

                        GameObject go = Instantiate( obj, Vector3.zero, Quaternion.identity ) as GameObject;
                        _instance = go.GetComponent<LoadingManager>();
                    }
                }
                return _instance;
            }
        }


        /// <summary>
        /// Starts as ON, which Update ignores. Init moves it through WAITING to APPBEHAVIOR, and
        /// the download callbacks and Update move it on from there.
        /// </summary>
        public LoadingState state = LoadingState.ON;

        /// <summary>
        /// Created lazily by AddListener, so it stays null until the first listener is added.
        /// Update's scene-loading methods check for null before notifying.
        /// </summary>
        public List<ScenesLoadedListener> listeners;

        [Header( "Loading Scene Name" )]
        public string LoadingScene;

        [Header( "Game Scene Name" )]
        public string GameScene;

        [Header( "Partial Scenes" )]
        public string[] PartialScenes;

        [Header( "Alert Overlay" )]
        public GameObject AlertOverlay;

        //set to true when you want a copy of the android native datafiles so you can pull it into the unity project as part of a 
        //migrated editor experience.
        private bool saveCopy = false;
        #endregion

        //-------------------------------------------------
        // Default Methods
        //-------------------------------------------------
        void Awake()
        {
            // When a second copy loads, for example when the scene holding this object is
            // reopened, Instance already points at the surviving copy. The new copy then destroys
            // itself and skips Init, so startup work runs once per app session.
            if( Instance == this )
            {
                // Keeps the manager alive through the LoadSceneMode.Single loads done by
                // LoadLevelByName and LoadLevelByNameAsync. Without it, loading the loading scene
                // would destroy the manager mid-startup.
                DontDestroyOnLoad( gameObject );
                Init();
            }
            else
            {
                Destroy( gameObject );
                return;
            }
        }

        /// <summary>
        /// The same listener can be added more than once and is then notified once per entry.
        /// RemoveListener takes out only one entry per call.
        /// </summary>
        public void AddListener( ScenesLoadedListener l )
        {
            if ( listeners == null )
            {
                listeners = new List<ScenesLoadedListener>();
            }

            listeners.Add( l );
        }


        /// <summary>
        /// Requires AddListener to have run at least once, because listeners is null until then.
        /// Listeners should not add or remove themselves inside onScenesLoaded, because the notify
        /// loops enumerate this list with foreach.
        /// </summary>
        public void RemoveListener( ScenesLoadedListener l )
        {
            listeners.Remove( l );
        }

        /// <summary>
        /// Builds the full path under persistentDataPath with a trailing slash before handing it to
        /// Tools.CheckAndCreateFolder.
        /// </summary>
        void CheckAndCreateFolder( string subfolder )
        {
            Tools.CheckAndCreateFolder( Application.persistentDataPath + "/" + subfolder + "/" );
        }

        void InitJournal()
        {
            Journal.ShowTimeStamp = true;
            Journal.WriteToConsole = true;
            Journal.SetPrioritiesToLog( Journal.PriorityFlags.Medium );
            Journal.WriteToFile = false;
        }

        void Init()
        {
            // The logger is set up first so that the folder, quality and checkin steps below can
            // write to the Journal.
            Journal.Initialize( new LogUnity(), InitJournal );

            // Each data subfolder used by the puzzle packs, saved games and cache is created under
            // persistentDataPath before any manager or the migration writes into it.
            CheckAndCreateFolder( JigsawConstants.ResourceFiles.DIR_PACKS_DETAILS );
            CheckAndCreateFolder( JigsawConstants.ResourceFiles.DIR_PUZZLE_PACKS );
            CheckAndCreateFolder( JigsawConstants.ResourceFiles.DIR_PUZZLE_PACKS_ZIP );
            CheckAndCreateFolder( JigsawConstants.ResourceFiles.DIR_CUSTOM_HISTORY );
            CheckAndCreateFolder( JigsawConstants.ResourceFiles.DIR_COMPLETED );
            CheckAndCreateFolder( JigsawConstants.ResourceFiles.DIR_SAVED_GAMES );
            CheckAndCreateFolder( JigsawConstants.ResourceFiles.DIR_DAILY_PUZZLE );
            CheckAndCreateFolder( JigsawConstants.ResourceFiles.DIR_CACHE );

            // Create folder for native test files
            // Native Data Migration needs to be manipulated with PC Unity Editor, so it's important to have a TestNativeData folder outside Assets folder.
            // This folder must have a NativeUserPrefs.txt. Since Unity can't read data from Android platform directly (Examples: GetInt(), GetFloat, GetString())
            // we have to create a NativeUserPrefs.txt for testing.
            if( Application.isEditor && !Directory.Exists( GetEditorNativeTestFilePath() ) )
            {
                // The folder sits next to the Assets folder, one level above Application.dataPath,
                // and is only created when running in the editor.
                Directory.CreateDirectory( GetEditorNativeTestFilePath() );
            }

            // WAITING is set before the network manager starts so that Update does nothing if it
            // runs during the rest of Init. The final state change at the end of this method
            // starts the real work.
            state = LoadingState.WAITING;
            UnitySingleton<NetworkManager>.Instance.Initialize();

            // Only one of these two errors is logged: if the loading scene name is missing, the
            // game scene name is not checked.
            if( ( LoadingScene == null ) || ( LoadingScene == string.Empty ) )
            {
                Journal.LogError( this, "No loading scene" );
            }
            else if( ( GameScene == null ) || ( GameScene == string.Empty ) )
            {
                Journal.LogError( this, "No loading scene" );
            }

            Journal.LogInfo( this, "detected : " + SystemInfo.systemMemorySize.ToString( "d4" ) + "megabytes" );

            // systemMemorySize is reported in megabytes and is halved before the comparison. For
            // example, a 4096 MB device is compared as 2048. Both the memory test and the
            // CPU-count test must pass to get the high-end quality level; otherwise the low-end
            // level is used.
            if( SystemInfo.systemMemorySize / 2 > JigsawConstants.Quality.LOW_END_MEMORY_THRESHOLD &&
                SystemInfo.processorCount > JigsawConstants.Quality.LOW_END_CPU_THRESHOLD )
            {
                QualitySettings.SetQualityLevel( JigsawConstants.Quality.HIGH_END_QUALITY_SETTINGS );
            }
            else
            {
                QualitySettings.SetQualityLevel( JigsawConstants.Quality.LOW_END_QUALITY_SETTINGS );
            }

            // Dividing pixels by dpi gives inches. For example, 1080 px at 420 dpi is about 2.57
            // in. The diagonal and aspect ratio are only logged and do not affect anything else.
            float sw = Screen.width / Screen.dpi;
            float sh = Screen.height / Screen.dpi;
            Journal.LogInfo( this, "Screen W = " + sw + " Screen H = " + sh + " D = " + Mathf.Sqrt( sw * sw + sh * sh ) + " A = " + ( sw / sh ) );

            // Check if there's an old checkin cached, load it as default.
            CheckinData.LoadFromCache();

            // Only the editor copies the cached checkin data into CurrentCheckinData here.
            // OnDownloadSuccesss repeats the same copy after a fresh download.
            if( Application.isEditor )
            {
                Instance.CurrentCheckinData = CheckinData.CurCheckinData;
            }

            Journal.LogInfo( this, "MACID = " + Tools.GetUUID() );

            // Setting APPBEHAVIOR last hands control to Update, which on its next frame loads the
            // loading scene and starts the checkin download.
            state = LoadingState.APPBEHAVIOR;
        }

        /// <summary>
        /// Removes the two handlers added in Start, so a destroyed duplicate or a shutdown does not
        /// leave handlers pointing at a dead object.
        /// </summary>
        void OnDestroy()
        {
            // Unregister the callback when our GameObject gets destroyed
            FirebaseMessaging.MessageReceived -= OnMessageReceived;
            FirebaseMessaging.TokenReceived -= OnTokenReceived;
        }

        void OnApplicationQuit()
        {
            // Reports the app exit event through AnalyticsManager when the application quits.
            AnalyticsManager.SendEvent( new MWAppExitEvent() );
        }

        // Use this for initialization
        void Start()
        {
            // Initialize the PuzzleDataManager right away to use as the default puzzle data manager
            dataManagers = new List<IDataManager>();

            // PuzzleDataManager is the first and only entry added here. Its Initialize call is
            // deferred to the loop at the end of InitializeManagers.
            dataManagers.Add( UnitySingleton<PuzzleDataManager>.Instance );

            // Check to see if there is an install date, if not set it
            DataVar<string> firstInstallDate = DataManager.Instance.gameGlobals.GetString( GameGlobalsStrings.FIRST_INSTALLED_DATE, true );

            // Holds TryParse's output. The parsed value itself is not used afterwards, because the
            // check only decides whether a stored value is valid.
            DateTime dt = new DateTime();

            // An empty or unparseable install date is replaced with the current local time in its
            // default string form and saved. A valid earlier date is never overwritten, so it
            // records the first launch.
            if( string.IsNullOrEmpty( firstInstallDate.Value ) || DateTime.TryParse( firstInstallDate.Value, out dt ) == false )
            {
                DateTime now = DateTime.Now;
                firstInstallDate.Value = now.ToString();
                DataManager.Instance.Save();
            }


            //Register Firebase Push Down
            FirebaseMessaging.TokenReceived += OnTokenReceived;

            // Both handlers only log. The matching removal happens in OnDestroy.
            FirebaseMessaging.MessageReceived += OnMessageReceived;
        }

        public void GoToStore()
        {
            // The URL comes from the current checkin data's AppBehavior section, so it reflects
            // either the cached response or the latest download.
            string STORE_URL = CheckinData.CurCheckinData.AppBehavior.StoreURL;

            Application.OpenURL( STORE_URL );
        }

        //-------------------------------------------------
        // Game Loading
        //-------------------------------------------------

        void InitializeManagers()
        {
            // If on and a prefab is hooked up, register game specific providers if their AppBehaviorKey is set to yes
            string lpValue = CheckinData.CurCheckinData.AppBehavior.LeanplumEnabled;
            // Only an exact match with the YES key enables the provider. Any other value,
            // including null, leaves it unregistered.
            bool lpEnabled = lpValue == JigsawConstants.AppBehaviourKeys.YES ? true : false;
            if( lpEnabled && this.LeanplumAnalyticsProvider != null )
            {
                AnalyticsManager.RegisterAnalyticProvider( this.LeanplumAnalyticsProvider );
            }

            string flurryValue = CheckinData.CurCheckinData.AppBehavior.MWFlurryEnabled;
            bool flurryEnabled = flurryValue == JigsawConstants.AppBehaviourKeys.YES ? true : false;
            if( flurryEnabled && this.FlurryAnalyticsProvider != null )
            {
                AnalyticsManager.RegisterAnalyticProvider( this.FlurryAnalyticsProvider );
            }

            // Check for push notification sent event
            bool wasNotificationLaunched = false;
            if ( wasNotificationLaunched )
            {
                AnalyticsManager.SendEvent( new AppLaunchEvent( JigsawAnalytics.AppEventSource.Notification ) );
            }
            else
            {
                AnalyticsManager.SendEvent( new AppLaunchEvent( JigsawAnalytics.AppEventSource.Normal ) );
            }

            // Runs the retention milestone checks once per initialization. On the very first
            // launch, that call only stores the install ticks.
            checkUATimeEvents();

            // Update counts LoadingTime down every frame from the start, so resetting it here
            // makes the GAME state wait at least half a second after initialization before loading
            // the game scene.
            LoadingTime = 0.5f;

            // Initialize Ratings
            // Order dependency on data objects, so Ratings must be initialized after the data objects
            // Create the singleton class first thing so it can fire off any persisted local notifications.
            RatingsManager ratingsManager = UnitySingleton<RatingsManager>.Instance;
            string versionString = Application.version;

            // Default ratings settings: 3 launches, at least 4 launches before a rating prompt,
            // and 1440 minutes (24 hours) between prompts. Premium users get 4 launches and no
            // wait between prompts.
            int totalAppLaunches = 3;
            int minLaunchesBeforeRating = 4;

            // Time to wait between prompts
            int minutesBetweenPrompts = 1440;
            int minutesTimeSinceLastEvent = 0;
            int minutesTimetillNextEvent = 0;

            // The UIHistory singleton is initialized next, before the ratings manager receives
            // these values.
            if( StoreManager.IsPremiumUnlocked() )
            {
                totalAppLaunches = 4;
                minutesBetweenPrompts = 0;
            }
            UnitySingleton<UIHistory>.Instance.Initialize();
            ratingsManager.Initialize( versionString, totalAppLaunches, minLaunchesBeforeRating, minutesBetweenPrompts,
            minutesTimeSinceLastEvent, minutesTimetillNextEvent );

            // Update the puzzle completed counts
            UnitySingleton<PuzzlePackManager>.Instance.Initialize();

            UnitySingleton<JigsawDataManager>.Instance.Initialize();

            UnitySingleton<AdManager>.Instance.Initialize();

            // Only perform hard data migration if we're migrating
            performNativeMigration();

            // Runs after performNativeMigration, so the pack manager migrates data only after
            // native images and saved games have been moved into the new folders.
            UnitySingleton<PuzzlePackManager>.Instance.MigrateData();

            UnitySingleton<PuzzlePackManager>.Instance.ResumeDownload();

            // Runs after migration, so every registered data manager initializes against migrated
            // data.
            foreach( IDataManager dataManager in dataManagers )
            {
                dataManager.Initialize();
            }

            // Lets the WAITING state in Update advance to GAME on its next frame.
            managersInitialized = true;

            // The counter lives in PlayerPrefs, separate from DataManager's globals. It is
            // incremented once per initialization; for example, a stored 2 becomes 3.
            int launchCount = PlayerPrefs.GetInt( "LAUNCH_COUNT", 0 ) + 1;
            PlayerPrefs.SetInt( "LAUNCH_COUNT", launchCount );
        }

        /// <summary>
        /// Resolves to a TestNativeData folder beside the project's Assets folder. Init creates it
        /// in the editor, and the editor migration reads NativeUserPrefs.txt from it.
        /// </summary>
        public static string GetEditorNativeTestFilePath()
        {
            return Application.dataPath + "/../TestNativeData/";
        }

        private void performNativeMigration()
        {
            // These two locals are filled only while the one-time migration runs. On later
            // launches they stay empty or null, so the in-progress conversion at the end of the
            // method finds nothing to do.
            List<int> inProgressGameFileIDs = new List<int>();
            Dictionary<int, PuzzleData> puzzleSummaries = null;

            // The migration runs only while this saved flag is false. The flag is set true only
            // after every step inside the block has finished, so an exception before then leaves
            // it false and the migration runs again on the next launch.
            DataVar<bool> migratingVar = DataManager.Instance.gameGlobals.GetBool( GameGlobalsBools.SETTINGS_MIGRATED, true );
            if ( !migratingVar.Value )
            {
                // Get all of the old data into a dictionary
                // Use the dictionary to pull the source image, pieces, and time played.
                // Need ticks too but currently storing with different time scales.
                //
                // Could compare last modified with last played ticks to get most recent time even if eitehr were off (which they are).

                ShowIndicator();
                // Starts as an empty dictionary. If the editor has no NativeUserPrefs.txt, the
                // code below treats the user as a fresh install.
                Dictionary<string, object> prefs = new Dictionary<string, object>();
                if( Application.isEditor )
                {
                    string editorNativePrefsPath = GetEditorNativeTestFilePath() + "NativeUserPrefs.txt";
                    if( File.Exists( editorNativePrefsPath ) )
                    {
                        string editorNativePrefsJSON = File.ReadAllText( editorNativePrefsPath );
                        Journal.LogInfo( this, "Loaded migration NativeUserPrefs data = " + editorNativePrefsJSON );
                        prefs = JsonConvert.DeserializeObject<Dictionary<string, object>>( editorNativePrefsJSON );
                    }
                }
                else
                {
                    // On device, the native preferences are fetched through JNI. The current Unity
                    // activity is passed to a Java helper, which returns them as one JSON string.
                    AndroidJavaClass jc = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
                    AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>( "currentActivity" );

                    AndroidJavaObject prefGetter = new AndroidJavaObject( "com.cyvovel.jigsawpuzzle.PrefsGetter" );
                    string nativePrefsJSON = prefGetter.Call<string>( "GetUserPrefsAsJSONString", currentActivity );

                    prefs = JsonConvert.DeserializeObject<Dictionary<string, object>>( nativePrefsJSON );

                    if( saveCopy )
                    {
                        string filePath = Application.persistentDataPath + "/NativeUserPrefs.txt";
                        Journal.LogInfo( this, "Output to " + filePath );
                        File.WriteAllText( filePath, nativePrefsJSON );
                    }
                }

                // Setup the first install app version (keyed off preference number of games completed - only exists in JP)
                DataVar<string> installAppVersionVar = DataManager.Instance.gameGlobals.GetString( GameGlobalsStrings.INSTALL_APP_VERSION, true );
                // Any native preference marks the user as migrated from the native app. With no
                // preferences, the install version is recorded as the current Application.version
                // instead.
                if( prefs.Count > 0 )
                {
                    installAppVersionVar.Value = "Native Android Migrated User";

                    // When migrating, check the existing prefs for the following list of properties, and copy them into the new system
                    // User prefs are stored in a list of key value pairs.
                    // So go throught them with this nifty foreach

                    foreach( string key in prefs.Keys )
                    {
                        // Keys are matched exactly and unknown keys are ignored. With Newtonsoft's
                        // object dictionaries, JSON booleans arrive as bool and integers as long,
                        // which is why the casts below use those types.
                        if( key.Equals( "IsRepeatUser" ) )
                        {
                            bool value = (bool)prefs[key];

                            if( value == true )
                            {
                                StoreManager.UnlockPremiumUser( false );
                            }
                        }
                        else if( key.Equals( "JP_PlaySoundEffects" ) )
                        {
                            bool value = (bool)prefs[key];

                            DataVar<bool> soundVar = DataManager.Instance.gameGlobals.GetBool( GameGlobalsBools.SOUND, true );
                            soundVar.Value = value;
                        }
                        else if( key.Equals( "JP_DefaultRotatePieces" ) )
                        {
                            bool value = (bool)prefs[key];

                            DataVar<bool> rotatePiecesVar = DataManager.Instance.gameGlobals.GetBool( GameGlobalsBools.ROTATE_PIECES, true );
                            rotatePiecesVar.Value = value;
                        }
                        else if( key.Equals( "JP_CompletedGameSummaries" ) )
                        {
                            object gameSummariesJSON = prefs[key];
                            string gameSummaryJSONString = gameSummariesJSON.ToString();
                            performNativeMigrationCompletedGameSummaries( gameSummaryJSONString );
                        }
                        else if( key.Equals( "JP_InProgressGameIDs" ) )
                        {
                            object inProgressGameIDsObj = prefs[key];
                            string inProgressGameIDJSONString = inProgressGameIDsObj.ToString();
                            inProgressGameFileIDs = performNativeMigrationInProgressGameIDs( inProgressGameIDJSONString );
                        }
                        else if( key.Equals( "JP_SelectedBGIndex" ) )
                        {
                            // The integer arrives as a long and is narrowed with Convert.ToInt32,
                            // which throws an OverflowException if the value is outside int range.
                            long bgIndex = (long)prefs[key];
                            DataVar<int> bgIndexVar = DataManager.Instance.gameGlobals.GetInt( GameGlobalsInts.BACKGROUND_INDEX, true );
                            bgIndexVar.Value = Convert.ToInt32( bgIndex );
                        }
                        else if( key.Equals( "JP_GameSummaries" ) )
                        {
                            object gameSummariesJSON = prefs[key];
                            string gameSummaryJSONString = gameSummariesJSON.ToString();
                            puzzleSummaries = performNativeMigrationGameSummaries( gameSummaryJSONString );
                        }

                    }
                }
                else    //No native prefs data
                {
                    installAppVersionVar.Value = Application.version;
                }

                // save out the path data for every owned puzzle
                performNativeMigrationOwnedPuzzles();
                
                // The flag and everything migrated above are saved together. HideIndicator is
                // called without force, so it pairs with the ShowIndicator call at the start of
                // the block.
                migratingVar.Value = true;
                DataManager.Instance.Save();
                HideIndicator( false );
            }

            // This call is outside the migration gate but receives the IDs and summaries gathered
            // inside it, so the order of keys in the preferences does not matter.
            performNativeMigrationInProgressGames( puzzleSummaries, inProgressGameFileIDs );
        }

        /// <summary>
        /// Converts each native in-progress save file listed by ID, taking the last-played ticks
        /// and elapsed seconds from the matching game summary when one exists.
        /// </summary>
        private void performNativeMigrationInProgressGames( Dictionary<int, PuzzleData> puzzleSummaries,
                                                     List<int> inProgressGameFileIDs )
        {
            // use the savedGameIDs in native prefs to convert savedGameNNNNN.info files
            if( inProgressGameFileIDs.Count > 0 )
            {
                ShowIndicator();
                string originalPath = PuzzleData.GetLegacyFilePath();

                // pull the latest summary for this puzzle when available, so we can set the legacy information
                long timeLastPlayed = 0;
                float secondsElapsed = 0;
                // Each ID is handled inside its own try block, so a missing, corrupt or unmovable
                // file is logged and the loop continues with the next ID.
                for (int g = 0 ; g < inProgressGameFileIDs.Count ; g++)
                {
                    try
                    {
                        //lets grab one game at a time
                        string filename = string.Format("savedGame{0}.plist", inProgressGameFileIDs[g]);
                        string curPath = string.Format("{0}{1}",originalPath, filename);
                        if ( File.Exists( curPath ) )
                        {
                            // Both values are reset when no summary matches, so one game's summary
                            // values are never carried over to the next game.
                            if ( puzzleSummaries != null &&
                                puzzleSummaries.ContainsKey( inProgressGameFileIDs[g] ) )
                            {
                                PuzzleData summary = puzzleSummaries[inProgressGameFileIDs[g]];
                                timeLastPlayed = summary.LastPlayedTicks;
                                secondsElapsed = summary.TimeElapsed;
                            }
                            else
                            {
                                timeLastPlayed = 0;
                                secondsElapsed = 0;
                            }

                            // For example, ID 42 looks for savedGame42.plist in the legacy path,
                            // and only an existing file is converted and then moved away.
                            convertPuzzleSaveFile( originalPath, filename, timeLastPlayed, secondsElapsed );
                        }

                    }
                    catch( Exception e )
                    {
                        Journal.LogWarning( this, " Native Migration Error: " + e.ToString() );
                    }
                }

                HideIndicator( false );
            }

        }

        /// <summary>
        /// Moves the native pack images from the legacy folder into per-pack folders under
        /// PuzzlePacks. It reads only the top level of the folder and does nothing if the folder
        /// does not exist.
        /// </summary>
        private void performNativeMigrationOwnedPuzzles()
        {

            // lets load all the directories that have packs in it for migrating.
            DirectoryInfo migrationPath = null;
            string curMigrationPath = PuzzleData.GetLegacyFilePath();

            if (Directory.Exists (curMigrationPath))
            {
                migrationPath = new DirectoryInfo (curMigrationPath);
            }

            // With saveCopy on, every file in the folder is first copied into a BackUp folder,
            // before the filter below decides whether to move it.
            if (migrationPath != null)
            {
                    // loading all the files as fileinfo so we can see whats in the directory
                    foreach (FileInfo file in migrationPath.GetFiles ())
                    {
                        // save out files for transition from app
                        if (saveCopy == true)
                        {

                            // put it in the package persistant data path
                            string destPath = Application.persistentDataPath + "/BackUp/";

                            if( !Directory.Exists( destPath ) )
                            {
                                Directory.CreateDirectory( destPath );
                            }

                            Journal.LogInfo( this, "Backup up " + destPath + file.Name );
                            file.CopyTo( destPath + file.Name );
                        }

                        // make sure it contains Pack and '.jpg', and is not a daily or wrapped image
                        if (file.Name.Contains ("Pack")
                            && !file.Name.Contains ("Daily") 
                            && file.Name.Contains (".jpg") 
                            && !file.Name.Contains("Wrapped-"))
                        {
                            // strip it all out
                            string[] newConversion = file.Name.Split (new char[]{ '-' });
                            //strip out the parts of the images we're not going to use
                            string fileName = string.Empty;
                            //lets go ahead and determine the type so we can aim it the right way
                            string fileDestination = string.Empty;

                            // if it starts with thumb -
                            if (file.Name.StartsWith ("Thumb-"))
                            {
                                // For a thumbnail, the pack name is the second dash-separated
                                // part. For example, Thumb-Pack7-x.jpg splits into Thumb, Pack7
                                // and x.jpg, which gives Pack7.
                                fileName = newConversion [1];
                                fileDestination = JigsawConstants.ResourceFiles.DIR_THUMBNAILIMAGES;
                            }
                            else if (file.Name.StartsWith ("Preview-"))
                            {
                                fileName = newConversion [1];
                                fileDestination = JigsawConstants.ResourceFiles.DIR_PREVIEWS;
                            }
                            else if (file.Name.StartsWith ("Wrapped-"))
                            {
                                fileName = newConversion [1];
                                fileDestination = JigsawConstants.ResourceFiles.DIR_WRAPPED;
                            }
                            else 
                            {
                                // A name with no recognized prefix is treated as a full image, and
                                // its pack name is the first part. For example, Pack12-abc.jpg
                                // gives Pack12.
                                fileName = newConversion [0];
                                fileDestination = JigsawConstants.ResourceFiles.DIR_FULLIMAGES;
                            }
                                
                            // Removing Pack leaves the pack ID, so Pack12 becomes 12. The file
                            // then goes to PuzzlePacks/12/ plus the type subfolder, keeping its
                            // original file name.
                            fileName = fileName.Replace ("Pack", string.Empty);

                            string path = Application.persistentDataPath + "/PuzzlePacks/" + fileName + "/";
                            Tools.CheckAndCreateFolder (path);
                            Tools.CheckAndCreateFolder (path + fileDestination + "/");
                            string movetoFromPath = path + fileDestination + "/" + file.Name;

                            //lets check to see if there is a file data to
                            // there shouldn't
                            if(File.Exists(movetoFromPath) == true)
                            {
                                // FileInfo.MoveTo throws if the destination already exists, so any
                                // earlier copy there is deleted first and the move replaces it.
                                File.Delete (movetoFromPath);
                            }

                            try
                            {
                                // A failed move is logged and the loop continues, leaving the file
                                // in the legacy folder.
                                file.MoveTo (movetoFromPath);
                            }
                            catch (Exception e)
                            {
                                Journal.LogError (this, "Failed to move file " + file.Name + " to new location " + movetoFromPath + " due to " + e.Message);
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Turns the native game summaries JSON into PuzzleData records keyed by numeric game ID,
        /// for use when converting in-progress saves. Each entry's value is itself a JSON object.
        /// </summary>
        private Dictionary<int, PuzzleData> performNativeMigrationGameSummaries( string gameSummariesJson )
        {
            // Line breaks are removed from the outer JSON text and from each inner game text
            // before parsing.
            gameSummariesJson = gameSummariesJson.Replace( "\r", string.Empty ).Replace( "\n", string.Empty );
            Dictionary<string, object> gameSummaries = JsonConvert.DeserializeObject<Dictionary<string, object>>( gameSummariesJson );

            Dictionary<int, PuzzleData> gameSummaryMap = new Dictionary<int, PuzzleData>();

            if( gameSummaries.Count == 0 )
            {
                return gameSummaryMap;
            }

            foreach( string gameKey in gameSummaries.Keys )
            {
                object gameObj = gameSummaries[gameKey];

                string gameString = gameObj.ToString();

                gameString = gameString.Replace( "\r", string.Empty ).Replace( "\n", string.Empty );

                Dictionary<string, object> game = JsonConvert.DeserializeObject<Dictionary<string, object>>( gameString );

                // This format uses lowercase keys such as gameID, unlike the PascalCase keys read
                // from completed summaries. A missing key throws KeyNotFoundException, which is
                // not caught here.
                string sourceImage = (string)game["sourceImage"];
                string gameID = string.Format( "{0}", game["gameID"] );
                // The piece count is across times down. For example, 10 across and 8 down gives 80
                // pieces.
                int pieces = Convert.ToInt32( (long)game["piecesAcross"] ) * Convert.ToInt32( (long)game["piecesDown"] );
                object obj = game["secondsElapsed"];
                string secondsElapsedStr = string.Format( "{0}", obj );
                // Formatting the value to a string first lets both integer and floating-point JSON
                // values parse as a float. For example, 90000 becomes 90 seconds after the
                // division below.
                float secondsElapsed = float.Parse( secondsElapsedStr );
                secondsElapsed /= 1000f; // native time elapsed is 1000x bigger

                // lastPlayed is read as milliseconds since the Unix epoch.
                long ticks = (long)game["lastPlayed"];
                bool rotatePieces = (bool)game["rotatePieces"];

                long epoch = new DateTime(1970, 1, 1).Ticks;

                // Milliseconds are scaled to 100-ns ticks and shifted by the epoch's tick count,
                // so the value becomes DateTime ticks. For example, 1500 ms becomes 15,000,000
                // ticks after the epoch.
                ticks *= TimeSpan.TicksPerMillisecond;
                ticks += epoch;
                DateTime convertedDate = new DateTime(ticks);

                string activePuzzleKey = string.Empty;

                PuzzleData newPuzzleData = new PuzzleData(gameID, pieces, activePuzzleKey, rotatePieces);
                newPuzzleData.PuzzlePackName = sourceImage;
                newPuzzleData.TimeElapsed = secondsElapsed;
                newPuzzleData.LastPlayedTicks = ticks;
                newPuzzleData.Completed = true;//<-- if it maps, its completed
                newPuzzleData.Legacy = true;

                // set pack ID for new data model
                if( newPuzzleData.PuzzlePackName.IndexOf( "Pack" ) == 0 )
                {
                    // Only names that start with Pack get a pack ID from the name. Names that
                    // start with Daily get pack ID 0 in the next check, and any other name leaves
                    // PuzzlePackID unchanged.
                    newPuzzleData.PuzzlePackID = PuzzlePack.ExtractPackIDFromPackName( newPuzzleData.PuzzlePackName );
                }

                if( newPuzzleData.PuzzlePackName.IndexOf( "Daily" ) == 0 )
                {
                    newPuzzleData.PuzzlePackID = 0;
                }

                try
                {
                    // A non-numeric gameID or a duplicate ID throws here, and the error is logged
                    // with the record's JSON. The record is then left out of the returned map.
                    gameSummaryMap.Add(int.Parse(gameID), newPuzzleData);
                }
                catch( Exception e )
                {
                    Journal.LogError( this, "Failed to parse or add puzzle record. " + e.Message + ". " + JsonConvert.SerializeObject( newPuzzleData ) );
                }
            }

            return gameSummaryMap;
        }

        /// <summary>
        /// The JSON maps game IDs to booleans, and only the keys are used. For example,
        /// {"12":true,"x":false} gives [12], and x is logged as unparseable.
        /// </summary>
        private List<int> performNativeMigrationInProgressGameIDs( string inProgressIDsJson )
        {
            List<int> gameIDs = new List<int>();
            Dictionary<string, bool> inProgressGames = JsonConvert.DeserializeObject<Dictionary<string, bool>>( inProgressIDsJson );
            foreach( string key in inProgressGames.Keys )
            {
                try
                {
                    int numKey = int.Parse( key );
                    gameIDs.Add( numKey );
                }
                catch( Exception e )
                {
                    Journal.LogError( this, "Failed to parse of add in progress game file ID: " + key + "(" + e.Message + ")" );
                }
            }
            return gameIDs;
        }

        /// <summary>
        /// Adds each completed game from the native preferences to PuzzleDataManager. Each game is
        /// parsed inside its own try block, so a bad entry is logged and skipped without stopping
        /// the rest.
        /// </summary>
        private void performNativeMigrationCompletedGameSummaries( string completedGameSummariesJson )
        {
            completedGameSummariesJson = completedGameSummariesJson.Replace( "\r", string.Empty ).Replace( "\n", string.Empty );

            Dictionary<string, object> completedGameSummaries = JsonConvert.DeserializeObject<Dictionary<string, object>>( completedGameSummariesJson );

            if( completedGameSummaries.Count == 0 )
            {
                return;
            }

            foreach( string gameKey in completedGameSummaries.Keys )
            {
                try
                {
                    object gameObj = completedGameSummaries[gameKey];

                    string gameString = gameObj.ToString();

                    gameString = gameString.Replace( "\r", string.Empty ).Replace( "\n", string.Empty );

                    Dictionary<string, object> game = JsonConvert.DeserializeObject<Dictionary<string, object>>( gameString );

                    // This format uses PascalCase keys. SecondsElapsed must arrive as a JSON
                    // floating-point value, because the cast to double throws for an integer
                    // stored as long.
                    string sourceImage = (string)game["SourceImage"];
                    string gameId = (string)game["GameID"];
                    int pieces = Convert.ToInt32( (long)game["PiecesAcross"] ) * Convert.ToInt32( (long)game["PiecesDown"] );
                    float secondsElapsed = Convert.ToSingle( (double)game["SecondsElapsed"] );
                    secondsElapsed /= 1000f; // native time elapsed is 1000x bigger

                    long ticks = (long)game["LastPlayed"];
                    bool rotatePieces = (bool)game["RotatePieces"];

                    long epoch = new DateTime(1970, 1, 1).Ticks;
                    ticks *= TimeSpan.TicksPerMillisecond;
                    ticks += epoch;
                    DateTime convertedDate = new DateTime(ticks);

                    string archiveKey = string.Empty;

                    PuzzleData newPuzzleData = new PuzzleData(gameId, pieces, archiveKey, rotatePieces);
                    newPuzzleData.PuzzlePackName = sourceImage;
                    newPuzzleData.TimeElapsed = secondsElapsed;
                    newPuzzleData.LastPlayedTicks = ticks;
                    newPuzzleData.Completed = true;
                    newPuzzleData.Legacy = true;

                    // set pack ID for new data model
                    if( newPuzzleData.PuzzlePackName.IndexOf( "Pack" ) == 0 )
                    {
                        // Same pack-ID rule as the other summary method: Pack-prefixed names are
                        // parsed, Daily-prefixed names get 0, and any other name leaves the ID
                        // unchanged.
                        newPuzzleData.PuzzlePackID = PuzzleData.ExtractPackIDFromPackName( newPuzzleData.PuzzlePackName );
                    }
                    else if( newPuzzleData.PuzzlePackName.IndexOf( "Daily" ) == 0 )
                    {
                        newPuzzleData.PuzzlePackID = 0;
                    }
                    // The second argument is false for every record, and SaveCompletedPuzzleData
                    // is called once after the loop rather than once per record.
                    UnitySingleton<PuzzleDataManager>.Instance.AddCompletedPuzzleData( newPuzzleData, false );
                }
                catch( Exception e )
                {
                    Journal.LogError( this, string.Format( "Failed to migrate puzzle game summary during parsing ({0})", e.Message ) );
                }
            }
            UnitySingleton<PuzzleDataManager>.Instance.SaveCompletedPuzzleData();
        }

        /// <summary>
        /// Reads a native save file as Base64 text and decodes it into JSON text. It builds a
        /// TransitionalPuzzleData from that text with the summary's time values, saves through
        /// DataManager, then moves the original into NativeConvertedSavedGames so later passes no
        /// longer find it at the legacy path.
        /// </summary>
        private void convertPuzzleSaveFile( string path, string fileName, long timeLastPlayed = 0, float secondsElapsed = 0 )
        {
            string filePath = path + fileName;

            FileStream stream = File.OpenRead( filePath );

            // Read the file into a string
            StreamReader reader = new StreamReader( stream );
            // The whole file is read as one string. Convert.FromBase64String below throws a
            // FormatException if the text is not valid Base64, and the caller's try block catches
            // it, leaving the file in place.
            string saveDataConverted = reader.ReadToEnd();
            // Closed once read, so a decode that throws below does not keep the file open.
            reader.Close();

            // Convert the saveData from Base 64 string back to plain text JSON
            Byte[] b = Convert.FromBase64String( saveDataConverted );

            // Decode the bytes into text
            string data = System.Text.Encoding.Default.GetString( b );

            if( saveCopy )
            {
                // save out copy for unity usage option
                string outputPath = Application.persistentDataPath + "/" + fileName;

                Journal.LogInfo( this, "Output Progress to " + outputPath );
                File.WriteAllText( outputPath, data );
            }

            // Copy the JSON to the new data system
            // the PuzzleDataManager should be written to leverage timeLastPlayed & seconds as indicators for
            // the most recent data migrated, otherwise assume the legacy implementation is incorrect
            TransitionalPuzzleData transitional = new TransitionalPuzzleData(data, timeLastPlayed, secondsElapsed);

            // Cleanup IO resources
            reader.Close();
            stream.Close();

            // Save out the data to the newly formatted directory.
            DataManager.Instance.Save();

            // Move the old data file to a temporary folder for migration
            string directory = Application.persistentDataPath + "/NativeConvertedSavedGames/";
            if( !Directory.Exists( directory ) )
            {
                Directory.CreateDirectory( directory );
            }

            try
            {
                // File.Move throws if a file with the same name is already in the destination
                // folder. The error is logged and the original stays at the legacy path.
                File.Move( path + fileName, directory + fileName );
            }
            catch( Exception e )
            {
                Journal.LogError( this, "Failed to move file " + fileName + " to location " + directory + fileName + " due to " + e.Message );
            }
        }

        //-------------------------------------------------
        // Events
        //-------------------------------------------------
        private void notificationReceivedEvent()
        {
        }

        //-------------------------------------------------
        // Helpers
        //-------------------------------------------------
        private void OnEnable()
        {
        }

        #region IDownloadListener

        /// <summary>
        /// A failed checkin download does not block startup: INIT proceeds with whatever checkin
        /// data was cached.
        /// </summary>
        public void OnDownloadFailure( DownloadAbstract argDownload, DownloadResult argResult, string argMessage )
        {
            // just move on if the download fails
            state = LoadingState.INIT;
        }

        public void OnDownloadProgress( float argProgress )
        {
            // Nothing to do.
        }

        /// <summary>
        /// Decides whether the running version meets the minimum version from the checkin data. If
        /// not, the alert is shown and the state is left unchanged, so startup stops at WAITING.
        /// </summary>
        public void OnDownloadSuccesss( DownloadAbstract argDownload, DownloadResult argResult, byte[] argData )
        {

            if( Application.isEditor )
            {
                Instance.CurrentCheckinData = CheckinData.CurCheckinData;
            }

            string minVersion = CheckinData.CurCheckinData.AppBehavior.MinVersionRequired;
            string[] PCCversion = minVersion.Split( '.' );
            string[] releaseVersion = Application.version.Split( '.' );

            bool updateRequired = false;

            // Terms are compared as integers up to the shorter length. For example, app 2.2.9
            // against minimum 2.3.0 finds 2 < 3 at the second term, so an update is required. App
            // 3.0 against 2.9.1 stops at 3 > 2, and 2.3 against 2.3.1 matches on both compared
            // terms, so neither needs an update. Every compared term must be numeric for
            // int.Parse.
            int pccVersionLength = PCCversion.Length;
            int releaseVersionLength = releaseVersion.Length;

            // compare the versions term by term
            for( int i = 0; i < Mathf.Min( pccVersionLength, releaseVersionLength ); i++ )
            {
                // checking number by number, if the term of release version is smaller, mark it as need to update.
                if( int.Parse( releaseVersion[i] ) < int.Parse( PCCversion[i] ) )
                {
                    updateRequired = true;
                    break;
                }

                // a bigger term means the release version is already newer
                if( int.Parse( releaseVersion[i] ) > int.Parse( PCCversion[i] ) )
                {
                    break;
                }
            }

            // INIT is reached only when no update is required, which lets Update initialize the
            // managers on its next frame.
            if( updateRequired == true )
            {
                AlertOverlay.SetActive( true );
            }
            else
            {
                state = LoadingState.INIT;
            }
        }

        /// <summary>
        /// Counts down by Time.deltaTime every frame in every state. It starts at 1 and is set to
        /// 0.5 by InitializeManagers, and the GAME state waits until it drops below zero.
        /// </summary>
        private float LoadingTime = 1f;
        #endregion

        /// <summary>
        /// Each state changes the state before doing its work, so the next frame never repeats that
        /// state's action. The order is APPBEHAVIOR, then INIT (set by the download callbacks),
        /// then SCENES, WAITING and GAME, which ends in WAITING.
        /// </summary>
        void Update()
        {
            LoadingTime -= Time.deltaTime;

            switch( state )
            {
                case LoadingState.ON:
                    break;
                case LoadingState.OFF:
                    break;
                // Moving to WAITING first means the download and the scene load are started only
                // once. Because managersInitialized is still false, WAITING then holds until a
                // download callback sets INIT.
                case LoadingState.APPBEHAVIOR:
                {
                    // Load the last know Checkin response; we don't care if the conection happens.
                    state = LoadingState.WAITING;
                    // The synchronous load replaces the current scene. This object survives
                    // because Awake marked it DontDestroyOnLoad.
                    LoadLevelByName( LoadingScene );

                    AppBehaviorDownload download = new AppBehaviorDownload();
                    download.RegisterDownloadListener( this );

                    //Updated Checking data to force value in gamesparks over cache- but will used Cahe if null return.
                    UnitySingleton<DownloadManager>.Instance.Download( download, forceDownload: true, sendMetrics: false, showProgress: false );
                }
                    break;
                // The managers initialize on this frame. The SCENES state then returns to WAITING
                // on the next frame, and WAITING moves to GAME the frame after, because
                // managersInitialized is now true.
                case LoadingState.INIT:
                    state = LoadingState.SCENES;
                    InitializeManagers();
                    AnalyticsManager.UpdateUserAttributes();
                    break;
                case LoadingState.SCENES:
                    state = LoadingState.WAITING;
                    break;
                // Waits for LoadingTime to run out, then starts the async game scene load exactly
                // once. Resetting managersInitialized keeps WAITING from sending the state back to
                // GAME.
                case LoadingState.GAME:

                    if( LoadingTime < 0 )
                    {
                        managersInitialized = false;

                        state = LoadingState.WAITING;
                        StartCoroutine( LoadLevelByNameAsync( GameScene ) );
                    }
                    break;
                // Used both as the idle state during the download and as the state after the game
                // scene load has started. It only moves on once InitializeManagers has finished.
                case LoadingState.WAITING:

                    if( managersInitialized == true )
                    {
                        state = LoadingState.GAME;
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Calls retentionSuccess only when the time since initialTicks falls within the day range
        /// [days, days + 1). For example, 7.5 days after install fires the 7-day check but not the
        /// 1-day check.
        /// </summary>
        private void checkForRetention( long initialTicks, int days, Action retentionSuccess )
        {
            DateTime currentTime = DateTime.Now;
            long spanInTicks = currentTime.Ticks - initialTicks;
            double convertedTicksToDays = ( spanInTicks / (double)TimeSpan.TicksPerDay );

            // The day count is fractional local time, so a launch 6.99 days after install misses
            // the 7-day window, and a launch after the window has passed never fires for that
            // milestone.
            if( convertedTicksToDays >= days && convertedTicksToDays < days + 1 )
            {
                if( retentionSuccess != null )
                {
                    retentionSuccess();
                }
            }
        }

        /// <summary>
        /// Sends retention milestone events for days 1, 7, 14 and 30 based on the first-launch
        /// ticks. The highest milestone sent is stored so that a later launch skips it.
        /// </summary>
        private void checkUATimeEvents()
        {
            DataVar<ulong> initialInstallDataTicksVar = DataManager.Instance.gameGlobals.GetULong( GameGlobalsULong.INIT_LAUNCH_TICKS, true );

            // Zero means no install time has been stored yet. The first launch stores the current
            // ticks, saves them and returns without checking any milestone.
            long initialInstallDateTicks = (long)initialInstallDataTicksVar.Value;

            // cache the time the app launched first.
            if( initialInstallDateTicks == 0 )
            {
                DateTime now = DateTime.Now;
                initialInstallDataTicksVar.Value = (ulong)now.Ticks;
                DataManager.Instance.Save();
                return;
            }

            // The stored milestone is read once here, so all four checks below compare against the
            // value from the start of this call.
            DataVar<int> kochavaRetentionTrackingDataVar = DataManager.Instance.gameGlobals.GetInt( GameGlobalsInts.KOCHAVA_RETENTION, true );
            int kochavaRetention = kochavaRetentionTrackingDataVar.Value;

            //If first day is not false, then we need to send the event
            // Each milestone not yet stored is checked, so a user who missed a window still
            // gets the later ones; the windows do not overlap, so one launch sends one at most.
            if( kochavaRetention < 1 )
            {
                checkForRetention( initialInstallDateTicks, 1, () =>
                {
                    // Debug builds only log the event and do not store the milestone, so the same
                    // event is logged again on each launch within its window.
                    if( Debug.isDebugBuild )
                    {
                        Journal.LogInfo( this, "[KOCHAVA EVENT][DEBUG] - FirstDay" );
                    }
                    else
                    {
                        KochavaUnity.Tracker.SendEvent( "FirstDay", string.Empty );
                        kochavaRetentionTrackingDataVar.Value = 1;

                        DataManager.Instance.Save();
                    }
                } );
            }
            // The checks are independent, so a user who skipped the day-1 window can still get the
            // 7-day event on a later launch.
            if( kochavaRetention < 7 )
            {
                checkForRetention( initialInstallDateTicks, 7, () =>
                {
                    if( Debug.isDebugBuild )
                    {
                        Journal.LogInfo( this, "[KOCHAVA EVENT][DEBUG] - SeventhDay" );
                    }
                    else
                    {
                        KochavaUnity.Tracker.SendEvent( "SeventhDay", string.Empty );
                        kochavaRetentionTrackingDataVar.Value = 7;

                        DataManager.Instance.Save();
                    }
                } );
            }
            if( kochavaRetention < 14 )
            {
                checkForRetention( initialInstallDateTicks, 14, () =>
                {
                    if( Debug.isDebugBuild )
                    {
                        Journal.LogInfo( this, "[KOCHAVA EVENT][DEBUG] - FourteenthDay" );
                    }
                    else
                    {
                        KochavaUnity.Tracker.SendEvent( "FourteenthDay", string.Empty );
                        kochavaRetentionTrackingDataVar.Value = 14;

                        DataManager.Instance.Save();
                    }
                } );
            }
            if( kochavaRetention < 30 )
            {
                checkForRetention( initialInstallDateTicks, 30, () =>
                {
                    if( Debug.isDebugBuild )
                    {
                        Journal.LogInfo( this, "[KOCHAVA EVENT][DEBUG] - ThirtyDay" );
                    }
                    else
                    {
                        KochavaUnity.Tracker.SendEvent( "ThirtyDay", string.Empty );
                        kochavaRetentionTrackingDataVar.Value = 30;

                        DataManager.Instance.Save();
                    }
                } );
            }
        }

        /// <summary>
        /// Loads a scene synchronously, replacing all open scenes, and then notifies every
        /// registered listener.
        /// </summary>
        public void LoadLevelByName( string tgtScene )
        {
            Journal.LogInfo( this, "Loading Scene:" + tgtScene );
            // LoadScene finishes the load on the next frame, so the listeners below run within
            // this call before the new scene is in place.
            SceneManager.LoadScene( tgtScene, LoadSceneMode.Single );

            if( listeners != null )
            {
                foreach( ScenesLoadedListener listener in listeners )
                {
                    listener.onScenesLoaded();
                }
            }
        }

        /// <summary>
        /// Coroutine version used for the game scene. Listeners are notified only after the async
        /// load has finished.
        /// </summary>
        public IEnumerator LoadLevelByNameAsync( string tgtScene )
        {
            Journal.LogInfo( this, "Loading Scene Async:" + tgtScene );
            // Do not destroy this object
            AsyncOperation asyncLoader = SceneManager.LoadSceneAsync( tgtScene, LoadSceneMode.Single );

            // Yielding the AsyncOperation suspends the coroutine until the load completes. The
            // coroutine runs on this persistent object, so it survives the scene replacement.
            yield return asyncLoader;

            if( listeners != null )
            {
                foreach( ScenesLoadedListener listener in listeners )
                {
                    listener.onScenesLoaded();
                }
            }
        }

        /// <summary>
        /// Loads each partial scene additively, one after another, and sets partialSceneLoaded once
        /// all have finished, or at once when PartialScenes is null.
        /// </summary>
        private IEnumerator LoadPartialScenes()
        {
            if( PartialScenes != null )
            {
                for( int i = 0; i < PartialScenes.Length; i++ )
                {
                    // Waiting for isDone before starting the next load keeps the scenes loading in
                    // array order.
                    AsyncOperation asyncLoader = SceneManager.LoadSceneAsync( PartialScenes[i], LoadSceneMode.Additive );

                    while( !asyncLoader.isDone )
                    {
                        yield return null;
                    }
                }
            }

            partialSceneLoaded = true;
        }
        #region Indicator Handling
        /// <summary>
        /// Reference count of outstanding ShowIndicator calls. The native activity indicator stays
        /// up while the count is above zero.
        /// </summary>
        public int IndicatorRef = 0;
        /// <summary>
        /// Starts the indicator only when the count is zero or below, then increments it. For
        /// example, two Show calls give a count of 2, and the indicator stops only after two Hide
        /// calls.
        /// </summary>
        public void ShowIndicator()
        {
            if( IndicatorRef <= 0 )
            {
                StartCoroutine( ShowIndicatorCoroutine() );
                IndicatorRef = 0;
            }

            IndicatorRef++;
        }

        /// <summary>
        /// Without force, the count is decremented and the indicator stops when it reaches zero or
        /// below, with the count clamped at zero. With force, the indicator stops at once and the
        /// count is cleared whatever its value.
        /// </summary>
        public void HideIndicator( bool force = false )
        {
            if( force )
            {
                Handheld.StopActivityIndicator();
                IndicatorRef = 0;
            }
            else
            {
                IndicatorRef--;
                if( IndicatorRef <= 0 )
                {
                    IndicatorRef = 0;
                    Handheld.StopActivityIndicator();
                }
            }
        }

        /// <summary>
        /// Sets the large indicator style before starting the handheld activity indicator.
        /// </summary>
        private IEnumerator ShowIndicatorCoroutine()
        {
            Handheld.SetActivityIndicatorStyle( AndroidActivityIndicatorStyle.Large );

            // Start animating the indicator
            Handheld.StartActivityIndicator();

            // The coroutine ends after this single zero-second wait. Stopping the indicator is
            // left to HideIndicator.
            yield return new WaitForSeconds( 0 );
        }
        #endregion

        #region Firebase Token Handling
        /// <summary>
        /// Registered in Start and removed in OnDestroy. It only logs that a registration token
        /// arrived and does not read the token.
        /// </summary>
        public void OnTokenReceived( object sender, TokenReceivedEventArgs token )
        {
            Journal.LogInfo( this, "Received Registration Token" );
        }

        /// <summary>
        /// Only logs the sender of each incoming push message.
        /// </summary>
        public void OnMessageReceived( object sender, MessageReceivedEventArgs e )
        {
            // Handle message received
            Journal.LogInfo( this, "Received a new message from: " + e.Message.From );
        }
        #endregion

        // testing methods to call store manager
        void DelayedEditorInventoryCall()
        {
            // Calls the store manager's test hook for a successful inventory query.
            StoreManager.Instance.TestQueryInventorySuccessful();
        }

        void DelayedPurchaseCall()
        {
            StoreManager.Instance.DelayedTestPurchaseResult();
        }
    }
}
