/* Stand-in for the .NET Framework runtime's mscoree.dll on a host without Windows.
   GetCORSystemDirectory answers with the stand-in runtime folder: the folder this library lies in,
   where the stand-ins of InstallUtil.exe, regsvcs.exe and ngen.exe are built (see Makefile). */
#include "wide.h"

int GetCORSystemDirectory(wchar16 *buffer, int size, int *length)
{
    char folder[4096];
    own_folder(folder, sizeof folder, "");
    *length = from_utf8(folder, buffer, size);
    return 0;
}
