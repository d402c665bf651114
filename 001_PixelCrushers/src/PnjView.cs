/*
 * Character sheet with two panels, one for allies and one for bosses. FillAlly and FillBoss write
 * their fields, wrapping the labels in rich-text size tags. Show cross-fades to the requested
 * panel, fading the other one out first when it is still visible.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PnjView : GrimoireView {

    //Allies
    public Text NameAlly;
    public Text RaceAlly;
    public Text AgeAlly;
    public Text RelationsAlly;
    public Text BiographieAlly;
    public Text KeywordsAlly;
    public Image IllustrationAlly;

    //Boss
    public Text NameBoss;
    public Text VieBoss;
    public Text ForceBoss;
    public Text FurtiviteBoss;
    public Text agiliteBoss;
    public Text BiographieBoss;
    public Image IllustrationBoss;

    public CanvasGroup AllyView;
    public CanvasGroup BossView;

    public void FillAlly(string name,  string race, string age, string relations, string biographie, string keywords, Sprite illustration)
    {
        NameAlly.text = name;
        RaceAlly.text = race;
        // The unit is appended to the age, so "12" becomes "12 ans".
        AgeAlly.text = age + " ans";
        RelationsAlly.text = "<size=22>Relations :</size> \n" + relations;
        BiographieAlly.text = "<size=19>Biographie :</size> \n" + biographie;
        KeywordsAlly.text = "<size=19>Keywords :</size> \n" + keywords;
        IllustrationAlly.sprite = illustration;
    }

    public void FillBoss (string name, int vie, int force, float furtivite, float agilite, string biographie, Sprite illustration)
    {
        NameBoss.text = name;
        // Each number is appended in its default string form after its sized label.
        VieBoss.text = "<size=22>Vie :</size> " + vie;
        ForceBoss.text = "<size=22>Force :</size> " + force;
        FurtiviteBoss.text = "<size=22>Furtivité :</size> " + furtivite;
        agiliteBoss.text = "<size=22>Agilité :</size> " + agilite;
        BiographieBoss.text = "<size=19>Biographie :</size> \n" + biographie;
        IllustrationBoss.sprite = illustration;
    }

    public void Show(string category)
    {
        // Only "Boss" and "Ally" have any effect. Any other category leaves both panels as they
        // are.
        if(category == "Boss")
        {
            if(AllyView.alpha > 0f)
            {
                // The fade-out time scales with the remaining alpha, so a panel at 0.5 takes 0.1
                // s, the same rate as a full 0.2 s fade. The boss panel fades in only after this
                // ends.
                AllyView.DOFadeExtended(0f, AllyView.alpha * 0.2f). 
                    OnComplete(() =>
                    {
                        BossView.DOFadeExtended(1f, 0.2f);
                    });

            }
            else
            {
                // The ally panel is already invisible, so the boss panel fades in at once.
                BossView.DOFadeExtended(1f, 0.2f);
            }
        }
        else if (category == "Ally")
        {
            if (BossView.alpha > 0f)
            {
                // Same alpha-scaled fade as the boss case, in the other direction.
                BossView.DOFadeExtended(0f, BossView.alpha * 0.2f).
                    OnComplete(() =>
                    {
                        AllyView.DOFadeExtended(1f, 0.2f);
                    });
            }
            else
            {
                AllyView.DOFadeExtended(1f, 0.2f);
            }
        }
    }
}
