/*
 * Tests the circular log4net file appender through real loggers. Each test builds an appender over
 * a fresh temp folder and wires it into a repository of its own with the Log helper. It then
 * writes, shuts the repository down and reads the file back. The first test fills a 1 KB file past
 * capacity and finds the wrap point in the name of the .off file; the second shuts logging down on
 * a thread other than the one that wrote.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using BraroLin.Logging.Circular;
using log4net;
using log4net.Config;
using log4net.Layout;
using Xunit;

public class CircularFileAppenderTests
{
    [Fact]
    public void WritesHeaderThenWrapsPastCapacityKeepingOffsetInOffFile()
    {
        string dir = Path.Combine(Path.GetTempPath(), "p006-" + Guid.NewGuid().ToString("N"));
        string file = Path.Combine(dir, "Log.txt");
        // The header appears only ahead of the first message; once writing wraps to the start, the
        // newest part of the file must not contain it.
        ILog log = Log(new CircularFileAppender { File = file, CapacityString = "1KB", Layout = new PatternLayout("%message%newline") { Header = "HEADER\r\n" } });

        log.Info("line 00");
        byte[] bom = Encoding.UTF8.GetPreamble();
        // The file begins with the UTF-8 BOM, so decoding starts after it: 3 BOM bytes, 8 header
        // bytes and 9 message bytes make a 20-byte file.
        Assert.Equal("HEADER\r\nline 00\r\n", Encoding.UTF8.GetString(File.ReadAllBytes(file), bom.Length, (int)new FileInfo(file).Length - bom.Length));
        // The name of the .off file carries the end of the last write, which here is the whole
        // file length.
        Assert.True(File.Exists(file + "." + new FileInfo(file).Length + ".off"));

        for (int i = 1; i < 40; i++)
            log.Info("line " + i.ToString("D2") + new string('x', 40));

        // 40 lines of 51 bytes don't fit in 1 KB: writing went on from the start, behind a new BOM.
        byte[] content = File.ReadAllBytes(file);
        Assert.True(content.Length <= 1024);
        string[] off = Directory.GetFiles(dir, "Log.txt.*.off");
        Assert.Single(off);
        // The offset is the third dot-separated part of the name, e.g. Log.txt.512.off gives 512.
        long offset = long.Parse(Path.GetFileName(off[0]).Split('.')[2]);
        string head = Encoding.UTF8.GetString(content, bom.Length, (int)offset - bom.Length);
        Assert.Equal(bom, new ArraySegment<byte>(content, 0, bom.Length));
        Assert.EndsWith("line 39" + new string('x', 40) + "\r\n", head);
        Assert.DoesNotContain("HEADER", head);
        // Bytes past the offset still hold older lines from before the wrap.
        Assert.Contains("line 20", Encoding.UTF8.GetString(content, (int)offset, content.Length - (int)offset));
        log.Logger.Repository.Shutdown();
        Directory.Delete(dir, true);
    }

    [Fact]
    public void WithoutFlushImmediatelyClosingOnAnotherThreadFreesTheFile()
    {
        string dir = Path.Combine(Path.GetTempPath(), "p006-" + Guid.NewGuid().ToString("N"));
        string file = Path.Combine(dir, "Log.txt");
        ILog log = Log(new CircularFileAppender { File = file, FlushImmediately = false, Layout = new PatternLayout("%message%newline") { Footer = "FOOTER\r\n" } });
        var logged = new ManualResetEvent(false);
        var done = new ManualResetEvent(false);
        // The logging thread stays alive, blocked on done, so the appender is shut down while the
        // thread that wrote through it has not ended.
        var thread = new Thread(() => { log.Info("line 00"); logged.Set(); done.WaitOne(); });
        thread.Start();
        logged.WaitOne();
        try
        {
            log.Logger.Repository.Shutdown();   // on this thread, while the logging thread still runs

            // The lock is free: the next writer of the file gets it at once.
            Log(new CircularFileAppender { File = file, LockWaitTimeout = 100, Layout = new PatternLayout("%message%newline") }).Info("line 01");
            // Because of FlushImmediately = false, the line is held back; it reaches the file with
            // the footer at shutdown, before the second appender's line.
            Assert.EndsWith("line 00\r\nFOOTER\r\nline 01\r\n", Encoding.UTF8.GetString(File.ReadAllBytes(file)));
        }
        finally
        {
            // Released in finally so that the logging thread ends and Join returns even when an
            // assertion fails.
            done.Set();
            thread.Join();
        }
        Directory.Delete(dir, true);
    }

    private static ILog Log(CircularFileAppender appender)
    {
        // Activates the appender, then gives it a repository with a unique name, so no two tests
        // share appenders or loggers.
        appender.ActivateOptions();
        var repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
        BasicConfigurator.Configure(repository, appender);
        return LogManager.GetLogger(repository.Name, "test");
    }
}
