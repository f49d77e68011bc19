// Stand-in for the program's update site (not available here): answers GET /Home/GetVersion with the
// version given on the command line and /Home/Download with a short page, and prints each request it answers.
// Each connection is closed after its answer, so a client keeps none to a stopped stand-in.
// Usage: mono UpdateServer.exe <version> <port>
using System;
using System.Net;
using System.Text;

namespace UpdateServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + args[1] + "/");
            listener.Start();
            Console.WriteLine("Listening on port " + args[1]);
            while (true)
            {
                var context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                Console.WriteLine(context.Request.HttpMethod + " " + path);
                string body = "";
                if (path == "/Home/GetVersion")
                {
                    body = args[0];
                }
                else if (path == "/Home/Download")
                {
                    context.Response.ContentType = "text/html; charset=utf-8";
                    body = "<html><body><h1>ImageStation " + args[0] + "</h1><p>Stand-in download page.</p></body></html>";
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.KeepAlive = false;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
