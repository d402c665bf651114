/*
 * Fills a nutrition sheet. The chapter and subchapter get French prefixes, so chapter "2" shows
 * "Chapitre 2". The illustration image is shown only when a sprite is given and is hidden
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class NutriSheetView : GrimoireView {
    public Text Chapter;
    public Text SubChapter;
    public Text Title;
    public Image Illustration;
    public Text Content;

    public void Fill(string chapter, string subchapter, string title, string content, Sprite illustration = null) {
        Chapter.text = "Chapitre " + chapter;
        SubChapter.text = "Sous Chapitre " + subchapter;
        Title.text = title;
        Content.text = content;
        if (illustration != null) {
            Illustration.gameObject.SetActive(true);
            Illustration.sprite = illustration;
        } else {
            Illustration.gameObject.SetActive(false);
        }
    }
}
