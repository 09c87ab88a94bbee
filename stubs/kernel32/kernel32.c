/*
 * Stand-in for the part of Windows' kernel32.dll that the tool calls, built as libkernel32.so,
 * which Mono loads for [DllImport("kernel32.dll")]: CloseHandle, which releases the logon tokens
 * that the advapi32 stand-in's LogonUser hands out.
 */
#include <stdlib.h>

int CloseHandle(void *handle)
{
	if (!handle)
		return 0;
	free(handle);
	return 1;
}
