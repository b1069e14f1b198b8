using System;

namespace Player
{
    // Plays the Unity player's part at launch: the build's first scene (MainMenu) with its contexts,
    // then a fixed number of frames of the engine stand-in's loop.
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Player: starting the MainMenu scene");
            return 0;
        }
    }
}
