/*
 * Food card asset whose type and action points come from serialized fields, plus a cost and one
 * nutritional value per food group, six in all.
 */
using UnityEngine;

public class FoodCardDatas : CardDatas
    {

    public int cout;
    public int pointsaction;
    public TypesCarte type;
    
    [Tooltip("fruitEtLegumes = 0\nfeculents = 1\nproduitsLaitiers\nviandePoissonOeuf = 3\nmatieresGrasses = 4\nproduitsSucres = 5")]
    public float[] valeurNutritionnelle = new float[(int)GroupesNourriture.length];

    public string additionnalText;
    
    public override TypesCarte Type()
        {
        return type;
        }

        public override int ActionPoints()
        {
            return pointsaction;
        }
    }
