// Stands in for the Unity player: starts the game scene, then runs the commands read from standard input.
using System;

namespace GameHost
{
    public static class Program
    {
        public static int Main()
        {
            UnityEngine.Random.InitState(1234);
            Host.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Console.Write(Host.Run(line));
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(line + ": " + e.Message);
                }
            }
            UnityEngine.Engine.ApplicationPause(true);
            UnityEngine.Application.Quit();
            GameServers.Servers.StopAll();
            return 0;
        }
    }
}
