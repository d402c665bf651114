/*
 * Exposes game actions to dialogue Lua scripts. OnEnable registers every public method below under
 * a Lua name of the same spelling, bound to this component, and OnDisable unregisters that same
 * set of names, so scripts can call them only while the component is enabled. The functions find
 * scene objects by name or tag, or use the GameManager and DatasManager singletons. Through them a
 * script can change player data, tooltips, saving, sound, snow and UI interactability. Movement
 * calls either add a MoveTo or MoveToRotate component that carries Lua code to run on arrival, or
 * teleport the object at once.
 */
using PixelCrushers.DialogueSystem;
using System;
using UAI = UnityEngine.AI;
using UnityEngine;

public class LuaTools : MonoBehaviour 
{
    #region built-in methods

    /// <summary>
    /// Each Lua name is tied to this instance through reflection, and GetMethod looks the method up
    /// by the same string, so renaming a C# method without changing its string here breaks the
    /// registration.
    /// </summary>
    private void OnEnable ()
    {
        Lua.RegisterFunction("SetActive", this, typeof(LuaTools).GetMethod("SetActive"));
        Lua.RegisterFunction("ForceCheckConditionalEnabler", this, typeof(LuaTools).GetMethod("ForceCheckConditionalEnabler"));
        Lua.RegisterFunction("UnlockCard", this, typeof(LuaTools).GetMethod("UnlockCard"));
        Lua.RegisterFunction("AddNutrixperience", this, typeof(LuaTools).GetMethod("AddNutrixperience"));
        Lua.RegisterFunction("AddManakeo", this, typeof(LuaTools).GetMethod("AddManakeo"));
        Lua.RegisterFunction("UnlockNutrisheet", this, typeof(LuaTools).GetMethod("UnlockNutrisheet"));
        Lua.RegisterFunction("Fight", this, typeof(LuaTools).GetMethod("Fight"));

        Lua.RegisterFunction("MoveTo", this, typeof(LuaTools).GetMethod("MoveTo"));
        Lua.RegisterFunction("MoveToRotate", this, typeof(LuaTools).GetMethod("MoveToRotate"));
        Lua.RegisterFunction("MoveToImmediate", this, typeof(LuaTools).GetMethod("MoveToImmediate"));
        Lua.RegisterFunction("MoveToRotateImmediate", this, typeof(LuaTools).GetMethod("MoveToRotateImmediate"));

        Lua.RegisterFunction("ShowTooltip", this, typeof(LuaTools).GetMethod("ShowTooltip"));
        Lua.RegisterFunction("HideTooltip", this, typeof(LuaTools).GetMethod("HideTooltip"));
        Lua.RegisterFunction("HideTooltipExec", this, typeof(LuaTools).GetMethod("HideTooltipExec"));
        Lua.RegisterFunction("SaveGameNow", this, typeof(LuaTools).GetMethod("SaveGameNow"));

        Lua.RegisterFunction("FreezePlayer", this, typeof(LuaTools).GetMethod("FreezePlayer"));

        Lua.RegisterFunction("PlayerOwnGrimoire", this, typeof(LuaTools).GetMethod("PlayerOwnGrimoire"));

        Lua.RegisterFunction("Snow", this, typeof(LuaTools).GetMethod("Snow"));

        Lua.RegisterFunction("PlaySFX", this, typeof(LuaTools).GetMethod("PlaySFX"));

        Lua.RegisterFunction("SetButtonInteraction", this, typeof(LuaTools).GetMethod("SetButtonInteraction"));
        Lua.RegisterFunction("SetSelectableInteraction", this, typeof(LuaTools).GetMethod("SetSelectableInteraction"));

    }

