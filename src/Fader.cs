/*
 * FadeIn and FadeOut only log their names in debug builds; fadetime is exposed but unused.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class Fader : MonoBehaviour {
	
	public float fadetime;

	void Start () {
		
	}
	
	void Update () {
		
	}
	
	public void FadeIn(){
		if(Debug.isDebugBuild) Debug.Log("FadeIn");
	}
	
	public void FadeOut(){
		if(Debug.isDebugBuild) Debug.Log("FadeOut");
	}	
}
