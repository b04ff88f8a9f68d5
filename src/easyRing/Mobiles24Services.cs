/*
 * Fetches web pages over HTTP and turns their HTML into lists of RingItem results plus a next-page
 * link. SendGetRequest starts an asynchronous GET, and GetByteAsyncRequest reads the whole body on
 * the response thread. The text then goes to the stored callback, queued on the UI thread through
 * the dispatcher. The two parsers cut items out of the markup by searching for fixed markers, and
 * each returns the next-page link or an empty string. SendErrorMessage sends diagnostic text as a
 * separate GET whose reply is read and discarded.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;

namespace easyRing
{
    public class Mobiles24Services
    {
        #region fields
        /// <summary>
        /// One callback is held per instance, so a second SendGetRequest before the first reply
        /// arrives makes both replies go to the second callback.
        /// </summary>
        private SearchCompletedParam fnRequestCompleted;
        /// <summary>
        /// Last decoded body, set just before the callback is queued.
        /// </summary>
        public string requestResponse;
        public ERROR requestError;
        /// <summary>
        /// Where an address taken from a page's "URL=http" ends: the quote, bracket or space where
        /// the page's markup goes on.
        /// </summary>
        public static readonly char[] urlEndChars = { '"', '\'', '<', '>', ' ', '\t', '\r', '\n' };
        #endregion

        #region Callback definition
        public delegate void SearchCompleted();
        public delegate void ControlCompleted(string strResult);
        /// <summary>
        /// Receives the body text with NO_ERROR, or an empty string with EXC_ERROR.
        /// </summary>
        public delegate void SearchCompletedParam(string response, ERROR error);
        #endregion

        #region error
        public enum ERROR { NO_ERROR, EXC_ERROR };
        #endregion

        /// <summary>
        /// Start Get request asynchronous, note that callback parameter
        /// has no brackets after the method name
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="url"></param>
        public void SendGetRequest(SearchCompletedParam callback, string url)
        {
            try
            {
                fnRequestCompleted = callback;
                // Setup the web request that will be used to access the REST service
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));
                // Set the Method property which is needed to call the
                // REST service
                request.AllowReadStreamBuffering = true;
                // The read-stream buffering set just above makes the full body arrive in memory,
                // so GetByteAsyncRequest can size its buffer from the stream's Length.
                request.Method = "GET";

                // Start the asynchronous web request
                request.BeginGetResponse(GetByteAsyncRequest, new Request(request, 0));
            }
            catch (Exception exc)
            {
                // If creating or starting the request fails, the user sees the exception text and
                // the callback still runs on the UI thread with an empty body and EXC_ERROR.
                MessageBox.Show(exc.Message);
                requestError = ERROR.EXC_ERROR;
                Deployment.Current.Dispatcher.BeginInvoke(() => fnRequestCompleted("", requestError));
            }
        }

        /// <summary>
        /// Completion callback, which runs off the UI thread; both outcomes reach the caller only
        /// through the dispatcher.
        /// </summary>
        private void GetByteAsyncRequest(IAsyncResult res)
        {
            HttpWebRequest request = ((Request)res.AsyncState).request;

            HttpWebResponse response = null;

            //now the delgate action performed asynchronous
            try
            {
                //obtain the response from the server
                response = (HttpWebResponse)request.EndGetResponse(res);

                Stream ResStream = response.GetResponseStream();
                // Available because the response was buffered; the buffer is sized from it and
                // filled with one Read call.
                long ContentLength = ResStream.Length;
                byte[] buffer = new byte[ContentLength];
                ResStream.Read(buffer, 0, (int)ContentLength);
                ResStream.Close();
                ResStream.Dispose();
                response.Close();

                // Place the operation back on the UI thread
                requestError = ERROR.NO_ERROR;
                // ISO-8859-1 maps each byte to the char with the same value, so no byte sequence
                // fails to decode and the string length equals the byte count.
                requestResponse = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer, 0, (int)ContentLength);
                Deployment.Current.Dispatcher.BeginInvoke(() => fnRequestCompleted(requestResponse, requestError));
            }
            catch (Exception exc)
            {
                // On any failure the response is closed and the callback gets an empty body with
                // EXC_ERROR, again queued on the UI thread.
                if (response != null) response.Close();
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                       {
                           requestError = Mobiles24Services.ERROR.EXC_ERROR;
                           fnRequestCompleted("", requestError);
                       });
            }
        }

        /// <summary>
        /// Sends msg as an escaped query value. Failures are ignored, so error reporting can never
        /// raise an error itself.
        /// </summary>
        public static void SendErrorMessage(string msg)
        {
            try
            {
                // Escaping keeps spaces, newlines and ampersands in an exception dump inside the
                // single content value.
                string url = "http://203.0.113.10/request.php?ID=easyTube&content=" + Uri.EscapeDataString(msg);
                // Setup the web request that will be used to access the REST service
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));
                // Set the Method property which is needed to call the
                // REST service
                request.AllowReadStreamBuffering = true;
                request.Method = "GET";

                // Start the asynchronous web request
                request.BeginGetResponse(GetErrorAsyncRequest, new Request(request, 0));
            }
            catch (Exception exc)
            {
            }
        }
        /// <summary>
        /// Reads and drops the reply to an error report; no caller is told, and every failure is
        /// ignored.
        /// </summary>
        private static void GetErrorAsyncRequest(IAsyncResult res)
        {
            HttpWebRequest request = ((Request)res.AsyncState).request;

            HttpWebResponse response = null;

            //now the delgate action performed asynchronous
            try
            {
                //obtain the response from the server
                response = (HttpWebResponse)request.EndGetResponse(res);

                Stream ResStream = response.GetResponseStream();
                long ContentLength = ResStream.Length;
                byte[] buffer = new byte[ContentLength];
                ResStream.Read(buffer, 0, (int)ContentLength);
                ResStream.Close();
                ResStream.Dispose();
                response.Close();
            }
            catch
            {
            }
        }
        //response processing
        public string Parse(string htmlString, List<RingItem> listItems)
        {
            // Fills listItems with one RingItem per preview block and returns the next-page link.
            // It returns an empty string when the page reports no results, when a marker is
            // missing, or when a failure happens before the link is read.
            if (listItems == null)
                listItems = new List<RingItem>();
            listItems.Clear();
            int start = 0;
            int end = 0;
            string nextPage = "";
            try
            { 
                // A page that reports zero results returns at once, with the list already cleared.
                if (htmlString.Contains("已回程 0 个免费下载              "))
                {
                    return "";
                }
                start = htmlString.IndexOf("previews-wrap-list");
                if (start == -1)
                    return "";
                end = htmlString.IndexOf("ns-nav-bottom");
                if (end == -1)
                    return "";
                // Only the text between the list marker and the bottom navigation is split into
                // item chunks, with closing div tags as separators.
                string strContent = htmlString.Substring(start, end - start).Trim();

                string[] values = strContent.Split(new string[] { "</div>" }, StringSplitOptions.RemoveEmptyEntries);

                // The next-page link is searched for between the bottom navigation marker and the
                // following closing div.
                start = end;
                end = htmlString.IndexOf("</div>", start);
                string strNext = htmlString.Substring(start, end - start).Trim();
                if (strNext.Contains("Next"))
                {
                    end = strNext.IndexOf("Next") - 2;
                    start = strNext.LastIndexOf("http", end);
                    nextPage = strNext.Substring(start, end - start);
                }
                else
                {
                    nextPage = "";
                }
                for (int i = 0; i < values.Length; ++i)
                {
                    // Chunks without this Flash call are treated as layout rather than items and
                    // are skipped.
                    if (values[i].Contains("AC_FL_RunContent"))
                    {
                        RingItem item = new RingItem();
                        item.info = "";
                        item.title = "";
                        item.rating = "";
                        item.uploader = "";
                        item.id = "";
                        start = values[i].IndexOf("<param name=\"FlashVars\"");
                        if (start != -1)
                        {
                            // info runs from the first loc after the FlashVars param up to the
                            // next double quote.
                            start = values[i].IndexOf("loc", start);
                            end = values[i].IndexOf('"', start);
                            item.info = values[i].Substring(start, end - start);
                        }
                        start = values[i].IndexOf("links-black");
                        if (start != -1)
                        {
                            // Takes the element text after the marker, from just past its > to the
                            // next <, then trims it and decodes entities.
                            start = values[i].IndexOf('>', start) + 1;
                            end = values[i].IndexOf('<', start);
                            item.title = Convert(values[i].Substring(start, end - start).Trim());
                        }

                        start = values[i].IndexOf("txt-arial-11px");
                        if (start != -1)
                        {
                            // By: and ID: are both searched from the txt-arial-11px position, so
                            // their order in the markup does not matter.
                            int n = start;
                            start = values[i].IndexOf("By:", n);
                            if (start != -1)
                            {
                                start = values[i].IndexOf('>', start) + 1;
                                end = values[i].IndexOf('<', start);
                                item.uploader = Convert(values[i].Substring(start, end - start).Trim());
                            }
                            start = values[i].IndexOf("ID:", n);
                            if (start != -1)
                            {
                                // Skips the three chars of ID: itself.
                                start += 3;
                                end = values[i].IndexOf('<', start);
                                item.id = values[i].Substring(start, end - start).Trim();
                            }
                        }
                        listItems.Add(item);
                    }
                }
            }
            catch(Exception exc)
            {

            }
            // An exception inside the loop keeps the items already added, and the link found
            // before the loop is still returned.
            return nextPage;
        }

        /// <summary>
        /// Decodes decimal character references such as &amp;#233; to é. Each pass finds the first
        /// &amp;# and the ; after it, parses the digits between, and replaces every copy of that
        /// reference, until no &amp;# with a later ; remains. A reference with non-decimal digits
        /// makes int.Parse throw to the caller.
        /// </summary>
        private string Convert(string s)
        {
            string strReplaced = string.Empty;
            int index = 0;
            int secondIndex = 0;
            while (index != -1)
            {
                index = s.IndexOf("&#");
                if (index != -1)
                {
                    secondIndex = s.IndexOf(';', index);
                }
                if (index != -1 && secondIndex != -1)
                {
                    strReplaced = s.Substring(index, secondIndex + 1 - index);
                    String code = strReplaced.Substring(2, strReplaced.Length - 3);
                    int intCode = int.Parse(code);
                    char ch = (char)intCode;
                    string strCH = new string(ch, 1);
                    s = s.Replace(strReplaced, strCH);
                }
                else
                {
                    break;
                }
            }
            return s;
        }
        /// <summary>
        /// Parser for a results table. The next-page link comes from the first href after the
        /// pagnNext span, and the table rows up to the searchItemsLastRow row are split into
        /// chunks. Only rows with a titleCol cell become items, taking the first link's target as
        /// info and the next link's text as title.
        /// </summary>
        public string AmazonParse(string htmlString, List<RingItem> listItems)
        {
            if (listItems == null)
                listItems = new List<RingItem>();
            listItems.Clear();
            int start = 0;
            int end = 0;
            string nextPage = "";
            try
            {
                if ( htmlString.Contains("未匹配到任何产品                  ") )
                {
                    return string.Empty;
                }
                start = htmlString.IndexOf("<span class=\"pagnNext\">");
                if (start != -1)
                {
                    start = htmlString.IndexOf("href=", start);
                    // Skips the six chars of href=" so start lands on the link's first char; for
                    // example, href="/p2" gives /p2.
                    start += 6;
                    end = htmlString.IndexOf('"', start);
                    nextPage = htmlString.Substring(start, end - start).Trim();
                }
                else
                {
                    nextPage = string.Empty;
                }

                start = htmlString.IndexOf("<table class=\"trackList\"");
                // A missing table returns empty even when a next link was found above.
                if (start == -1)
                    return string.Empty;
                end = htmlString.IndexOf("<tr class=\"searchItemsLastRow\">");
                if (end == -1)
                    return string.Empty;
                end = htmlString.IndexOf("</tr>", end);
                string strContent = htmlString.Substring(start, end - start).Trim();

                // The separator contains a bare \n between the row tags, so rows split only where
                // the markup has exactly that line break.
                string[] values = strContent.Split(new string[] { "</tr>\n" + "<tr>" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < values.Length; ++i)
                {
                    RingItem item = new RingItem();
                    item.info = "";
                    item.title = "";
                    item.rating = "";
                    item.uploader = "";
                    item.id = "";

                    start = values[i].IndexOf("<td class=\"titleCol");
                    if (start != -1)
                    {
                        start = values[i].IndexOf("href=", start);
                        start += 6;
                        end = values[i].IndexOf('"', start);
                        item.info = values[i].Substring(start, end - start).Trim();

                        // Searching again from the end of the first link's target finds the next
                        // link in the row, whose text becomes the title.
                        start = values[i].IndexOf("href=", end);
                        if (start != -1)
                        {
                            start = values[i].IndexOf('>', start) + 1;
                            end = values[i].IndexOf('<', start);
                            item.title = values[i].Substring(start, end - start);
                        }
                        // The item is still added when no second link is found, with its title
                        // left empty.
                        listItems.Add(item);
                    }
                }
            }
            catch (Exception exc)
            {
                
            }
            return nextPage;
        }

        /// <summary>
        /// Pairs a web request with an ID so the completion callbacks can recover the request from
        /// AsyncState; both callers here pass 0.
        /// </summary>
        private class Request
        {
            public HttpWebRequest request;
            public int ID;
            public Request(HttpWebRequest r, int id)
            {
                this.request = r;
                this.ID = id;
            }
        }

    }
}
