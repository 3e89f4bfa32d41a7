/*
 * Sends one HTTP request to EndPoint plus an optional suffix and returns the response body as
 * text. The constructors only preset the properties, defaulting to GET with an empty content type
 * and an empty body. Each MakeRequest call builds a new request from the current property values,
 * so callers may change them between calls.
 */
using System.Net;
using System.IO;
using System.Text;
using System;
using System.Net.Http;

namespace BELLERO.Notify
{
    public class RestClient
    {
        public RestClient()
        {
            EndPoint = "";
            Method = HttpVerb.GET;
            ContentType = "";
            PostData = "";
        }
        public RestClient(string endpoint)
        {
            EndPoint = endpoint;
            Method = HttpVerb.GET;
            ContentType = "";
            PostData = "";
        }
        public RestClient(string endpoint, HttpVerb method)
        {
            EndPoint = endpoint;
            Method = method;
            ContentType = "";
            PostData = "";
        }

        public RestClient(string endpoint, HttpVerb method, string postData)
        {
            EndPoint = endpoint;
            Method = method;
            ContentType = "";
            PostData = postData;
        }

        public string EndPoint
        {
            get;
            set;
        }
        public HttpVerb Method
        {
            get;
            set;
        }
        public string ContentType
        {
            get;
            set;
        }
        public string PostData
        {
            get;
            set;
        }

        /// <summary>
        /// Sends with no suffix, so EndPoint is used exactly as set.
        /// </summary>
        public string MakeRequest()
        {
            return MakeRequest("");
        }

        public string MakeRequest(string parameters)
        {
            // parameters is appended by plain concatenation, so it must carry its own separator.
            var request = (HttpWebRequest)WebRequest.Create(EndPoint + parameters);
            request.Method = Method.ToString();
            // Stays zero unless a POST body is written below; PostData set with any other verb is
            // not sent.
            request.ContentLength = 0;
            request.ContentType = ContentType;

            if (!string.IsNullOrEmpty(PostData))
            {
                if (Method == HttpVerb.POST)
                {
                    var encoding = new UTF8Encoding();
                    // Encoded as UTF-8, so ContentLength is the byte count, which may exceed the
                    // character count.
                    var bytes = encoding.GetBytes(PostData);
                    request.ContentLength = bytes.Length;

                    using (var writeStream = request.GetRequestStream())
                    {
                        writeStream.Write(bytes, 0, bytes.Length);
                    }
                }
            }

            // Any failure gives an empty string. That includes a non-OK status or the WebException
            // that GetResponse raises for error codes. An empty body also gives an empty string.
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    var responseValue = string.Empty;

                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new ApplicationException(string.Format("Request failed. Received HTTP {0}", response.StatusCode));
                    }

                    using (var responseStream = response.GetResponseStream())
                    {
                        // A null stream leaves the result empty instead of throwing.
                        if (responseStream != null)
                        {
                            using (var reader = new StreamReader(responseStream))
                            {
                                responseValue = reader.ReadToEnd();
                            }
                        }
                    }

                    return responseValue;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
