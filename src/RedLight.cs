/*
 * Cycles the attached light through five colours, one per second of accumulated time; e.g. at 7.3
 * seconds the index is 7 % 5 = 2, yellow.
 */
using UnityEngine;

public class RedLight : MonoBehaviour {

    Color[] colors = new Color[]
        {
            Color.red,
            Color.blue,
            Color.yellow,
            Color.green,
            Color.cyan
        };
    private float counter = 0;
	void Update () {
	    counter += Time.deltaTime;
	    int index = (int)counter%colors.Length;
        
        GetComponent<Light>().color = colors[index];
	}
}
