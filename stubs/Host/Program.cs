// Stand-in for the host application, which cannot be had here: it loads the plug-in through the
// interface assembly's loader, as the host does, calls it once and disposes it.
using System;
using Fenvaza.Interface.v1.ApplicationLogger;
using Fenvaza.Interface.v1.Factory;

namespace Fenvaza.Host
{
    class ConsoleLogger : IApplicationLogger
    {
        public void Log(string message) => Console.WriteLine("[log] " + message);

        public void LogError(string message, Exception exception) => Console.WriteLine($"[error] {message} {exception?.Message}");
    }

    static class Program
    {
        /// <summary>Arguments: the plug-in's path, then the application access token (none: an empty one).</summary>
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono Host.exe PATH/Fenvaza.Pathfinder.dll [ACCESS_TOKEN]");
                return 2;
            }

            using (var fenvaza = FenvazaFactory.Create(args[0], new ConsoleLogger()))
            {
                var about = fenvaza.About;
                Console.WriteLine($"About: {about.FenvazaName} {about.FenvazaVersion} for {about.ApplicationName} {about.ApplicationVersion}, id {about.Id}, detector models: {string.Join(", ", about.DetectorModels)}");

                var healthCheck = fenvaza.HealthCheck;
                Console.WriteLine($"Health: {healthCheck.Status} - {healthCheck.Hint}");
                healthCheck.StatusChanged += (sender, e) => Console.WriteLine($"Health status changed: {healthCheck.Status}");
                healthCheck.HintChanged += (sender, e) => Console.WriteLine($"Health hint changed: {healthCheck.Hint}");

                try
                {
                    Console.WriteLine("Access token verified: " + fenvaza.VerifyAccessToken(args.Length > 1 ? args[1] : ""));
                }
                catch (Exception e)
                {
                    Console.WriteLine("Access token check failed: " + e.Message);
                }
                Console.WriteLine("Identity token: " + fenvaza.IdentityToken);

                try
                {
                    Console.WriteLine("Dataset created: " + fenvaza.CreateDataset().Id);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Dataset refused: " + e.Message);
                }
            }
            return 0;
        }
    }
}
