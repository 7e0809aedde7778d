/*
 * Sends a registration request as an HTTP GET to the given server and port. It returns the reply
 * body through a ref string and reports success as a bool.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;

namespace DorlaNex
{
    public class HTTPReg
    {
        public HTTPReg()
        {
        }
        ~HTTPReg()
        {
        }

        public static bool Post(string server, int port, string strObject, string postInfo, ref string resp)
        {
            bool state = true;

            try
            {
                // The URL is built by plain concatenation, so the page should begin with "/" and
                // the post info with "?".
                string strSource = "http://" + server + ":" + port + strObject + postInfo;

                WebRequest request = WebRequest.Create(strSource);

                request.Method = "GET";

                WebResponse webResponse = request.GetResponse();

                if (((HttpWebResponse)webResponse).StatusCode == HttpStatusCode.OK)
                {
                    Stream s = webResponse.GetResponseStream();

                    int size = 0;
                    int count = 0;
                    byte[] buf = new byte[1024];

                    // Reads one byte at a time into a 1024-byte buffer until the stream ends.
                    do
                    {
                        size = s.Read(buf, count, 1);
                        count += size;
                    }
                    while (size > 0);

                    buf[count] = Convert.ToByte('\0');
                    StringBuilder str = new StringBuilder();
                    // Each byte becomes one character, so the reply is expected to be single-byte
                    // text such as a hex checksum.
                    for (int i = 0; i < count; i++)
                        str.Append(Convert.ToChar(buf[i]));

                    resp = str.ToString();

                    s.Close();
                }
                else
                {
                    // A non-OK status fills resp with a message that contains spaces and returns
                    // false.
                    resp = string.Format("Unable to contact the Registration Server.\r\nCheck registration values or contact CALMETIX.\r\nReturn status code: {0}", ((HttpWebResponse)webResponse).StatusCode.ToString());
                    state = false;
                }
                webResponse.Close();
            }
            catch (Exception e)
            {
                // On any exception, resp carries the exception message and the result is false.
                resp = e.Message;
                state = false;
            }
            return state;
        }
    }
}
