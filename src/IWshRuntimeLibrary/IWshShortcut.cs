using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Declares only FullName and TargetPath of the Windows Script Host shortcut COM interface. The
    /// GUID and DispIds must match that interface's type library. Calls go through IDispatch by
    /// DispId, so the members left out need no vtable slots.
    /// </summary>
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("FullName")]
    [ComImport]
    public interface IWshShortcut
    {
        [DispId(0)]
        string FullName
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1005)]
        string TargetPath
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1005)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // TargetPath is marshaled to COM as a BSTR in both directions.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1005)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
