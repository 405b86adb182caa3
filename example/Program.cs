using System;
using System.IO;
using UnityEngine;

// The host: builds the scene with the levels file given as the argument, then runs one typed
// command a line until Escape quits the game or the input ends.
var scene = new GameScene(File.ReadAllText(args[0]));
bool quit = false;
Application.quitting += () => quit = true;
Console.WriteLine("Press any key to start: key Space");
string line;
while (!quit && (line = Console.ReadLine()) != null)
{
    var output = scene.Run(line);
    if (output != "")
        Console.WriteLine(output.TrimEnd());
}
Console.WriteLine(quit ? "quit" : "end of input");
