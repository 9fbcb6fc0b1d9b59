using System;
using System.Runtime.InteropServices;

// The Windows Installer types the bindings in Instsrvi.Interop.cs name. Nothing in the service
// reads their members, so each enum is declared bare; the values are the native 32-bit codes.

/// <summary>
/// Callback that receives installer messages once registered through MsiSetExternalUI.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Auto)]
internal delegate int InstallUIHandler(IntPtr context, uint messageType, string message);

/// <summary>
/// The native FILETIME a summary information property carries.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct MsiFileTime
{
    public uint dwLowDateTime;
    public uint dwHighDateTime;
}

internal enum MSIDBERROR { }

internal enum InstallerResult { }

internal enum INSTALLUI_HANDLER { }

internal enum INSTALLLEVEL { }

internal enum INSTALLLOGATTRIBUTES { }

internal enum INSTALLLOGMODE { }

internal enum INSTALLMESSAGE { }

internal enum INSTALLMODE { }

internal enum REINSTALLMODE { }

internal enum USERINFOSTATE { }

internal enum FEATUREVALIDSTATES { }

internal enum MSIADVERTISEOPTIONFLAGS { }

internal enum MSIASSEMBLY_MSIASSEMBLYINFO { }

internal enum MSIASSIGNMENTTYPE { }

internal enum MSICOLINFO { }

internal enum MSICONDITION { }

internal enum MSICOSTTREE { }

internal enum MSIDBSTATE { }

internal enum MSIINSTALLCONTEXT { }

internal enum MSIINSTALLTYPE { }

internal enum MSIMODIFY { }

internal enum MSIOPENPACKAGEFLAGS { }

internal enum MSIRUNMODE { }

internal enum MSITRANSFORM_ERROR { }

internal enum MSITRANSFORM_VALIDATE { }

internal enum MSIVIEWERROR { }

internal enum MSI_SUMMARYINFO_PROPERTIES { }

internal enum OpenFlags { }

