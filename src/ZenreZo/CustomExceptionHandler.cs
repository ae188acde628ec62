/*
 * Central error reporting. Every HandleException overload ends in the three-argument form, which
 * ignores ThreadAbortException. It logs to the event log and to a file under the user's
 * application data folder unless the exception is judged a security exception or is a
 * DoNotLogException. It shows a message box when ShowError is set and rethrows when Rethrow is
 * set. OnThreadException has the shape of a thread exception handler and always shows the error.
 */
using MesaUtilities;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;


namespace ZenreZo
{
    public class CustomExceptionHandler
    {
        #region Constants
        const string LOGFILENAME = @"WordAddinException.log";
        #endregion

        public static void OnThreadException(object sender, ThreadExceptionEventArgs args)
        {
            HandleException("An unexpected application error was encountered.", args.Exception, ErrorAction.ShowError);
        }

        public static void HandleException(string error)
        {
            // A null or empty string does nothing.
            if (!string.IsNullOrEmpty(error))
            {
                HandleException(new Exception(error), ErrorAction.ShowError);
            }
        }

        public static void HandleException(Exception ex)
        {
            HandleException(ex, ErrorAction.ShowError);
        }

        public static void HandleException(Exception ex, ErrorAction action)
        {
            HandleException(string.Empty, ex, action);
        }

        public static void HandleException(string message, Exception ex)
        {
            HandleException(message, ex, ErrorAction.ShowError);
        }

        public static void HandleException(string message, Exception ex, ErrorAction action)
        {
            if (ex is ThreadAbortException)
            {
                // This is not an error. We abort threads when we cancel a call
                return;
            }

            SecurityException secEx = null;
            // When secEx is filled, logging and the "ERROR: " prefix are turned off, and secEx is
            // rethrown in place of ex.
            SecurityException.IsSecurityException(ex, out secEx);

            bool doLog = (secEx == null && !(ex is DoNotLogException));

            try
            {
                if (ex != null)
                {
                    // Log the error if it is not a SecurityException
                    if (doLog)
                    {
                        LogException(ex, message);
                    }

                    // Pass the error on to the user
                    if ((action & ErrorAction.ShowError) > 0)
                    {
                        string user_msg = string.Empty;
                        string add_msg = string.Empty;
                        if (doLog)
                        {
                            add_msg = "ERROR: ";
                        }

                        if (string.IsNullOrEmpty(message))
                        {
                            user_msg = String.Format("{0}{1}", add_msg, ex.Message);
                        }
                        else
                        {
                            // Example: message "Save failed" with ex.Message "Disk full" shows
                            // "ERROR: Save failed", a blank line, then "Details: Disk full".
                            user_msg = String.Format("{0}{1}{2}{2}Details: {3}", add_msg, message, Environment.NewLine, ex.Message);
                        }

                        ShowErrorMessage(user_msg);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // This runs even when logging or showing failed, since those failures are caught
                // and dropped above.
                if ((action & ErrorAction.Rethrow) > 0)
                {
                    if (secEx != null)
                    {
                        throw secEx;
                    }
                    else if (ex != null)
                    {
                        throw ex;
                    }
                }
            }
        }

        public static void ShowErrorMessage(string msg)
        {
            string appName = "Torlaro Office Add-in Error";

            // Null or whitespace-only text shows nothing.
            if (!string.IsNullOrWhiteSpace(msg))
            {
                MessageBox.Show(msg, appName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void LogException(Exception ex, string msg)
        {
            // The event log gets only the caller's message, which may be empty, because msg is
            // expanded with the exception details only afterwards.
            MesaUtilsBase.WriteToEventLog("BelroRel", msg, System.Diagnostics.EventLogEntryType.Error);

            string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            dataFolder = Path.Combine(dataFolder, "Torlaro");

            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
            }

            string errorMsg = "Error: ";
            if (string.IsNullOrEmpty(msg))
            {
                // The file entry uses ex.ToString(), so it carries the type and stack trace, not
                // just the message.
                msg = String.Format("{0}{1}", errorMsg, ex.ToString());
            }
            else
            {
                msg = String.Format("{0}{1}{2}{2}Details: {3}", errorMsg, msg, Environment.NewLine, ex.ToString());
            }
            MesaUtilsBase.WriteToDebugLog(msg, Path.Combine(dataFolder, LOGFILENAME));
        }
    }
}
