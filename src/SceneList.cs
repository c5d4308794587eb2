/*
 * Button handlers that load the named Unity scene for each of the three level choices.
 */
using UnityEngine;

public class SceneList : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	private void LoadLevel(string name){
		Application.LoadLevel(name);
	}
	
	public void OnLevelClickedLasvegas(){
		LoadLevel("las_vegas");
	}
	
	public void OnLevelClickedChina(){
		LoadLevel("china");
	}
	
	public void OnLevelClickedEgypt(){
		LoadLevel("egypt");
	}
}
