/*
 * Plays the GameObject's default animation when the component starts.
 */
using UnityEngine;

public class SeriouslyPlayAnimation : MonoBehaviour
{
	private void Start()
	{
		base.animation.Play();
	}
}
