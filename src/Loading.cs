using UnityEngine;

public class Loading : MonoBehaviour {
	
	private AsyncOperation loading;

    public Loading() {}

	// Use this for initialization
	private void Awake() {
	
	}
	
	// Use this for initialization
	private void Start () {
		string sceneName = "scenelist";
		// Loading begins as soon as this object starts; nothing else is needed to trigger it.
		loading = Application.LoadLevelAsync(sceneName);
	}
	
	// Update is called once per frame
	private void Update () {
		if (loading.isDone) {
			
		}
	}
}
