/*
 * Runs DriverInstaller.exe as a child mono process and checks its exit codes, its output and the
 * oem<N>.inf copies it leaves in the folder named by SETUPAPI_INF_DIR. Each run is separate, so
 * the tests observe reuse and numbering only through the files.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class DriverInstallerTests
{
    // Runs DriverInstaller.exe under Mono, as the README starts it, with the stand-in INF folder.
    static int Run(string infDir, out string output, params string[] args)
    {
        string exe = Path.Combine(Path.GetDirectoryName(typeof(DriverInstallerTests).Assembly.Location), "DriverInstaller.exe");
        // Standard output is redirected so the test can assert on it; UseShellExecute must be
        // false for that.
        var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args)) { UseShellExecute = false, RedirectStandardOutput = true };
        psi.EnvironmentVariables["SETUPAPI_INF_DIR"] = infDir;
        using (Process p = Process.Start(psi))
        {
            // Output is read to the end before WaitForExit, so a full pipe cannot block the child.
            output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return p.ExitCode;
        }
    }

    [Fact]
    public void InstallsInfAsOemCopyReusingAnIdenticalOne()
    {
        string dir = Path.Combine(Path.GetTempPath(), "p003-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "inf"));
        File.WriteAllText(Path.Combine(dir, "a.inf"), "[Version]\r\nSignature=\"$Windows NT$\"\r\n");
        File.WriteAllText(Path.Combine(dir, "b.inf"), "[Version]\r\n");
        string output;

        Assert.Equal(0, Run(Path.Combine(dir, "inf"), out output, Path.Combine(dir, "a.inf")));
        Assert.Contains("Success", output);
        // a.inf takes oem0 and b.inf takes oem1; installing a.inf again must reuse oem0, leaving
        // exactly two files.
        Assert.Equal(0, Run(Path.Combine(dir, "inf"), out output, Path.Combine(dir, "b.inf")));
        Assert.Equal(0, Run(Path.Combine(dir, "inf"), out output, Path.Combine(dir, "a.inf")));
        Assert.Equal(File.ReadAllText(Path.Combine(dir, "a.inf")), File.ReadAllText(Path.Combine(dir, "inf", "oem0.inf")));
        Assert.Equal(File.ReadAllText(Path.Combine(dir, "b.inf")), File.ReadAllText(Path.Combine(dir, "inf", "oem1.inf")));
        Assert.Equal(2, Directory.GetFiles(Path.Combine(dir, "inf")).Length);

        // An identical copy after a free number is still found; the free number takes the next new file.
        File.Delete(Path.Combine(dir, "inf", "oem0.inf"));
        // Installing b.inf again finds its copy at oem1, past the gap, and adds no file.
        Assert.Equal(0, Run(Path.Combine(dir, "inf"), out output, Path.Combine(dir, "b.inf")));
        Assert.Single(Directory.GetFiles(Path.Combine(dir, "inf")));
        // a.inf now fills the freed number and becomes oem0 again.
        Assert.Equal(0, Run(Path.Combine(dir, "inf"), out output, Path.Combine(dir, "a.inf")));
        Assert.Equal(File.ReadAllText(Path.Combine(dir, "a.inf")), File.ReadAllText(Path.Combine(dir, "inf", "oem0.inf")));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void FailsWithoutArgumentAndOnMissingFile()
    {
        string output;
        // Exit code 1 is returned with no argument and exit code 3 for a file that does not exist;
        // the latter output carries the error code.
        Assert.Equal(1, Run(Path.GetTempPath(), out output));
        Assert.Contains("No .inf file specified", output);
        Assert.Equal(3, Run(Path.GetTempPath(), out output, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".inf")));
        Assert.Contains("Error code: 2", output);
    }
}
