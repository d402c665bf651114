using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Deck button label and availability for the kitchen screen.
/// </summary>
public class UseDeckUI : MonoBehaviour {


    public KitchenManager kitchen;



	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

        //Interactable if in arena
        GetComponent<Button>().interactable = kitchen.CurrentTab != KitchenManager.Tab.Kitchen;

        // CurrentDeckId is zero-based; one is added so the first deck shows as 1.
        GetComponentInChildren<Text>().text = "Deck Combat\n" + (Singleton<DatasManager>.Instance.player.CurrentDeckId + 1);
    }
}
