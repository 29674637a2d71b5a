using System;
using System.Runtime.InteropServices;
namespace FenveRex.Crypto.Win32
{
    public sealed class CAdvapi32
    {
        #region Methods
        /// <summary>
        /// Inicializa un descriptor de seguridad para que tenga los requisitos 
        /// iniciales de uno relativo.
        /// </summary>
        /// <param name="pSecurityDescriptor">Memoria del descriptor de seguridad a inicializar, reservada por quien llama</param>
        /// <param name="dwRevision">La revisión de la estructura del descriptor de seguridad</param>
        /// <returns>True or False</returns>
        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool InitializeSecurityDescriptor(IntPtr pSecurityDescriptor, uint dwRevision);
        /// <summary>
        /// Establece información en el ACL de descripción seguridad del descriptor seguridad
        /// </summary>
        /// <param name="pSecuritydescriptor">El descriptor a cambiar</param>
        /// <param name="bDaclPresent">DACL presente(True)</param>
        /// <param name="pDacl">La nueva ACL</param>
        /// <param name="bDaclDefaulted">DACL defecto (False)</param>
        /// <returns>True o False</returns>
        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetSecurityDescriptorDacl(IntPtr pSecuritydescriptor, [MarshalAs(UnmanagedType.Bool)]bool bDaclPresent,
            IntPtr pDacl,[MarshalAs(UnmanagedType.Bool)] bool bDaclDefaulted);
        #endregion
    }
}
