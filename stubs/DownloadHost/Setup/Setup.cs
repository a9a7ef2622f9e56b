// Stand-in for the print assistant's upgrade setup (the installer of a newer version) that the download host serves:
// it installs nothing; it records that it ran, with its name and arguments, in setup.log beside itself.
using System;
using System.IO;

static class Setup
{
    static void Main(string[] args)
    {
        var self = System.Reflection.Assembly.GetEntryAssembly().Location;
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(self), "setup.log"),
            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ran " + Path.GetFileName(self) + " " + string.Join(" ", args) + Environment.NewLine);
    }
}
