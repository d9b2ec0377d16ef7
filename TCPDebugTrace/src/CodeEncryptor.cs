using System;
using System.Linq;
using System.Text;
using mellatix;

namespace CsCodeEncryptor {
  /// <summary>
  /// The text code shared by TCPDebugTrace, the programs that start it and its server: AES
  /// (mellatix's Crypto.AesCrypto, keyed by the SHA-256 of the key text) with its random IV before
  /// the cipher text, all as Base41 text, which is safe on a command line and in a query.
  /// </summary>
  public static class CodeEncryptor {
    // The key literal is used as it stands.
    public static string DecodeKey(string text) {
      return text;
    }

    public static string EncodePassword(string key, string text) {
      using (var aes = new Crypto.AesCrypto(Crypto.Sha256(key))) {
        return StringUtil.Base41Encode(BytesUtil.CatBytes(aes.IV, aes.Encrypt(Encoding.UTF8.GetBytes(text))));
      }
    }

    /// <summary>
    /// Text that can't be decoded (a character outside Base41, a wrong length, a wrong key) gives
    /// null.
    /// </summary>
    public static string DecodePassword(string key, string text) {
      try {
        byte[] data = StringUtil.Base41Decode(text);
        using (var aes = new Crypto.AesCrypto(Crypto.Sha256(key)) { IV = data.Take(16).ToArray() }) {
          byte[] plain = aes.Decrypt(data, 16);
          return plain == null ? null : new UTF8Encoding(false, true).GetString(plain);
        }
      }
      catch (Exception) {
        return null;
      }
    }
  }
}
