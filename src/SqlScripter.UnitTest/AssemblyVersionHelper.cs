using System;
using System.Globalization;
using System.Reflection;


public static class AssemblyVersionHelper
{
    /// <summary>
    /// Generate a version banner for the assembly running.
    /// </summary>
    public static string GetVersionBanner()
    {

        Assembly display_assembly = Assembly.GetExecutingAssembly();
        Version v = display_assembly.GetName().Version;
        string name = display_assembly.GetName().Name;
        
        object auxCompany = null;
        System.Object[] attributes = display_assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);

        if (attributes.Length > 0)
        {
            auxCompany = attributes[0];
        }

        string auxCompanyVal = ((AssemblyCompanyAttribute)auxCompany)?.Company ?? "";
        string strVersion = string.Format(CultureInfo.InvariantCulture,$"{name} v{v.Major}.{v.Minor}.{v.Revision}.{v.Build} - {auxCompanyVal}");

        return strVersion;
    }
}
