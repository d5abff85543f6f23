/*
 * xUnit tests of ThisAddIn's helpers: finding programs, the Settings and About forms, the working
 * folder, interactive and external programs, the helper add-in, path joining, argument parsing and
 * data item name escaping. Programs are bash scripts given ".exe" names and made executable, so
 * the lookups and runs find real files. Several tests change PATH and SOLVERSTUDIO_ variables for
 * the whole process, which relies on the assembly-wide setting that stops tests from running in
 * parallel. Each test starts its own add-in, and dialogs are closed by Dialogs, which records
 * their text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Office.Tools.Ribbon;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio.Tests
{
    public class LookupTests
    {
        private static ThisAddIn Start()
        {
            Excel.Application app;
            return AddInFixture.Start(out app);
        }

        /// <summary>Writes an executable bash script and returns its path.</summary>
        private static string Script(string dir, string name, string body)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, "#!/bin/bash\n" + body + "\n");
            // chmod runs to completion first, so the script can be started as soon as this
            // returns.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        private static string WaitForFile(string path)
        {
            // Polls for at most 100 × 50 ms, about 5 s. If the file is still missing, ReadAllText
            // throws and the test fails.
            for (int i = 0; i < 100 && !File.Exists(path); i++)
                Thread.Sleep(50);
            return File.ReadAllText(path).Trim();
        }

        private static SolverStudioRibbon Ribbon(ThisAddIn addIn)
        {
            return (SolverStudioRibbon)addIn.GetRibbons()[0];
        }

        [Fact]
        public void FinderLooksAtTheUsersPathThenItsVariableThenPathThenTheSolversFolder()
        {
            ThisAddIn addIn = Start();
            // Four copies of glpsol.exe are made: one given as the user's path, one in the
            // SOLVERSTUDIO_GLPSOL folder, one in a folder put first on PATH, and then the Solvers
            // folder under BasePath as the last place. Each assert removes the place that just won
            // and expects the next one.
            string user = Script(AddInFixture.TempDir(), "glpsol.exe", ""), env = AddInFixture.TempDir(), onPath = AddInFixture.TempDir();
            Script(env, "glpsol.exe", "");
            Script(onPath, "glpsol.exe", "");
            string oldPath = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", onPath + Path.PathSeparator + oldPath);
            Environment.SetEnvironmentVariable("SOLVERSTUDIO_GLPSOL", env);
            addIn.ExeFinders.GLPSolExeFinder.UserPath = user;

            Assert.Equal(user, addIn.GetGLPSolPath());
            addIn.ExeFinders.GLPSolExeFinder.UserPath = "";
            Assert.Equal(Path.Combine(env, "glpsol.exe"), addIn.GetGLPSolPath());
            Environment.SetEnvironmentVariable("SOLVERSTUDIO_GLPSOL", null);
            Assert.Equal(Path.Combine(onPath, "glpsol.exe"), addIn.GetGLPSolPath());
            Environment.SetEnvironmentVariable("PATH", oldPath);
            Assert.Equal(Path.Combine(addIn.BasePath, "Solvers", "glpsol.exe"), addIn.GetGLPSolPath());
        }

        [Fact]
        public void MissingProgramThrowsNamingThePlacesTried()
        {
            ThisAddIn addIn = Start();

            // With false a missing program gives null. The default call throws instead, with a
            // message naming every place tried.
            Assert.Null(addIn.GetCMPLPath(false));
            string message = Assert.Throws<SupportItemNotFoundException>(() => addIn.GetCMPLPath()).Message;
            Assert.Contains("Settings", message);
            Assert.Contains("SOLVERSTUDIO_CMPL", message);
            Assert.Contains("Solvers", message);
            Assert.Contains("'Cmpl*' in Program Files", message);
            Assert.Contains("the folder of GAMS", Assert.Throws<SupportItemNotFoundException>(() => addIn.GetGAMSIDEPath()).Message);
        }

        [Fact]
        public void SettingsSetsAndClearsTheUsersPathAndFindersHonourItAtOnce()
        {
            ThisAddIn addIn = Start();
            string cmpl = Script(AddInFixture.TempDir(), "cmpl.exe", "");
            string typed = cmpl;

            // The filter puts the typed text into the form's CMPL box and then returns true,
            // because an assignment's value is the non-null string. The form is therefore closed,
            // and the test expects the text to take effect. The lambda captures typed, so changing
            // it to "" makes the second opening clear the path.
            using (new Dialogs(f => f is SettingsForm && (f.Controls.Find("CMPL", true)[0].Text = typed) != null))
            {
                Ribbon(addIn).BtnSettings.PerformClick();
                Assert.Equal(cmpl, addIn.GetCMPLPath());
                typed = "";
                Ribbon(addIn).BtnSettings.PerformClick();
                Assert.Null(addIn.GetCMPLPath(false));
            }
        }

        [Fact]
        public void AboutShowsTheVersionsThisAddInReports()
        {
            ThisAddIn addIn = Start();

            // The AboutForm is closed as soon as it shows, and its text is kept in d.All.
            using (Dialogs d = new Dialogs(f => f is AboutForm))
            {
                Ribbon(addIn).BtnAbout.PerformClick();
                Assert.Contains("Unknown (package version file missing)", d.All);
                Assert.Contains("SolverStudioTools version: <unknown>", d.All);
                Assert.Contains("GLPSol version: GLPSOL--GLPK LP/MIP Solver", d.All);
                Assert.Contains("<gams.exe not found>", d.All);
                Assert.Contains("<cmpl.exe not found>", d.All);
                Assert.Contains("<ampl.exe not found>", d.All);
            }
        }

        [Fact]
        public void WorkingDirectoryIsMadeOnceReusedAndRemovedAtShutdown()
        {
            ThisAddIn addIn = Start();

            string dir = addIn.GetWorkingDirectory();
            File.WriteAllText(Path.Combine(dir, "model.dat"), "x");

            // The folder is made under the system temporary folder with a name starting
            // "SolverStudio ", and a second call returns the same one.
            Assert.StartsWith(Path.Combine(Path.GetTempPath(), "SolverStudio "), dir);
            Assert.Equal(dir, addIn.GetWorkingDirectory());
            addIn.StopAddIn();
            // StopAddIn removes the folder even though a file is left in it.
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void InteractiveExeReturnsTheOutputBeforeItsMarkerAndQuitsAtShutdown()
        {
            ThisAddIn addIn = Start();
            string dir = AddInFixture.TempDir();
            // A stand-in Julia: prints what print("...") holds, echoes other lines, notes quit()
            Script(dir, "julia.exe", "while IFS= read -r l; do case \"$l\" in\n" +
                "'print(\"'*) s=${l#print(\\\"}; printf \"${s%\\\")}\";;\n" +
                "'quit()') touch \"" + dir + "/quit\"; exit;;\n" +
                "*) echo \"got $l\";; esac; done");
            Environment.SetEnvironmentVariable("SOLVERSTUDIO_JULIA", dir);

            addIn.TestProcessRunner99();
            InteractiveExe julia = addIn.InteractiveExes.GetInteractiveExe("Julia");
            string handled = null;
            // The command gets its echo "got x = 1", and the result holds what came before the
            // marker. The handler's last line is expected to be empty.
            string output = julia.SendCommandAndWaitForCompletion("x = 1", line => handled = line);

            Environment.SetEnvironmentVariable("SOLVERSTUDIO_JULIA", null);
            Assert.Equal("got x = 1" + Environment.NewLine + Environment.NewLine, output);
            Assert.Equal("", handled);
            addIn.StopAddIn();
            // StopAddIn should send quit(), which makes the script create the quit file.
            // WaitForFile fails the test if that file never appears.
            WaitForFile(Path.Combine(dir, "quit"));
        }

        [Fact]
        public void LicenceManagerThatRefusesGivesFalseWithItsOutput()
        {
            ThisAddIn addIn = Start();
            // The script exits 1 silently for "status". For any other argument it prints "No
            // licence for" and the argument, then exits 1.
            string mgr = Script(AddInFixture.TempDir(), "amplLicenseMgr.exe", "[ \"$1\" = status ] && exit 1\necho \"No licence for $1\"; exit 1");
            string message;

            Assert.False(addIn.StartAMPLLicenseMgr(mgr, "start", out message));
            // The message is the script's standard output, ending with its newline.
            Assert.Equal("No licence for start\n", message);
        }

        [Fact]
        public void HelperAddInGivesItsMessagesAndPlaceholdersWhetherMissingOrPresent()
        {
            ThisAddIn addIn = Start();
            string folder = Path.Combine(addIn.BasePath, "Application Files");

            using (Dialogs d = new Dialogs())
            {
                // Without the Application Files folder, installing and loading both fail, and the
                // version is "<unknown>". In all, two message boxes are recorded.
                Assert.False(addIn.InstallSolverStudioTools());
                Assert.False(addIn.LoadSolverStudioTools());
                Assert.Equal("<unknown>", addIn.GetSolverStudioToolsVersion());
                Assert.Equal(2, d.Texts.Count);
                Directory.CreateDirectory(folder);
                // A workbook file with only the IsAddin flag is enough for the add-in to be
                // installed and loaded.
                File.WriteAllText(Path.Combine(folder, "xllSolverStudioTools.xla"), "<Workbook IsAddin=\"true\" />");
                try
                {
                    Assert.True(addIn.InstallSolverStudioTools());
                    Assert.True(addIn.LoadSolverStudioTools());
                    Assert.StartsWith("Unable to run the SolverStudioTools.GetDisplayVersionString macro", addIn.GetSolverStudioToolsVersion());
                    // The count stays at 2, so the successful calls and the failed macro show no
                    // new message box.
                    Assert.Equal(2, d.Texts.Count);
                }
                finally
                {
                    // The folder is removed even if an assert fails, so later tests again find no
                    // helper add-in.
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void JoinPathsAvoidsTheObviousDuplicates()
        {
            ThisAddIn addIn = Start();
            char s = System.IO.Path.PathSeparator;

            Assert.Equal("b", addIn.JoinPaths("", "b"));
            Assert.Equal("a", addIn.JoinPaths("a", "a"));
            // An entry already last in the first list is not added again.
            Assert.Equal("a" + s + "b", addIn.JoinPaths("a" + s + "b", "b"));
            // Here the first list is the start of the second, so only the second is kept.
            Assert.Equal("a" + s + "c", addIn.JoinPaths("a", "a" + s + "c"));
            // A trailing separator on the first list is not doubled.
            Assert.Equal("a" + s + "b", addIn.JoinPaths("a" + s, "b"));
            // Only these cases are checked: "b" is in "b;a" but not last, so it is appended again.
            Assert.Equal("b" + s + "a" + s + "b", addIn.JoinPaths("b" + s + "a", "b"));
        }

        [Fact]
        public void CheckSSEnvPathTakesAFolderOrAFile()
        {
            ThisAddIn addIn = Start();
            string dir = AddInFixture.TempDir();
            string exe = Script(dir, "x.exe", "");

            Environment.SetEnvironmentVariable("SS_TEST_PATH", dir);
            // A folder in the variable is joined with the program name, and the result is given
            // only if that file exists there.
            Assert.Equal(exe, addIn.CheckSSEnvPath("SS_TEST_PATH", "x.exe"));
            Assert.Null(addIn.CheckSSEnvPath("SS_TEST_PATH", "y.exe"));
            Environment.SetEnvironmentVariable("SS_TEST_PATH", exe);
            // A file in the variable is returned whatever name is asked for.
            Assert.Equal(exe, addIn.CheckSSEnvPath("SS_TEST_PATH", "y.exe"));
            Environment.SetEnvironmentVariable("SS_TEST_PATH", null);
            Assert.Null(addIn.CheckSSEnvPath("SS_TEST_PATH", "x.exe"));
        }

        [Fact]
        public void ParseIntoSpaceDelimitedStringsKeepsQuotedSpaces()
        {
            ThisAddIn addIn = Start();

            // Words are split on spaces, and a double space gives no empty word. Quotes around a
            // word are removed and keep its spaces, and an escaped \" inside stays as written.
            Assert.Equal(new[] { "run", @"C:\My Dir\f.txt", "3", @"say \""hi\""" },
                addIn.ParseIntoSpaceDelimitedStrings(@"run ""C:\My Dir\f.txt"" 3  ""say \""hi\"""""));
        }

        [Fact]
        public void DataItemNamesEscapeAndUnescapeBothWays()
        {
            ThisAddIn addIn = Start();

            // Traced: "a_00.b" becomes a, "_0" for "_", 0, 0, "_00_" for ".", and b. The keyword
            // yield becomes "_001".
            Assert.Equal("a_000_00_b", addIn.EscapedDataItemName("a_00.b"));
            Assert.Equal("_001", addIn.EscapedDataItemName("yield"));
            Assert.Equal("a_00.b", addIn.UnEscapedDataItemName("a_000_00_b"));
            Assert.Equal("yield", addIn.UnEscapedDataItemName("_001"));
            Assert.Equal("x.", addIn.UnEscapedDataItemName("x_00_"));
            // "a_0" and "x_002" are expected to come back unchanged.
            Assert.Equal("a_0", addIn.UnEscapedDataItemName("a_0"));
            Assert.Equal("x_002", addIn.UnEscapedDataItemName("x_002"));
        }

        [Fact]
        public void RunEXE_GetExitCodeGivesTheCodeOrTimesOut()
        {
            string dir = AddInFixture.TempDir();

            Assert.Equal(3, ExeRunner.RunEXE_GetExitCode(Script(dir, "three.exe", "exit 3"), "", 5000));
            Stopwatch watch = Stopwatch.StartNew();
            // exec makes the started process itself the one sleeping 10 s, and the 300 ms limit
            // must throw.
            Assert.Throws<ExeTimedOutException>(() => ExeRunner.RunEXE_GetExitCode(Script(dir, "slow.exe", "exec sleep 10"), "", 300));
            // An elapsed time under 5 s shows the call gave up at the limit rather than waiting
            // for the sleep.
            Assert.InRange(watch.ElapsedMilliseconds, 300, 5000);
        }
    }
}
