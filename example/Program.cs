// The start: does Unity's part for the scripts, then hands on one typed command a line.
using System;
using UnityEngine;

string server = Environment.GetEnvironmentVariable("GAME_SERVER") ?? "http://127.0.0.1:5080/";
string prefs = Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "playerprefs.txt";
using GameServer.Server gameServer = Game.Start(server, prefs);
Console.WriteLine(Host.Screen());
for (string line; (line = Console.ReadLine()) != null;)
{
    string answer = Game.Command(line);
    if (answer != null) Console.WriteLine(answer);
    Console.WriteLine(Host.Screen());
}
