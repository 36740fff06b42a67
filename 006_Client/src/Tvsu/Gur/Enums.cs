using System;

namespace Tvsu.Gur
{
    /// <summary>
    /// InvalidLevel (1000) sits outside the valid range 1 to 6.
    /// </summary>
    public enum RegistryLevel
    { 
        ComputerPolicies = 1, 
        UserPolicies = 2, 
        DefaultUserPolicies = 3, 
        ComputerPreferences = 4, 
        UserPreferences = 5, 
        DefaultUserPreferences = 6, 
        InvalidLevel = 1000 
    }
     
    /// <summary>
    /// Type of values that are posible to inspect in Windows Regedit.
    /// Documentation http://msdn2.microsoft.com/en-us/library/microsoft.win32.regvaluekind.aspx
    /// </summary>
    public enum RegType
    {
        // Attributes
        ALL = 0,
        /// <summary>
        /// These numbers equal the ones of Microsoft.Win32.RegistryValueKind: String 1, Binary 3,
        /// DWord 4, MultiString 7.
        /// </summary>
        STRING = 1,
        BYTEARRAY = 3,
        INT32 = 4,
        STRINGARRAY = 7,
        UNKNOWN = 1000
    }

}
