using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Web;
using Newtonsoft.Json;

namespace Torteno.Utilities
{
    /// <summary>
    /// Utilities for performing HTML and HTTP tasks programmatically.
    /// </summary>
    public class WebRequestUtilities
    {
        #region HTTP Request Making Methods

        /// <summary>
        /// Makes an HTTP GET request to the specified URL.
        /// </summary>
        /// <param name="url">The URL of the HTTP resource to make a GET request to.</param>
        /// <returns>
        /// The HttpWebResponse that comes from making the request.
        /// </returns>
        /// <remarks>
        /// The response object is disposable, so that should be included
        /// in the code that calls this method.
        /// </remarks>
        public static HttpWebResponse MakeHttpGetRequest(string url)
        {
            // Passing null means no cookies are added. The container is still created, so cookies
            // the server sets are captured.
            return MakeHttpGetRequest(url, null);
        }

        /// <summary>
        /// Makes an HTTP GET request to the specified URL.
        /// </summary>
        /// <param name="url">The URL of the HTTP resource to make a GET request to.</param>
        /// <param name="cookies">The cookies to include on the request.</param>
        /// <returns>
        /// The HttpWebResponse that comes from making the request.
        /// </returns>
        /// <remarks>
        /// The response object is disposable, so that should be included
        /// in the code that calls this method.
        /// </remarks>
        public static HttpWebResponse MakeHttpGetRequest(string url, CookieCollection cookies)
        {
            //Make the request
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            // The result of GetResponse below, including any response cookies, reaches the caller
            // through the returned response's Cookies.
            request.Method = "GET";
            request.UserAgent = ".NET Web Request Client";

            //Add cookies
            request.CookieContainer = new CookieContainer();
            // A fresh container is made for each request, so cookies set by one response are not
            // sent with the next call unless the caller passes them back in.
            if (cookies != null) request.CookieContainer.Add(cookies);

            //Get the response, pass it back to the caller
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// Makes an HTTP GET request to the specified URL and returns just the 
        /// text from the resulting response.
        /// </summary>
        /// <param name="url">The URL of the HTTP resource to make a GET request to.</param>
        /// <returns>
        /// The text content of the response.
        /// </returns>
        public static string MakeHttpGetRequestTextOnly(string url)
        {
            // With no cookies, this is an ordinary GET whose body is returned as a string.
            return MakeHttpGetRequestTextOnly(url, null);
        }

        /// <summary>
        /// Makes an HTTP GET request to the specified URL and returns just the 
        /// text from the resulting response.
        /// </summary>
        /// <param name="url">The URL of the HTTP resource to make a GET request to.</param>
        /// <param name="cookies">The cookies to include on the request.</param>
        /// <returns>
        /// The text content of the response.
        /// </returns>
        public static string MakeHttpGetRequestTextOnly(string url, CookieCollection cookies)
        {
            //Make the request
            HttpWebResponse response = MakeHttpGetRequest(url, cookies);

            //Get the response, pass the text back to the caller
            StreamReader rdr = new StreamReader(response.GetResponseStream());
            // StreamReader detects a byte order mark and otherwise reads UTF-8. It does not use
            // the charset from the response headers.
            string output;
            // Both are closed whether or not the read succeeds.
            try
            {
                output = rdr.ReadToEnd();
            }
            finally
            {
                rdr.Close();
                response.Close();
            }

            // An empty body gives an empty string, not null.
            return output;
        }

        /// <summary>
        /// Makes an HTTP POST request to the specified URL, with the specified post fields.
        /// </summary>
        /// <param name="url">The URL of the HTTP resource to make a POST request to.</param>
        /// <param name="postFields">The post fields (key/value pairs) to include on the request.</param>
        /// <returns>
        /// The HttpWebResponse that comes from making the request.
        /// </returns>
        /// <remarks>
        /// The response object is disposable, so that should be included
        /// in the code that calls this method.
        /// </remarks>
        public static HttpWebResponse MakeHttpPostRequest(string url, Dictionary<string, string> postFields)
        {
            // Passing null means no cookies are added. The container is still created, so cookies
            // the server sets are captured.
            return MakeHttpPostRequest(url, postFields, null);
        }

        /// <summary>
        /// Makes an HTTP POST request to the specified URL, with the specified post fields.
        /// </summary>
        /// <param name="url">The URL of the HTTP resource to make a POST request to.</param>
        /// <param name="cookies">The cookies to include on the request.</param>
        /// <param name="postFields">The post fields (key/value pairs) to include on the request.</param>
        /// <returns>
        /// The HttpWebResponse that comes from making the request.
        /// </returns>
        /// <remarks>
        /// The response object is disposable, so that should be included
        /// in the code that calls this method.
        /// </remarks>
        public static HttpWebResponse MakeHttpPostRequest(string url, Dictionary<string, string> postFields, CookieCollection cookies)
        {
            //Make an HTTP WebRequest for the specified URL and create an ASCII encoding object
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            // ASCII encoding is enough here because UrlEncode output contains only ASCII
            // characters.
            ASCIIEncoding encoding = new ASCIIEncoding();

            //Iterate through the POST fields as key/value pairs to create the get query
            StringBuilder getQuery = new StringBuilder();
            // Fields are joined in dictionary enumeration order, and postFields must not be null.
            // For example, {a: "1 2", b: "x&y"} becomes "a=1+2&b=x%26y".
            foreach (string key in postFields.Keys)
            {
                // Each pair is prefixed with "&", and the first "&" is stripped below. A null
                // value encodes to an empty string.
                getQuery.AppendFormat("&{0}={1}", HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(postFields[key]));
            }

            //Encode the post data into byte data
            byte[] postData = encoding.GetBytes(getQuery.Length > 0 ? getQuery.ToString().Substring(1) : string.Empty);

            //Set some of the most important properties of the WebRequest
            request.Method = "POST";
            // ContentLength must be set before GetRequestStream is called. After that point the
            // request headers can no longer be changed.
            request.UserAgent = ".NET Web Request Client";
            // A container is always attached even without cookies, so the response's Cookies can
            // be filled in.
            request.CookieContainer = new CookieContainer();
            request.ContentType = "application/x-www-form-urlencoded";
            // Each byte of the ASCII body is one character, so this length matches what is written
            // below. An empty dictionary gives a length of 0.
            request.ContentLength = postData.Length;

            //Add cookies, if necessary
            if (cookies != null) request.CookieContainer.Add(cookies);

            //Get the data out of the POST request and write it to the 
            //temporary memory stream for the request
            Stream stream = request.GetRequestStream();
            // The body must be written and the stream closed before GetResponse is called, or the
            // request is never finished.
            try
            {
                stream.Write(postData, 0, postData.Length);
            }
            finally
            {
                stream.Close();
            }

            //Get the response, pass it back to the caller
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// Makes an HTTP POST request to the specified URL, with the specified post fields and
        /// returns just the text from the resulting response.
        /// </summary>
        /// <param name="url">The URL of the HTTP resource to make a POST request to.</param>
        /// <param name="postFields">The post fields (key/value pairs) to include on the request.</param>
        /// <returns>
        /// The text content of the response.
        /// </returns>
        public static string MakeHttpPostRequestTextOnly(string url, Dictionary<string, string> postFields)
        {
            // Passing null means no cookies are added.
            return MakeHttpPostRequestTextOnly(url, postFields, null);
        }

        /// <summary>
        /// Makes an HTTP POST request to the specified URL, with the specified post fields and
        /// returns just the text from the resulting response.
        /// </summary>
        /// <param name="url">The URL of the HTTP resource to make a POST request to.</param>
        /// <param name="cookies">The cookies to include on the request.</param>
        /// <param name="postFields">The post fields (key/value pairs) to include on the request.</param>
        /// <returns>
        /// The text content of the response.
        /// </returns>
        public static string MakeHttpPostRequestTextOnly(string url, Dictionary<string, string> postFields, CookieCollection cookies)
        {
            //Make the request
            HttpWebResponse response = MakeHttpPostRequest(url, postFields, cookies);

            //Get the response, pass the text back to the caller
            StreamReader rdr = new StreamReader(response.GetResponseStream());
            // The body is decoded by byte order mark detection or as UTF-8, not by the response
            // charset.
            string output;
            // Both are closed whether or not the read succeeds.
            try
            {
                output = rdr.ReadToEnd();
            }
            finally
            {
                rdr.Close();
                response.Close();
            }

            // An empty body gives an empty string.
            return output;
        }

        /// <summary>
        /// Makes an HTTP GET request to the specified URL and coverts its contents from a JSON
        /// string to an object of the passed-in type.
        /// </summary>
        /// <param name="url">The URL of the HTTP resource to make a GET request to.</param>
        /// <param name="responseObjectType">The type of object that the JSON response represents.</param>
        /// <returns>An object instance of the specified type, with its properties filled in by the JSON response.</returns>
        public static object MakeJsonGetRequest(string url, Type responseObjectType)
        {
            // Passing null means no cookies are added.
            return MakeJsonGetRequest(url, responseObjectType, null);
        }

        /// <summary>
        /// Makes an HTTP GET request to the specified URL and coverts its contents from a JSON
        /// string to an object of the passed-in type.
        /// </summary>
        /// <param name="url">The URL of the HTTP resource to make a GET request to.</param>
        /// <param name="responseObjectType">The type of object that the JSON response represents.</param>
        /// <param name="cookies">Cookies to include with the request.</param>
        /// <returns>An object instance of the specified type, with its properties filled in by the JSON response.</returns>
        public static object MakeJsonGetRequest(string url, Type responseObjectType, CookieCollection cookies)
        {
            // Any network or HTTP error from GetResponse is raised from here before
            // deserialization runs.
            string responseBuffer = MakeHttpGetRequestTextOnly(url, cookies);
            // The result is typed as object and must be cast by the caller to responseObjectType.
            // A JSON body that does not match that type causes a JSON exception.
            return JavaScriptConvert.DeserializeObject(responseBuffer, responseObjectType);
        }

        /// <summary>
        /// Makes an HTTP POST request to the specified URL, with the specified post fields and converts its contents from a JSON
        /// string to an object of the passed-in type.
        /// </summary>
        /// <param name="url">The URL of the HTTP resource to make a POST request to.</param>
        /// <param name="postFields">The post fields (key/value pairs) to include with the request.</param>
        /// <param name="responseObjectType">The type of object that the JSON response represents.</param>
        /// <returns>An object instance of the specified type, with its properties filled in by the JSON response.</returns>
        public static object MakeJsonPostRequest(string url, Dictionary<string, string> postFields, Type responseObjectType)
        {
            // Passing null means no cookies are added.
            return MakeJsonPostRequest(url, postFields, responseObjectType, null);
        }

        /// <summary>
        /// Makes an HTTP POST request to the specified URL, with the specified post fields and converts its contents from a JSON
        /// string to an object of the passed-in type.
        /// </summary>
        /// <param name="url">The URL of the HTTP resource to make a POST request to.</param>
        /// <param name="cookies">The cookies to include with the request.</param>
        /// <param name="postFields">The post fields (key/value pairs) to include with the request.</param>
        /// <param name="responseObjectType">The type of object that the JSON response represents.</param>
        /// <returns>An object instance of the specified type, with its properties filled in by the JSON response.</returns>
        public static object MakeJsonPostRequest(string url, Dictionary<string, string> postFields, Type responseObjectType, CookieCollection cookies)
        {
            // The form body is built the same way as in MakeHttpPostRequest, so postFields must
            // not be null.
            string responseBuffer = MakeHttpPostRequestTextOnly(url, postFields, cookies);
            // The result must be cast by the caller to responseObjectType.
            return JavaScriptConvert.DeserializeObject(responseBuffer, responseObjectType);
        }

        #endregion HTTP Request Making Methods
    }
}
