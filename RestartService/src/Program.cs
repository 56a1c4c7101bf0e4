/*
 * Restarts the Windows service named by the first command-line argument: it stops the service
 * unless it is already stopped or stopping, then starts it, and both waits share one 60-second
 * budget.
 */
using System;
using System.ServiceProcess;

namespace RestartService {
    class Program {
        static void Main(string[] args) {
            // With no argument nothing runs and the exit code stays 0.
            if (args.Length > 0)
                RestartService(args[0], 60000);
        }

        public static void RestartService(string serviceName, int timeoutMilliseconds) {
            ServiceController service = new ServiceController(serviceName);
            try {
                int ticksBeforeStop = Environment.TickCount;
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                // Stop is sent only when the service is neither stopped nor stop-pending.
                if (!((service.Status == System.ServiceProcess.ServiceControllerStatus.StopPending)
                    || (service.Status == System.ServiceProcess.ServiceControllerStatus.Stopped))) {
                    Console.Write("Stopping service " + serviceName + " ");
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    Console.WriteLine("DONE");
                }
                // Example: if stopping took 15000 ms of the 60000 ms budget, the start wait gets
                // 45000 ms.
                int ticksAfterStop = Environment.TickCount;
                // count the rest of the timeout
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (ticksAfterStop - ticksBeforeStop));

                Console.Write("Starting service " + serviceName + " ");
                // If the stop wait timed out, Start throws and the catch reports it.
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                Console.WriteLine("DONE");
            } catch (Exception e) {
                // The restart did not happen: say why and exit with an error code.
                Console.WriteLine("FAILED: " + e.Message);
                // The failure is recorded in the exit code, so Main still returns normally.
                Environment.ExitCode = 1;
            }
        }
    }
}
