/*
 * Keeps exactly one of two global shader keywords on: water vertex displacement is on while this
 * component is enabled and off while it is disabled, in edit mode too.
 */
using UnityEngine;

namespace UnityStandardAssets.Water
{
    [ExecuteInEditMode]
	  [RequireComponent (typeof (WaterBase))]
    public class Displace : MonoBehaviour
    {
        public void Awake ()
        {
            // Awake runs even on a disabled component, so the keyword pair matches the starting
            // state.
            if (enabled)
            {
                OnEnable();    
            }
            else
            {
                OnDisable();
            }            
        }

        public void OnEnable()
        {
            Shader.EnableKeyword ("WATER_VERTEX_DISPLACEMENT_ON");
            Shader.DisableKeyword ("WATER_VERTEX_DISPLACEMENT_OFF");      
        }

        public void OnDisable()
        {
            Shader.EnableKeyword ("WATER_VERTEX_DISPLACEMENT_OFF");
            Shader.DisableKeyword ("WATER_VERTEX_DISPLACEMENT_ON");           
        }        
    }
}
