/*
 * Plain data asset holding one sheet's section path, title, illustration, text content and
 * variable string.
 */
using UnityEngine;

public class NutriSheet : ScriptableObject {

    public string section;
    public string chapter;
    public string subchapter;

    public string title;
    public Sprite illustration;
    [TextArea(5, 50)]
    public string content;
    public string variable;

}
