/*
 * Writes text lines to a log file named from the local time at which it is opened, and reports
 * failures through Errors values instead of exceptions. Open must come before WriteLine. A
 * non-empty file name marks a log as open, and Close clears it.
 */
using System;
using System.IO;


namespace sellaFen {

    class LogFile {
        private string myFileName;
        private StreamWriter myWriter;

        public LogFile() {
            myFileName = "";
        }

        /// <summary>
        /// The finalizer leaves the writer alone: its file stream may already be finalized, so
        /// flushing it here would throw. Callers Close each log they Open.
        /// </summary>
        ~LogFile() {
        }

        public Errors Open(string dirPath) {
            System.DateTime dt = DateTime.Now;
            string tmpStr;
            string fileName = "";

            // Reopening closes the current log first, so one instance holds at most one open file.
            if (myFileName != "") {
                this.Close();
            }
            // Builds yyyyMMdd_HHmmss_log.txt, padding one-digit parts with a leading zero: month
            // 3, day 7 and hour 9 give "03", "07" and "09".
            fileName = dt.Year.ToString();
            tmpStr = dt.Month.ToString();
            fileName += (tmpStr.Length == 2) ? tmpStr : '0' + tmpStr;
            tmpStr = dt.Day.ToString();
            fileName += ((tmpStr.Length == 2) ? tmpStr : '0' + tmpStr) + '_';
            tmpStr = dt.Hour.ToString();
            fileName += (tmpStr.Length == 2) ? tmpStr : '0' + tmpStr;
            tmpStr = dt.Minute.ToString();
            fileName += (tmpStr.Length == 2) ? tmpStr : '0' + tmpStr;
            tmpStr = dt.Second.ToString();
            fileName += ((tmpStr.Length == 2) ? tmpStr : '0' + tmpStr) + "_log.txt";
            fileName = dirPath + Path.DirectorySeparatorChar + fileName;
            try {
                myWriter = new StreamWriter(fileName);
                // Set only after the writer opens, so a failed Open leaves the instance closed.
                myFileName = fileName;
            } catch {
                return new Errors(OZ_ERRORS.FILE_OPEN_FAILED, fileName);
            }
            return new Errors();
        }

        public void Close() {
            if (myWriter != null) {
                myWriter.Close();
            }
            myFileName = "";
        }

        public Errors WriteLine(string line) {
            if (myFileName != "") {
                myWriter.WriteLine(line);
            } else {
                // myFileName is empty here, so the message ends at "File does not exist:".
                return new Errors(OZ_ERRORS.FILE_MISSING, myFileName);
            }
            return new Errors();
        }

    }

}
