/* Stand-in for the engine's native engine.dll: the running Windows version as text. */
#include <windows.h>
#include <stdio.h>

NTSTATUS NTAPI RtlGetVersion(OSVERSIONINFOW *info);

__declspec(dllexport) BSTR WINAPI GetOSDisplayString(void)
{
    OSVERSIONINFOW info = { sizeof(info) };
    WCHAR text[200];
    RtlGetVersion(&info);
    _snwprintf(text, 199, L"Windows %lu.%lu.%lu%ls%ls", info.dwMajorVersion, info.dwMinorVersion,
               info.dwBuildNumber, info.szCSDVersion[0] ? L" " : L"", info.szCSDVersion);
    text[199] = 0;
    return SysAllocString(text);
}
