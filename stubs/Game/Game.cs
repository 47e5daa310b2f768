// Stand-in for the game, a Windows program that can't run here, and for the Windows components
// installer (vc_redist.x64.exe). It prints the arguments it got and, given -UserDir="…", writes them
// one a line to arguments.txt in that folder, then exits 0.
using System;
using System.IO;

static class Game
{
    static void Main(string[] args)
    {
        Console.WriteLine(string.Join(" ", args));
        foreach (var arg in args) if (arg.StartsWith("-UserDir=")) File.WriteAllLines(Path.Combine(arg.Substring(9), "arguments.txt"), args);
    }
}
