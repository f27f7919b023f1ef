using System;

namespace Example
{
    /// <summary>
    /// Plays the hosts of the business-rules assembly (transport agent, VSAPI, scheduler) from the command line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- COMMAND ...");
            Console.Error.WriteLine("The host commands come with the issues that join each part of the program.");
            return 2;
        }
    }
}
