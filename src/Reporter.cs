using System;
using System.Text;
using System.IO;
using static UtilityClassLibrary.Logger;
using UtilityClassLibrary;

namespace ImporterClassLibrary
{
    public class Reporter
    {
        /// <summary>
        /// Class created soley for the purpose of emitting progress to the database importer.
        /// </summary>
        public delegate void UpdateProgressDelegate(float percent);

        /// <summary>
        /// Static, so it is shared by every Reporter instance.
        /// </summary>
        private static UpdateProgressDelegate progressUpdater = null;
        /// <summary>
        /// An update progress function.
        /// </summary>
        public static UpdateProgressDelegate ProgressUpdater
        {
            get { return Reporter.progressUpdater; }
            set { Reporter.progressUpdater = value; }
        }


        public static void UpdateProgress(float percent)
        {
            if (progressUpdater != null)
            {
                progressUpdater(percent);
            }
        }

        /// <summary>
        /// The mode
        /// </summary>
        public enum MODE { GENERAL, WARNING, ERROR }

        /// <summary>
        /// Public static and not readonly, so a change affects the log file name for every later
        /// importer.
        /// </summary>
        public static string LOG_FILE_NAME = "_Report.log";


        protected int numberOfWarnings = 0;
        protected int numberOfErrors = 0;
        protected bool loggingToFile = false;
        protected string logFileName = "";
        protected StringBuilder sbStatusReport = new StringBuilder();
        public int NumberOfWarnings
        {
            get { return numberOfWarnings; }
        }

        public int NumberOfErrors
        {
            get { return numberOfErrors; }
        }

        /// <summary>
        /// Log file name
        /// </summary>
        public string LogFileName
        {
            get { return logFileName; }
        }

        public System.Text.StringBuilder StatusReport
        {
            get { return sbStatusReport; }
            set { sbStatusReport = value; }
        }

        private StreamWriter logStreamWriter;

        private ItemRecorder itemRecorder;

        public ItemRecorder Records
        {
            get { return itemRecorder; }
        }


        /// <summary>
        /// Default Constructor
        /// </summary>
        public Reporter()
        {
            itemRecorder = new ItemRecorder(this);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logFileName">Log filename</param>
        /// <param name="loggingToFile">Logging to file flag</param>
        public Reporter(string logFileName, bool loggingToFile) : this()
        {
            this.loggingToFile = loggingToFile;
            if (loggingToFile)
            {
                this.logFileName = logFileName;
                CreateLogFile(logFileName);
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~Reporter()
        {
            // The finalizer closes the log file, but the writer it uses may already have been
            // finalized itself.
            Dispose();
        }

        /// <summary>
        /// Disposes class.
        /// </summary>
        public virtual void Dispose()
        {
            CloseLogFile();
        }

        /// <summary>
        /// Outputs the specified value.
        /// </summary>
        /// <param name="value"></param>
        public virtual void Output(string value)
        {
            sbStatusReport.AppendLine(value);
            if (loggingToFile && logStreamWriter != null)
            {
                logStreamWriter.WriteLine(value);
            }
        }

        /// <summary>
        /// Outputs a new line.
        /// </summary>
        public virtual void OutputNewLine()
        {
            // AppendLine adds a further line break after "\n", so this writes a blank line.
            Output("\n");
        }

        /// <summary>
        /// Outputs the specified value with a mode.
        /// </summary>
        /// <param name="mode">Mode</param>
        /// <param name="value">value</param>
        public virtual void Output(MODE mode, string value)
        {
            // Tallying happens before output, so the counts include messages even when writing to
            // the file is off.
            this.TallyModes(mode);
            Output(value);
        }

        /// <summary>
        /// Outputs the specified StringBuilder with a mode.
        /// </summary>
        /// <param name="mode">Mode</param>
        /// <param name="sb">StringBuilder</param>
        public virtual void Output(MODE mode, StringBuilder sb)
        {
            Output(mode, sb.ToString());
        }

        /// <summary>
        /// Outputs the specified string after first formatting it with a single argument.
        /// </summary>
        /// <param name="mode">Mode</param>
        /// <param name="format">format string</param>
        /// <param name="arg0">Object</param>
        public virtual void Output(MODE mode, string format, object arg0)
        {
            Output(mode, StringUtils.GetFormatted(format, arg0));
        }

        /// <summary>
        /// Outputs the specified string after first mapping the string via the format function. 
        /// </summary>
        /// <param name="mode">Mode</param>
        /// <param name="format">format string</param>
        /// <param name="args">Object</param>
        public virtual void Output(MODE mode, string format, params object[] args)
        {
            Output(mode, StringUtils.GetFormatted(format, args));
        }


        /// <summary>
        /// Checks what mode the specified string if so, adjust the numberOfWarnings/numberOfErrors counter accordingly.
        /// </summary>
        /// <param name="mode"> Mode</param>
        private void TallyModes(MODE mode)
        {
            switch (mode)
            {
                // These modes result in no tally actions
                default:
                    break;

                // GENERAL messages are not counted.
                case MODE.WARNING:
                    numberOfWarnings++;
                    break;

                case MODE.ERROR:
                    numberOfErrors++;
                    break;
            }
        }

        /// <summary>
        /// Creates a unique log file name.
        /// </summary>
        /// <returns>unique log file name</returns>
        public static string CreateUniqueLogFileName(string importFileName)
        {
            string fnWithoutExtension = Path.GetFileNameWithoutExtension(importFileName);
            // "C:\d\list.csv" becomes "C:\d\list_Report.log"; a bare "list.csv" gives "list_Report.log".
            return Path.Combine(Path.GetDirectoryName(importFileName), fnWithoutExtension + LOG_FILE_NAME);
        }

        /// <summary>
        /// Creates the log file.
        /// </summary>
        /// <param name="sOutputLogFileName"></param>
        /// <returns>true if successful, false otherwise</returns>
        private bool CreateLogFile(string sOutputLogFileName)
        {
            try
            {
                // FileMode.Create replaces an existing log. FileShare.None keeps other processes
                // from opening it until it is closed.
                this.logStreamWriter = new StreamWriter(new FileStream(sOutputLogFileName, FileMode.Create, FileAccess.Write, FileShare.None));
            }
            catch (Exception e)
            {
                // On failure the writer stays null, and Output then writes only to the in-memory
                // report.
                LOGGER.HandleException(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Close the log file.
        /// </summary>
        public virtual void CloseLogFile()
        {
            try
            {
                if (logStreamWriter != null)
                {
                    logStreamWriter.Close();
                    // Set to null so that a second Dispose or the finalizer does nothing.
                    logStreamWriter = null;
                }
            }
            catch (Exception e)
            {
                LOGGER.HandleException(e);
            }
        }


        /// <summary>
        /// Show the Report file
        /// </summary>
        public void ShowFileUsingNotepad()
        {
            if (File.Exists(this.LogFileName))
            {
                System.Diagnostics.Process notepad = new System.Diagnostics.Process();
                notepad.StartInfo.FileName = "notepad.exe";
                notepad.StartInfo.Arguments = this.LogFileName;
                notepad.Start();
                // Blocks the calling thread until the editor is closed.
                notepad.WaitForExit();
            }
        }

        public virtual string FormatFileName(string fileName)
        {
            return Format(fileName);
        }

        public virtual string Format(string txt)
        {
            return "[" + txt + "]";
        }

        public virtual string Format(int val)
        {
            return Format(val.ToString());
        }

        public virtual string Format(float val)
        {
            return Format(val.ToString());
        }

        public virtual void OutputToTempFile(string fileName)
        {            
        }
    }
}
