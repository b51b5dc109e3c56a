/*
 * Wraps one WMI share object as a name, a server and a UNC path; for example, share docs on srv
 * gets \\srv\docs\. A null object leaves every property null.
 */
using System.Management;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer
{
    public sealed class NetworkShare
    {
        public NetworkShare( ManagementObject obj )
        {
            if ( obj == null ) return;
            Name = obj.Properties["Name"].Value.ToString();
            Root = obj.Path.Server;
            Path = string.Format( @"\\{0}\{1}\", Root, Name );
        }

        public string Name { get; set; }

        public string Path { get; set; }

        public string Root { get; set; }

        public object Type { get; set; }
    }
}
