// Tests of the remaining jobs of mellatix: random numbers, command lines, buffers, crypto, output
// routing, plug-ins, culture, dates, tasks, zip, XML, line breaks and type switches (M23-M41).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using mellatix;
using Xunit;

namespace Tests
{
	/// <summary>
	/// An empty plug-in type with an implicit public parameterless constructor, which M34 creates
	/// through its plug-in entry.
	/// </summary>
	public class SamplePlugin : IPluginBase
	{
	}

	/// <summary>
	/// Public fields and an implicit parameterless constructor let M39 write this type out as XML
	/// and read it back.
	/// </summary>
	public class SampleRecord
	{
		public string Name;
		public int[] Values;
	}

	public class ToolsTests
	{
		[Fact]
		public void M23_RandomNumbersInRanges()
		{
			// Two hundred draws check each overload's range. Next(-5, 5) never reaches 5, and
			// NextDouble(2.0, 1.0) stays between 1 and 2 even though the larger bound is given
			// first.
			for (int i = 0; i < 200; i++) {
				Assert.InRange(SRand.Next(), 0, int.MaxValue - 1);
				Assert.InRange(SRand.Next(3), 0, 2);
				Assert.InRange(SRand.Next(-5, 5), -5, 4);
				Assert.InRange(SRand.NextDouble(), 0.0, 1.0);
				Assert.InRange(SRand.NextDouble(4.0), 0.0, 4.0);
				Assert.InRange(SRand.NextDouble(2.0, 1.0), 1.0, 2.0);
			}
			Assert.Throws<ArgumentOutOfRangeException>(() => SRand.Next(10, 5));
		}

		[Fact]
		public void M24_ArgumentMap_ParseMergeSubtractPrint()
		{
			// Read against the asserts below: "+I", "+S" and "+D" declare integer, string and
			// double options (n, name, rate), a bare name such as v is a switch, and "*1build" and
			// "*2clean" are commands 1 and 2.
			const string rules = "+In,+Sname,+Drate,v,*1build,*2clean";
			// Both "-" and "/" start an option, and "-zz" is not in the rules, so it lands in
			// UnknownSwitcheKeys rather than failing.
			var map = new ArgumentMap(new[] { "build", "-n", "3", "/name", "x y", "-v", "in.txt", "-zz", "out.txt" }, rules);
			Assert.Equal(1, map.CommandNo);
			Assert.Equal(3, map.GetOptionInt("n", 0));
			Assert.Equal("x y", map.GetOptionString("name"));
			Assert.Equal(1.5, map.GetOptionDouble("rate", 1.5));
			Assert.True(map.HasSwitch("v"));
			Assert.Equal(new[] { "in.txt", "out.txt" }, map.MainArgs);
			Assert.Equal(new[] { "zz" }, map.UnknownSwitcheKeys);
			// ToString prints every option and switch with "/", then the main arguments, then the
			// command number.
			Assert.Equal("Options:[ '/n 3', '/name x y', '/v', '/zz', 'in.txt', 'out.txt', Command : 1 ]", map.ToString());
			Assert.Equal("-a -b", new ArgumentMap(new[] { "-a", "-b" }, rules).UnknownSwitchesStringHyphen);

			var other = new ArgumentMap(new[] { "-rate", "0.5", "extra.txt", "in.txt" }, rules);
			Assert.Equal(0, other.CommandNo);
			// In the sum, other's rate replaces the default, and main arguments are joined without
			// repeats: in.txt and out.txt from map, then extra.txt.
			var sum = map + other;
			Assert.Equal(0.5, sum.GetOptionDouble("rate", 0));
			Assert.Equal(new[] { "in.txt", "out.txt", "extra.txt" }, sum.MainArgs);
			// Subtracting removes other's options and every main argument it contains, leaving
			// only out.txt.
			var difference = sum - other;
			Assert.False(difference.HasSwitchOrOption("rate"));
			Assert.Equal(new[] { "out.txt" }, difference.MainArgs);

			// An option with a non-integer value, an option with no value, two commands at once, a
			// single main argument with -1 as the third argument, and an unknown type letter in
			// the rules are each rejected.
			Assert.Contains("integer", Assert.Throws<ArgumentException>(() => new ArgumentMap(new[] { "-n", "x" }, rules)).Message);
			Assert.Throws<ArgumentException>(() => new ArgumentMap(new[] { "-n" }, rules));
			Assert.Throws<ArgumentException>(() => new ArgumentMap(new[] { "build", "clean" }, rules));
			Assert.Throws<ArgumentException>(() => new ArgumentMap(new[] { "in.txt" }, rules, -1));
			Assert.Throws<ArgumentException>(() => new ArgumentMap(new string[0], "+Xbad"));
		}

