/*
 * Ally grimoire list filler; all behaviour comes from PnjDataFiller.
 */
using UnityEngine;

public class AllyDataFiller : PnjDataFiller {

}
