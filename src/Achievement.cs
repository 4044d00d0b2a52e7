/*
 * Base component holding the integer id that subclasses broadcast with "Achievement".
 */
using UnityEngine;

[AddComponentMenu("Achievements/Achievement")]
public class Achievement : MonoBehaviour
{
	public int m_Achievement;
}
