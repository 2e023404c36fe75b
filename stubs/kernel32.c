/* Stand-in for Windows' kernel32.dll: LoadLibraryEx on dlopen. */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

void *LoadLibraryEx(const char *fileName, void *dummy, int flags)
{
	char *path = strdup(fileName), *c;
	void *handle;
	for(c = path; *c; c++)
	{
		if(*c == '\\')
			*c = '/';
	}
	handle = dlopen(path, RTLD_NOW | RTLD_GLOBAL);
	free(path);
	return handle;
}
