// Stand-in for an application that LaunchPad downloads and starts: it records where it runs from
// and the arguments it was given in standin-launches.txt in the temporary folder.
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        string line = DateTime.Now.ToString("s") + " " + Environment.CurrentDirectory + " " + string.Join(" ", args);
        File.AppendAllText(Path.Combine(Path.GetTempPath(), "standin-launches.txt"), line + Environment.NewLine);
        Console.WriteLine(line);
    }
}
