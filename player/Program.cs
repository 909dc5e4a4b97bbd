// The start program: does the engine's part. It loads the game, runs its start-up methods
// (GameBootstrap.Boot), then runs frames from the commands typed on standard input.
using System;
using UnityEngine;

Engine.Boot(args, typeof(GameBootstrap).Assembly);
string line;
while ((line = Console.ReadLine()) != null && Engine.Execute(line)) { }
