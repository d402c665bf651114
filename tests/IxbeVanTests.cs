/*
 * Checks that adding a plyIdent component sets its hideFlags to HideInInspector, and that
 * Object.Instantiate carries both the TileEdMap ident and that flag over to the clone.
 */
using ixbeVan;
using UnityEngine;
using Xunit;

public class IxbeVanTests
{
    [Fact]
    public void PlyIdentHidesItselfWhenAddedAndTileEdMapKeepsItsIdentThroughInstantiate()
    {
        Engine.Reset();
        GameObject map = new GameObject("Map");
        map.AddComponent<TileEdMap>().ident = "map-7";
        plyIdent id = map.AddComponent<plyIdent>();
        Assert.Equal(HideFlags.HideInInspector, id.hideFlags);

        GameObject copy = Object.Instantiate(map);
        Assert.Equal("map-7", copy.GetComponent<TileEdMap>().ident);
        Assert.Equal(HideFlags.HideInInspector, copy.GetComponent<plyIdent>().hideFlags);
    }
}
