using UnityEngine;

/// <summary>
/// Marks a character as having a tooltip, the hint shown over it; CharacterManager requires one.
/// </summary>
public class Tooltip : MonoBehaviour
{
}
