using UnityEngine;

namespace ixbeVan
{
	/// <summary>
	/// for editor map gameobject
	/// </summary>
	[AddComponentMenu("")]
	[SelectionBase()]
	[HelpURL("http://docs.example/isorpg/tile-ed.html")]
	public class TileEdMap : MonoBehaviour
	{
		/// <summary>
		/// Still serialized, but kept out of the default inspector.
		/// </summary>
		[HideInInspector]
		public string	ident;
	}
}
