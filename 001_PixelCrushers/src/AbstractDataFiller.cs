using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.UI;

/// <summary>
/// Classe abstraite pour remplir des listes de vue GRIMOIRE
/// </summary>
public abstract class AbstractDataFiller : MonoBehaviour {

    public GameObject _prefabElementToAddInEmptyList;
    public GameObject _prefabSeparateur;
    public string _emptyListMessage;
    
    /// <summary>
    /// Retourne le premier element de la liste qui a été remplis
    /// </summary>
    /// <param name="names">Liste des elements a remplir</param>
    /// <param name="root">Ou faut-il instantier l'element dans la scene</param>
    /// <param name="prefabToUse">Prefab de l'element a instancier</param>
    /// <param name="category">Sert a differencier les listes avec PnJ</param>
    /// <param name="addSeparateur">Ajoute-t-on un séparateur entre chaque element ?</param>
    /// <returns></returns>
    public SelectableListElement FillList(string[] names, Transform root, GameObject prefabToUse, string category, bool addSeparateur = false)
    {

        // Returns null without touching root when there is no prefab.
        if(prefabToUse == null)
        {
            Debug.LogError("Trying to instanciate prefabs in a list but fail due to null reference");
            return null;
        }

        //Clear previous elements
        if (root.childCount > 0)
        {
            for(int i = 0; i < root.childCount; i++)
            {
                // Destroy is deferred to the end of the frame, so the old children still count in
                // childCount and sit before the new ones until then.
                Destroy(root.GetChild(i).gameObject);
            }
        }

        //Si liste non vide, on la rempli
        if(names.Length > 0)
        {
            SelectableListElement firstElement = null;

            // Instantiate our list element and fill it with datas
            for(int i = 0; i < names.Length; i++)
            {
                // The element is created at the origin, then parented with worldPositionStays
                // false so it keeps its prefab layout.
                GameObject go = Instantiate(prefabToUse, Vector3.zero, Quaternion.identity) as GameObject;
                go.transform.SetParent(root, false);
                // Each element gets its index, its name and a category string used to tell lists
                // apart.
                go.GetComponent<SelectableListElement>().Init(i, names[i], category);

                //Conserve le premier element d'une liste pour pouvoir lui donner le focus si jamais il n'y avait pas d'element avant
                if(i == 0)
                {
                    firstElement = go.GetComponent<SelectableListElement>();
                }

                //Ajoute les séparateurs
                if(addSeparateur && i < names.Length - 1)
                {
                    if(_prefabSeparateur != null)
                    {
                        GameObject goSeparateur = Instantiate(_prefabSeparateur, Vector3.zero, Quaternion.identity) as GameObject;
                        goSeparateur.transform.SetParent(root, false);
                    }
                }
            }
            return firstElement;
        }
        // Si l'ombre d'un cheraphin vient passer par là... displaying empty state
        else
        {
            // An empty list shows a placeholder and returns null, so callers cannot focus any
            // element.
            if (_prefabElementToAddInEmptyList != null)
            {
                GameObject element = Instantiate(_prefabElementToAddInEmptyList, Vector3.zero, Quaternion.identity) as GameObject;
                element.transform.SetParent(root, false);

                Transform tr = element.transform.Find("Message");
                if(tr != null)
                {
                    // Falls back to the "GRIMOIRE_EMPTY" key when no message key is set.
                    string emptyListMessage = string.IsNullOrEmpty(_emptyListMessage) ? DialogueManager.Instance.GetLocalizedText("GRIMOIRE_EMPTY") : DialogueManager.Instance.GetLocalizedText(_emptyListMessage);
                    tr.GetComponent<Text>().text = emptyListMessage;
                }
                
            }
        }
        return null;
    }
}
