using System;

// The start: plays the host's part and runs the game headless.
static class Program
{
    static int Main(string[] args)
    {
        Console.WriteLine("The game's start scene is not in the build yet (see README: Not yet in the build).");
        return 0;
    }
}
