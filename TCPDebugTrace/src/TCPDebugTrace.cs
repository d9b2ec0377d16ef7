/*
 * Posts trace text and install notices to an HTTP host, and a reply body of exactly "OK" counts as
 * success. Application names and codes are encoded with a shared key before they go into the query
 * string. The exception and callback variants all end in the two-argument SendMessageAsync.
 * Install reporting checks a per-user registry value, so each application code is reported until
 * the host accepts it once.
 */
using System;
using System.Net.Http;
using System.Collections.Specialized;
using System.Web;
using StrEnc = CsCodeEncryptor.CodeEncryptor;
using Microsoft.Win32;

namespace TCPDebugTrace {
  /// <summary>
  /// Sends traces and install notices to HOST; ErrorMessage holds the last HttpRequestException
  /// text, and a trace send clears it first.
  /// </summary>
  public class TCPDebugTrace {
    private string _errorMessage;
    private HttpClient _client = new HttpClient();
    /// <summary>
    /// Request paths are appended directly to this value, which comes from the TCPDEBUGTRACE_HOST
    /// environment variable when it is set.
    /// </summary>
    private static readonly string HOST = Environment.GetEnvironmentVariable("TCPDEBUGTRACE_HOST") ?? "https://www.fenneto.example";

    private static string Key = StrEnc.DecodeKey(
      "ENCODED_KEY_PLACEHOLDER");

    public TCPDebugTrace() {
    }

    public string ErrorMessage {
    	get { return _errorMessage; }
    }

    public async System.Threading.Tasks.Task<bool> SendMessageAsync(
    	string application, string message)
    {
      _errorMessage = null;
      NameValueCollection query = HttpUtility.ParseQueryString(string.Empty);
      query["application"] = StrEnc.EncodePassword(Key, application);
      
      var url = new UriBuilder(HOST + "/process/trace") { Query = query.ToString() }.ToString();
      using var content = new StringContent(message, System.Text.Encoding.UTF8, "text/plain");
      {
        try {
          // A non-success status makes EnsureSuccessStatusCode throw HttpRequestException, which
          // the catch below handles; other exceptions, such as a cancellation on timeout, are not
          // caught and reach the caller.
          using var response = await _client.PostAsync(url, content);
          response.EnsureSuccessStatusCode();
          
          return await response.Content.ReadAsStringAsync() == "OK";          
        }
        catch (HttpRequestException ex) {
          _errorMessage = ex.Message; // 例外メッセージを返す
          return false;
        }
      }
    }

    public async System.Threading.Tasks.Task<bool> SendMessageAsync(
    	string application, string message, Action<bool, string> endCallback = null)
    {
      // With two arguments this call resolves to the overload without the optional callback, so it
      // does not recurse; the callback then gets the result and any error text.
      var res = await SendMessageAsync(application, message);
      if ( endCallback != null )
        endCallback(res, _errorMessage);
      return res;
    }

    public async System.Threading.Tasks.Task<bool> SendExceptionAsync(
    	string application, Exception ex, Action<bool, string> endCallback = null)
    {
      // For an InvalidOperationException with message "bad state", the header is
      // "System.InvalidOperationException: bad state", wrapped in << >> and followed by the stack
      // trace, which is empty if the exception was never thrown.
      string header = ex.ToString().Split("\n")[0].Trim();
      string message = "<<" + header + ">>\n" + ex.StackTrace;

      return await SendMessageAsync(application, message, endCallback);
    }

    public async System.Threading.Tasks.Task<bool> SendInstallIncrementAsync(string applicationCode)
    {
      bool needsInstall = true;
      // If any key on the path is missing, OpenSubKey returns null and the next call throws; the
      // empty catch treats that as needing install.
      try {
      	using (var software = Registry.CurrentUser.OpenSubKey("Software"))
      	using (var ixleto = software.OpenSubKey("IXLETO"))
      	using (var key = ixleto.OpenSubKey("AppsIntall")) {
          if ( key.GetValue(applicationCode) != null ) {
         	  needsInstall = false;
          }
        }
      }
      catch {
      }
      if ( !needsInstall )
        return true;

      NameValueCollection query = HttpUtility.ParseQueryString(string.Empty);
      query["code"] = StrEnc.EncodePassword(Key, applicationCode);

      var url = new UriBuilder(HOST + "/process/install") { Query = query.ToString() }.ToString();
      bool res = false;
      try {
        res = await _client.GetStringAsync(url) == "OK";
      }
      catch (HttpRequestException ex) {
        _errorMessage = ex.Message; // 例外メッセージを返す
        return false;
      }
      // Only an OK reply records the code as DWORD 1, and CreateSubKey creates any missing keys;
      // later calls then return true without contacting the host.
      if ( res ) {
      	using (var software = Registry.CurrentUser.OpenSubKey("Software", true))
      	using (var ixleto = software.CreateSubKey("IXLETO", true))
      	using (var key = ixleto.CreateSubKey("AppsIntall", true)) {
      	  key.SetValue(applicationCode, 1, RegistryValueKind.DWord);
      	}
      }
      return res;
    }
  }
}
