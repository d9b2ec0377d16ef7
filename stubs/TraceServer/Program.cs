// Stand-in for the web server that TCPDebugTrace reports to, which can't be had here: a small
// HttpListener server at the prefix given as its argument (http://127.0.0.1:8080/, say).
//   POST /process/trace?application=…   (the message as body)
//   GET  /process/install?code=…
// Each request is written to standard output (installs counted per code) and answered "OK"; a
// request without its value gets 400, any other path 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace TraceServer {
  internal class Program {
    public static void Main(string[] argv) {
      var listener = new HttpListener();
      listener.Prefixes.Add(argv.Length > 0 ? argv[0] : "http://127.0.0.1:8080/");
      listener.Start();
      Console.WriteLine("listening on " + string.Join(" ", listener.Prefixes));
      var installs = new Dictionary<string, int>();
      while ( true ) {
        HttpListenerContext context = listener.GetContext();
        HttpListenerRequest request = context.Request;
        int status = 200;
        switch (request.Url.AbsolutePath) {
        case "/process/trace" :
          string application = request.QueryString["application"];
          if ( string.IsNullOrEmpty(application) ) {
            status = 400;
            break;
          }
          using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) {
            Console.WriteLine("trace " + application + ": " + reader.ReadToEnd());
          }
          break;
        case "/process/install" :
          string code = request.QueryString["code"];
          if ( string.IsNullOrEmpty(code) ) {
            status = 400;
            break;
          }
          installs[code] = installs.GetValueOrDefault(code) + 1;
          Console.WriteLine("install " + code + " (" + installs[code] + ")");
          break;
        default :
          status = 404;
          break;
        }
        byte[] body = Encoding.UTF8.GetBytes(status == 200 ? "OK" : status == 400 ? "Bad Request" : "Not Found");
        context.Response.StatusCode = status;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
      }
    }
  }
}
