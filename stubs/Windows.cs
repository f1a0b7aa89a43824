// Stand-in for the Windows SDK types that AMOSNLP names, as sized native structs.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct HINSTANCE__
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct _GUID
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct IUnknown
{
}
