using System;
using System.Runtime.InteropServices;

namespace PrivateURL
{
    using DISPID = System.Int32;

    /// <summary>
    /// The CERT_NAME_BLOB structure holds the size and the address of an encoded block of bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_NAME_BLOB
    {
        /// <summary>
        /// Length in bytes of the block at pbData.
        /// </summary>
        public Int32 cbData;
        public IntPtr pbData;
    }

    /// <summary>
    /// The structure specifies the address of a container within a cryptographic provider that holds a cryptographic key pair, 
    /// as well as the address of the provider and various other attributes of the key.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CRYPT_KEY_PROV_INFO
    {

    /// <summary>
    /// Strings are marshalled as null-terminated UTF-16 pointers; field order must follow the
    /// native layout because Sequential is used.
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
        public string pwszContainerName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwszProvName;
        public uint dwProvType;
        public uint dwFlags;
        public uint cProvParam;
        /// <summary>
        /// Points to cProvParam native parameter entries; the marshaller does not follow it.
        /// </summary>
        public IntPtr rgProvParam;
        public uint dwKeySpec;
    }
}
