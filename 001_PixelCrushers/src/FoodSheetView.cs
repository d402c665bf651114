/*
 * Shows a food sheet. The name, description and extra text go straight into their text fields.
 * Each coefficient becomes one line of Coeff, labelled by its index among six fixed food groups.
 */
using UnityEngine;
using UnityEngine.UI;

public class FoodSheetView : GrimoireView
{
    public Text Name;
    public Text Description;
    public Text Coeff;
    public Text AdditionalText;

    public void Fill(string name, string description, float[] coeff, string additionalText)
    {
        Name.text = name;
        Description.text = description;
        Coeff.text = string.Empty;
        for (int i = 0; i < coeff.Length; i++)
        {
            string myString = string.Empty;
            switch(i)
            {
                case 0:
                    myString = "Fruit et légumes";
                    break;
                case 1:
                    myString = "Féculents";
                    break;
                case 2:
                    myString = "Produits laitiers";
                    break;
                case 3:
                    myString = "Viande, poisson et oeuf";
                    break;
                case 4:
                    myString = "Matière grasses";
                    break;
                case 5:
                    myString = "Produits Sucrés";
                    break;
            }
            // Lines are appended in array order, so {2, 0.5} gives the first two groups with 2 and
            // 0.5. Index 6 or higher gets an empty label, which gives a line such as " : 3".
            Coeff.text = Coeff.text + myString + " : " + coeff[i].ToString() + "\n";
        }
        AdditionalText.text = additionalText;
    }
}
