/*
 * Debug panel: one button asks the native javabridge library for a cache directory and shows it as
 * its own label, another calls a static Java test method; OnJavaMessage overwrites that same label
 * with any string sent back.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class CallJavaCode : MonoBehaviour {

	[DllImport("javabridge")]
	private static extern System.IntPtr getCacheDir();

    private string cacheDir = "Push to get cache dir";
	
	private void OnGUI() {
		if (GUI.Button(new Rect(15, 125, 450, 100), cacheDir)) {
			System.IntPtr nativeString = getCacheDir();
			// Reads the returned native pointer as an ANSI C string.
			string cachePath = Marshal.PtrToStringAnsi(nativeString);
			cacheDir = cachePath;
		}

		if (GUI.Button(new Rect(15, 250, 450, 100), "Test222")) {
			AndroidJavaClass javaClass = new AndroidJavaClass("com.bratator.coinrush.Bridge");
			if (javaClass == null) {
				cacheDir = "error 1";
                return;
			}
            
			javaClass.CallStatic("test");
		}
	}

    private void OnJavaMessage(string msg)
    {
        cacheDir = msg;
    }
}
