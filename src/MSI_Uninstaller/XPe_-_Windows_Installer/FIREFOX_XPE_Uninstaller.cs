/*
 * Uninstalls a virtualized browser package in one pass. It runs Windows Installer to remove the
 * virtualization agent package and waits for it to finish. Only when that run returns 3010
 * (success, reboot required) does it go on to delete the application folder, each profile's Start
 * menu folder for it and its registry node. Each cleanup step swallows its own errors, so one
 * failed step leaves the later ones running.
 */
using System;
using System.Diagnostics;
using System.Management;
using Microsoft.Win32;
using System.IO;

namespace EclipseUninstaller
{
    class Program
    {
        static void Main(string[] args)
        {
            string programFilesDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string systemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);

            //UNINSTALL SWV Agent
            Process p1 = new Process();
            p1.StartInfo.FileName = Path.Combine(systemDir, "msiexec.exe");
            // /x removes the product by package path, and REBOOT=ReallySuppress stops msiexec from
            // restarting, so the cleanup below can run before any reboot.
            p1.StartInfo.Arguments = "/x \"" + programFilesDir + "\\MellaDor\\Firefox - IXVEVO Virtual Browser Edition\\SVS\\Software_Virtualization_Agent.msi\" DELETE_LAYERS=1 REBOOT=ReallySuppress";
            p1.StartInfo.UseShellExecute = false;
            p1.StartInfo.RedirectStandardOutput = false;
            p1.Start();
            p1.WaitForExit();

            // All the remaining cleanup, including the Start menu and registry steps, sits inside
            // this branch, so any other exit code, 0 included, skips it.
            if (p1.ExitCode == 3010)
            {
                string[] subDirectories;
                subDirectories = Directory.GetDirectories(programFilesDir + "\\MellaDor\\Firefox - IXVEVO Virtual Browser Edition");
                foreach (string subDirs in subDirectories)
                {
                    try 
                    {
                        // Each subfolder is first deleted through its WMI Win32_Directory object;
                        // a failure on one is ignored and the next is tried before the recursive
                        // delete below.
                        string subDirPath = string.Format("win32_Directory.Name='{0}'", subDirs);
                        using (ManagementObject win32_Dir = new ManagementObject(subDirPath))
                        {
                        win32_Dir.Get();
                        win32_Dir.Delete();
                        win32_Dir.Dispose();
                        }
                    }
                    catch{}
                }
            //Remove Application
            try { Directory.Delete(programFilesDir + "\\MellaDor\\Firefox - IXVEVO Virtual Browser Edition", true);}
            catch{}

            //Remove All Start menu Links
            try
            {
                //get start menu directory
                string startMenuDir = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                startMenuDir = startMenuDir.Substring(startMenuDir.LastIndexOf("\\"));
                //get Programs in startmenu
                string startMenuProgramsDir = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                startMenuProgramsDir = startMenuProgramsDir.Substring(startMenuProgramsDir.LastIndexOf("\\"));

                //get all Profile directories
                string allUsersDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string userName = Environment.UserName;
                int ind = allUsersDir.LastIndexOf(userName);
                allUsersDir = allUsersDir.Substring(0, ind);
                subDirectories = Directory.GetDirectories(allUsersDir);
                foreach (string subDirs in subDirectories)
                {
                    if (Directory.Exists(subDirs + startMenuDir + "\\" + startMenuProgramsDir + "\\" + "Firefox - IXVEVO Virtual Browser Edition"))
                    {
                        Directory.Delete(subDirs + startMenuDir + "\\" + startMenuProgramsDir + "\\" + "Firefox - IXVEVO Virtual Browser Edition", true);
                    }

                }
            }
            catch{}

            //REMOVE THE NODE UNDER HKEY_LOCAL_MACHINE\SOFTWARE\Altiris
            RegistryKey localRegKey;
            localRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Altiris", true);
            // GetSubKeyNames returns an array, so deleting a subkey inside the loop does not
            // disturb it; the name match is case-sensitive.
            foreach (String keyName in localRegKey.GetSubKeyNames())
            {
                try
                {
                    if (keyName == "FireFox")
                    {
                        localRegKey.DeleteSubKeyTree(keyName);
                    }
                }
                catch (Exception ex)
                {}
            }

            localRegKey.Close();
            }
        }
    }
}
