/*
 * Console menu for OBS that first makes sure it runs with administrator rights, then loops until
 * the user picks option 6. One path creates a shortcut next to the program through a COM shell
 * object. It then either sets or clears a per-user compatibility flag that makes obs64.exe run
 * elevated. The other options add or delete a logon-time scheduled task that runs a batch file,
 * through RunCmd, which starts schtasks hidden and judges success by its exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using IWshRuntimeLibrary;
using Microsoft.Win32;

namespace Link_AutoStart
{
    internal class Program
    {
        static void Main(string[] args)
        {
            // --elevated marks the copy started by RestartAsAdmin, so that copy shows the menu
            // even if the admin check still fails, rather than relaunching again.
            bool elevated = false;
            foreach (var a in args)
                if (a == "--elevated")
                    elevated = true;

            if (!IsRunAsAdmin() && !elevated)
            {
                // Перезапуск с правами администратора
                RestartAsAdmin();
                // The first process ends here whether or not the relaunch started, and only the
                // new process runs the menu.
                return;
            }

            while (true)
            {
                Console.Clear();
                Console.WriteLine("=========================================================");
                Console.WriteLine("   Выберите действие:");
                Console.WriteLine("=========================================================");
                Console.WriteLine();
                Console.WriteLine("   1. Создать ярлык OBS (запуск без прав администратора)");
                Console.WriteLine("   2. Создать ярлык OBS (запуск с правами администратора)");
                Console.WriteLine("   3. Настроить автозапуск OBS при входе (без прав администратора)");
                Console.WriteLine("   4. Настроить автозапуск OBS при входе (с правами администратора)");
                Console.WriteLine("   5. Удалить автозапуск OBS");
                Console.WriteLine("   6. Выход");
                Console.WriteLine();
                Console.Write("Введите номер опции (1-6): ");

                // ReadLine returns null at end of input, and null matches no case, so it falls to
                // default.
                string choice = Console.ReadLine();

                switch (choice)
                {
                    case "1":
                        CreateShortcut(false);
                        break;
                    case "2":
                        CreateShortcut(true);
                        break;
                    case "3":
                        SetupAutostart(false);
                        break;
                    case "4":
                        SetupAutostart(true);
                        break;
                    case "5":
                        RemoveAutostart();
                        break;
                    case "6":
                        return;
                    default:
                        Console.WriteLine("Неверный ввод. Пожалуйста, введите число от 1 до 6.");
                        Pause();
                        break;
                }
            }
        }

        static bool IsRunAsAdmin()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        static void RestartAsAdmin()
        {
            string exe = Process.GetCurrentProcess().MainModule.FileName;
            // The runas verb is what asks Windows for elevation, and verbs work only with
            // UseShellExecute true.
            var psi = new ProcessStartInfo(exe, "--elevated")
            {
                UseShellExecute = true,
                Verb = "runas"
            };
            try
            {
                // If the user declines the elevation prompt, Process.Start throws, and the catch
                // reports the failure.
                Process.Start(psi);
            }
            catch
            {
                Console.WriteLine("Не удалось запустить с правами администратора.");
                Pause();
            }
        }

        static void CreateShortcut(bool asAdmin)
        {
            Console.Clear();
            Console.WriteLine("=========================================================");
            Console.WriteLine(asAdmin
                ? "Создание ярлыка OBS (с правами администратора)"
                : "Создание ярлыка OBS (без прав администратора)");
            Console.WriteLine("=========================================================");

            // Both paths hang off the program's own folder. For example, base C:\OBS\ gives
            // C:\OBS\bin\64bit\obs64.exe and C:\OBS\OBS.lnk.
            string targetExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                @"bin\64bit\obs64.exe");
            string lnkPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OBS.lnk");

            // Создаём ярлык через COM
            dynamic shell = Activator.CreateInstance(
                Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
            // The late-bound CreateShortcut result is cast to the dispatch interface, so the
            // property sets below are typed.
            IWshShortcut sc = (IWshShortcut)shell.CreateShortcut(lnkPath);
            sc.TargetPath = targetExe;
            sc.Arguments = "--minimize-to-tray --disable-updater --disable-shutdown-check --disable-missing-files-check";
            // With the example paths, this gives C:\OBS\bin\64bit as the working directory.
            sc.WorkingDirectory = Path.GetDirectoryName(targetExe);
            sc.IconLocation = targetExe;
            sc.Save();

            if (asAdmin)
            {
                // Устанавливаем флаг запуска от имени администратора
                string keyPath = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
                // The Layers key maps a full executable path to compatibility flags. CreateSubKey
                // also creates the key if it is missing.
                using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    key.SetValue(targetExe, "RUNASADMIN");
                }
            }
            else
            {
                // Убираем флаг (если был)
                string keyPath = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
                // OpenSubKey returns null when the key does not exist, hence key?. DeleteValue
                // with false does not throw when there is no value for this path.
                using (var key = Registry.CurrentUser.OpenSubKey(keyPath, true))
                {
                    key?.DeleteValue(targetExe, false);
                }
            }

            Console.WriteLine("Ярлык создан: " + lnkPath);
            Pause();
        }

        static void SetupAutostart(bool asAdmin)
        {
            Console.Clear();
            Console.WriteLine("=========================================================");
            Console.WriteLine(asAdmin
                ? "Настройка автозапуска OBS (с правами администратора)"
                : "Настройка автозапуска OBS (без прав администратора)");
            Console.WriteLine("=========================================================");

            // The task name is the batch file name. RemoveAutostart repeats the same string, so
            // the two must change together.
            string batName = "OBS (StreamKit) Autostart.bat";
            string batPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                @"bin\64bit\OBS (StreamKit) Autostart.bat");

            // Trace: batPath C:\OBS\bin\64bit\OBS (StreamKit) Autostart.bat becomes /TR
            // "\"C:\OBS\...Autostart.bat\"". The inner escaped quotes keep the spaces in the path
            // together. /F replaces an existing task with the same name.
            string args = $"/Create /TN \"{batName}\" /TR \"\\\"{batPath}\\\"\" /SC ONLOGON /F";
            // HIGHEST sets the task's run level to the highest rights the user has.
            if (asAdmin)
                args += " /RL HIGHEST";

            // The success message prints only when schtasks exits with code 0.
            Console.WriteLine(RunCmd("schtasks", args)
                ? "Автозапуск настроен."
                : "Не удалось настроить автозапуск.");
            Pause();
        }

        static void RemoveAutostart()
        {
            Console.Clear();
            Console.WriteLine("=========================================================");
            Console.WriteLine("Удаление автозапуска OBS");
            Console.WriteLine("=========================================================");

            string batName = "OBS (StreamKit) Autostart.bat";
            // /F deletes the task without asking for confirmation.
            Console.WriteLine(RunCmd("schtasks", $"/Delete /TN \"{batName}\" /F")
                ? "Автозапуск удалён."
                : "Не удалось удалить автозапуск.");
            Pause();
        }

        static bool RunCmd(string exe, string args)
        {
            // Redirecting output needs UseShellExecute false, and CreateNoWindow keeps schtasks
            // out of sight.
            var psi = new ProcessStartInfo(exe, args)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The error output is read to its end and shown when schtasks fails; WaitForExit
            // blocks until schtasks ends.
            using (var p = Process.Start(psi))
            {
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    Console.Write(error);
                // The result is true only for exit code 0, and both menu actions choose their
                // message from it.
                return p.ExitCode == 0;
            }
        }

        static void Pause()
        {
            Console.WriteLine();
            Console.WriteLine("Нажмите любую клавишу для продолжения...");
            // ReadKey holds the screen until a key is pressed, so the message is seen before the
            // menu loop calls Console.Clear.
            Console.ReadKey();
        }
    }
}
