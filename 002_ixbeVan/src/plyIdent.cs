/*
 * holds an int and string ident, and hides itself from the inspector when added or reset
 */
using UnityEngine;

namespace ixbeVan
{
	[AddComponentMenu("")]
	public class plyIdent : MonoBehaviour
	{
		[HideInInspector]
		public int i_ident;
		[HideInInspector]
		public string s_ident;
		
		protected void Reset()
		{
			hideFlags = HideFlags.HideInInspector;
		}
	}
}
