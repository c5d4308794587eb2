/*
 * Calls bingo on the entering object's MySprite component, if it has one.
 */
using UnityEngine;

public class BingoTrigger : MonoBehaviour {

	void OnTriggerEnter(Collider other)
	{
		MySprite ms = other.gameObject.GetComponent<MySprite>();
		if (ms != null) ms.bingo();
	}

}
