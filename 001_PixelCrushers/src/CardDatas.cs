/*
 * Abstract ScriptableObject base for card assets: holds shared name, description, image and
 * kitchen-availability fields and requires each subclass to report its card type and action
 * points. Static tables map food groups and card types to colors and texts by enum index, with
 * type names localized through the dialogue system's GetLocalizedText.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

//carddatas is a scriptable objects that holds game cards data
public abstract class CardDatas : ScriptableObject
{
    public enum GroupesNourriture
    {
        fruitEtLegumes,
        feculents,
        produitsLaitiers,
        viandePoissonOeuf,
        matieresGrasses,
        produitsSucres,
        /// <summary>
        /// Sentinel equal to the group count, 6, used to size per-group arrays; passing it to the
        /// lookups below would index past the six-entry tables.
        /// </summary>
        length
    }

    static Color color1 = new Color32(189, 96, 39, 255);
    static Color color2 = new Color32(234, 235, 237, 255);
    static Color color3 = new Color32(238, 193, 54, 255);
    static Color color4 = new Color32(238, 193, 54, 255);
    static Color color5 = new Color32(238, 193, 54, 255);

    static Color colorgroup1 = new Color32(204, 222, 103, 255);
    static Color colorgroup2 = new Color32(225, 191, 136, 255);
    static Color colorgroup3 = new Color32(172, 206, 237, 255);
    static Color colorgroup4 = new Color32(242, 109, 81, 255);
    static Color colorgroup5 = new Color32(255, 220, 125, 255);
    static Color colorgroup6 = new Color32(248, 180, 195, 255);

    static Color[] _group2Color = new[] { colorgroup1, colorgroup2, colorgroup3, colorgroup4, colorgroup5, colorgroup6 };

    /// <summary>
    /// Five entries, one per TypesCarte value before length.
    /// </summary>
    static Color[] _type2Color = new[] { color1, color2, color3, color4, color5 };

    static string[] _group2Text = new[] { "Fruits et Légumes", "Féculents", "Produits Laitier", "Viandes Poissons Oeufs", "Matières grasses", "Produits Sucrés" };

    /// <summary>
    /// These are localization keys resolved by TypeToText, whereas the group names above are
    /// returned as written.
    /// </summary>
    static string[] _type2Text = new[] { "CARD_CLASSIQUE", "CARD_EPIQUE", "CARD_MYTHIQUE", "CARD_DYNAMIQUE", "CARD_MALEFIQUE" };

    public enum TypesCarte
    {
        classique,
        epique,
        mythique,
        dynamique,
        malefique,
        length
    }

    public struct RecommandedRange
    {
        public readonly float low_value;
        public readonly float recommanded;
        public readonly float high_value;

        public RecommandedRange(float low, float recommanded, float high)
        {
            low_value = low;
            this.recommanded = recommanded;
            high_value = high;
        }
    }

    /// <summary>
    /// Six entries, matching the GroupesNourriture values before length; each holds low,
    /// recommended and high in constructor order.
    /// </summary>
    public static RecommandedRange[] RecommandedRanges = new RecommandedRange[] {
        new RecommandedRange(3, 5, 3),
        new RecommandedRange(2, 4, 2),
        new RecommandedRange(1.5f, 3.5f, 1.5f),
        new RecommandedRange(1f, 1.5f, 1f),
        new RecommandedRange(1f, 3f, 1f),
        new RecommandedRange(0, 0, 1.5f)
        };

    public string nom;
    [TextArea(5, 50)]
    public string description;
    public bool possedeeParJoueur;
    public Sprite image;
    public bool dispodanscuisine = true;

    /// <summary>
    /// Virtual so subclasses can change availability; the base returns the serialized flag, true by
    /// default.
    /// </summary>
    public virtual bool isAvailableInKitchen()
    {
        return dispodanscuisine;
    }

    /// <summary>
    /// Casts without a range check, so values outside 0 to 5 throw IndexOutOfRangeException from
    /// the array lookup.
    /// </summary>
    public static Color GroupToColor(int group)
    {
        return GroupToColor((GroupesNourriture)group);
    }

    public static Color GroupToColor(GroupesNourriture group)
    {
        return _group2Color[(int)group];
    }

    public static string GroupToText(int group)
    {
        return GroupToText((GroupesNourriture)group);
    }

    public static string GroupToText(GroupesNourriture group)
    {
        return _group2Text[(int)group];
    }
    
    public static string TypeToText(TypesCarte type)
    {
        return DialogueManager.GetLocalizedText(_type2Text[(int)type]);
    }

    public static Color TypeToColor(TypesCarte type)
    {
        return _type2Color[(int)type];
    }

    public abstract TypesCarte Type();
    public abstract int ActionPoints();
}
