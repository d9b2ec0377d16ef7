/*
 * Decodes the first command-line argument with the shared key into a comma-separated command, then
 * sends a trace or an install notice through TCPDebugTrace and exits with the outcome. Exit code 0
 * means the host answered OK and -2 means the send failed. Exit code -1 covers a missing or
 * undecodable argument, an unknown command, or a Trace without a message part.
 */
using System;
using CsCodeEncryptor;
using System.Text;

namespace TCPDebugTrace {
internal class Program
{
    private static string Key = CodeEncryptor.DecodeKey(
            "ENCODED_KEY_PLACEHOLDER");

    public static void Main(string[] argv)
    {
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

        string cmdLine = argv.Length > 0 ? CodeEncryptor.DecodePassword(Key, argv[0]) : null;
        if ( cmdLine == null ) {
            Environment.Exit(-1);
            return;
        }

        string application, message, command;
        var n0 = cmdLine.IndexOf(',');
        if ( n0 >= 0 ) {
            command = cmdLine.Substring(0, n0);
            cmdLine = cmdLine.Substring(n0 + 1);

            switch (command) {
            case "Trace" :
              // Only the first remaining comma splits, so "Trace,App1,a,b" gives application
              // "App1" and message "a,b"; with no comma the switch breaks and the process exits
              // with -1.
              var n = cmdLine.IndexOf(',');
              if ( n >= 0 ) {
                application = cmdLine.Substring(0, n);
                message = cmdLine.Substring(n + 1);
                var trace = new TCPDebugTrace();
                Environment.Exit( trace.SendMessageAsync(application , message).Result ? 0: -2);
              }
              break;
            case "Install" :
              application = cmdLine.Trim();
              var install = new TCPDebugTrace();
              Environment.Exit( install.SendInstallIncrementAsync(application).Result ? 0: -2);
              break;
            }
        }
        Environment.Exit(-1);
        return;
   }
}
}
