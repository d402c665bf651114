/*
 * Fades the renderers on its GameObject to partial transparency while FadeAlpha is called, and
 * back to opaque once the calls stop. Start records, for each renderer, its textured materials
 * that have a colour, a matching copy of a double-sided vertex-lit material loaded from Resources,
 * and their slot indexes; the three dictionaries share keys and list order. Update swaps the
 * copies in on the first faded frame and drives their alpha. When alpha returns to 1 the component
 * destroys itself, and OnDestroy puts the originals back and destroys the copies.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutoTransparent : MonoBehaviour
{
    Dictionary<Renderer, List<Material>> _oldMaterial;
    Dictionary<Renderer, List<Material>> _newMaterial;
    Dictionary<Renderer, List<int>> _slots;
    /// <summary>
    /// Lowest alpha reached while fading out.
    /// </summary>
    const float _targetAlpha = 0.3f;

    /// <summary>
    /// Seconds for a full fade: alpha moves by (1 - 0.3) * deltaTime / 0.3, about 2.33 per second
    /// or 0.039 per frame at 60 fps.
    /// </summary>
    const float _fadeTime = 0.3f;

    bool _fadeAlpha = false;
    bool _newMaterialAssigned = false;

    /// <summary>
    /// One shared alpha applied to every replacement material.
    /// </summary>
    float _curAlpha = 1.0f;

    public void Start( )
    {
        _fadeAlpha = false;
        _newMaterialAssigned = false;
        _oldMaterial = new Dictionary<Renderer, List<Material>>( );
        _newMaterial = new Dictionary<Renderer, List<Material>>( );
        _slots = new Dictionary<Renderer, List<int>>( );

        // Only renderers on this GameObject itself are collected, not those on children.
        Renderer[ ] rs = GetComponents<Renderer>( );
        foreach ( Renderer r in rs )
        {
            List<Material> oldMats = new List<Material>( );
            List<Material> newMats = new List<Material>( );
            List<int> slots = new List<int>( );
            int slot = 0;

            // slot counts every material, skipped ones included, so each stored index matches the
            // renderer's own array.
            foreach ( Material m in r.materials )
            {
                // Only textured materials with a colour can be swapped; slots records the
                // renderer slot of each list entry.
                if ( m.mainTexture != null && m.HasProperty( "_Color" ) )
                {
                    slots.Add( slot );
                    oldMats.Add( m );

                    Material newMat = 
                        Object.Instantiate<Material>(Resources.Load( "Shaders/DoubleSidedVertexLit" ) as Material);
                    newMat.mainTexture = m.mainTexture;
                    newMat.color = m.color;
                    newMats.Add( newMat );
                }
                ++slot;
            }

            _oldMaterial[ r ] = oldMats;
            _newMaterial[ r ] = newMats;
            _slots[ r ] = slots;
        }
    }

    public void OnDestroy( )
    {
        if ( _oldMaterial != null )
        {
            foreach ( var kv in _oldMaterial )
            {
                // Each original goes back to the slot it was taken from.
                Material[ ] materials = kv.Key.materials;
                for ( int i = 0; i < kv.Value.Count; ++i )
                    materials[ _slots[ kv.Key ][ i ] ] = kv.Value[ i ];
                kv.Key.materials = materials;
                _newMaterialAssigned = false;
            }
        }

        // The copies were created in Start, so they are destroyed here along with the component.
        foreach ( var kv in _newMaterial )
        {
            foreach ( Material m in kv.Value )
                Object.Destroy( m );
        }
    }

    public void FadeAlpha( )
    {
        _fadeAlpha = true;
    }

    void AdjustMaterialAlpha( Material m )
    {
        Color color = m.color;
        color.a = _curAlpha;
        m.color = color;
    }

    void AdjustMaterialsAlpha( Dictionary<Renderer, List<Material>> renderers )
    {
        foreach ( var kv in renderers )
        {
            foreach ( Material m in kv.Value )
                AdjustMaterialAlpha( m );
        }
    }

    void Update( )
    {
        if ( _fadeAlpha )
        {
            // The step can overshoot: from 0.31, one frame at 60 fps leaves about 0.271, and
            // fading then stops below the target.
            if ( _curAlpha > _targetAlpha )
                _curAlpha -= ( 1.0f - _targetAlpha ) * Time.deltaTime / _fadeTime;

            // Replacements go in on the first frame that alpha is below 1, and only once per
            // component.
            if ( _curAlpha < 1.0f )
            {
                if ( !_newMaterialAssigned )
                {
                    foreach ( var kv in _oldMaterial )
                    {
                        Material[ ] materials = kv.Key.materials;
                        for ( int i = 0; i < kv.Value.Count; ++i )
                            materials[ _slots[ kv.Key ][ i ] ] = _newMaterial[ kv.Key ][ i ];
                        kv.Key.materials = materials;
                    }
                    _newMaterialAssigned = true;
                }
                AdjustMaterialsAlpha( _newMaterial );
            }
            // Cleared every frame, so the object stays faded only while FadeAlpha is called each
            // frame; otherwise the else branch fades it back.
            _fadeAlpha = false;
        }
        else
        {
            if ( _curAlpha < 1.0f )
                _curAlpha += ( 1.0f - _targetAlpha ) * Time.deltaTime / _fadeTime;

            AdjustMaterialsAlpha( _newMaterial );

            // Destroying the component runs OnDestroy, which restores the original materials.
            if ( _curAlpha >= 1.0f )
                Object.Destroy( this );
        }
    }
}
