using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ATK3_Tool
{
    /// <summary>
    /// Wrapper for query techniques on the ATK3 Audio
    /// </summary>
    class ATK3Value
    {
        private string userpass = "admin:<password>";
        private string defaultForm = string.Empty;
        public string DefaultForm
        {
            get
            {
                return defaultForm;
            }
            set
            {
                defaultForm = value;
            }
        }
        private string defaultIP = string.Empty;
        public string DefaultIP
        {
            get
            {
                return defaultIP;
            }
            set
            {
                defaultIP = value;
            }
        }
        private bool readyForValues;
        public bool ReadyForValues
        {
            get
            {
                return readyForValues;
            }
            set
            {
                readyForValues = value;
            }
        }

        /// <summary>
        /// Constructor for ATK3Value without args
        /// </summary>
        public ATK3Value()
        {

        }

        /// <summary>
        /// Constructor for ATK3Value with form to be retrieved
        /// </summary>
        /// <param name="form"></param>
        public ATK3Value(string form)
        {
            getForm(form);
        }

        /// <summary>
        /// Constructor for ATK3Value with form to be retrieved (includes IP address)
        /// </summary>
        /// <param name="form"></param>
        /// <param name="IP"></param>
        public ATK3Value(string form, string IP)
        {
            // The IP must be set before getForm runs, because getForm sends nothing while
            // DefaultIP is empty.
            DefaultIP = IP;
            getForm(form);
        }

        /// <summary>
        /// Returns the retrieved form
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public string getFieldValue(string field)
        {
            return this.DefaultForm;
        }

        /// <summary>
        /// Retrieves the form in the background
        /// from the IP address provided
        /// </summary>
        public void getForm(string form)
        {
            if (DefaultIP != string.Empty)
            {
                string url = "http://" + DefaultIP + form;
                // Backslash and double quote are percent-encoded so the URL cannot end the quoted
                // curl argument early.
                url = url.Replace("\\", "%5C").Replace("\"", "%22");
                // The -u option sends the user:password pair as HTTP basic login.
                string cmd = "-u \"" + userpass + "\" \"" + url + "\"";

                // The form path goes to the worker too, so the fetched page can be checked against
                // it.
                string[] args = { cmd, form };

                // The earlier form is not ready until the worker has checked the new page.
                ReadyForValues = false;
                Thread runQuery = new Thread(executeCommand);
                // This returns at once. DefaultForm and ReadyForValues change later on the worker
                // thread, so callers must wait for ReadyForValues.
                runQuery.Start(args);

                return;
            }

            // With no IP there is no request and the form is marked not ready.
            ReadyForValues = false;
            return;
        }

        /// <summary>
        /// Execute cURL command and update data
        /// </summary>
        /// <param name="args"></param>
        private void executeCommand(object args)
        {
            string cmd = ((string[])args)[0];
            string form = ((string[])args)[1];

            try
            {
                // A curl.exe in the bin folder under the current directory is used first.
                // Otherwise the name is resolved from the search path and curl runs in the
                // current directory.
                string workingDir = Directory.GetCurrentDirectory() + "\\bin";
                string curlPath = Path.Combine(workingDir, "curl.exe");
                if (!File.Exists(curlPath))
                {
                    curlPath = "curl.exe";
                    workingDir = Directory.GetCurrentDirectory();
                }

                ProcessStartInfo pinfo = new ProcessStartInfo(curlPath, cmd);
                pinfo.RedirectStandardOutput = true;
                pinfo.UseShellExecute = false;
                pinfo.CreateNoWindow = true;
                pinfo.WorkingDirectory = workingDir;

                Process p = new Process();
                p.StartInfo = pinfo;
                p.Start();

                // This blocks until curl closes its output, so the whole page is read before the
                // check.
                string res = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Dispose();

                // For example, form "/a.htm" is accepted only if the page contains
                // action="/a.htm".
                if (isValidForm(res, form))
                {
                    defaultForm = res;
                    readyForValues = true;
                    return;
                }
                else
                {
                    // A rejected page also clears any earlier form, so stale content is never
                    // kept.
                    defaultForm = string.Empty;
                    readyForValues = false;
                    return;
                }
            }
            catch (Exception e)
            {
                // Errors are reported here. The earlier form is left as it was, already marked not
                // ready by getForm.
                MessageBox.Show(e.Message + "\n" + e.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        //Form simple check
        private bool isValidForm (string res, string form)
        {
            if (res.Contains("action=\"" + form + "\""))
                return true;
            else return false;
        }
    }
}
