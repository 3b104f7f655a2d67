// Starts the mod as MelonLoader would inside the game, then reads commands, one a line, from standard input.
using System;
using GameRoom.Example;

var world = new World();
Console.WriteLine("Commands: load NAME | save | quit | cash N | buy SHOP: ITEM | hold ITEM | stand X Z [YAW [PITCH]] | look YAW PITCH");
Console.WriteLine("          press KEY | down KEY | up KEY | click [X Y] | point X Y | move DX DY | wait SECONDS | print");
string line;
while ((line = Console.ReadLine()) != null)
{
	try
	{
		string said = world.Run(line);
		if (said.Length > 0) Console.WriteLine(said.TrimEnd());
	}
	catch (Exception e)
	{
		Console.WriteLine("error: " + e.Message);
	}
}
