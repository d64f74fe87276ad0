/*
 * Stand-in for the two pieces of the Windows shell that MainForm.EditLadderProgram uses, which are
 * not available here. Built into stubs/bin/libuser32.so by stubs/hosts.sh and loaded with LD_PRELOAD.
 *
 * - The shell's "open" association for ladder files: Process.Start("<temp>/<name>.ldr") asks the shell
 *   to open the document in its editor and returns the editor's process. Mono's shell execute first
 *   runs the file itself, so here a .ldr document counts as runnable and running it runs the ladder
 *   editor named by $LADDER_EDITOR with the file as its argument.
 * - user32.dll's SetForegroundWindow (VallaRio.Win32), found by Mono as libuser32.so: there is no
 *   window manager to ask, so it reports success.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

static int is_ladder_file(const char *path)
{
	size_t length = path ? strlen(path) : 0;
	return length > 4 && strcasecmp(path + length - 4, ".ldr") == 0 && getenv("LADDER_EDITOR") != NULL;
}

int access(const char *path, int mode)
{
	int (*real_access)(const char *, int) = dlsym(RTLD_NEXT, "access");
	if (is_ladder_file(path) && (mode & X_OK))
		return real_access(path, (mode & ~X_OK) | R_OK);
	return real_access(path, mode);
}

int execve(const char *path, char *const argv[], char *const envp[])
{
	int (*real_execve)(const char *, char *const[], char *const[]) = dlsym(RTLD_NEXT, "execve");
	if (is_ladder_file(path))
	{
		char *const editor_argv[] = { getenv("LADDER_EDITOR"), (char *)path, NULL };
		return real_execve(editor_argv[0], editor_argv, envp);
	}
	return real_execve(path, argv, envp);
}

int SetForegroundWindow(void *window)
{
	return 1;
}
