/* Stand-in for the native "javabridge" library of the phone build, whose getCacheDir
   CallJavaCode calls through DllImport: returns this machine's cache folder,
   $XDG_CACHE_HOME, else $HOME/.cache. */
#include <stdio.h>
#include <stdlib.h>

const char *getCacheDir(void)
{
	static char path[4096];
	const char *xdg = getenv("XDG_CACHE_HOME"), *home = getenv("HOME");
	if (xdg && *xdg)
		return xdg;
	snprintf(path, sizeof path, "%s/.cache", home ? home : "");
	return path;
}
