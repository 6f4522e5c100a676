using System;
using System.Diagnostics;
using System.Globalization;

namespace Core {
internal class ProcessLauncher {
    static bool IsPortForwarded(string ports) {
        try {
            // Run netsh command to check port forwarding configuration
            string args = "interface portproxy show all";
            var processInfo = new ProcessStartInfo("netsh", args) {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            var process = new Process { StartInfo = processInfo };
            process.Start();

            // Read the output from the command
            string output = process.StandardOutput.ReadToEnd();
            // Output is read to the end before waiting, so a large listing cannot fill the pipe
            // and leave both sides waiting.
            process.WaitForExit();

            // Check if the output contains port forwarding rules for the port
            foreach (string line in output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2 && parts[1] == ports) return true; // Listen port column.
            }
            return false;
        } catch (Exception ex) {
            Console.WriteLine("Error checking port forwarding: " + ex.Message);
            return false;
        }
    }

    static bool IsValidPort(string ports) {
        // NumberStyles.None rejects signs, spaces and separators, so "+80" or " 80" fail; only 1
        // to 65535 passes.
        return int.TryParse(ports, NumberStyles.None, CultureInfo.InvariantCulture, out var port) && port > 0 && port <= 65535;
    }

    public static void LaunchWithCount(string ports, int portNumber) {
        if (!IsValidPort(ports)) {
            Console.WriteLine($"Port {ports} is not a valid port. Skipping...");
            return;
        }

        if (IsPortForwarded(ports)) {
            Console.WriteLine($"Port {ports} is already forwarded. Skipping...");
            return;
        }

        // Command to forward port on default router
        try {
            // The command to forward traffic on the given port to the target IP (in this case, localhost)
            string args = $"interface portproxy add v4tov4 listenport={ports} connectport={portNumber} connectaddress=127.0.0.1";

            // Start the process with elevated privileges
            var processInfo = new ProcessStartInfo("netsh", args) {
                RedirectStandardOutput = false,
                RedirectStandardError = false,
                UseShellExecute = true,
                CreateNoWindow = true,
                Verb = "runas" // Request elevation (Run as Administrator)
            };

            var process = new Process { StartInfo = processInfo };
            process.Start();
            // Neither stream is read here; the exit code decides which message prints.
            process.WaitForExit();
            if (process.ExitCode != 0) {
                Console.WriteLine($"Port forwarding for port {ports} failed with exit code {process.ExitCode}.");
                return;
            }

            // Output the result
            Console.WriteLine($"Port forwarding for port {ports} -> {portNumber} has been set up.");

        } catch (Exception ex) {
            Console.WriteLine("Error occurred while forwarding port: " + ex.Message);
        }

    }

    // Command to remove port forwarding from default router
    public static void Launch(string ports) {
        if (!IsValidPort(ports)) {
            Console.WriteLine($"Port {ports} is not a valid port. Skipping...");
            return;
        }

        // Removal proceeds only when a rule listens on this port.
        if (!IsPortForwarded(ports)) {
            Console.WriteLine($"Port {ports} is not forwarded. Skipping removal...");
            return;
        }

        try {
            // The command to remove port forwarding rule for the given port
            string args = $"interface portproxy delete v4tov4 listenport={ports}";

            // Start the process with elevated privileges
            var processInfo = new ProcessStartInfo("netsh", args) {
                RedirectStandardOutput = false,
                RedirectStandardError = false,
                UseShellExecute = true,
                CreateNoWindow = true,
                Verb = "runas" // Request elevation (Run as Administrator)
            };

            var process = new Process { StartInfo = processInfo };
            process.Start();
            process.WaitForExit();

            // Output the result
            Console.WriteLine($"Port forwarding has been removed for port {ports}");

        } catch (Exception ex) {
            Console.WriteLine("Error occurred while removing port forwarding: " + ex.Message);
        }
    }
}

}
