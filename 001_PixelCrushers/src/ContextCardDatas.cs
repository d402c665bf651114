/*
 * Context card asset, always of type malefique with zero action points. It carries mandatory and
 * forbidden food-group flags (six each) and forbidden type flags (five), indexed in enum order and
 * read by CardCFiller.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class ContextCardDatas : CardDatas
{

    public override TypesCarte Type()
    {
        return TypesCarte.malefique;
    }

    public override int ActionPoints()
    {
        return 0;
    }

    [Tooltip("fruitEtLegumes = 0\nfeculents = 1\nproduitsLaitiers\nviandePoissonOeuf = 3\nmatieresGrasses = 4\nproduitsSucres = 5")]
    public bool[] groupesNecessaires = new bool[(int)GroupesNourriture.length];
    [Tooltip("fruitEtLegumes = 0\nfeculents = 1\nproduitsLaitiers\nviandePoissonOeuf = 3\nmatieresGrasses = 4\nproduitsSucres = 5")]
    public bool[] groupesInterdits = new bool[(int)GroupesNourriture.length];
    [Tooltip("simple = 0\nintermediaire = 1\ncomplexe = 2\nactivitePhysique = 3")]
    public bool[] typesInterdits = new bool[(int)TypesCarte.length];
}
