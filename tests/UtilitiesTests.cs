/*
 * Tests the Torteno.Utilities helpers. They cover the MD5 checksum of bytes and of a stream,
 * including concurrent callers, and the pluralize and singularize rules. They also cover
 * Pascal-casing and its reverse, the fallback of GetSafeXmlValue, and the WebRequestUtilities GET
 * and POST calls. The web test points those calls at a Loopback server running Answer. Answer
 * echoes the method, body and Cookie header it received and sets a cookie of its own, so the test
 * sees what the client sent and whether it keeps what it got back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Torteno.Utilities;
using Torteno.Utilities.Xml;
using Xunit;

namespace Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void MD5OfBytesAndStreamMatchTheKnownDigest()
        {
            byte[] data = Encoding.ASCII.GetBytes("abc");
            // The byte-array and stream overloads must give the same digest for the same bytes.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Convert.ToHexStringLower(EncryptionUtilities.ComputeMD5CheckSum(data)));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Convert.ToHexStringLower(EncryptionUtilities.ComputeMD5CheckSum(new MemoryStream(data))));

            // Callers on several threads at once each get the block's own digest.
            byte[] block = new byte[1 << 24];
            // 16 MiB of zeros, hashed once on this thread, gives the reference digest.
            string digest = Convert.ToHexStringLower(EncryptionUtilities.ComputeMD5CheckSum(block));
            // Eight long-running tasks hash the same block at the same time. Even-numbered tasks
            // pass the array and odd-numbered ones a new MemoryStream over it, so both overloads
            // run side by side.
            Task<string>[] hashes = Enumerable.Range(0, 8).Select(i => Task.Factory.StartNew(() => Convert.ToHexStringLower(i % 2 == 0 ? EncryptionUtilities.ComputeMD5CheckSum(block) : EncryptionUtilities.ComputeMD5CheckSum(new MemoryStream(block))), TaskCreationOptions.LongRunning)).ToArray();
            Assert.All(hashes, hash => Assert.Equal(digest, hash.Result));
        }

        [Fact]
        public void PluralizeAndSingularizeFollowTheFirstMatchingRule()
        {
            Assert.Equal("people", StringUtilities.Pluralize("person"));
            // A word ending in f becomes ves, as half becomes halves.
            Assert.Equal("halves", StringUtilities.Pluralize("half"));
            Assert.Equal("foobars", StringUtilities.Pluralize("foobar"));
            // The endings ix and ex both become ices.
            Assert.Equal(new[] { "matrices", "indices", "vertices" }, new[] { "matrix", "index", "vertex" }.Select(StringUtilities.Pluralize));
            Assert.Equal("person", StringUtilities.Singularize("people"));
            // For "statuses", only the trailing es is dropped.
            Assert.Equal("status", StringUtilities.Singularize("statuses"));
            Assert.Equal(new[] { "movie", "series", "shoe" }, new[] { "movies", "series", "shoes" }.Select(StringUtilities.Singularize));
            // "(m)en$" stands before "s$" and the generic rules, so it decides.
            Assert.Equal("woman", StringUtilities.Singularize("women"));
            Assert.Throws<ArgumentException>(() => StringUtilities.Singularize("fish"));
        }

        [Fact]
        public void PascalCaseAndBack()
        {
            // Runs of spaces collapse, and each word starts with a capital.
            Assert.Equal("HelloWorld", StringUtilities.PascalCase("hello  world"));
            // A space goes before every capital after the first, so an acronym splits into single
            // letters.
            Assert.Equal("X M L File", StringUtilities.DePascalCase("XMLFile"));
        }

        [Fact]
        public void SafeXmlValueFallsBackOnlyWhenTheNodeIsMissing()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<a><b>text</b><c/></a>");
            Assert.Equal("text", XmlUtilities.GetSafeXmlValue(doc, "/a/b", "none"));
            // An empty element gives "", not the fallback; only a missing node returns the
            // fallback.
            Assert.Equal("", XmlUtilities.GetSafeXmlValue(doc, "/a/c", "none"));
            Assert.Equal("none", XmlUtilities.GetSafeXmlValue(doc, "/a/d", "none"));
        }

        /// <summary>
        /// The public fields are serialized by Newtonsoft, and the JSON helpers fill them back from
        /// the echo.
        /// </summary>
        public class Echo
        {
            public string method;
            public string body;
            public string cookie;
        }

        /// <summary>Answers each request with its method, body and Cookie header as JSON, and sets a cookie.</summary>
        static void Answer(HttpListenerContext context)
        {
            // The whole body is read before replying, so POSTed form data appears in the echo.
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new Echo { method = context.Request.HttpMethod, body = body, cookie = context.Request.Headers["Cookie"] });
            // With path=/ the cookie applies to every URL on the server.
            context.Response.AppendHeader("Set-Cookie", "served=yes; path=/");
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        [Fact]
        public void WebRequestsSendAndReceiveCookiesAndEncodeFormFields()
        {
            string url = Loopback.Start(Answer);
            CookieCollection cookies = new CookieCollection();
            cookies.Add(new Cookie("sent", "1", "/", "127.0.0.1"));
            Dictionary<string, string> fields = new Dictionary<string, string> { { "a", "1 2" }, { "b", "x&y" } };

            // The served cookie comes back in response.Cookies.
            using (HttpWebResponse response = WebRequestUtilities.MakeHttpGetRequest(url, cookies))
                Assert.Equal("yes", response.Cookies["served"].Value);

            Echo get = (Echo)WebRequestUtilities.MakeJsonGetRequest(url, typeof(Echo), cookies);
            Assert.Equal("GET", get.method);
            // Only the added cookie is sent, as name=value.
            Assert.Equal("sent=1", get.cookie);

            Echo post = (Echo)WebRequestUtilities.MakeJsonPostRequest(url, fields, typeof(Echo));
            Assert.Equal("POST", post.method);
            // Form fields are URL-encoded, with a space as + and & as %26, and joined with &.
            Assert.Equal("a=1+2&b=x%26y", post.body);
            // This call passes no cookies, so the request has no Cookie header.
            Assert.Null(post.cookie);

            // The text-only POST returns the raw JSON, which holds the same encoded body.
            Assert.Contains("\"body\":\"a=1+2&b=x%26y\"", WebRequestUtilities.MakeHttpPostRequestTextOnly(url, fields, cookies));
        }
    }
}
