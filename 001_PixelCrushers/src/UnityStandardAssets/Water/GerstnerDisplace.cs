/*
 * Reuses Displace's keyword toggling under another component type. MeshContainer holds copies of a
 * mesh's vertex and normal arrays for editing, and its Update writes both back to the mesh.
 */
using UnityEngine;

namespace UnityStandardAssets.Water
{
    [ExecuteInEditMode]
	  [RequireComponent (typeof (WaterBase))]
    public class GerstnerDisplace : Displace
    {
    }

    public class MeshContainer {
      public Mesh mesh = null;
      public Vector3[] vertices = null;
      public Vector3[] normals = null;
      public MeshContainer (Mesh m) {
        mesh = m;
        vertices = m.vertices;
        normals = m.normals;
      }

      public void Update () {
        mesh.vertices = vertices;
        mesh.normals = normals;
      }

    }
}
