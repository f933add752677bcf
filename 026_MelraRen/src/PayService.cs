/*
 * Runs as a hosted background service that starts the terminal connections through the engine on
 * start-up, stops them on shutdown, and deletes old log files once a night in between. StartAsync
 * calls InitAll before starting the base service. StopAsync waits for every task from TerminateAll
 * before stopping the base service. ExecuteAsync checks every two seconds whether the clean-up
 * window has come.
 */
using MelraRen.Core;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace MelraRen
{
    class PayService : BackgroundService
    {
        private readonly ILogger<PayService> Logger;
        private readonly PayServiceSettings Settings;

        public PayService(ILogger<PayService> logger, PayServiceSettings settings)
        {
            Logger = logger;
            Settings = settings;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Logger.LogInformation("LS Pay Service is up and running");

            Stopwatch timer = new Stopwatch();
            timer.Start();

            while(!stoppingToken.IsCancellationRequested)
            {
                if (IsTimeToCleanUp(timer))
                {
                    LogCleanUp();
                    timer.Restart();
                }

                await Task.Delay(2000, stoppingToken);           
            }
        }

        public override Task StartAsync(CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                Logger.LogInformation("LS Pay Service is Starting up");
                Logger.LogInformation("Initiating all terminal connections");
                EngineServiceController.Instance.InitAll();
                // The clean-up loop in ExecuteAsync runs only once the base service is started.
                base.StartAsync(cancellationToken);
            });
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.Run(() => 
            {
                Logger.LogInformation("LS Pay Service is shutting down");
                Logger.LogInformation("Terminating all terminal connections");
                Task.WaitAll(EngineServiceController.Instance.TerminateAll().ToArray());
                base.StopAsync(cancellationToken).Wait();
            });
        }

        private bool IsTimeToCleanUp(Stopwatch timer)
        {
            TimeSpan now = DateTime.Now.TimeOfDay;
            TimeSpan lowerLimit = new TimeSpan(0, 0, 0);
            TimeSpan upperLimit = new TimeSpan(1, 0, 0);

            // True only between 00:00 and 01:00 local time and more than 22 hours after the timer
            // last restarted. For example, if the service starts at 10:00, the first midnight
            // comes after 14 hours and is skipped, and clean-up first runs at 00:00 the following
            // night.
            return lowerLimit <= now && now <= upperLimit && timer.Elapsed > TimeSpan.FromHours(22);
        }

        private void LogCleanUp()
        {
            // The log folder is the assembly's directory, with the file name removed, plus Logs.
            // Every file in it and in its subfolders is checked.
            string localPath = Assembly.GetExecutingAssembly().Location.Replace("MelraRen.dll", "");
            string logsFolder = Path.Combine(localPath, "Logs");
            var files = Directory.GetFiles(logsFolder, "*", SearchOption.AllDirectories);

            foreach (var file in files)
            {
                if (IsTimeToDelete(file))
                {
                    File.Delete(file);
                }
            }
        }

        private bool IsTimeToDelete(string file)
        {
            // The text after the last '-' of the full path, minus .txt, must parse as dd.MM.yyyy;
            // files that don't match are kept. With an interval of 7, a file dated 7 days ago is
            // deleted and one dated 6 days ago is kept; an interval of 1 or less keeps all files.
            string logTimeStamp = file.Split('-').Last().Replace(".txt", "");
            if (Settings.LogCleanupIntervalInDays > 1)
            {
                if (DateTime.TryParseExact(logTimeStamp, "dd.MM.yyyy", null, System.Globalization.DateTimeStyles.None, out var parsedDate))
                {
                    if ((DateTime.Now.Date - parsedDate).TotalDays >= Settings.LogCleanupIntervalInDays)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
