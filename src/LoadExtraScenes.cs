/*
 * Loads a list of scenes one after another after a start delay, skipping any named in
 * MakeSingleton._LoadedSingletons, then broadcasts DoneLoading; with an empty list it instead
 * loads the next streaming level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadExtraScenes : MonoBehaviour
{
	public string[]				m_Scenes;
	public bool					m_Additive = true;
	
	private AsyncOperation[]	m_Loads;
	public float 				m_Delay = 0.0f;

	void Start ()
	{
		m_Loads = new AsyncOperation[m_Scenes.Length];
		
		StartCoroutine(CheckLoad());
	}
	
	private IEnumerator CheckLoad()
	{
		yield return new WaitForSeconds(m_Delay);
		
		if (m_Scenes.Length > 0) {
			bool Loop = true;
			GameObject WaitingPanelObj = null;
			
			// Polled every 0.25 s. Each pass walks the list in order and stops at the first scene
			// it starts or that is still loading; with A and B, one pass starts A, later passes
			// stop at A until it is done, then B is started, and the pass that finds B done
			// reaches the last index.
			while (Loop) {
				
				for (int index = 0; index < m_Scenes.Length; ++index) {
					
					if (MakeSingleton._LoadedSingletons.Contains(m_Scenes[index])) {
						// Don't load singletons that are loaded again.
					} else { 
						if (null == m_Loads[index]) {
							if (m_Additive) {
								m_Loads[index] = Application.LoadLevelAdditiveAsync(m_Scenes[index]);
							} else {
								m_Loads[index] = Application.LoadLevelAsync(m_Scenes[index]);
							}
							break; // load one at a time
						} else {
							if (!m_Loads[index].isDone || Application.isLoadingLevel) {
								break;
							}
						}
					}
					
					if (index == m_Scenes.Length - 1) {
						if (null != WaitingPanelObj) {
							WaitingPanelObj.GetComponent<UIPanel>().Dismiss();
						}
						
						Loop = false;
						Messenger.BroadcastToAllListeners("DoneLoading");
					}
				}
				
				yield return new WaitForSeconds(0.25f);
			}
		} else {
			int NextLevel					= StreamingLevels.GetNextLevelIndex();
			string LevelName				= StreamingLevels.GetNameFromIndex(NextLevel);
			StreamingLevels.loadedLevel		= NextLevel;
			StreamingLevels.loadedLevelName	= LevelName;
			
			if (LevelName.Length > 0) {
				Application.LoadLevelAsync(LevelName);
			} else {
				Application.LoadLevelAsync(NextLevel);
			}
		}
	}
}
