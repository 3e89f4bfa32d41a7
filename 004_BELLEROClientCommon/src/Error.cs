/*
 * Turns error replies and caught exceptions into what the user sees. Error text in the
 * ERROR_RESPONSE JSON shape is parsed into ErrorMessage and either returned or rethrown as a
 * LanlerioException. HandleException maps any caught exception to a message string and shows it in
 * a modal error box. For status 425 it opens the pending-registration form instead. All members
 * are static, and the only shared state is the eventMask flag.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace BELLERO.Client.Common
{
    public class Error
    {
        /// <summary>
        /// Shared static flag that HandleException sets back to false on every call, before
        /// choosing a message.
        /// </summary>
        public static bool eventMask = false;

        /// <summary>
        /// Start of a serialized ErrorMessage, the form every error reply over the pipes takes.
        /// </summary>
        public const string ERROR_RESPONSE = "{\"BELLERO_ERROR\":";

        // Failure kinds the add-in's self-tests record in their report.
        public const string FAILED_TEST = "FAILED_TEST";
        public const string FAILED_TEST_EXCEPTION = "FAILED_TEST_EXCEPTION";
        public const string FAILED_TEST_ASSERT = "FAILED_TEST_ASSERT";


        /// <summary>
        /// Replaces each CR and LF with a backslash plus letter. For example, "a", CR, LF, "b"
        /// becomes the six characters a\r\nb, so the text stays on one line.
        /// </summary>
        public static string NewlineEscape(string s)
        {
            return s.Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Its single field name matches the JSON key, so Newtonsoft maps {"BELLERO_ERROR":"text"}
        /// straight onto it.
        /// </summary>
        public class ErrorMessage
        {
            public string BELLERO_ERROR;

            public ErrorMessage(string BELLERO_ERROR)
            {
                this.BELLERO_ERROR = BELLERO_ERROR;
            }

        }

        /// <summary>
        /// Always throws: a missing-view message becomes the dedicated subtype so callers can catch
        /// it separately, anything else becomes a plain LanlerioException carrying the server text.
        /// </summary>
        public static void DeserializeException(string exception)
        {
            ErrorMessage error = JsonConvert.DeserializeObject<ErrorMessage>(exception);
            // The match is exact and case-sensitive; any other text, including a differently cased
            // copy, becomes a plain LanlerioException.
            if (error.BELLERO_ERROR == Strings.ERROR_MISSING_VIEW)
                throw new LanlerioMissingViewException();
            else
                throw new LanlerioException(error.BELLERO_ERROR);
        }

        /// <summary>
        /// Parses the same reply shape as DeserializeException but returns it instead of throwing,
        /// leaving the decision to the caller.
        /// </summary>
        public static ErrorMessage GetMessageException(string exception)
        {
            return JsonConvert.DeserializeObject<ErrorMessage>(exception);
        }

        /// <summary>
        /// Never lets an exception escape: anything thrown while picking or showing the message is
        /// swallowed by the outer catch, and in that case no box appears.
        /// </summary>
        public static void HandleException(Exception e, IWin32Window owner = null)
        {
            try
            {
                eventMask = false;
                string messageBoxText = null;
                // The first matching branch wins. A LanlerioException shows its own Message unless
                // it is one of two transport texts. A WebException needs Status ProtocolError plus
                // a listed HTTP code, and 453 shows the raw response body. Any other WebException
                // with a response that is not 500 or 401, or any timeout, gets GENERIC_COMM_ERROR.
                // For example, a ProtocolError carrying 500 skips every WebException branch and
                // ends at GENERIC_NEW_ERROR.
                if (e is LanlerioException)
                {
                    if (e.Message == Strings.SENDING_REQUEST_ERROR)
                        messageBoxText = Strings.GENERIC_COMM_ERROR;
                    else if (e.Message.Contains("InvalidateException") && e.Message.Contains("Iframe connection with Office Add-in host is broken"))
                    {
                        // Both substrings must be present, so an iframe failure reported inside an
                        // InvalidateException is shown as an authentication problem.
                        messageBoxText = Strings.UNAUTH_COMM_ERROR;
                    }
                    else
                        messageBoxText = e.Message;
                }
                else if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)e).Response).StatusCode == HttpStatusCode.Unauthorized)
                    messageBoxText = Strings.UNAUTH_COMM_ERROR;
                else if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)e).Response).StatusCode == (HttpStatusCode)450)
                    messageBoxText = Strings.DATA_MISSED_COMM_ERROR;
                else if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)e).Response).StatusCode == (HttpStatusCode)459)
                    messageBoxText = Strings.DATA_MISSED_COMM_ERROR;
                else if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)e).Response).StatusCode == (HttpStatusCode)460)
                    messageBoxText = Strings.DATA_MISSED_COMM_ERROR;
                else if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)e).Response).StatusCode == (HttpStatusCode)462)
                    messageBoxText = Strings.DATA_TABLE_MISSED_COMM_ERROR;
                else if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)e).Response).StatusCode == (HttpStatusCode)425)
                {
                    // Status 425 replaces the error box with the registration form and returns
                    // before the MessageBox step.
                    messageBoxText = NewlineEscape(Strings.PENDING_REGISTRATION_ERROR);
                    var form = new PendingRegistrationForm() { StartPosition = FormStartPosition.CenterParent };
                    DialogResult result = form.ShowDialog();
                    return;
                }
                else if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)e).Response).StatusCode == (HttpStatusCode)453)
                    messageBoxText = new StreamReader(((WebException)e).Response.GetResponseStream(), Encoding.UTF8).ReadToEnd();
                else if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)e).Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    messageBoxText = Strings.PROXY_AUTHENTICATION_REQUIRED;
                else if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)e).Response).StatusCode == (HttpStatusCode)463)
                    messageBoxText = Strings.UNAUTHORIZED_UPDATE_ERROR;
                else if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)e).Response).StatusCode == (HttpStatusCode)474)
                    messageBoxText = Strings.TOO_MANY_USER_ERROR;
                else if ((e is WebException && (((WebException)e).Response != null && (((HttpWebResponse)((WebException)e).Response).StatusCode != HttpStatusCode.InternalServerError && ((HttpWebResponse)((WebException)e).Response).StatusCode != HttpStatusCode.Unauthorized))) || (e is WebException && ((WebException)e).Status == WebExceptionStatus.Timeout))
                    messageBoxText = Strings.GENERIC_COMM_ERROR;
                else if (e is OutOfMemoryException)
                    messageBoxText = "Connection error with BELLERO system.\nInvalid produce request.";
                else
                    messageBoxText = Strings.GENERIC_NEW_ERROR;

                // With an owner the box is modal to that window; without one it uses the
                // parameterless-owner overload.
                if (owner != null)
                    MessageBox.Show(owner, messageBoxText, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show(messageBoxText, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception) { }
        }
    }
}
