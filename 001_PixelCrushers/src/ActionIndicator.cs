/*
 * Shows a floating status icon for its GameObject. Start instantiates a canvas prefab from
 * Resources, parents it to this transform, sets the button background and picks the icon sprite
 * for the default state. SetState maps each State to one of three sprites. Update keeps the canvas
 * three units from the object, toward the main camera.
 */
using UnityEngine;
using UnityEngine.UI;

    public class ActionIndicator : MonoBehaviour 
    {
        public enum State
        {
            authorized,
            forbidden,
            running
        }

        // Textures 
        public State defaultState;
        public Sprite background;
        public Sprite authorized;
        public Sprite forbidden;
        public Sprite running;

        // Current state
        private State currentState;
        
        // Current action
        private Image currentImage;

        // The canvas
        private GameObject canvas;

        // Use this for initialization
        void Start () 
        {
            // The canvas and currentImage exist only after this runs, and both SetState and Update
            // depend on them.
            canvas = Instantiate(Resources.Load("prefabs/Engine/ActionIndicator")) as GameObject;
            canvas.transform.SetParent(transform, false);

            canvas.transform.Find("Button").GetComponent<Image>().sprite = background;
            currentImage = canvas.transform.Find("Button/Image").GetComponent<Image>();
            SetState(defaultState);
        }

        void SetState(State newState)
        {
            currentState = newState;

            // Any state other than authorized or forbidden falls through to the running sprite.
            if(currentState == State.authorized)
                currentImage.sprite = authorized;
            else if(currentState == State.forbidden)
                currentImage.sprite = forbidden;
            else
                currentImage.sprite = running;

        }
        
        // Update is called once per frame
        void Update () 
        {
            // The vector points from the object to the camera and is normalized, so the canvas
            // stays exactly 3 units out whatever the camera distance.
            Vector3 cameraToTarget = Camera.main.transform.position - transform.position;
            canvas.transform.position = transform.position + (cameraToTarget.normalized * 3f);
        }
    }
