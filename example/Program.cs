/*
 * Example host: dotnet run --project example -- [GAMEFOLDER] (default ./game). Each line of
 * standard input is one frame (see Host); quit or the end of input stops the game.
 */
using System;
using System.IO;
using MonsterGuide.Example;

Host host = new Host(Path.GetFullPath(args.Length > 0 ? args[0] : "game"));
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    foreach (string output in host.Frame(line))
    {
        Console.WriteLine(output);
    }
}

host.Stop();