		[Fact]
		public void M25_BitBufferAndBitField()
		{
			var bits = new BitBuffer();
			// Every third bit is set, starting at bit 0. Bit 129 is set (129 is divisible by 3)
			// and bit 128 is not.
			for (int i = 0; i < 130; i++) {
				bits.AddBit(i % 3 == 0);
			}
			Assert.Equal(256, bits.Reserve);
			Assert.Equal(130, bits.Size);
			Assert.True(bits[129] && !bits[128] && bits[0]);
			// Bit i sits at bit i of word 0, counting from the least significant bit: bits 0, 3, 6
			// … 30 give 0x49249249.
			Assert.Equal(0x49249249, bits.Buffer[0]);
			bits.SetAt(1, true);
			// BackDelete drops the last bit, so the size falls to 129 and index 129 throws.
			bits.BackDelete();
			Assert.True(bits[1]);
			Assert.Equal(129, bits.Size);
			Assert.Throws<IndexOutOfRangeException>(() => bits[129]);
			// A size that is not a multiple of 32 keeps its last word, also when it grows.
			var odd = new BitBuffer(40);
			for (int i = 0; i < 41; i++) {
				odd.AddBit(true);
			}
			// With 41 bits set, word 0 is full (-1) and word 1 holds the remaining 9 bits (0x1FF);
			// the buffer has grown from 40 bits to six words.
			Assert.Equal(new[] { -1, 0x1FF, 0, 0, 0, 0 }, odd.Buffer);

			// Start 4 and width 3 cover bits 4 to 6, which gives the mask 0x70. From 0xF5 those
			// bits are 111, which is 7.
			Assert.Equal(0x70u, new BitField(4, 3).Mask);
			Assert.Equal(7, new BitField(4, 3).GetValue(0xF5));
			// The top four bits come back as 0xF, so the shift does not carry the sign into the
			// result.
			Assert.Equal(0xF, new BitField(28, 4).GetValue(0xF0000000));
		}

