// Stand-in for the StandaloneFileBrowser plug-in, the system's folder dialog: it shows the title
// and reads the chosen folder from the next line of standard input.
using System;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            Console.WriteLine(title);
            string folder = Console.ReadLine();
            return string.IsNullOrWhiteSpace(folder) ? new string[0] : new[] { folder.Trim() };
        }
    }
}
