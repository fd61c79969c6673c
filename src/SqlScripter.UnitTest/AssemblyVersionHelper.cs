/*
 * Builds a one-line banner from the executing assembly's name, version numbers and company
 * attribute.
 */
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

        Assembly assembly = Assembly.GetExecutingAssembly();
        Version v = assembly.GetName().Version;
        string name = assembly.GetName().Name;
        // Without a company attribute this is empty, so the banner ends in " - " with nothing
        // after it.
        string company = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "";

        return string.Format(CultureInfo.InvariantCulture,$"{name} v{v.Major}.{v.Minor}.{v.Revision}.{v.Build} - {company}");
    }
}