		[Theory]
		[InlineData(ByteBuffer.Endian.Little, new byte[] { 0x04, 0x03, 0x02, 0x01 })]
		[InlineData(ByteBuffer.Endian.Big, new byte[] { 0x01, 0x02, 0x03, 0x04 })]
		public void M26_ByteBuffer_TypedValuesInEitherByteOrder(ByteBuffer.Endian order, byte[] intBytes)
		{
			// The starting capacity of 4 is far below what is written, so the writes must grow the
			// buffer.
			var buffer = new ByteBuffer(4) { ByteOrder = order };
			buffer.PutInt(0x01020304);
			buffer.PutByte(0xFE);
			buffer.PutSByte(-2);
			buffer.PutShort(-300);
			buffer.PutUShort(60000);
			buffer.PutUInt(4000000000);
			buffer.PutLong(-5000000000);
			buffer.PutULong(ulong.MaxValue - 1);
			buffer.PutFloat(1.5f);
			buffer.PutDouble(-2.25);
			buffer.PutBool(true);
			buffer.PutString("日本");
			buffer.PutBytes(new byte[] { 7, 8 });
			buffer.PutByteArray(new byte[] { 9, 10, 11 }, 2);
			// Writing with an offset overwrites the 0xFE written earlier at byte 4, so the reader
			// gets 0x7F back.
			buffer.PutByte(0x7F, 4);
			byte[] data = buffer.ToArray();
			Assert.Equal(intBytes, data[..4]);

			var read = new ByteBuffer(data) { ByteOrder = order };
			// GetInt(0) reads at a fixed offset without moving the position, so the next GetInt()
			// reads the same four bytes.
			Assert.Equal(0x01020304, read.GetInt(0));
			Assert.Equal(0x01020304, read.GetInt());
			Assert.Equal(0x7F, read.GetByte());
			Assert.Equal(-2, read.GetSByte());
			Assert.Equal(-300, read.GetShort());
			Assert.Equal(60000, read.GetUShort());
			Assert.Equal(4000000000, read.GetUInt());
			Assert.Equal(-5000000000, read.GetLong());
			Assert.Equal(ulong.MaxValue - 1, read.GetULong());
			Assert.Equal(1.5f, read.GetFloat());
			Assert.Equal(-2.25, read.GetDouble());
			Assert.True(read.GetBool());
			Assert.Equal("日本", read.GetString());
			Assert.Equal(new byte[] { 7, 8 }, read.GetBytes());
			// PushCurrent saves the position and jumps to offset 0. PopCurrent returns to it, so
			// the reads that follow continue after the bytes from GetBytes.
			read.PushCurrent(0);
			Assert.Equal(intBytes, read.GetByteBuffer(4).Buffer);
			read.PopCurrent();
			// The array was written with count 2 out of three bytes. Reading with -1 returns those
			// two bytes and uses up the rest of the data.
			Assert.Equal(new byte[] { 9, 10 }, read.GetByteArray(-1));
			Assert.Equal(0, read.RemainingSize);
			Assert.Throws<ArgumentException>(() => buffer.GetByteArray(-1));
		}

		[Fact]
		public void M27_CatBytes()
		{
			byte[] a = { 1, 2, 3 };
			byte[] b = { 4, 5 };
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, BytesUtil.CatBytes(a, b));
			// With one offset per array, each part runs to its array's end: {2,3} and {5}. The
			// six-argument form takes an offset and a count for each array.
			Assert.Equal(new byte[] { 2, 3, 5 }, BytesUtil.CatBytes(a, 1, b, 1));
			Assert.Equal(new byte[] { 2, 4 }, BytesUtil.CatBytes(a, 1, 1, b, 0, 1));
			// An offset equal to the length, or an offset plus count past the end, throws.
			Assert.Throws<IndexOutOfRangeException>(() => BytesUtil.CatBytes(a, 3, b, 0));
			Assert.Throws<IndexOutOfRangeException>(() => BytesUtil.CatBytes(a, 0, 1, b, 1, 2));
		}

		[Fact]
		public void M28_CharacterClassesAndWidths()
		{
			Assert.True(CharUtil.IsZen('あ') && CharUtil.IsZen('Ａ'));
			// Half-width katakana and U+00A5 count as narrow, not full-width.
			Assert.False(CharUtil.IsZen('a') || CharUtil.IsZen('ｱ') || CharUtil.IsZen('\u00a5'));
			Assert.True(CharUtil.IsAlpha('q') && CharUtil.IsAlpha('Q') && !CharUtil.IsAlpha('1'));
			Assert.True(CharUtil.IsNum('7') && !CharUtil.IsNum('x'));
			Assert.True(CharUtil.IsAlnum('7') && CharUtil.IsAlnum('x') && !CharUtil.IsAlnum('_'));
			Assert.True(CharUtil.IsKana('ｱ') && !CharUtil.IsKana('ア'));
			Assert.True(CharUtil.IsSpace('\t') && CharUtil.IsSpace(' ') && !CharUtil.IsSpace('\n'));
			Assert.Equal(2, CharUtil.GetByte('あ'));
			Assert.Equal(1, CharUtil.GetByte('ｱ'));
			// Offsets add each character's width: a (1) at 0, あ (2) at 1, い (2) at 3 and b at 5.
			Assert.Equal(new[] { 0, 1, 3, 5 }, CharUtil.GetByteOffset("aあいb"));
			// aあb is 1+2+1 = 4 bytes, and 漢字ｶﾅ is 2+2+1+1 = 6 bytes.
			Assert.Equal(new[] { 4, 6 }, new[] { CharUtil.GetByte("aあb"), CharUtil.GetByte("漢字ｶﾅ") });
		}

