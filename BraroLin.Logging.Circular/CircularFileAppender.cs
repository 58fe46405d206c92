/*
 * A log4net appender that keeps a log within a fixed byte capacity by wrapping back to the start
 * of one file, like a ring buffer, instead of rolling to new files. The next write position, and
 * optionally a wrap count, persist in an empty marker file beside the log named
 * "<log>.<cycle>-<offset>.off", so a later process resumes where the last one stopped. A named
 * global semaphore built from the full path serializes writers across processes: PrepareFile takes
 * it before opening the file, and CloseFile releases it. Append renders a batch under an object
 * lock, and WriteText places header, byte-order mark and text at the tracked offset. With
 * FlushImmediately on, the file is closed after every batch.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Globalization;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Util;

namespace BraroLin.Logging.Circular
{
    public class CircularFileAppender : AppenderSkeleton
    {
        private class Consts
        {
            /// <summary>
            /// Counted in bytes like _capacity, not in the kilobyte units of the Capacity property.
            /// </summary>
            public const long DefaultCapacity = 5242880;			// 5 Mb
        }

        private String mstrFileName;
        private String mstrFullFileName;
        private FileStream mfs = null;

        /// <summary>
        /// Number of wraps so far; it reaches the marker name only when UseCycleCounter is set.
        /// </summary>
        private long mlngCurCycle = 0;
        /// <summary>
        /// Byte position of the next write, counting the byte-order mark; it is reloaded from the
        /// marker file each time the file is opened.
        /// </summary>
        private long mlngCurOffset = 0;
        private long _capacity;

        private bool mbolFlushImmediately = true;
        private bool mbolEncrypt = false;

        /// <summary>
        /// Directory of the executing assembly's first module, used as the base for a relative File
        /// value.
        /// </summary>
        private string mstrAppPath ;

        private System.Threading.Semaphore mtxLock;
        /// <summary>
        /// Keeps AcquireLock from waiting twice and ReleaseLock from releasing a semaphore this
        /// instance does not hold; Release past the maximum count of 1 would throw
        /// SemaphoreFullException.
        /// </summary>
        private bool _lockAcquired;
        /// <summary>
        /// Last path a header was written for; a different path triggers a new header in WriteText.
        /// </summary>
        private string OldFullFileName;
        /// <summary>
        /// Gates the footer, so a file that never received text gets no footer.
        /// </summary>
        private bool mbolHeaderWritten;

        /// <summary>
        /// Guards mfs, the offsets and the marker file within one process; the semaphore covers
        /// other processes.
        /// </summary>
        private object mobjFileSync = new object();

        private int mintLockWaitTimeout = 2000; // 2 sec              
        private int _fileOpenWaitTimeout = 10000; // 10 sec


        public CircularFileAppender()
        {
            mstrAppPath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            mstrAppPath = Path.GetDirectoryName(mstrAppPath);

            // Must follow the mstrAppPath assignment, because the setter resolves relative names
            // against it and creates the semaphore for this default path.
            this.File = "Log.txt";
            _capacity = Consts.DefaultCapacity;

            SplitMultiLineMessages = false;
        }

        public string FullFileName
        {
            get
            {
                return mstrFullFileName;
            }
        }

        public bool UseCycleCounter { get; set; }

        public string File
        {
            get
            {
                return mstrFileName;
            }
            set
            {
                lock (mobjFileSync)
                {
                    // Writes the footer to the old path while mstrFullFileName still points at it,
                    // then releases the old semaphore.
                    this.WriteFooterAndCloseFile();

                    if (mtxLock != null)
                    {
                        mtxLock.Close();
                        mtxLock = null;
                    }

                    // The new semaphore is not held yet, so the flag must not carry over from the
                    // old one.
                    _lockAcquired = false;

                    mstrFileName = value;
                    // For example "%TEMP%\app.log" is expanded and kept as is, while "logs\a.txt"
                    // becomes "<assembly dir>\logs\a.txt".
                    String strFileName = Environment.ExpandEnvironmentVariables(mstrFileName);
                    if (!Path.IsPathRooted(strFileName))
                    {
                        mstrFullFileName = Path.Combine(mstrAppPath, strFileName);
                    }
                    else
                    {
                        mstrFullFileName = strFileName;
                    }
                    mbolHeaderWritten = false;

                    // Every process using the same full path derives the same name and so opens
                    // the same semaphore.
                    String strEventName = FileNameToEventName(mstrFullFileName);
                    // Create security descriptor that grants permissions to everyone
                    SemaphoreSecurity ms = new SemaphoreSecurity();
                    SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    SemaphoreAccessRule rule = new SemaphoreAccessRule(sid, SemaphoreRights.FullControl, AccessControlType.Allow);
                    ms.AddAccessRule(rule);

                    bool createdNew;
                    // A semaphore, not a mutex: the thread that closes the file may not be the one that opened it.
                    mtxLock = new System.Threading.Semaphore(1, 1, strEventName, out createdNew, ms);
                }
            }
        }

        public bool FlushImmediately
        {
            get
            {
                return mbolFlushImmediately;
            }
            set
            {
                mbolFlushImmediately = value;
                // Closing here writes out buffered data and frees the semaphore, so other
                // processes are not kept waiting until the next batch.
                if (mbolFlushImmediately)
                {
                    CloseFile();
                }
            }
        }

        /// <summary>
        /// Unlike CloseFile, keeps the file open and the semaphore held.
        /// </summary>
        public void Flush()
        {
            lock (mobjFileSync)
            {
                if (mfs != null)
                {
                    mfs.Flush();
                }
            }
        }

        public string CapacityString
        {
            get
            {
                return _capacity.ToString(NumberFormatInfo.InvariantInfo);
            }
            set
            {
                // Accepts log4net size strings such as "10MB" (10485760 bytes) and falls back to
                // the 5 MB default when the text cannot be read.
                _capacity = OptionConverter.ToFileSize(value, Consts.DefaultCapacity);
            }
        }

        public long Capacity
        {
            get
            {
                // Reported in kilobytes and truncated, so a 1500-byte capacity reads as 1; setting
                // 1024 stores 1048576 bytes.
                return _capacity / 1024;
            }
            set
            {
                _capacity = value * 1024;
            }
        }

        public int LockWaitTimeout
        {
            get
            {
                return mintLockWaitTimeout;
            }
            set
            {
                mintLockWaitTimeout = value;
            }
        }

        public int FileOpenWaitTimeout
        {
            get
            {
                return _fileOpenWaitTimeout;
            }
            set
            {
                _fileOpenWaitTimeout = value;
            }
        }

        public bool Encrypt
        {
            get
            {
                return mbolEncrypt;
            }
            set
            {
                mbolEncrypt = value;
            }
        }

        /// <summary>
        /// When set, a message containing CRLF is rendered as one event per non-empty line, so each
        /// line gets the layout's prefix.
        /// </summary>
        public bool SplitMultiLineMessages { get; set; }

        private void WriteFooterAndCloseFile()
        {
            // WriteText may reopen the file and take the semaphore to write the footer; CloseFile
            // right after releases both.
            if (mbolHeaderWritten && Layout != null && !string.IsNullOrEmpty(Layout.Footer))
            {
                WriteText(Layout.Footer);
            }

            CloseFile();
        }

        private void CloseFile()
        {
            lock (mobjFileSync)
            {
                if (mfs != null)
                {
                    mfs.Close();
                    mfs = null;
                }

                // Runs even when no file is open, so a semaphore taken by a failed open is still
                // given back.
                ReleaseLock();
            }
        }

        private void PrepareFile()
        {
            if (mfs == null)
            {
                // The semaphore is taken before the marker file is read or reset, so two processes
                // cannot both work from the same offset.
                AcquireLock();

                if (!System.IO.File.Exists(mstrFullFileName))
                {
                    string dirName = System.IO.Path.GetDirectoryName(mstrFullFileName);
                    if (!Directory.Exists(dirName))
                    {
                        Directory.CreateDirectory(dirName);
                    }
                    
                    // A missing log means any stale marker no longer matches it, so the position
                    // restarts at cycle 0, offset 0.
                    SetCurrentCycleAndOffset(0, 0);
                }

                DateTime dateStart = DateTime.Now;
                Exception exThrow = null;
                FileShare fileShare = FileShare.ReadWrite;

                while (true)
                {
                    try
                    {
                        mfs = new FileStream(mstrFullFileName, FileMode.OpenOrCreate,
                                             FileAccess.ReadWrite, fileShare);
                        exThrow = null;
                        break;
                    }
                    catch (Exception ex)
                    {
                        fileShare |= FileShare.Write;

                        // Only an exact IOException, typically a sharing violation, is retried;
                        // subclasses such as FileNotFoundException, and other exceptions,
                        // propagate at once.
                        if (ex.GetType() != typeof(IOException))
                        {
                            throw;
                        }

                        exThrow = ex;

                        // Retries every 100 ms, so the 10-second default allows roughly 100
                        // attempts before the last IOException is thrown.
                        System.Threading.Thread.Sleep(100);
                    }

                    if ((DateTime.Now.Subtract(dateStart).TotalMilliseconds > _fileOpenWaitTimeout))
                    {
                        break;
                    }
                }
                if (exThrow != null)
                {
                    throw exThrow;
                }

                // Read after the open, so the position reflects what the previous holder of the
                // semaphore left behind.
                GetCurrentCycleAndOffset(out mlngCurCycle, out mlngCurOffset);
            }
        }

        /// <summary>
        /// For example "C:\Logs\app.txt" becomes "Global\C__Logs_app.txt"; the "Global\" prefix
        /// makes the name shared across sessions on Windows.
        /// </summary>
        private string FileNameToEventName(string FileName)
        {
            // replace separators with underscores
            string EventName = FileName;

            foreach (char InvalidChar in Path.GetInvalidPathChars())
            {
                EventName = EventName.Replace(InvalidChar, '_');
            }
            EventName = EventName.Replace(Path.PathSeparator, '_');
            EventName = EventName.Replace(Path.DirectorySeparatorChar, '_');
            EventName = EventName.Replace(Path.AltDirectorySeparatorChar, '_');
            EventName = EventName.Replace(Path.VolumeSeparatorChar, '_');

            return "Global\\" + EventName;
        }

        private void AcquireLock()
        {
            // Waits at most mintLockWaitTimeout milliseconds, then throws; the exception ends up
            // in Append's error handler.
            if (!_lockAcquired && (this.mtxLock != null) && (!this.mtxLock.WaitOne(this.mintLockWaitTimeout, false)))
            {
                throw new Exception(String.Format("Файл '{0}' заблокирован другим потоком.", this.mstrFileName));
            }
            // Also set when no semaphore exists, so the open proceeds without cross-process
            // locking.
            _lockAcquired = true;
        }

        private void ReleaseLock()
        {
            if ((this.mtxLock != null) && _lockAcquired)
            {
                _lockAcquired = false;
                mtxLock.Release();
            }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            Append(new LoggingEvent[] { loggingEvent });
        }

        /// <summary>
        /// The whole batch is joined into one string and written with a single WriteText, so
        /// wrapping is decided once per batch and a batch is never split across a wrap.
        /// </summary>
        protected override void Append(LoggingEvent[] loggingEvents)
        {
            try
            {
                try
                {
                    lock (mobjFileSync)
                    {
                        string formatted = String.Empty;

                        foreach (LoggingEvent loggingEvent in loggingEvents)
                        {
                            string Message = loggingEvent.RenderedMessage;

                            if (loggingEvent.ExceptionObject != null)
                            {
                                // The exception text is added only to test for and split into
                                // lines; the unsplit path leaves exception rendering to the
                                // layout.
                                Message += "\r\n" + loggingEvent.ExceptionObject.ToString();
                            }

                            if (!SplitMultiLineMessages || (Message.IndexOf("\r\n") < 0))
                            {
                                formatted += EnsureLineReturn(RenderLoggingEvent(loggingEvent));
                            }
                            else
                            {
                                // Splitting on both '\r' and '\n' leaves empty entries between
                                // them; "a\r\nb" gives "a", "" and "b", and the empty one is
                                // skipped, so two events result.
                                string[] lines = Message.Split(new char[] { '\r', '\n' });
                                foreach (string line in lines)
                                {
                                    if (!String.IsNullOrEmpty(line))
                                    {
                                        // The exception is passed as null because its text is
                                        // already among the split lines.
                                        LoggingEvent lex = new LoggingEvent(null, loggingEvent.Repository, loggingEvent.LoggerName,
                                           loggingEvent.Level, line, null);

                                        formatted += EnsureLineReturn(RenderLoggingEvent(lex));
                                    }
                                }
                            }
                        }

                        WriteText(formatted);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are reported to log4net's error handler and appended to
                    // "<log>.log4net.errors.txt"; any error there is swallowed, so logging never
                    // throws into the caller.
                    try
                    {
                        ErrorHandler.Error("Error writing message to file [" + mstrFileName + "]", ex);
                        using (StreamWriter sw = new StreamWriter(mstrFullFileName + ".log4net.errors.txt", true, Encoding.UTF8))
                        {
                            sw.WriteLine(DateTime.Now.ToString() + " CircularFileAppender: internal error\r\n" + ex.ToString());
                        }
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                // In finally, so the semaphore is released even after a failed write.
                if (mbolFlushImmediately)
                {
                    CloseFile();
                }
            }
        }

        private void WriteText(string msg)
        {
            if (!string.Equals(mstrFullFileName, OldFullFileName, StringComparison.CurrentCultureIgnoreCase))
            {
                // Set before the recursive call, so writing the header does not trigger itself
                // again.
                OldFullFileName = mstrFullFileName;
                if (Layout != null && !string.IsNullOrEmpty(Layout.Header))
                {
                    WriteText(Layout.Header);
                }
            }

            if (mbolEncrypt)
            {
                // The whole batch becomes one base64 line, so wrapping and the offset apply to the
                // encoded text.
                msg = EnsureLineReturn(EncryptData(Encoding.UTF8.GetBytes("KEY-PLACEHOLDER1"), msg));
            }

            PrepareFile();
            if (mfs == null)
            {
                return;
            }

            byte[] buf = Encoding.UTF8.GetBytes(msg);
            // For example, with capacity 1000, offset 950 and a 80-byte message, the cycle
            // increases, the file is cut to 950 bytes to drop older text past that point, and
            // writing restarts at 0. A batch larger than the capacity is still written whole.
            if (mlngCurOffset + buf.Length > _capacity)
            {
                ++mlngCurCycle;
                mfs.SetLength(mlngCurOffset);
                mlngCurOffset = 0;
            }

            if (mlngCurOffset == 0)
            {
                // Each cycle starts with the 3-byte UTF-8 mark, so the first text of a cycle lands
                // at offset 3.
                byte[] bufPreamble = UTF8Encoding.UTF8.GetPreamble();
                mfs.Position = mlngCurOffset;
                mfs.Write(bufPreamble, 0, bufPreamble.Length);
                mlngCurOffset += bufPreamble.Length;
            }

            mfs.Position = mlngCurOffset;
            mfs.Write(buf, 0, buf.Length);
            mlngCurOffset += buf.Length;

            // Renames the marker after every write, so a crash loses at most the position of the
            // batch in progress.
            SetCurrentCycleAndOffset(mlngCurCycle, mlngCurOffset);

            mbolHeaderWritten = true;
        }

        private string EnsureLineReturn(string Text)
        {
            // "a\n\n" becomes "a\r\n"; every entry ends in exactly one CRLF.
            return Text.TrimEnd(new char[] { '\r', '\n' }) + "\r\n";
        }

        protected override void OnClose()
        {
            lock (mobjFileSync)
            {
                this.WriteFooterAndCloseFile();
            }
        }

        protected override bool RequiresLayout
        {
            // log4net will not activate this appender without a layout, so Layout is set whenever
            // events arrive.
            get { return true; }
        }

        /// <summary>
        /// Closes the underlying log file.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Closes the underlying log file.
        /// </para>
        /// </remarks>
        protected virtual void CloseWriter()
        {
            // Errors are reported instead of thrown, so shutdown continues.
            try
            {
                this.CloseFile();
            }
            catch (Exception ex)
            {
                ErrorHandler.Error("Could not close file [" + mstrFileName + "]", ex);
            }
        }

        private FileInfo GetCurrentCycleAndOffsetFile()
        {
            DirectoryInfo dirInfo = new DirectoryInfo(System.IO.Path.GetDirectoryName(mstrFullFileName));
            FileInfo[] fileInfos = dirInfo.GetFiles(System.IO.Path.GetFileName(mstrFullFileName) + ".*.off");

            // Several markers make the position ambiguous, so all are deleted and the position
            // restarts at 0.
            if (fileInfos.Length > 1)
            {
                foreach (FileInfo fileInfo in fileInfos)
                {
                    fileInfo.Delete();
                }

                return null;
            }
            else if (fileInfos.Length == 1)
            {
                return fileInfos[0];
            }

            return null;
        }

        public void GetCurrentCycleAndOffset(out long cycle, out long offset)
        {
            cycle = 0;
            offset = 0;

            FileInfo fileInfo = GetCurrentCycleAndOffsetFile();

            if (fileInfo == null)
            {
                return;
            }

            {
                // mstrFullFileName.<cycle>-<offset>
                string strFileName = Path.GetFileNameWithoutExtension(fileInfo.FullName);
                // For "Log.txt.3-1200.off" the extension is dropped first, so n marks ".3-1200"
                // and m the '-', giving cycle 3 and offset 1200; "Log.txt.1200" gives offset 1200
                // with m before n.
                int n = strFileName.LastIndexOf('.');

                if (n < 0)
                {
                    return;
                }

                int m = strFileName.LastIndexOf('-');

                try
                {
                    string strCurOffset = strFileName.Substring((m > n ? m : n) + 1);
                    offset = long.Parse(strCurOffset);
                }
                catch
                {
                    // An unparsable offset restarts at the beginning instead of failing the open.
                    offset = 0;
                }

                try
                {
                    if (m > n)
                    {
                        string strCurCycle = strFileName.Substring(n + 1, m - n - 1);
                        cycle = long.Parse(strCurCycle);
                    }
                    else if (UseCycleCounter)
                    {
                        FileInfo fi = new FileInfo(mstrFullFileName);

                        if ((fi != null) && (fi.Length > offset))
                        {
                            cycle = 1; // то был предыдущий цикл             
                        }
                    }
                }
                catch
                {
                    cycle = 0;
                }
            }
        }

        private void SetCurrentCycleAndOffset(long cycle, long offset)
        { 
            FileInfo fileInfo = GetCurrentCycleAndOffsetFile();

            // For example cycle 2 and offset 512 give "Log.txt.2-512.off" with UseCycleCounter, or
            // "Log.txt.512.off" without it.
            string strNewFileName = mstrFullFileName + "." + (UseCycleCounter ? cycle + "-" : string.Empty) + offset + ".off";

            if (fileInfo != null)
            {
                fileInfo.MoveTo(strNewFileName);
            }
            else
            {
                // The marker is empty; its name alone carries the state.
                System.IO.File.Create(strNewFileName).Close();
            }
        }

        /*aes representation*/
        private string EncryptData(byte[] key, string plainText)
        {
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.Mode = CipherMode.ECB;
            rijndaelCipher.Padding = PaddingMode.PKCS7;
            rijndaelCipher.GenerateIV();

            byte[] iv = rijndaelCipher.IV;
            string encryptedText = "";

            MemoryStream ms = new MemoryStream();
            // The output is laid out as a 4-byte IV length in machine byte order, then the IV,
            // then the ciphertext, all base64-encoded together.
            ms.Write(BitConverter.GetBytes(iv.Length), 0, 4);
            ms.Write(iv, 0, iv.Length);

            using (var transform = rijndaelCipher.CreateEncryptor(key, iv))
            {
                CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write);
                cs.Write(plainBytes, 0, plainBytes.Length);
                cs.FlushFinalBlock();
                // Read after FlushFinalBlock, so the padded final block is included before the
                // streams close.
                byte[] finalData = ms.ToArray();
                ms.Close();
                cs.Close();
                encryptedText = Convert.ToBase64String(finalData);
            }

            return encryptedText;
        }
    }
}