    /// <summary>
    /// Mirrors the OnEnable list so that scripts cannot reach a disabled or destroyed component; a
    /// function added to one list must be added to the other.
    /// </summary>
    private void OnDisable()
    {
        Lua.UnregisterFunction ("SetActive");
        Lua.UnregisterFunction ("ForceCheckConditionalEnabler");
        Lua.UnregisterFunction ("UnlockCard");
        Lua.UnregisterFunction ("AddNutrixperience");
        Lua.UnregisterFunction ("AddManakeo");
        Lua.UnregisterFunction ("UnlockNutrisheet");
        Lua.UnregisterFunction ("Fight");
        Lua.UnregisterFunction("MoveTo");
        Lua.UnregisterFunction("MoveToRotate");
        Lua.UnregisterFunction("MoveToImmediate");
        Lua.UnregisterFunction("MoveToRotateImmediate");
        Lua.UnregisterFunction ("ShowTooltip");
        Lua.UnregisterFunction("HideTooltipExec");
        Lua.UnregisterFunction("HideTooltip");
        Lua.UnregisterFunction("SaveGameNow");
        Lua.UnregisterFunction("FreezePlayer");
        Lua.UnregisterFunction("PlayerOwnGrimoire");
        Lua.UnregisterFunction("Snow");
        Lua.UnregisterFunction("PlaySFX");
        Lua.UnregisterFunction("SetButtonInteraction");
        Lua.UnregisterFunction("SetSelectableInteraction");
    }

    #endregion

    #region Lua functions

    /// <summary>
    /// Does nothing unless both names resolve to active scene objects. Each call adds a fresh
    /// MoveTo component and passes it the destination transform and the Lua code to run on arrival;
    /// the moving itself is done by that component.
    /// </summary>
    public void MoveTo(string who, string where, string luaCodeOnArrival)
    {
        GameObject GO = GameObject.Find(who);
        if (GO != null && GameObject.Find(where) != null)
        {
            MoveTo mover = GO.AddComponent<MoveTo>() as MoveTo;
            mover.destination = GameObject.Find(where).transform;
            mover.luaCodeOnDestination = luaCodeOnArrival;
        }
    }

    /// <summary>
    /// Same checks as MoveTo, but attaches a MoveToRotate component instead.
    /// </summary>
    public void MoveToRotate(string who, string where, string luaCodeOnArrival)
    {
        GameObject GO = GameObject.Find(who);
        if (GO != null && GameObject.Find(where) != null)
        {
            MoveToRotate mover = GO.AddComponent<MoveToRotate>() as MoveToRotate;
            mover.destination = GameObject.Find(where).transform;
            mover.luaCodeOnDestination = luaCodeOnArrival;
        }
    }

    /// <summary>
    /// Teleports without pathing. An object with a NavMeshAgent is moved with Warp so the agent's
    /// own position follows the jump; an object without one has its transform position set
    /// directly.
    /// </summary>
    public void MoveToImmediate(string who, string where)
    {
        GameObject GO = GameObject.Find(who);
        if (GO != null)
        {
            if (GO.GetComponent<UAI.NavMeshAgent>() != null)
            {
                GO.GetComponent<UAI.NavMeshAgent>().Warp(GameObject.Find(where).transform.position);
            }
            else
            {
                GO.transform.position = GameObject.Find(where).transform.position;
            }
        }
    }

    public void MoveToRotateImmediate(string who, string where)
    {
        GameObject GO = GameObject.Find(who);
        if (GO != null)
        {
            if (GO.GetComponent<UAI.NavMeshAgent>() != null)
            {
                GO.GetComponent<UAI.NavMeshAgent>().Warp(GameObject.Find(where).transform.position);
            }
            else
            {
                GO.transform.position = GameObject.Find(where).transform.position;
            }
            // Rotation is copied after either kind of move, so the object ends with the target's
            // facing as well as its position.
            GO.transform.rotation = GameObject.Find(where).transform.rotation;
        }
    }

    public void FreezePlayer(bool freeze)
    {
        // The flag is inverted: a script passes true to stop movement and false to allow it again.
        Singleton<GameManager>.Instance.movementEnabled = !freeze;
    }