		[Fact]
		public void M29_Aes_EncryptDecrypt()
		{
			byte[] key = Crypto.Sha256("secret");
			byte[] plain = System.Text.Encoding.UTF8.GetBytes("header:the message to keep");
			using (var sender = new Crypto.AesCrypto(key))
			using (var receiver = new Crypto.AesCrypto(key) { IV = sender.IV }) {
				Assert.Equal(plain, receiver.Decrypt(sender.Encrypt(plain)));
				// An offset of 7 encrypts only the bytes from index 7 onward. The static form also
				// takes a count: 3 bytes from index 7.
				byte[] cipher = sender.Encrypt(plain, 7);
				Assert.Equal(plain.Skip(7), receiver.Decrypt(cipher));
				Assert.Equal(plain.Skip(7).Take(3), Crypto.Decrypt(receiver, Crypto.Encrypt(sender, plain, 7, 3)));
				byte[] padded = new byte[cipher.Length + 5];
				cipher.CopyTo(padded, 5);
				// A cipher placed 5 bytes into a larger array is decrypted by passing that start
				// offset.
				Assert.Equal(plain.Skip(7), receiver.Decrypt(padded, 5));
				// A cipher cut short by one byte gives null instead of an exception.
				Assert.Null(receiver.Decrypt(cipher, 0, cipher.Length - 1));
			}
			// A 20-byte key is not one of the AES key sizes (16, 24 or 32 bytes), so it is
			// rejected.
			Assert.Throws<ArgumentException>(() => new Crypto.AesCrypto(new byte[20]));
		}

		[Fact]
		public void M30_HashesHmacsAndCrc32()
		{
			// These are the SHA-1, SHA-256 and SHA-512 digests of "abc", written as lowercase hex
			// without separators.
			Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", StringUtil.ToHexStrings(Crypto.Sha1("abc"), "", true));
			Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", StringUtil.ToHexStrings(Crypto.Sha256(new byte[] { 0x61, 0x62, 0x63 }), "", true));
			Assert.Equal("ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f", StringUtil.ToHexStrings(Crypto.Sha512("abc"), "", true));
			const string fox = "The quick brown fox jumps over the lazy dog";
			// The expected values are HMACs of the sentence keyed with "key", so the message is
			// the first argument and the key the second.
			Assert.Equal("de7c9b85b8b78aa6bc8a7a36f70a90701c9db4d9", StringUtil.ToHexStrings(Crypto.HmacSha1(fox, "key"), "", true));
			Assert.Equal("f7bc83f430538424b13298e6aa6fb143ef4d59a14946175997479dbc2d1a3cd8", StringUtil.ToHexStrings(Crypto.HmacSha256(fox, "key"), "", true));
			Assert.Equal("b42af09057bac1e2d41708e48a902e09b5ff7f12ab428a4fe86653c73dd248fb82f948a549f7b791a5b41915ee4d1ec3935357e4e2317250d0372afa2ebeeb3a", StringUtil.ToHexStrings(Crypto.HmacSha512(fox, "key"), "", true));
			var crc = new Crypto.CRC32();
			// 0xCBF43926 is the common CRC-32 check value for "123456789", and empty input gives
			// 0.
			Assert.Equal(0xCBF43926u, crc.Calc(System.Text.Encoding.ASCII.GetBytes("123456789")));
			Assert.Equal(0u, crc.Calc(new byte[0]));
		}

