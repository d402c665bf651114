/*
 * Shows the food-group and card-type markers from a context card's bool arrays on the card's
 * front. Each marker is a child found by name through the letter tables. The mandatory or
 * forbidden section stays hidden when none of its flags is set. The inherited Init fills the text
 * and picture first.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardCFiller : CardFiller
{
    string[] groupetoLetter = { "fl", "f", "pl", "vpo", "mg", "ps" };
    string[] typetoLetter = { "c", "e", "m", "d" };

    public override void Init()
    {
        base.Init();

        Transform txt = transform.Find("rig/Front/consignes/mandatory/content");
        Transform txt2 = transform.Find("rig/Front/consignes/forbidden/content");
        // Requires card to be a ContextCardDatas; the as cast gives null for any other type.
        ContextCardDatas card = this.card as ContextCardDatas;
        int mandatoryCount = 0;
        for (int x = 0; x < card.groupesNecessaires.Length; x++)
        {
            // Each marker is hidden first and re-shown only if flagged, so a reused card loses
            // stale markers; e.g. groupesNecessaires[0] true shows the first child and makes
            // mandatoryCount 1.
            txt.Find(groupetoLetter[x]).gameObject.SetActive(false);
            if (card.groupesNecessaires[x])
            {
                txt.Find(groupetoLetter[x]).gameObject.SetActive(true);
                mandatoryCount++;
            }
        }

        int forbiddenCount = 0;
        for (int x = 0; x < card.groupesInterdits.Length; x++)
        {
            txt2.Find(groupetoLetter[x]).gameObject.SetActive(false);
            if (card.groupesInterdits[x])
            {
                txt2.Find(groupetoLetter[x]).gameObject.SetActive(true);
                forbiddenCount++;
            }
        }

        // Type flags can only appear in the forbidden list; the mandatory copy of each type marker
        // is always hidden.
        for (int x = 0; x < card.typesInterdits.Length; x++)
        {
            txt.Find(typetoLetter[x]).gameObject.SetActive(false);
            txt2.Find(typetoLetter[x]).gameObject.SetActive(false);
            if (card.typesInterdits[x])
            {
                txt2.Find(typetoLetter[x]).gameObject.SetActive(true);
                forbiddenCount++;
            }
        }
        txt2.transform.parent.gameObject.SetActive(false);
        txt.transform.parent.gameObject.SetActive(false);
        if (forbiddenCount > 0) { txt2.transform.parent.gameObject.SetActive(true); }
        if (mandatoryCount > 0) { txt.transform.parent.gameObject.SetActive(true); }
    }
}
