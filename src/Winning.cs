/*
 * Reacts to Success by levelling the object, playing a win effect, activating an audio mix,
 * advancing the jukebox and centring the camera near the object; Restart deactivates the same mix.
 */
using UnityEngine;

public class Winning : MonoBehaviour
{
	public BasicEffect	m_WinEffect;
	public Vector3		m_CameraOffset;
	public AudioMix  	m_WinAudioMix;

	public void OnEnable()
	{
		Messenger.AddListener(gameObject, "Success", OnSuccess);
		Messenger.AddListener(gameObject, "Restart", OnRestart);
	}
	
	public void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "Success", OnSuccess);
		Messenger.RemoveListener(gameObject, "Restart", OnRestart);
	}
	
	public void OnSuccess()
	{
		transform.rotation = Quaternion.identity;
		if (null != m_WinEffect) {
			BasicEffect.PlayEffect(gameObject, m_WinEffect);
		}
		if (null != m_WinAudioMix) {
			// The mix is copied into a local because Broadcast takes it by ref, so the call cannot
			// replace the field.
			AudioMix am = m_WinAudioMix;
			Messenger<AudioMix>.Broadcast(AudioMixer.GetAudioMixerGameObject(), "ActivateAudioMix", ref am, false);
		}
		
		Messenger.BroadcastToAllListeners("AudioJukeboxAdvance");
		
		Vector3 cameraCenter	= transform.position + m_CameraOffset;
		// The camera keeps its own depth shifted by the offset's z, rather than taking the
		// object's z.
		cameraCenter.z = Camera.main.transform.position.z + m_CameraOffset.z;
		Messenger<Vector3>.BroadcastToAllListeners("CenterCamera", ref cameraCenter);
	}
	
	void OnRestart()
	{
		// Deactivate the audio mix (immediately),
		if (null != m_WinAudioMix) {
			AudioMix am = m_WinAudioMix;
			bool im = true;
			Messenger<AudioMix, bool>.Broadcast(AudioMixer.GetAudioMixerGameObject(), "DeactivateAudioMix", ref am, ref im, false);
		}
	}
}
