using System;
using UnityEngine;

// The host: builds the scene, shows it, then takes "show" and "click PATH" from standard input
// until the input ends or the game quits.
bool quit = false;
Application.quitting += () => quit = true;

Scene.Build();
Scene.Show().ForEach(Console.WriteLine);

string line;
while (!quit && (line = Console.ReadLine()) != null)
{
    line = line.Trim();

    if (line == "show")
    {
        Scene.Show().ForEach(Console.WriteLine);
    }
    else if (line.StartsWith("click "))
    {
        Scene.Click(line.Substring("click ".Length).Trim()).ForEach(Console.WriteLine);
    }
    else if (line != "")
    {
        Console.WriteLine("commands: show, click PATH");
    }
}