		[Fact]
		public void M31_RsaKeysEncryptDecrypt()
		{
			Crypto.RSA.CreateKeys(out string publicKey, out string privateKey, 1024);
			byte[] data = System.Text.Encoding.UTF8.GetBytes("secret data");
			byte[] cipher = Crypto.RSA.Encrypt(data, publicKey, 1024);
			Assert.NotEqual(data, cipher);
			Assert.Equal(data, Crypto.RSA.Decrypt(cipher, privateKey, 1024));
			// Decrypting with the public key instead of the private one throws a
			// CryptographicException.
			Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => Crypto.RSA.Decrypt(cipher, publicKey, 1024));
		}

		[Fact]
		public void M32_ObfuscateAndRestore()
		{
			byte[] data = System.Text.Encoding.UTF8.GetBytes("obfuscated text, 難読化");
			byte[] first = Crypto.Obfuscation(12345, data);
			Assert.NotEqual(data, first);
			Assert.NotEqual(first, Crypto.Obfuscation(54321, data));
			Assert.Equal(data, Crypto.ObfuscationRelease(12345, first));
			Assert.NotEqual(data, Crypto.ObfuscationRelease(54321, first));
		}

		[Fact]
		public void M33_OutputDelegateManager_RoutesWholeLines()
		{
			var output = new OutputDelegateManager();
			var notices = new List<string>();
			var warnings = new List<string>();
			var errors = new List<string>();
			// The delegate is kept in a variable so that the same instance can be removed later.
			OutputDelegateManager.Output notice = notices.Add;
			output.AddNotifyDelegate(notice);
			output.AddWarningDelegate(warnings.Add);
			output.AddErrorDelegate(errors.Add);
			// Format strings follow printf style, so %03d gives 007. The text waits until a line
			// break, which comes in the next call and yields "a=007;b".
			output.Notify("%s=%03d;", "a", 7);
			// CR+LF, a lone CR and a lone LF each end a line, giving "c" and "d".
			output.Notify("b\r\nc\rd\n");
			output.Warn("%-4s|\n", "w");
			output.Error("failed: %s\n", "x");
			Assert.Equal(new[] { "a=007;b", "c", "d" }, notices);
			Assert.Equal(new[] { "w   |" }, warnings);
			Assert.Equal(new[] { "failed: x" }, errors);

			output.RemoveNotifyDelegate(notice);
			// Once the notify delegate is removed, notices go only to warnings.Add, which is added
			// as a notify target.
			output.AddNotifyDelegate(warnings.Add);
			output.Notify("n\n");
			Assert.Equal(new[] { "w   |", "n" }, warnings);
			Assert.Throws<ArgumentException>(() => output.AddErrorDelegate(null));
		}

		[Fact]
		public void M34_Plugins_GroupFindCreate()
		{
			// The test assembly itself serves as the plug-in DLL.
			string dll = typeof(SamplePlugin).Assembly.Location;
			SAssembly asm = SAssembly.LoadFromDLL(dll);
			var group = new PluginGroup("tools");
			Assert.True(group.AddPlugin(new Plugin(dll, asm, "tools", "sample", "a sample", new SType(typeof(SamplePlugin)))));
			Assert.True(group.AddPlugin(new Plugin("other.dll", asm, "tools", "text", "not a plug-in", new SType(typeof(string)))));
			// The name "sample" is already in the group, so the add fails even though the file
			// differs, and Count stays 2.
			Assert.False(group.AddPlugin(new Plugin("third.dll", asm, "tools", "sample", "same name", new SType(typeof(SamplePlugin)))));
			Assert.Equal(2, group.Count);
			Assert.Equal(new[] { "sample", "text" }, group.Select(p => p.Name));
			Assert.Equal("text", group[1].Name);
			// Both an index past the end and an unknown name return null rather than throwing.
			Assert.Null(group[2]);
			Assert.Null(group["none"]);
			Assert.Equal("sample", group.GetPulginFromDLLFile(dll).Name);
			Assert.IsType<SamplePlugin>(group["sample"].CreateInstance());
			// string has no public parameterless constructor, so creating the "text" entry throws
			// MissingMethodException.
			Assert.Throws<MissingMethodException>(() => group["text"].CreateInstance());
			Assert.Null(SAssembly.LoadFromDLL(dll + ".missing"));
		}

		[Fact]
		public void M36_SDate_ParsePrintAddSubtractCompare()
		{
			// Location is static and shared, so the old value is put back in finally, even when an
			// assert fails.
			var location = SDate.Location;
			try {
				SDate.Location = SDate.LocationType.JP;
				var jp = new SDate("2020/12/25 10:11:12");
				Assert.Equal(new SDate(2020, 12, 25, 10, 11, 12), jp);
				Assert.Equal("2020/12/25 10:11:12", jp.ToString());
				// In JP mode, both slashes and hyphens are read as year first; US mode reads
				// month/day/year.
				Assert.Equal(new SDate(2021, 2, 3), new SDate("2021-02-03"));
				SDate.Location = SDate.LocationType.US;
				var us = new SDate("12/25/2020 10:11:12");
				Assert.Equal(jp, us);
				Assert.Equal("12/25/2020 10:11:12", us.ToString());
				Assert.Equal(new SDate(2021, 2, 3), new SDate("02/03/2021"));
				SDate.Location = SDate.LocationType.JP;

				// January 31, 2020 plus one month and one day is March 1, because February 2020
				// has 29 days.
				Assert.Equal(new SDate(2020, 3, 1), new SDate(2020, 1, 31) + new SDate(0, 1, 1));
				// Subtracting one hour from March 1 steps back across the leap day to February 29,
				// 23:00.
				Assert.Equal(new SDate(2020, 2, 29, 23, 0, 0), new SDate(2020, 3, 1) - new SDate("1:00:00"));
				var span = new SDate(2020, 1, 2, 1, 1, 1) - new SDate(2020, 1, 1);
				Assert.Equal(new SDate(0, 0, 1, 1, 1, 1), span);
				// A difference of 1 day, 1 hour, 1 minute and 1 second prints as "1 01:01:01". A
				// negated two hours prints "-02:00".
				Assert.Equal("1 01:01:01", span.ToString());
				Assert.Equal("-02:00", (-new SDate("2:00:00")).ToString());
				Assert.True(new SDate(2020, 1, 1) < new SDate(2020, 1, 2));
				SDate none = null;
				Assert.True(none == null && none != jp && jp != null);
				Assert.Equal(1, new SDate(2021, 1, 1).CompareTo(new SDate(2020, 12, 31)));
				Assert.Throws<ArgumentException>(() => new SDate("2020/13"));
				// Month 13 is rejected, and so is adding two full dates to each other.
				Assert.Throws<ArgumentException>(() => new SDate(2020, 1, 1) + new SDate(2020, 1, 1));
			} finally {
				SDate.Location = location;
			}
		}
	
		[Fact]
		public void M35_RegionCode()
		{
			var culture = System.Globalization.CultureInfo.CurrentCulture;
			try {
				// CurrentCulture is changed here and put back in finally.
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ja-JP");
				Assert.Equal("jp", SCulture.GetRegionCode());
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
				// A culture other than Japanese falls back to "en".
				Assert.Equal("en", SCulture.GetRegionCode());
			} finally {
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void M37_Tasks_RunWaitCancelArguments()
		{
			int done = 0;
			var task = STask.TaskStart(t => { STask.Sleep(50); done = 1; });
			task.Wait();
			Assert.Equal(1, done);
			Assert.False(task.IsRunning);

			bool canceled = false;
			// The endless loop calls Polling on each pass. Cancel runs the cancel callback before
			// it returns, so canceled is already true when it is checked.
			var endless = STask.TaskStart(t => { while (true) { t.Polling(); STask.Sleep(5); } }, () => canceled = true);
			STask.Sleep(20);
			endless.Cancel();
			Assert.True(canceled);
			Assert.True(endless.IsCanceled);

			string result = null;
			var withArgs = STask.TaskStartParams((Action<int, string>)((n, s) => result = s + n), 3, "x");
			withArgs.Wait();
			Assert.Equal("x3", result);
			// An argument of the wrong type does not fail at start; the failure comes out of Wait
			// as an AggregateException.
			Assert.Throws<AggregateException>(() => STask.TaskStartParams((Action<int>)(n => { }), "wrong").Wait());
		}

		[Fact]
		public void M38_Zip_FolderFileAndGzip()
		{
			string work = TestUtil.TempDir();
			string source = Path.Combine(work, "source");
			Directory.CreateDirectory(Path.Combine(source, "sub"));
			File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
			File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "beta");

			string zip = Path.Combine(work, "folder.zip");
			// The folder is zipped with a password. Extracting with a wrong password throws
			// SharpZipLib's ZipException.
			var compress = new SZip(source, zip) { Password = "pw" };
			Assert.True(compress.Do());
			string unzipped = Path.Combine(work, "unzipped");
			Assert.Throws<ICSharpCode.SharpZipLib.Zip.ZipException>(() => new SZip(zip, unzipped, false) { Password = "wrong" }.Do());
			Assert.True(new SZip(zip, unzipped, false) { Password = "pw" }.Do());
			Assert.Equal("beta", File.ReadAllText(Path.Combine(unzipped, "sub", "b.txt")));
			// With the archive as the source, the two-argument form also extracts.
			Assert.True(new SZip(zip, Path.Combine(work, "plain")) { Password = "pw" }.Do());
			Assert.Equal("alpha", File.ReadAllText(Path.Combine(work, "plain", "a.txt")));

			string fileZip = Path.Combine(work, "file.zip");
			Assert.True(new SZip(Path.Combine(source, "a.txt"), fileZip).Do());
			string single = Path.Combine(work, "out", "a.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(single));
			// A one-file archive is extracted to an exact file path when the third argument is
			// true.
			Assert.True(new SZip(fileZip, single, true).Do());
			Assert.Equal("alpha", File.ReadAllText(single));

			Assert.False(new SZip(Path.Combine(work, "missing"), Path.Combine(work, "m.zip")).Do());
			Assert.False(new SZip(Path.Combine(work, "missing.zip"), unzipped, false).Do());
			// A missing source or archive makes Do return false. A single non-zip path is rejected
			// as soon as the object is built.
			Assert.Throws<ArgumentException>(() => new SZip(Path.Combine(work, "not-a-zip.txt")));

			byte[] data = System.Text.Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("gzip me ", 100)));
			byte[] packed = SZip.GZipCompress(data);
			Assert.True(packed.Length < data.Length);
			Assert.Equal(data, SZip.GZipDecompress(packed));
			Assert.Equal(File.ReadAllBytes(Path.Combine(source, "a.txt")), SZip.GZipDecompress(SZip.GZipCompressFromFile(Path.Combine(source, "a.txt"))));
			Assert.True(SZip.GZipDecompressToFile(packed, Path.Combine(work, "gz.txt")));
			Assert.Equal(data, File.ReadAllBytes(Path.Combine(work, "gz.txt")));
			// Data that is not gzip gives null, and writing it to a file gives false.
			Assert.Null(SZip.GZipDecompress(data));
			Assert.False(SZip.GZipDecompressToFile(data, Path.Combine(work, "bad.txt")));
		}

		[Theory]
		[InlineData(new[] { "top/a.txt", "top/in/b.txt" }, true, new[] { "a.txt", "in/b.txt" })]
		[InlineData(new[] { "top/a.txt", "other/b.txt" }, true, new[] { "other/b.txt", "top/a.txt" })]
		[InlineData(new[] { "top/a.txt", "c.txt" }, true, new[] { "c.txt", "top/a.txt" })]
		[InlineData(new[] { "top/a.txt" }, false, new[] { "top/a.txt" })]
		public void M38_ExtractZip_LiftsSingleFolder(string[] entries, bool expand, string[] expected)
		{
			string work = TestUtil.TempDir();
			string zip = Path.Combine(work, "x.zip");
			// Each entry's content is its own name. Entries are listed exactly as given, so a
			// folder exists only as part of a path.
			using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create)) {
				foreach (string entry in entries) {
					using (var writer = new StreamWriter(archive.CreateEntry(entry).Open())) {
						writer.Write(entry);
					}
				}
			}
			string dest = Path.Combine(work, "dest");
			Directory.CreateDirectory(dest);
			// old.txt is missing from every expected list, so the destination's old content is
			// gone after the call.
			File.WriteAllText(Path.Combine(dest, "old.txt"), "old");
			// With expand true, a lone top folder is lifted. A second folder or a file at the top
			// keeps the paths, and expand false keeps them too.
			Assert.True(SZip.ExtractZipFileToDirectory(zip, dest, true, expand));
			// Paths are converted to "/" and sorted ordinally, so the lists match on every
			// platform.
			Assert.Equal(expected, Directory.GetFiles(dest, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(dest, f).ToSlash()).OrderBy(f => f, StringComparer.Ordinal));
			// The archive is deleted after extraction, so a second call finds nothing and returns
			// false.
			Assert.False(File.Exists(zip));
			Assert.False(SZip.ExtractZipFileToDirectory(zip, dest));
		}

		[Fact]
		public void M39_ObjectToXmlAndBack()
		{
			var record = new SampleRecord { Name = "a <b>\nc", Values = new[] { 1, 2 } };
			string xml = SerializeUtil.Serialize(record);
			Assert.StartsWith("<SampleRecord", xml);
			// The XML starts at the root element with no declaration. A "<" and a newline in a
			// field survive the round trip.
			Assert.DoesNotContain("<?xml", xml);
			var back = (SampleRecord)SerializeUtil.Deserialize(xml, typeof(SampleRecord));
			Assert.Equal("a <b>\nc", back.Name);
			Assert.Equal(new[] { 1, 2 }, back.Values);
			// A root element that does not match the type throws InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => SerializeUtil.Deserialize("<Other />", typeof(SampleRecord)));
		}

		[Theory]
		[InlineData("a\r\nb\r\nc", "CR+LF", new[] { "a", "b", "c" })]
		[InlineData("a\rb\nc\r", "CR", new[] { "a", "b", "c", "" })]
		[InlineData("a\n\nb\n", "LF", new[] { "a", "", "b", "" })]
		[InlineData("plain", "NoNewLine", new[] { "plain" })]
		public void M40_TextNewLine_FindSplitConvert(string text, string code, string[] lines)
		{
			var newLine = new TextNewLine { Text = text };
			Assert.Equal(code, newLine.Code);
			Assert.Equal(lines, newLine.SplitedLines);
			// Code is accepted in any case. Setting it rewrites Text, joining the lines with
			// CR+LF.
			newLine.Code = "cr+lf";
			Assert.Equal(string.Join("\r\n", lines), newLine.Text);
			Assert.Throws<NotSupportedException>(() => newLine.Code = "NoNewLine");
			newLine.Clear();
			// After Clear, reading SplitedLines throws.
			Assert.ThrowsAny<Exception>(() => newLine.SplitedLines);
		}

		[Fact]
		public void M41_TypeSwitcher()
		{
			string ran = null;
			// The cases alternate Type and Action. 42 runs the int action even though object is
			// also listed.
			object[] cases = { typeof(string), (Action)(() => ran = "string"), typeof(int), (Action)(() => ran = "int"), typeof(object), (Action)(() => ran = "object") };
			Assert.True(TypeSwitcher.Swicther(42, cases));
			Assert.Equal("int", ran);
			Assert.True(TypeSwitcher.Swicther("x", cases));
			Assert.Equal("string", ran);
			// A double matches no entry even though typeof(object) is listed, so a type must match
			// exactly.
			Assert.False(TypeSwitcher.Swicther(1.5, cases));
			// A missing action, a string in place of a Type, or a non-Action in place of an action
			// each throw InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => TypeSwitcher.Swicther(42, new object[] { typeof(int) }));
			Assert.Throws<InvalidOperationException>(() => TypeSwitcher.Swicther(42, new object[] { "int", (Action)(() => { }) }));
			Assert.Throws<InvalidOperationException>(() => TypeSwitcher.Swicther(42, new object[] { typeof(int), "not an action" }));
		}
	}
}
