/*
 * Saves and restores the game's Dialogue System state, either in PlayerPrefs keys suffixed with a
 * slot number or through web service requests, chosen on each call by
 * ConfigManager.Configuration.localSave. Before each web request a private handler is added to
 * GameManager.gameEventHandler; the handler filters for its result event names, removes itself and
 * stores the result in a field that the coroutine reads after the request's yield returns. Loading
 * fades the screen out, loads the saved level, applies the save data, warps the player and fades
 * back in, with isLoading true across those steps. Player points are loaded and saved alongside
 * the game when updatePointsRealtime is off, or around each UpdatePoints call when it is on. A
 * save is started when the application is paused outside menus with autosave enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;

    public class SaveManager : MonoBehaviour
    {
        /// <summary>
        /// Summary of one save slot as filled by GetSavedGameInfo; an unused slot keeps nCards and
        /// playTime at 0.
        /// </summary>
        public class SlotInfo
        {
            public bool used;
            public int nCards;
            public float playTime;
        }

        public string startGameLevelName;
        public string startGameSpawnPoint;

        /// <summary>
        /// Slot suffix for the PlayerPrefs keys and the slot string sent to the web service; set by
        /// SetSaveSlot before saving or loading, and 0 until then.
        /// </summary>
        private int _saveSlot;

        /// <summary>
        /// True from just before the fade-out until the end of a load that found save data; it is
        /// not set when the load starts a new game.
        /// </summary>
        private bool _isLoading;
        public bool isLoading
        {
            get
            {
                return _isLoading;
            }
        }

        /// <summary>
        /// True only for the duration of the synchronous PersistentDataManager.GetSaveData call, so
        /// only code run from inside that call can see it set.
        /// </summary>
        private bool _isSaving;
        public bool isSaving
        {
            get
            {
                return _isSaving;
            }
        }

        /// <summary>
        /// Most recent serialized save string, written when saving and read from PlayerPrefs or the
        /// server when loading.
        /// </summary>
        private string _localSave = string.Empty;
        /// <summary>
        /// Output of GetSavedGameInfo; it is replaced with a fresh instance at the start of each
        /// call, so read it only after that coroutine has finished.
        /// </summary>
        public SlotInfo getSlotInfosResult;
        /// <summary>
        /// Filled by LoadPointsEvent and LoadGameEvent respectively, and read by the coroutines
        /// after their web requests complete.
        /// </summary>
        private WebServiceManager.LoadPointsResult loadedPointsInfos;
        private WebServiceManager.LoadGameResult loadedGameInfos;

        void Start()
        {
            // Registers SaveGameManagerDatas as the custom save data provider that
            // PersistentDataManager calls while building save data.
            PersistentDataManager.GetCustomSaveData = new GetCustomSaveDataDelegate(SaveGameManagerDatas);
        }

        void Update()
        {

        }

        /// <summary>
        /// Set the save slot
        /// </summary>
        /// <param name="slotNumber"></param>
        public void SetSaveSlot(int slotNumber)
        {
            _saveSlot = slotNumber;
        }

        /// <summary>
        /// Get all saved slot info
        /// </summary>
        public IEnumerator GetSavedGameInfo(int slotNumber)
        {
            // Reset first, so an internet error leaves the slot reported as unused with zero cards
            // and play time.
            getSlotInfosResult = new SlotInfo();
            if (!ConfigManager.Configuration.localSave)
            {
                GameManager.gameEventHandler += LoadGameEvent;
                yield return StartCoroutine(Singleton<GameManager>.Instance.WebServiceManager.LoadGameCoroutine(slotNumber.ToString()));
                // The status is compared case-insensitively; on an internet error a popup is shown
                // instead of filling the slot info.
                if (loadedGameInfos.status.ToLower() != "interneterror")
                {
                    // A slot counts as used only when the status is ok and the parsed play time is
                    // above zero; e.g. status OK with playtime "0", as DeleteSavedGame sends,
                    // reports the slot unused with 0 cards.
                    getSlotInfosResult.used = loadedGameInfos.status.ToLower() == "ok" && float.Parse(loadedGameInfos.game.playtime) > 0;
                    getSlotInfosResult.nCards = getSlotInfosResult.used ? int.Parse(loadedGameInfos.game.cartes) : 0;
                    getSlotInfosResult.playTime = getSlotInfosResult.used ? float.Parse(loadedGameInfos.game.playtime) : 0;
                }
                else
                {
                    Singleton<GameManager>.Instance.PopupErrorOneButton("Problème de connexion internet", "Impossible de récupérer les informations de sauvegardes. Vérifie ta connexion internet", "OK", gameObject);
                }
            }
            else
            {
                // Locally, any non-empty saved string marks the slot used; the card count and play
                // time come from the companion keys written by SaveGamePlayerPrefCoroutine.
                getSlotInfosResult.used = PlayerPrefs.GetString("SavedSlot" + slotNumber, string.Empty) != string.Empty;
                getSlotInfosResult.nCards = PlayerPrefs.GetInt("SavedSlotInfoCard" + slotNumber, 0);
                getSlotInfosResult.playTime = PlayerPrefs.GetFloat("SavedSlotPlayTime" + slotNumber, 0);
            }
        }

        /// <summary>
        /// Delete send game for a save slot as: server = "0", local = "0"
        /// </summary>
        /// <param name="slotNumber"></param>
        /// <returns></returns>
        public IEnumerator DeleteSavedGame(int slotNumber)
        {
            // On the server a slot is cleared by saving it with 0 cards, 0 play time and empty
            // level and data strings, which GetSavedGameInfo then reports as unused; locally the
            // three keys that GetSavedGameInfo reads are reset.
            if (!ConfigManager.Configuration.localSave)
            {
                GameManager.gameEventHandler += SaveGameHandler;
                yield return StartCoroutine(Singleton<GameManager>.Instance.WebServiceManager.SaveGameCoroutine(slotNumber.ToString(), "0", "0", "", ""));
            }
            else
            {
                PlayerPrefs.SetString("SavedSlot" + slotNumber, string.Empty);
                PlayerPrefs.SetInt("SavedSlotInfoCard" + slotNumber, 0);
                PlayerPrefs.SetFloat("SavedSlotPlayTime" + slotNumber, 0);
            }
        }

        /// <summary>
        /// Save game
        /// </summary>
        public void SaveGame()
        {
            // Starts the save without waiting for it; callers that need to know when it finishes
            // should yield on SaveGameCoroutine instead.
            StartCoroutine(SaveGameCoroutine());
        }

        /// <summary>
        /// Save game coroutine
        /// </summary>
        public IEnumerator SaveGameCoroutine()
        {
            if (!ConfigManager.Configuration.localSave)
            {
                yield return StartCoroutine(SaveGameServerCoroutine());
            }
            else
            {
                yield return StartCoroutine(SaveGamePlayerPrefCoroutine());
            }
        }

        /// <summary>
        /// Save game coroutine
        /// </summary>
        public IEnumerator SaveGamePlayerPrefCoroutine()
        {
            // No save is made while inArena or inKitchen is set, and the loading logo is not shown
            // in that case.
            if (Singleton<GameManager>.Instance.inArena || Singleton<GameManager>.Instance.inKitchen)
            {
                yield break;
            }
            if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.FadeManager != null)
            {
                Singleton<GameManager>.Instance.FadeManager.ShowLoadingLogo(true);
            }
            _isSaving = true;
            // Save data is captured before any key is written, so the data string, card count,
            // play time and level name all describe the same moment.
            _localSave = PersistentDataManager.GetSaveData();
            _isSaving = false;
            PlayerPrefs.SetString("SavedSlot" + _saveSlot, _localSave);
            PlayerPrefs.SetInt("SavedSlotInfoCard" + _saveSlot, Singleton<DatasManager>.Instance.GetCardsOwnedByPlayerNumber());
            PlayerPrefs.SetFloat("SavedSlotPlayTime" + _saveSlot, Singleton<GameManager>.Instance.PlayTime);
            PlayerPrefs.SetString("SavedSlotLastLevel" + _saveSlot, Singleton<GameManager>.Instance.LevelManager.LevelName);
            // PlayerPrefs.Save writes the keys to storage immediately instead of waiting for a
            // normal exit.
            PlayerPrefs.Save();
            if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.FadeManager != null)
            {
                Singleton<GameManager>.Instance.FadeManager.ShowLoadingLogo(false);
            }
        }

        /// <summary>
        /// Save game on server coroutine
        /// </summary>
        public IEnumerator SaveGameServerCoroutine()
        {
            if (Singleton<GameManager>.Instance.inArena || Singleton<GameManager>.Instance.inKitchen)
            {
                yield break;
            }
            if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.FadeManager != null)
            {
                Singleton<GameManager>.Instance.FadeManager.ShowLoadingLogo(true);
            }
            _isSaving = true;
            _localSave = PersistentDataManager.GetSaveData();
            _isSaving = false;
            // When points are not saved in real time, they are uploaded here before the game data
            // so that both are sent in the same save.
            if (!ConfigManager.Configuration.updatePointsRealtime)
            {
                yield return StartCoroutine(SavePointsCoroutine());
            }
            // The result handler is registered before the request starts so that the GameSaved or
            // SaveGameError event it raises reaches the handler.
            GameManager.gameEventHandler += SaveGameHandler;
            // Slot, card count, play time and level name are sent as strings using default
            // ToString formatting, along with the serialized dialogue data.
            yield return StartCoroutine(Singleton<GameManager>.Instance.WebServiceManager.SaveGameCoroutine(_saveSlot.ToString(), Singleton<DatasManager>.Instance.GetCardsOwnedByPlayerNumber().ToString(), Singleton<GameManager>.Instance.PlayTime.ToString(), Singleton<GameManager>.Instance.LevelManager.LevelName, _localSave));
            if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.FadeManager != null)
            {
                Singleton<GameManager>.Instance.FadeManager.ShowLoadingLogo(false);
            }
        }

        /// <summary>
        /// Save game web service result handler
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="sender"></param>
        private void SaveGameHandler(GameEvent evt, System.Object sender)
        {
            // The shared event handler receives every game event; anything other than this
            // request's two result names is ignored, and the listener stays registered.
            if (evt.eventName != "GameSaved" && evt.eventName != "SaveGameError")
            {
                return;
            }
            // The handler removes itself on the first matching result, so each subscription
            // handles one save result.
            var realEvt = evt as WebServiceManager.SaveGameEvent;

            //Remove listener
            GameManager.gameEventHandler -= SaveGameHandler;

            if (realEvt.eventName == "GameSaved")
            {
            }
            else if (realEvt.eventName == "SaveGameError")
            {
                // Only failures reach the user, through a one-button error popup owned by this
                // object.
                Singleton<GameManager>.Instance.PopupErrorOneButton("Problème lors de la sauvegarde", "La sauvegarde automatique a échouée. Vérifie ta connexion.", "OK", gameObject);
            }
        }

        /// <summary>
        /// Returns an empty string, so no extra data is added to the Dialogue System save.
        /// </summary>
        public string SaveGameManagerDatas()
        {
            string ret = string.Empty;
            return ret;
        }

        /// <summary>
        /// Loads player's points
        /// </summary>
        public IEnumerator LoadPointsCoroutine()
        {
            // LoadPointsEvent stores the result in loadedPointsInfos; when it is non-null, the
            // DatasManager points are replaced by a new object holding its global, casual games
            // and serious games totals.
            GameManager.gameEventHandler += LoadPointsEvent;
            yield return StartCoroutine(Singleton<GameManager>.Instance.WebServiceManager.LoadPointsCoroutine());
            if (loadedPointsInfos != null)
            {
                Singleton<DatasManager>.Instance.Points = new WebServiceManager.SavePointsParam();
                Singleton<DatasManager>.Instance.Points.global_points = loadedPointsInfos.points.global;
                Singleton<DatasManager>.Instance.Points.casualgames_points = loadedPointsInfos.points.casualgames;
                Singleton<DatasManager>.Instance.Points.seriousgames_points = loadedPointsInfos.points.seriousgames;
            }
        }

        /// <summary>
        /// Saves player's points
        /// </summary>
        public IEnumerator SavePointsCoroutine()
        {
            // SavePointsHandler removes itself after the result arrives and shows a popup only on
            // SavePointsError.
            GameManager.gameEventHandler += SavePointsHandler;
            yield return StartCoroutine(Singleton<GameManager>.Instance.WebServiceManager.SavePointsCoroutine(Singleton<DatasManager>.Instance.Points));
        }

        /// <summary>
        /// Update player points
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public IEnumerator UpdatePoints(int v)
        {
            // In real-time mode the server points are reloaded first so the change applies to
            // current values, then saved straight back, with the loading logo shown across both
            // requests.
            if (ConfigManager.Configuration.updatePointsRealtime)
            {
                if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.FadeManager != null)
                {
                    Singleton<GameManager>.Instance.FadeManager.ShowLoadingLogo(true);
                }
                yield return StartCoroutine(LoadPointsCoroutine());
            }
            // The change is v scaled by ratioPointsNXP and truncated toward zero by the int cast,
            // e.g. v = 7 and a ratio of 1.5 give 10; with pointModeAdd set this value replaces
            // seriousgames_points, otherwise it is added to it.
            if (ConfigManager.Configuration.pointModeAdd)
            {
                Singleton<DatasManager>.Instance.Points.seriousgames_points = (int)(v * ConfigManager.Configuration.ratioPointsNXP);
            }
            else
            {
                Singleton<DatasManager>.Instance.Points.seriousgames_points += (int)(v * ConfigManager.Configuration.ratioPointsNXP);
            }
            if (ConfigManager.Configuration.updatePointsRealtime)
            {
                yield return StartCoroutine(SavePointsCoroutine());
                if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.FadeManager != null)
                {
                    Singleton<GameManager>.Instance.FadeManager.ShowLoadingLogo(false);
                }
            }
        }

        /// <summary>
        /// Save points web service result handler
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="sender"></param>
        private void SavePointsHandler(GameEvent evt, System.Object sender)
        {
            // Only the points-save result events pass the filter and remove the listener.
            if (evt.eventName != "PointsSaved" && evt.eventName != "SavePointsError")
            {
                return;
            }
            var realEvt = evt as WebServiceManager.SavePointsEvent;

            //Remove listener
            GameManager.gameEventHandler -= SavePointsHandler;

            if (realEvt.eventName == "PointsSaved")
            {
            }
            else if (realEvt.eventName == "SavePointsError")
            {
                Singleton<GameManager>.Instance.PopupErrorOneButton("Problème lors de la sauvegarde", "La sauvegarde automatique a échouée. Vérifie ta connexion.", "OK", gameObject);
            }
        }

        /// <summary>
        /// Load points web service result handler
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="sender"></param>
        private void LoadPointsEvent(GameEvent evt, System.Object sender)
        {
            if (evt.eventName != "PointsLoaded" && evt.eventName != "LoadPointsError")
            {
                return;
            }
            var realEvt = evt as WebServiceManager.LoadPointsEvent;

            //Remove listener
            GameManager.gameEventHandler -= LoadPointsEvent;

            // Success and error both store their result, so LoadPointsCoroutine goes only by
            // whether a non-null result was stored.
            if (realEvt.eventName == "PointsLoaded")
            {
                loadedPointsInfos = realEvt.result;
            }
            else if (realEvt.eventName == "LoadPointsError")
            {
                loadedPointsInfos = realEvt.result;
            }
        }

        /// <summary>
        /// Load game
        /// </summary>
        public void LoadGame()
        {
            StartCoroutine(LoadGameCoroutine());
        }

        /// <summary>
        /// Load game Coroutine
        /// </summary>
        private IEnumerator LoadGameCoroutine()
        {
            // The server load is waited on, but the local load is started without yield, so
            // LoadGameCoroutine ends before the local load does.
            if (!ConfigManager.Configuration.localSave)
            {
                yield return StartCoroutine(LoadGameServerCoroutine());
            }
            else
            {
                StartCoroutine(LoadGamePlayerPrefCoroutine());
            }
        }

        /// <summary>
        /// Load game Player Pref Coroutine
        /// </summary>
        private IEnumerator LoadGamePlayerPrefCoroutine()
        {
            if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.FadeManager != null)
            {
                Singleton<GameManager>.Instance.FadeManager.ShowLoadingLogo(true);
            }
            // A missing key gives an empty string, which takes the new-game branch below.
            _localSave = PlayerPrefs.GetString("SavedSlot" + _saveSlot, string.Empty);
            if (!string.IsNullOrEmpty(_localSave))
            {
                _isLoading = true;
                // The screen fades out over one second and the coroutine waits that second before
                // changing the level, so the switch happens behind the fade.
                Singleton<GameManager>.Instance.FadeManager.FadeOut(1f, false);
                yield return new WaitForSeconds(1f);
                Singleton<GameManager>.Instance.PlayTime = PlayerPrefs.GetFloat("SavedSlotPlayTime" + _saveSlot, 0);
                // The level defaults to World1 when no last level was stored for the slot.
                var _lastLevel = PlayerPrefs.GetString("SavedSlotLastLevel" + _saveSlot, "World1");
                yield return StartCoroutine(Singleton<GameManager>.Instance.LevelManager.LoadLevelCoroutine(_lastLevel));
                // Save data is applied only after the saved level has finished loading, with the
                // database reverted to defaults first; the player is then warped to the returning
                // position and rotation held by DatasManager.
                PersistentDataManager.ApplySaveData(_localSave, DatabaseResetOptions.RevertToDefault);
                Transform player = GameObject.FindGameObjectWithTag("Player").transform;
                player.GetComponent<CharacterManager>().Warp(Singleton<DatasManager>.Instance.returningPlayerPosition, Singleton<DatasManager>.Instance.returningPlayerRotation);
                Singleton<GameManager>.Instance.FadeManager.FadeIn(1f);
                yield return new WaitForSeconds(1f);
                // ControlConversation is called only on the local load path, after the fade-in
                // wait.
                Singleton<GameManager>.Instance.LevelManager.ControlConversation();
                _isLoading = false;
            }
            else
            {
                // An empty slot starts a new game: play time is reset to 0 and the player is sent
                // to the configured start level and spawn point.
                Singleton<GameManager>.Instance.PlayTime = 0;
                yield return StartCoroutine(Singleton<GameManager>.Instance.LevelManager.PlayerGotoCoroutine(startGameLevelName, startGameSpawnPoint, true, false));
            }
            if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.FadeManager != null)
            {
                Singleton<GameManager>.Instance.FadeManager.ShowLoadingLogo(false);
            }
        }

        /// <summary>
        /// Load game Coroutine
        /// </summary>
        private IEnumerator LoadGameServerCoroutine()
        {
            if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.FadeManager != null)
            {
                Singleton<GameManager>.Instance.FadeManager.ShowLoadingLogo(true);
            }
            // Points are fetched before the game data when they are not kept up to date in real
            // time.
            if (!ConfigManager.Configuration.updatePointsRealtime)
            {
                yield return StartCoroutine(LoadPointsCoroutine());
            }
            GameManager.gameEventHandler += LoadGameEvent;
            yield return StartCoroutine(Singleton<GameManager>.Instance.WebServiceManager.LoadGameCoroutine(_saveSlot.ToString()));
            // When no result was stored, no level is loaded and only the loading logo is hidden.
            if (loadedGameInfos != null)
            {
                _localSave = string.Empty;
                if (loadedGameInfos.game != null)
                {
                    _localSave = loadedGameInfos.game.datas;
                }
                if (!string.IsNullOrEmpty(_localSave))
                {
                    _isLoading = true;
                    Singleton<GameManager>.Instance.FadeManager.FadeOut(1f, false);
                    yield return new WaitForSeconds(1f);
                    Singleton<GameManager>.Instance.PlayTime = float.Parse(loadedGameInfos.game.playtime);
                    // An empty lastlevel falls back to World1; the play time is parsed with
                    // float.Parse before the level loads.
                    var _lastLevel = string.IsNullOrEmpty(loadedGameInfos.game.lastlevel) ? "World1" : loadedGameInfos.game.lastlevel;
                    yield return StartCoroutine(Singleton<GameManager>.Instance.LevelManager.LoadLevelCoroutine(_lastLevel));
                    PersistentDataManager.ApplySaveData(_localSave, DatabaseResetOptions.RevertToDefault);
                    Transform player = GameObject.FindGameObjectWithTag("Player").transform;
                    player.GetComponent<CharacterManager>().Warp(Singleton<DatasManager>.Instance.returningPlayerPosition, Singleton<DatasManager>.Instance.returningPlayerRotation);
                    Singleton<GameManager>.Instance.FadeManager.FadeIn(1f);
                    yield return new WaitForSeconds(1f);
                    _isLoading = false;
                }
                else
                {
                    Singleton<GameManager>.Instance.PlayTime = 0;
                    yield return StartCoroutine(Singleton<GameManager>.Instance.LevelManager.PlayerGotoCoroutine(startGameLevelName, startGameSpawnPoint, true, false));
                }
            }
            if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.FadeManager != null)
            {
                Singleton<GameManager>.Instance.FadeManager.ShowLoadingLogo(false);
            }
        }

        /// <summary>
        /// Load game web service result handler
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="sender"></param>
        private void LoadGameEvent(GameEvent evt, System.Object sender)
        {
            if (evt.eventName != "GameLoaded" && evt.eventName != "LoadGameError")
            {
                return;
            }
            var realEvt = evt as WebServiceManager.LoadGameEvent;
            // The listener is removed only when the event really is a LoadGameEvent; success and
            // error both store the result, so LoadGameServerCoroutine decides from the stored
            // result alone.
            if (realEvt != null)
            {
                //Remove listener
                GameManager.gameEventHandler -= LoadGameEvent;

                if (realEvt.eventName == "GameLoaded")
                {
                    loadedGameInfos = realEvt.result;
                }
                else if (realEvt.eventName == "LoadGameError")
                {
                    loadedGameInfos = realEvt.result;
                }
            }
        }

        /// <summary>
        /// Triggered when a UI Popup is close
        /// </summary>
        /// <param name="popup"></param>
        public void OnClickPopupOneButton(PopupOneButton popup)
        {
            // Closing the system popup runs Start again, which re-registers the custom save data
            // delegate.
            if (popup == Singleton<GameManager>.Instance.SystemPopupOB)
            {
                Start();
            }
        }

        public void OnApplicationQuit()
        {
        }

        public void OnApplicationPause( bool paused )
        {
            // Unity calls this with paused true when the application is paused; a save is then
            // started unless the game is in a menu or autosave is off.
            if (paused && !Singleton<GameManager>.Instance.inMenu && ConfigManager.Configuration.autoSave)
            {
                SaveGame();
            }
        }
    }
