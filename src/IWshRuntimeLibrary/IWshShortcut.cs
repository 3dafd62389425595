/*
 * Declares a COM dispatch interface for a shell shortcut object, so managed code can set the
 * shortcut's target, arguments, working directory and icon as strings and then call Save. Each
 * call is bound through IDispatch by the dispatch ID on the member, not by position in the
 * interface.
 */
namespace IWshRuntimeLibrary
{
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The GUID identifies the COM interface, and TypeIdentifier lets the runtime treat it as the
    /// same type as any interface with that GUID. FullName is the default member, which matches its
    /// DispId 0.
    /// </summary>
    [TypeIdentifier, DefaultMember("FullName"), Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShortcut
    {
        [DispId(0)]
        string FullName
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1000)]
        string Arguments
        {
            // Every string crosses the COM boundary as a BSTR, both as a return value and as the
            // in-only setter parameter.
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1000)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1000)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(0x3eb)]
        string IconLocation
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3eb)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3eb)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(0x3ed)]
        string TargetPath
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ed)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ed)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1007)]
        string WorkingDirectory
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1007)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1007)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Program sets TargetPath, Arguments, WorkingDirectory and IconLocation first, and calls
        /// Save last.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x7d1)]
        void Save();
    }
}
