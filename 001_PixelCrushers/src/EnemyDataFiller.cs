/*
 * Enemy grimoire list filler; all behaviour comes from PnjDataFiller unchanged.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.UI;

public class EnemyDataFiller : PnjDataFiller {

}
