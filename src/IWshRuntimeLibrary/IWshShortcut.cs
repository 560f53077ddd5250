/*
 * Declares the Windows Script Host shortcut COM interface locally as an embedded interop type.
 * TypeIdentifier and the GUID make it equivalent to the COM interface, and members are called by
 * their DispIds. Only the target, icon, full name and Save are exposed.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [ComImport, TypeIdentifier, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [DefaultMember("FullName")]
    public interface IWshShortcut
    {
        
        /// <summary>
        /// The path the shortcut launches.
        /// </summary>
        [DispId(1005)]
        string TargetPath { [return: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)][DispId(1005)] get; [param: In][param: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)][DispId(1005)] set; }

        /// <summary>
        /// The icon source path, which Commit sets to the target executable.
        /// </summary>
        [DispId(1003)]
        string IconLocation { [return: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)][DispId(1003)] get; [param: In][param: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)][DispId(1003)] set; }

        /// <summary>
        /// DispId 0 makes the read-only full path the default member.
        /// </summary>
        [DispId(0)]
        string FullName { [return: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)][DispId(0)] get; }


        /// <summary>
        /// Writes the shortcut to the path given to CreateShortcut.
        /// </summary>
        [DispId(2001)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Save();
        
    }

}
