/*
 * Requests scene index 1 from every Update, so this scene lasts only until that load takes effect.
 */
using UnityEngine;

public class SplashScreen : MonoBehaviour {

	void Start () {
	
	}

	void Update () {
		Application.LoadLevel(1);
	}
}
