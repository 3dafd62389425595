/*
 * Runs the built program under mono as a child process, pipes in menu choices, and checks both its
 * Russian console output and the task files it leaves behind. The stubs folder is put first on
 * PATH, so a stub schtasks records each scheduled task as a file in the folder named by
 * SCHTASKS_DIR. Every test instance gets its own temporary task folder, and Dispose removes it, so
 * tests share no task state.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Link_AutoStart.Tests
{
    // Each test starts the built Link_AutoStart.exe under mono (as root, which Mono maps to the
    // Administrator role), with its whole input piped at once and ending with "6".
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Goes up five levels from bin/&lt;configuration&gt;/&lt;framework&gt;/ of the test
        /// project to the repository root.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        /// <summary>
        /// The parent of the test output folder is the configuration name, so the program comes
        /// from the same configuration's net48 output.
        /// </summary>
        static readonly string ExeDir = Path.Combine(Root, "src", "Link_AutoStart", "bin",
            new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net48");
        const string TaskName = "OBS (StreamKit) Autostart.bat";

        readonly string tasksDir = Path.Combine(Path.GetTempPath(), "schtasks-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The folder-versus-file test leaves a plain file at this path, so both cases are
            // cleaned up.
            if (Directory.Exists(tasksDir))
                Directory.Delete(tasksDir, true);
            File.Delete(tasksDir);
        }

        string Run(string input)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(ExeDir, "Link_AutoStart.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8
            };
            // Uses the Unix ":" separator so the stub schtasks is found before any real one.
            psi.Environment["PATH"] = Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            psi.Environment["SCHTASKS_DIR"] = tasksDir;
            psi.Environment["LANG"] = "C.UTF-8";
            using var p = Process.Start(psi)!;
            // All input is written and stdin closed first, so the program reads "6" and exits.
            p.StandardInput.Write(input);
            p.StandardInput.Close();
            // Reading starts before the wait, so a full output pipe cannot keep the process from
            // exiting.
            var output = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(30000))
            {
                p.Kill();
                Assert.Fail("the program did not exit");
            }
            Assert.Equal(0, p.ExitCode);
            return output.Result;
        }

        string TaskFile => Path.Combine(tasksDir, TaskName);

        string Task() => File.ReadAllText(TaskFile);

        [Fact]
        public void InvalidChoiceShowsErrorAndMenuAgainThenSixExits()
        {
            string output = Run("9\n6\n");

            Assert.Contains("Неверный ввод. Пожалуйста, введите число от 1 до 6.", output);
            // Splitting on the prompt gives one more piece than it has matches. Two prompts mean
            // the invalid "9" led to a second menu.
            Assert.Equal(2, output.Split("Выберите действие:").Length - 1);
        }

        [Fact]
        public void MenuThreeSchedulesTheBatAtLogon()
        {
            string output = Run("3\n6\n");

            Assert.Contains("Автозапуск настроен.", output);
            // The program appends a backslash path to the forward-slash ExeDir, and the stub
            // stores it as given.
            Assert.Equal("Action: \"" + ExeDir + "/bin\\64bit\\OBS (StreamKit) Autostart.bat\"\n"
                + "Schedule: ONLOGON\nRunLevel: LIMITED\n", Task());

            // A file where the task folder should be makes schtasks fail.
            Directory.Delete(tasksDir, true);
            File.WriteAllText(tasksDir, "");

            output = Run("3\n6\n");

            Assert.Contains("Не удалось настроить автозапуск.", output);
            Assert.DoesNotContain("Автозапуск настроен.", output);
        }

        [Fact]
        public void MenuFourSetsHighestRunLevelAndMenuThreeDropsIt()
        {
            Run("4\n6\n");
            Assert.Contains("RunLevel: HIGHEST", Task());

            Run("3\n6\n");
            Assert.Contains("RunLevel: LIMITED", Task());
        }

        [Fact]
        public void MenuFiveRemovesTheTask()
        {
            Run("3\n6\n");
            Assert.True(File.Exists(TaskFile));

            string output = Run("5\n6\n");

            Assert.Contains("Автозапуск удалён.", output);
            Assert.False(File.Exists(TaskFile));

            // The task was already removed, so this second removal must report failure.
            output = Run("5\n6\n");

            Assert.Contains("Не удалось удалить автозапуск.", output);
            Assert.DoesNotContain("Автозапуск удалён.", output);
        }
    }
}