    /// <summary>
    /// Returns whether the object was found, so a Lua script can test the result.
    /// </summary>
    public bool SetActive(string name, bool active)
    {
        GameObject gameObject = Tools.GameObjectHardFind(name);
        if (gameObject != null)
        {
            gameObject.SetActive(active);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only ConditionalEnabler components on the named object itself are forced to re-check, not
    /// those on its children; an unknown name does nothing.
    /// </summary>
    public void ForceCheckConditionalEnabler(string name)
    {
        GameObject go = Tools.GameObjectHardFind(name);
        if (go != null)
        {
            ConditionalEnabler[] listeners = go.GetComponents<ConditionalEnabler>();
            foreach (ConditionalEnabler listener in listeners)
            {
                listener.ForceCheckEnableState();
            }
        }
    }

    /// <summary>
    /// GameManager's spawnCards flag chooses between UnlockCardDynamic and UnlockCard for the same
    /// card name.
    /// </summary>
    public void UnlockCard(string card)
    {
        if (Singleton<GameManager>.Instance.spawnCards)
        {
            Singleton<DatasManager>.Instance.UnlockCardDynamic(card);
        }
        else
        {
            Singleton<DatasManager>.Instance.UnlockCard(card);
        }
    }

    /// <summary>
    /// The amount is floored before it is added and shown, so 2.7 adds 2 and -1.5 adds -2.
    /// </summary>
    public void AddNutrixperience(float value)
    {
        Singleton<DatasManager>.Instance.player.UpdateNutrixperience(Mathf.FloorToInt(value));
        // The localized HUD_WIN_NUTRIXPERIENCE text is used as a format string and filled with the
        // same floored amount, so a value of 3.9 both adds and shows 3.
        Singleton<GameManager>.Instance.TooltipManager.DisplayTooltip("DeckTooltip", string.Format(DialogueManager.GetLocalizedText("HUD_WIN_NUTRIXPERIENCE"), Mathf.FloorToInt(value)), 2);
    }

    /// <summary>
    /// Floors like AddNutrixperience, so 2.9 adds 2, but shows no tooltip.
    /// </summary>
    public void AddManakeo(float value)
    {
        Singleton<DatasManager>.Instance.player.UpdateManakeo(Mathf.FloorToInt(value));
    }

    /// <summary>
    /// Titles are compared exactly and case-sensitively. The first matching sheet's Lua variable is
    /// set to true and the loop stops there, so later sheets with the same title are untouched, and
    /// an unknown title changes nothing.
    /// </summary>
    public void UnlockNutrisheet(string title)
    {
        foreach (NutriSheet ns in Singleton<DatasManager>.Instance.nutriSheets)
        {
            if (ns.title == title)
            {
                DialogueLua.SetVariable(ns.variable, true);
                break;
            }
        }
    }

    /// <summary>
    /// The enemy name goes straight to LevelManager.EnterArena.
    /// </summary>
    public void Fight(string enemy)
    {
        Singleton<GameManager>.Instance.LevelManager.EnterArena(enemy);
    }

    /// <summary>
    /// Finds the TooltipManager in the scene on each call rather than using
    /// GameManager.TooltipManager. When none exists an error is logged and nothing else happens.
    /// </summary>
    public void ShowTooltip(string tooltipName)
    {
        TooltipManager tooltipManager = UnityEngine.Object.FindObjectOfType<TooltipManager>();
        if (tooltipManager != null)
        {
            tooltipManager.ShowTooltip(tooltipName);
            return;
        }
        Debug.LogError("No tooltip manager", null);
    }

    public void HideTooltip(string tooltipName)
    {
        TooltipManager tooltipManager = UnityEngine.Object.FindObjectOfType<TooltipManager>();
        if (tooltipManager != null)
        {
            tooltipManager.HideTooltip(tooltipName);
            return;
        }
        Debug.LogError("No tooltip manager", null);
    }

    /// <summary>
    /// Same as HideTooltip except that true is passed as the second argument of
    /// TooltipManager.HideTooltip.
    /// </summary>
    public void HideTooltipExec(string tooltipName)
    {
        TooltipManager tooltipManager = UnityEngine.Object.FindObjectOfType<TooltipManager>();
        if (tooltipManager != null)
        {
            tooltipManager.HideTooltip(tooltipName, true);
            return;
        }
        Debug.LogError("No tooltip manager", null);
    }

    /// <summary>
    /// Saves only when autoSave is on in the configuration; otherwise a script's save request does
    /// nothing.
    /// </summary>
    public void SaveGameNow()
    {
        if (ConfigManager.Configuration.autoSave)
        {
            Singleton<GameManager>.Instance.SaveManager.SaveGame();
        }
    }

    /// <summary>
    /// Writes the player's _ownGrimoire field directly.
    /// </summary>
    public void PlayerOwnGrimoire(bool own)
    {
        Singleton<DatasManager>.Instance.player._ownGrimoire = own;
    }

    /// <summary>
    /// With enabled true and a Player-tagged object present, a Snow prefab instance is parented to
    /// the player; each such call adds another instance. Every other case, including enabled true
    /// with no player, takes the else branch, which destroys a direct child named Snow if there is
    /// one.
    /// </summary>
    public void Snow(bool enabled)
    {
        // Snow falls only around a player.
        if(enabled && GameObject.FindGameObjectWithTag("Player") != null)
        {
            GameObject snow = Instantiate(Resources.Load("Prefabs/Engine/Snow")) as GameObject;
            // Naming the clone Snow lets the else branch find it with transform.Find; Instantiate
            // would otherwise add a "(Clone)" suffix.
            snow.name = "Snow";
            // Passing false keeps the prefab's local values. The local position then places the
            // snow 10 units above the player's origin, and it moves with the player.
            snow.transform.SetParent(GameObject.FindGameObjectWithTag("Player").transform, false);
            snow.transform.localPosition = new Vector3(0f, 10f, 0f);
        }
        else
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            Transform snow = player != null ? player.transform.Find("Snow") : null;
            if (snow != null)
            {
                Destroy(snow.gameObject);
            }
        }
    }

    public void PlaySFX(string sfxName)
    {
        // Loads the sound by name through SoundManager and plays it as a sound effect.
        SoundManager.PlaySFX(SoundManager.Load(sfxName));
    }

    /// <summary>
    /// The Lua argument order is the flag first, then the name. Every active Button whose
    /// GameObject name equals the given name is changed, so duplicate names are all affected.
    /// </summary>
    public void SetButtonInteraction(bool active, string buttonGOName)
    {
        UnityEngine.UI.Button[] buttons = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>();
        foreach(UnityEngine.UI.Button button in buttons)
        {
            if(button.name == buttonGOName)
            {
                button.interactable = active;
            }
        }
    }

    /// <summary>
    /// A name containing '/' is compared with the path string that GameManager.GetGameObjectPath
    /// builds for each selectable. Any other name is compared with the object's own name only, so
    /// "Play" matches every active selectable named Play.
    /// </summary>
    public void SetSelectableInteraction(bool active, string selectableGOName)
    {
        UnityEngine.UI.Selectable[] selectables = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Selectable>();
        if(selectableGOName.Contains("/"))
        {
            foreach (UnityEngine.UI.Selectable selectable in selectables)
            {
                string selectableName = GameManager.GetGameObjectPath(selectable.gameObject);
                if (selectableName == selectableGOName)
                {
                    selectable.interactable = active;
                }
            }
        }
        else
        {
            foreach (UnityEngine.UI.Selectable selectable in selectables)
            {
                if (selectable.name == selectableGOName)
                {
                    selectable.interactable = active;
                }
            }
        }
    }

    #endregion
}
