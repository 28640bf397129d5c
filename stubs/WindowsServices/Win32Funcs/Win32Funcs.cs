// Stand-in for the Windows shell (ShellExecute) and the service control manager that the tray control
// (011 FVTaskBar) calls through Win32Funcs. Only the members 011 calls.
// - ShellExecute starts the named program if it is there (mono for a .exe, the desktop's opener otherwise)
//   and reports it missing otherwise.
// - Services are the stand-in programs named by ImagePath under HKLM\SYSTEM\CurrentControlSet\Services\<name>
//   (settings/registry/011-taskbar.reg). A service is running while a mono process runs its program (found
//   in /proc); start runs the program, stop sends it SIGTERM, and a custom control code is written to
//   <name>.control beside the program, where the service program picks it up.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;
using Microsoft.Win32;

public static class Win32Funcs
{
    const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";

    // Services asked to stop whose process still runs: StopPending until it is gone.
    static readonly HashSet<string> stopRequested = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public static bool ShellExecute(string folder, string file, string title, string parameters)
    {
        string path = Path.Combine(folder, file).Replace('\\', Path.DirectorySeparatorChar);
        try
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            ProcessStartInfo psi = path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ?
                new ProcessStartInfo("mono", "\"" + path + "\" " + parameters) : new ProcessStartInfo(path, parameters);
            psi.UseShellExecute = !path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase);
            psi.WorkingDirectory = Path.GetDirectoryName(path);
            Process.Start(psi).Dispose();
            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show(title + " could not be started: " + path + "\r\n" + ex.Message, title);
            return false;
        }
    }

    public static ServiceControllerStatus GetServiceStatus(string serviceName)
    {
        lock (stopRequested)
        {
            if (ServiceProcesses(serviceName).Length == 0)
            {
                stopRequested.Remove(serviceName);
                return ServiceControllerStatus.Stopped;
            }
            return stopRequested.Contains(serviceName) ? ServiceControllerStatus.StopPending : ServiceControllerStatus.Running;
        }
    }

    public static bool StartService(string serviceName, out string response)
    {
        string image = ImagePath(serviceName);
        response = "Start requested";
        if (image == null)
            response = "The specified service does not exist as an installed service.";
        else if (ServiceProcesses(serviceName).Length > 0)
            response = "An instance of the service is already running.";
        else if (!File.Exists(image))
            response = "The system cannot find the file specified: " + image;
        else
        {
            // setsid: the service outlives the program that started it, as a Windows service does.
            ProcessStartInfo psi = new ProcessStartInfo("setsid", "mono \"" + image + "\"");
            psi.UseShellExecute = false;
            psi.WorkingDirectory = Path.GetDirectoryName(image);
            Process.Start(psi).Dispose();
            return true;
        }
        return false;
    }

    public static bool StopService(string serviceName, out string response)
    {
        int[] pids = ServiceProcesses(serviceName);
        response = "Stop requested";
        if (pids.Length == 0)
        {
            response = "The service has not been started.";
            return false;
        }
        lock (stopRequested)
            stopRequested.Add(serviceName);
        foreach (int pid in pids)
            Process.Start("kill", "-TERM " + pid).WaitForExit();
        return true;
    }

    public static bool ServiceCommand(string serviceName, int command, out string response)
    {
        response = "Command sent";
        if (ServiceProcesses(serviceName).Length == 0)
        {
            response = "The service has not been started.";
            return false;
        }
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(ImagePath(serviceName)), serviceName + ".control"), command.ToString());
        return true;
    }

    /// <summary>The installed services whose DependOnService names serviceName.</summary>
    public static ServiceController[] GetServiceDependents(string serviceName)
    {
        List<ServiceController> dependents = new List<ServiceController>();
        using (RegistryKey services = Registry.LocalMachine.OpenSubKey(ServicesKey))
        {
            if (services != null)
                foreach (string name in services.GetSubKeyNames())
                    using (RegistryKey service = services.OpenSubKey(name))
                    {
                        string[] dependsOn = service.GetValue("DependOnService") as string[];
                        if (dependsOn != null && dependsOn.Contains(serviceName, StringComparer.OrdinalIgnoreCase))
                            dependents.Add(new ServiceController(name));
                    }
        }
        return dependents.ToArray();
    }

    static string ImagePath(string serviceName)
    {
        using (RegistryKey service = Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + serviceName))
        {
            return (service == null) ? null : service.GetValue("ImagePath") as string;
        }
    }

    // The mono processes running the service's program.
    static int[] ServiceProcesses(string serviceName)
    {
        string image = ImagePath(serviceName);
        if (image == null)
            return new int[0];
        string program = Path.GetFileName(image);
        List<int> pids = new List<int>();
        foreach (string dir in Directory.GetDirectories("/proc"))
        {
            int pid;
            if (!int.TryParse(Path.GetFileName(dir), out pid))
                continue;
            try
            {
                string[] args = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0');
                if (Path.GetFileName(args[0]).StartsWith("mono") && args.Skip(1).Any(a => Path.GetFileName(a) == program))
                    pids.Add(pid);
            }
            catch (Exception)
            {
            }
        }
        return pids.ToArray();
    }
}
