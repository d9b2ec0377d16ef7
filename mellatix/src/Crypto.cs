/*
 * Gathers cryptographic helpers: an AES-CBC wrapper whose Key and IV setters rebuild its encryptor
 * and decryptor, static Encrypt and Decrypt that stream data through those transforms, SHA and
 * HMAC digests of UTF-8 text, two seeded byte-scrambling routines, RSA with keys passed as XML
 * strings, and a table-driven CRC-32. AesCrypto needs a key and an IV before its transforms exist;
 * every constructor path supplies a key and ends in SetKey, which creates a random IV when none is
 * set.
 */
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace mellatix
{
    public static class Crypto
    {
        public interface ICrypto
        {
            ICryptoTransform Encryptor { get; }
            ICryptoTransform Decryptor { get; }

            byte[] Key { set; }
            byte[] IV { get; set; }

            byte[] Encrypt(byte[] data, int offset = 0, int size = -1);
            byte[] Decrypt(byte[] data, int offset = 0, int size = -1);
        }

        public class AesCrypto : ICrypto, System.IDisposable
        {
            Aes _aes;
            ICryptoTransform _encryptor;
            ICryptoTransform _decryptor;

            byte[] _key;
            byte[] _iv;

            public ICryptoTransform Encryptor { get => _encryptor; }
            public ICryptoTransform Decryptor { get => _decryptor; }

            /// <summary>
            /// The shift turns bytes into bits, so only 16- or 32-byte keys pass and a 24-byte key
            /// is rejected. Each accepted key rebuilds the transforms through SetKey and keeps any
            /// IV already set.
            /// </summary>
            public byte[] Key
            {
                get => _key;
                set
                {
                    if (value == null)
                        throw new System.ArgumentException("Value should be not null!");
    
                    switch (value.Length << 3)
                    {
                        case 128:
                        case 256:
                            _key = value;
                            SetKey();
                            break;
                        default:
                            throw new System.ArgumentException("Invalid key size!");
                    }
                }
            }

            public byte[] IV
            {
                get => _iv;
                set
                {
                    // Only a 16-byte value, one AES block, is accepted. Data decrypts only with
                    // the key and IV that encrypted it, so an IV generated on one side has to be
                    // read here and set on the other.
                    if (value.Length << 3 != 128)
                        throw new System.ArgumentException("Invalid iv size!");

                    _iv = value;
                    if (_key != null)
                        SetKey();
                }
            }

            /// <summary>
            /// Constructor. 
            /// </summary>
            /// <param name="key">Shared secret key, which must be either 128 or 256 bits, if it is not specified 256 key is generated.</param>
            public AesCrypto(byte[] key = null)
            {
                // A supplied key goes through the Key setter and its size check; otherwise 32
                // random nonzero bytes form a 256-bit key.
                if (key != null)
                {
                    Key = key;
                }
                else
                {
                    _key = new byte[32];
                    var provider = RandomNumberGenerator.Create();
                    provider.GetNonZeroBytes(_key);
                    provider.Dispose();
                    SetKey();
                }
            }

            public void Dispose()
            {
                _encryptor.Dispose();
                _decryptor.Dispose();
            }

            /// <summary>
            /// Creates a fresh Aes for the current key and IV and derives both transforms from it.
            /// An IV is generated only when none exists, so later key changes reuse it. With CBC
            /// and PKCS7 padding, ciphertext is always a whole number of 16-byte blocks.
            /// </summary>
            protected void SetKey()
            {
                _aes = Aes.Create();
                _aes.BlockSize = 128;
                _aes.KeySize = _key.Length << 3;
                _aes.Mode = CipherMode.CBC;
                _aes.Padding = PaddingMode.PKCS7;

                _aes.Key = _key;

                if (_iv == null)
                {
                    _iv = new byte[16];
                    var provider = RandomNumberGenerator.Create();
                    provider.GetNonZeroBytes(_iv);
                    _aes.IV = _iv;
                    provider.Dispose();
                }
                else
                {
                    _aes.IV = _iv;
                }

                _encryptor = _aes.CreateEncryptor(_aes.Key, _aes.IV);
                _decryptor = _aes.CreateDecryptor(_aes.Key, _aes.IV);
            }

            public byte[] Encrypt(byte[] data, int offset = 0, int size = -1)
            {
                return Crypto.Encrypt(this, data, offset, size);
            }

            public byte[] Decrypt(byte[] data, int offset = 0, int size = -1)
            {
                return Crypto.Decrypt(this, data, offset, size);
            }
        }

        /// <summary>
        /// A negative size means from offset to the end of data. FlushFinalBlock writes the padded
        /// last block before the bytes are read out: with AesCrypto, 10 input bytes give 16 and 16
        /// give 32, since PKCS7 always adds at least one byte.
        /// </summary>
        public static byte[] Encrypt(ICrypto crypto, byte[] data, int offset = 0, int size = -1)
        {
            using (MemoryStream ms = new MemoryStream()) //create a new memory stream
            {
                using (CryptoStream cs = new CryptoStream(ms, crypto.Encryptor, CryptoStreamMode.Write))
                {
                    if (size < 0)
                        size = data.Length - offset;
                    cs.Write(data, offset, size);
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }

            }
        }

        /// <summary>
        /// Input that fails to decrypt, such as one that is not whole blocks or has padding that
        /// does not check out under this key and IV, raises CryptographicException, which is turned
        /// into a null result that callers have to test for.
        /// </summary>
        public static byte[] Decrypt(ICrypto crypto, byte[] data, int offset = 0, int size = -1)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream()) //create a new memory stream
                {
                    using (CryptoStream cs = new CryptoStream(ms, crypto.Decryptor, CryptoStreamMode.Write))
                    {
                        if (size < 0)
                            size = data.Length - offset;

                        cs.Write(data, offset, size);
                        cs.FlushFinalBlock();
                        return ms.ToArray();
                    }
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// SHA-1 hash function
        /// </summary>
        public static byte[] Sha1(string dataString)
        {
            // The text is hashed as its UTF-8 bytes; the result is 20 bytes, and 32 and 64 for the
            // SHA-256 and SHA-512 versions below.
            return Sha1(Encoding.UTF8.GetBytes(dataString));
        }

        /// <summary>
        /// SHA-1 hash function
        /// </summary>
        public static byte[] Sha1(byte[] data)
        {
            SHA1 sha = SHA1.Create();
            byte[] hashData = sha.ComputeHash(data);
            sha.Clear();
            return hashData;
        }

        /// <summary>
        /// SHA-256 hash function
        /// </summary>
        public static byte[] Sha256(string dataString)
        {
            return Sha256(Encoding.UTF8.GetBytes(dataString));
        }

        /// <summary>
        /// SHA-256 hash function
        /// </summary>
        public static byte[] Sha256(byte[] data)
        {
            SHA256 sha = SHA256.Create();
            byte[] hashData = sha.ComputeHash(data);
            sha.Clear();
            return hashData;
        }

        /// <summary>
        /// SHA-512 hash function
        /// </summary>
        public static byte[] Sha512(string dataString)
        {
            return Sha512(Encoding.UTF8.GetBytes(dataString));
        }

        /// <summary>
        /// SHA-512 hash function
        /// </summary>
        public static byte[] Sha512(byte[] data)
        {
            SHA512 sha = SHA512.Create();
            byte[] hashData = sha.ComputeHash(data);
            sha.Clear();
            return hashData;
        }

        /// <summary>
        /// HMAC-SHA1 hash function
        /// </summary>
        public static byte[] HmacSha1(string str, string key)
        {
            // Both the message and the key are UTF-8 encoded first; results are 20, 32 and 64
            // bytes for the three HMAC sizes.
            byte[] strData = Encoding.UTF8.GetBytes(str);
            HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key));
            byte[] hashData = hmac.ComputeHash(strData);
            hmac.Clear();
            return hashData;
        }

        /// <summary>
        /// HMAC-SHA256 hash function
        /// </summary>
        public static byte[] HmacSha256(string str, string key)
        {
            byte[] strData = Encoding.UTF8.GetBytes(str);
            HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key));
            byte[] hashData = hmac.ComputeHash(strData);
            return hashData;
        }

        /// <summary>
        /// HMAC-SHA512 hash function
        /// </summary>
        public static byte[] HmacSha512(string str, string key)
        {
            byte[] strData = Encoding.UTF8.GetBytes(str);
            HMACSHA512 hmac = new HMACSHA512(Encoding.UTF8.GetBytes(key));
            byte[] hashData = hmac.ComputeHash(strData);
            return hashData;
        }

        /// <summary>
        /// Obfuscation (Debug)
        /// </summary>
        public static byte[] Obfuscation(int seed, byte[] data)
        {
            // XORs each byte with the low 8 bits of a rolling seed, then sets the seed to seed
            // times the input byte plus 1257729, with int arithmetic wrapping when unchecked. Seed
            // 1 and input 2 give output 3 and next seed 1257731.
            byte[] resultBytes = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                int val = data[i];
                resultBytes[i] = (byte)(data[i] ^ seed);
                seed = seed * val + 1257729;
            }
            return resultBytes;
        }

        /// <summary>
        /// Obfuscation (Release)
        /// </summary>
        public static byte[] ObfuscationRelease(int seed, byte[] data)
        {
            // Same step, but the seed follows the output byte. With equal seeds, each of the two
            // routines undoes the other, since both then feed the same byte into the seed; a zero
            // byte there resets the seed to the constant.
            byte[] resultBytes = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                int val = data[i];
                val = resultBytes[i] = (byte)(data[i] ^ seed);
                seed = seed * val + 1257729;
            }
            return resultBytes;
        }

        public static class RSA
        {
            /// <summary>
            /// Key size in bits used by every overload that takes none; setting DefaultKeyBit
            /// changes it for all later calls in the process.
            /// </summary>
            static int DEFAULT_RSA_KEY_SIZE = 2048;
            public static int DefaultKeyBit
            {
                get => DEFAULT_RSA_KEY_SIZE;
                set => DEFAULT_RSA_KEY_SIZE = value;
            }

            public static void CreateKeys(out string publicKey, out string privateKey)
            {
                CreateKeys(out publicKey, out privateKey, DEFAULT_RSA_KEY_SIZE);
            }

            /// <summary>
            /// The private XML string also holds the public parameters, so it can be used for both
            /// encrypting and decrypting.
            /// </summary>
            public static void CreateKeys(out string publicKey, out string privateKey, int rsaKeyBit)
            {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(rsaKeyBit);

                publicKey = rsa.ToXmlString(false);
                privateKey = rsa.ToXmlString(true);
            }

            public static byte[] Encrypt(byte[] data, string publicKey)
            {
                return Encrypt(data, publicKey, DEFAULT_RSA_KEY_SIZE);
            }

            /// <summary>
            /// Loads the public key from the XML string and encrypts with PKCS#1 v1.5 padding,
            /// which is what the false argument selects. That limits the input to the key length in
            /// bytes minus 11, which is 245 bytes for 2048 bits.
            /// </summary>
            public static byte[] Encrypt(byte[] data, string publicKey, int rsaKeyBit)
            {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(rsaKeyBit);
                rsa.FromXmlString(publicKey);
                return rsa.Encrypt(data, false);
            }

            public static byte[] Decrypt(byte[] data, string privateKey)
            {
                return Decrypt(data, privateKey, DEFAULT_RSA_KEY_SIZE);
            }

            /// <summary>
            /// The XML has to contain the private parameters, and the padding has to match the one
            /// Encrypt uses.
            /// </summary>
            public static byte[] Decrypt(byte[] data, string privateKey, int rsaKeyBit)
            {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(rsaKeyBit);
                rsa.FromXmlString(privateKey);
                return rsa.Decrypt(data, false);
            }
        }

        public class CRC32
        {
            const int TABLE_LENGTH = 256;
            /// <summary>
            /// Built once per instance: entry i is byte value i run through eight bit steps, so
            /// Calc can process a whole byte per lookup.
            /// </summary>
            uint[] crcTable;

            public CRC32()
            {
                BuildCRC32Table();
            }

            private void BuildCRC32Table()
            {
                crcTable = new uint[TABLE_LENGTH];
                for (uint i = 0; i < TABLE_LENGTH; i++)
                {
                    uint crc = i;
                    for (int j = 0; j < 8; j++)
                    {
                        // One bit step of the reflected CRC-32: shift right, and when the bit
                        // shifted out was 1, XOR in the reversed polynomial 0xedb88320.
                        crc = ((crc & 1) == 0) ? (crc >> 1) : (0xedb88320 ^ (crc >> 1));
                    }
                    crcTable[i] = crc;
                }
            }

            /// <summary>
            /// Starts with all ones, folds in each byte through the table and inverts at the end,
            /// so an empty array returns 0.
            /// </summary>
            public uint Calc(byte[] buf)
            {
                uint crc = 0xffffffff;
                for (int i = 0; i < buf.Length; i++)
                {
                    crc = crcTable[(crc ^ buf[i]) & 0xff] ^ (crc >> 8);
                }
                return crc ^ 0xffffffff;
            }
        }
    }
}
