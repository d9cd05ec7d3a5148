/*
 * Waits sceneTime seconds after startup, then loads level nextAct.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public partial class autoAct : MonoBehaviour {
	
	public void  nexT (){Application.LoadLevel(nextAct);}

	public IEnumerator Start () {
		// Uses scaled game time, so pausing timeScale delays loading.
		yield return new WaitForSeconds (sceneTime);
		nexT();
	}
	
	public void Update() {

	}
}
