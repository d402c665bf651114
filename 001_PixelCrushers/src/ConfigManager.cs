using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using JSON;
using System.IO;

/// <summary>
/// A configuration management.
/// </summary>
public class ConfigManager : MonoBehaviour
{
    /// <summary>
    /// The configuration parameters.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Each field has a default that stays in effect when the JSON leaves that key out.
        /// </summary>
        [JSONItem("updatePointsRealtime", typeof(bool))]
		public bool updatePointsRealtime;
		[JSONItem("autoSave", typeof(bool))]
		public bool autoSave = true;
		[JSONItem("localSave", typeof(bool))]
		public bool localSave = true;
		[JSONItem("debugMode", typeof(bool))]
		public bool debugMode = true;
		[JSONItem("rootLevel", typeof(string))]
		public string rootLevel = "WelcomeScreen";
		[JSONItem("webServiceUrl", typeof(string))]
		public string webServiceUrl = string.Empty;
		[JSONItem("useAccountCreationURL", typeof(bool))]
		public bool useAccountCreationURL = true;
		[JSONItem("accountCreationUrl", typeof(string))]
		public string accountCreationUrl = string.Empty;
        [JSONItem("ratioPointsNXP", typeof(float))]
        public float ratioPointsNXP = 1.0f;
        [JSONItem("pointModeAdd", typeof(bool))]
        public bool pointModeAdd = true;
    }

	/// <summary>
	/// Static so that the settings outlive this loader scene and stay available after the root
	/// level is loaded.
	/// </summary>
	private static Config _configuration = new Config();  // Configuration parameters.
	private GameObject loadingError;                      // Loading error string.
    private GameObject loadingIcon;                       // Loading icon.

    /// <summary>
    /// Gets the configuration.
    /// </summary>
    /// <value>The configuration.</value>
    public static Config Configuration
	{
		get
		{
			return _configuration;
		}
		
		set
		{
			_configuration = value;
		}
	}
	
	/// <summary>
    /// Start this instance.
    /// </summary>
    void Start() 
	{
        loadingError = GameObject.Find("Canvas/InfoMessage");
		// Both objects must exist under Canvas; Find returns null otherwise and the next call
		// throws.
		loadingError.SetActive(false);

        loadingIcon = GameObject.Find("Canvas/LoadingIcon");
        loadingIcon.SetActive(false);

        // Loading...
        //
        loadingError.GetComponent<Text>().text = "Chargement...";
		loadingError.SetActive(true);
		loadingIcon.SetActive(true);

        // Main file (needed only for Android GooglePlay).
        //
        EnsureOBB();
    }

	/// <summary>
    /// Ensures the OBB if needed (Android).
    /// </summary>
	private void EnsureOBB()
	{
		// Get expansion file.
		//
		string expPath = GooglePlayDownloader.GetExpansionFilePath();

		// A null path means the expansion storage cannot be reached, so loading stops here with
		// the error left on screen.
		if (expPath == null)
		{
			// Error wile retrieving the file...
			//
            loadingError.GetComponent<Text>().text = "Erreur lors du chargement des fichiers d'expansion...";
            loadingIcon.SetActive(false);
        }
        else
        {
            // Get main OBB path.
            //
            string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);

            if (mainPath == null)
            {
                // OBB is missing, fetch it...
                //
                loadingError.GetComponent<Text>().text = "Fichier d'expansion manquant, tentative de récuperation...";
                // The download is started before the coroutine so that WaitOBB polls for a file
                // that is already on its way.
                GooglePlayDownloader.FetchOBB();

                // Start coroutine.
                //
                StartCoroutine(WaitOBB());
            }
            else
            {
                // OBB is ok, load configuration.
                //
                StartCoroutine(LoadConfig());
            }
        }
	}

	/// <summary>
    /// A coroutine to wait for OBB file.
    /// </summary>
    /// <returns>The OBB.</returns>
    IEnumerator WaitOBB()
	{
		// Get expansion file.
		//
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);

		// No timeout: if the download never completes, this loop runs for as long as the object
		// lives.
		while (string.IsNullOrEmpty(mainPath))
		{
			mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			yield return new WaitForSeconds(0.01f);
		}

		// OBB is ok, load configuration.
		//
		StartCoroutine(LoadConfig());
	}

	/// <summary>
    /// Loads the configuration.
    /// </summary>
    /// <returns>The config.</returns>
    IEnumerator LoadConfig()
	{
        loadingError.GetComponent<Text>().text = "Fichier d'expansion OK, chargement de la configuration...";

        // Get path name.
        //
        string filePath = Path.Combine(Application.streamingAssetsPath, "config.json");
		
		// Retrieve result file.
		//
        string result = string.Empty;

		if (filePath.Contains("://"))
		{
			WWW www = new WWW(filePath);
            loadingError.GetComponent<Text>().text = "Chargement...";
            yield return www;
			// Any WWW error leaves the result empty, which leads to the error message below.
			if (string.IsNullOrEmpty(www.error) == true)
			{
				result = www.text;
			}
        }
		else
		{
			// On other platforms a missing file throws here instead of reaching the error branch.
			result = File.ReadAllText(filePath);
		}

		if (string.IsNullOrEmpty(result) == false)
		{
			// Deserialize JSON.
			//
			Config newConfig = JSONSerialize.Deserialize<Config>(result);
			// The whole object is replaced, so any values set before this point are lost.
			Configuration = newConfig;

			// Load next level.
			//
			AsyncOperation async = Application.LoadLevelAsync(_configuration.rootLevel);
            yield return async;
            loadingError.GetComponent<Text>().text = "Configuration OK...";
        }
        else
        {
			loadingError.GetComponent<Text>().text = "Erreur lors du chargement de la configuration...";
			loadingError.SetActive (true);
        	loadingIcon.SetActive(false);
		}
    }
}
