/*
 * Writes a text log named from the current time, with helpers that format events about numbered
 * clients. Every line, from the header or a helper, goes through the overridden WriteLine. That
 * override puts "#" before each line of the text, writes it to the file with auto-flush on, and
 * keeps a copy in _logString.
 */
using System;
using System.IO;

namespace PWCore.IO
{
    public class cLog : StreamWriter
    {
        string _logFile;
        /// <summary>
        /// Holds every line written so far, with its "#" prefixes and a system newline, for the
        /// object's whole life. C# runs this initializer before the base constructor, so it is set
        /// when the header is written.
        /// </summary>
        public string _logString = "";

        public cLog () : this(createLogFile())
        {
        }

        protected cLog(string path) : base(path)
        {
            _logFile = "..\\..\\" + path;
            this.AutoFlush = true;
            // These calls go through the override below, so each header line gains one more
            // leading "#".
            WriteLine("#####################################################################");
            WriteLine("#This is a log file");
            WriteLine("#Please do NOT manually edit");
            WriteLine("#####################################################################");
        }
        public void Connected(int index)
        {
            string mgs = string.Format("Client index: {0} is connected", index);
            WriteLine(mgs);      
        }

        public void MsgSendCommunicateBegin(int index)
        {
            string mgs = string.Format("Server send to client index: {0} communication mgs", index);
            this.WriteLine(mgs);
        }

        public void Registed(int index, string name)
        {
            string mgs = string.Format("Client index: {0} is registed with name {1}", index, name);
            WriteLine(mgs);
        }

        static private string createLogFile()
        {
            DateTime time = System.DateTime.Now;

            //Log_year_month_day_hour_minute_second
            string format = "Log_{0}_{1}_{2}_{3}_{4}_{5}.log";
            // The fields are not zero-padded, and two logs created within the same second get the
            // same file name.
            string fileName = string.Format(format, time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
            return fileName;
        }

        public void Errors(int index, string value)
        {
            string mgs = string.Format("Client_{0} has some error(s):{1}", index,value);
            this.WriteLine(mgs);
        }

        public void PlayingBegin(int index)
        {
            string mgs = string.Format("Client_{0} is beginning playing", index);
            this.WriteLine(mgs);
        }

        public void WriteMessage(string str)
        {
            WriteLine(str);
        }

        public override void WriteLine(string str)
        {
            // A message "a\nb" is written as "#a" and "#b" on two lines, so a multi-line message
            // keeps the prefix on every line.
            str = str.Replace("\n", "\n#");
            base.WriteLine("#" + str);
            _logString += "#" + str + System.Environment.NewLine;
        }
    }
}
