/* Stand-in for the engine's native DTCommonRes.dll: the licence and update checks refuse, as the
   EngineLib stand-in's CheckActivation does, and the SPTD layer reports itself present. */
#include <windows.h>

/* TCheckingResultInfo as stubs/EngineLib declares it. Its array fields carry no MarshalAs, so they are
   marshalled by default as SAFEARRAY pointers; a null pointer reaches managed code as a null array. */
typedef struct
{
    int Result;
    int IsSuccessResult;
    int NewVersionAvailable;
    SAFEARRAY *Message;
    SAFEARRAY *OfferText;
    int FeaturesCount;
    SAFEARRAY *FeaturesStates;
} TCheckingResultInfo;

enum { lcrNotActivated = 9 };

typedef void (__cdecl *EndCommandDelegate)(void);
typedef void (__cdecl *ResultDelegate)(TCheckingResultInfo *result);

static void Refuse(EndCommandDelegate onEnd, ResultDelegate onResult)
{
    TCheckingResultInfo result = { lcrNotActivated, 0, 0, NULL, NULL, 0, NULL };
    if (onResult)
        onResult(&result);
    if (onEnd)
        onEnd();
}

__declspec(dllexport) void WINAPI CheckLicenseOwnWaitCommand(HWND handle, IUnknown *engine,
                                                              EndCommandDelegate onEnd, ResultDelegate onResult)
{
    Refuse(onEnd, onResult);
}

__declspec(dllexport) void WINAPI CheckForUpdateCommandAsync(HWND handle, IUnknown *engine,
                                                              EndCommandDelegate onEnd, ResultDelegate onResult)
{
    Refuse(onEnd, onResult);
}

__declspec(dllexport) BOOL WINAPI CheckSPTDInstallation(HWND handle, IUnknown *engine, BOOL *reboot)
{
    *reboot = FALSE;
    return TRUE;
}
