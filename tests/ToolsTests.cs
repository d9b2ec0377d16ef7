// Tests of the remaining jobs of mellatix: random numbers, command lines, buffers, crypto, output
// routing, plug-ins, culture, dates, tasks, zip, XML, line breaks and type switches (M23-M41).
using System;
using System.Collections.Generic;
using System.Linq;
using mellatix;
using Xunit;

namespace Tests
{
	public class SamplePlugin : IPluginBase
	{
	}

	public class ToolsTests
	{
		[Fact]
		public void M24_ArgumentMap_ParseMergeSubtractPrint()
		{
			const string rules = "+In,+Sname,+Drate,v,*1build,*2clean";
			var map = new ArgumentMap(new[] { "build", "-n", "3", "/name", "x y", "-v", "in.txt", "-zz", "out.txt" }, rules);
			Assert.Equal(1, map.CommandNo);
			Assert.Equal(3, map.GetOptionInt("n", 0));
			Assert.Equal("x y", map.GetOptionString("name"));
			Assert.Equal(1.5, map.GetOptionDouble("rate", 1.5));
			Assert.True(map.HasSwitch("v"));
			Assert.Equal(new[] { "in.txt", "out.txt" }, map.MainArgs);
			Assert.Equal(new[] { "zz" }, map.UnknownSwitcheKeys);
			Assert.Equal("Options:[ '/n 3', '/name x y', '/v', '/zz', 'in.txt', 'out.txt', Command : 1 ]", map.ToString());

			var other = new ArgumentMap(new[] { "-rate", "0.5", "extra.txt", "in.txt" }, rules);
			Assert.Equal(0, other.CommandNo);
			var sum = map + other;
			Assert.Equal(0.5, sum.GetOptionDouble("rate", 0));
			Assert.Equal(new[] { "in.txt", "out.txt", "extra.txt" }, sum.MainArgs);
			var difference = sum - other;
			Assert.False(difference.HasSwitchOrOption("rate"));
			Assert.Equal(new[] { "out.txt" }, difference.MainArgs);

			Assert.Contains("integer", Assert.Throws<ArgumentException>(() => new ArgumentMap(new[] { "-n", "x" }, rules)).Message);
			Assert.Throws<ArgumentException>(() => new ArgumentMap(new[] { "-n" }, rules));
			Assert.Throws<ArgumentException>(() => new ArgumentMap(new[] { "build", "clean" }, rules));
			Assert.Throws<ArgumentException>(() => new ArgumentMap(new[] { "in.txt" }, rules, -1));
			Assert.Throws<ArgumentException>(() => new ArgumentMap(new string[0], "+Xbad"));
		}

		[Fact]
		public void M29_Aes_EncryptDecrypt()
		{
			byte[] key = Crypto.Sha256("secret");
			byte[] plain = System.Text.Encoding.UTF8.GetBytes("header:the message to keep");
			using (var sender = new Crypto.AesCrypto(key))
			using (var receiver = new Crypto.AesCrypto(key) { IV = sender.IV }) {
				Assert.Equal(plain, receiver.Decrypt(sender.Encrypt(plain)));
				byte[] cipher = sender.Encrypt(plain, 7);
				Assert.Equal(plain.Skip(7), receiver.Decrypt(cipher));
				Assert.Equal(plain.Skip(7).Take(3), Crypto.Decrypt(receiver, Crypto.Encrypt(sender, plain, 7, 3)));
				byte[] padded = new byte[cipher.Length + 5];
				cipher.CopyTo(padded, 5);
				Assert.Equal(plain.Skip(7), receiver.Decrypt(padded, 5));
				Assert.Null(receiver.Decrypt(cipher, 0, cipher.Length - 1));
			}
			Assert.Throws<ArgumentException>(() => new Crypto.AesCrypto(new byte[20]));
		}

		[Fact]
		public void M33_OutputDelegateManager_RoutesWholeLines()
		{
			var output = new OutputDelegateManager();
			var notices = new List<string>();
			var warnings = new List<string>();
			var errors = new List<string>();
			OutputDelegateManager.Output notice = notices.Add;
			output.AddNotifyDelegate(notice);
			output.AddWarningDelegate(warnings.Add);
			output.AddErrorDelegate(errors.Add);
			output.Notify("%s=%03d;", "a", 7);
			output.Notify("b\r\nc\rd\n");
			output.Warn("%-4s|\n", "w");
			output.Error("failed: %s\n", "x");
			Assert.Equal(new[] { "a=007;b", "c", "d" }, notices);
			Assert.Equal(new[] { "w   |" }, warnings);
			Assert.Equal(new[] { "failed: x" }, errors);

			output.RemoveNotifyDelegate(notice);
			output.AddNotifyDelegate(warnings.Add);
			output.Notify("n\n");
			Assert.Equal(new[] { "w   |", "n" }, warnings);
			Assert.Throws<ArgumentException>(() => output.AddErrorDelegate(null));
		}

		[Fact]
		public void M34_Plugins_GroupFindCreate()
		{
			string dll = typeof(SamplePlugin).Assembly.Location;
			SAssembly asm = SAssembly.LoadFromDLL(dll);
			var group = new PluginGroup("tools");
			Assert.True(group.AddPlugin(new Plugin(dll, asm, "tools", "sample", "a sample", new SType(typeof(SamplePlugin)))));
			Assert.True(group.AddPlugin(new Plugin("other.dll", asm, "tools", "text", "not a plug-in", new SType(typeof(string)))));
			Assert.False(group.AddPlugin(new Plugin("third.dll", asm, "tools", "sample", "same name", new SType(typeof(SamplePlugin)))));
			Assert.Equal(2, group.Count);
			Assert.Equal(new[] { "sample", "text" }, group.Select(p => p.Name));
			Assert.Equal("text", group[1].Name);
			Assert.Null(group[2]);
			Assert.Null(group["none"]);
			Assert.Equal("sample", group.GetPulginFromDLLFile(dll).Name);
			Assert.IsType<SamplePlugin>(group["sample"].CreateInstance());
			Assert.Throws<MissingMethodException>(() => group["text"].CreateInstance());
			Assert.Null(SAssembly.LoadFromDLL(dll + ".missing"));
		}

		[Fact]
		public void M36_SDate_ParsePrintAddSubtractCompare()
		{
			var location = SDate.Location;
			try {
				SDate.Location = SDate.LocationType.JP;
				var jp = new SDate("2020/12/25 10:11:12");
				Assert.Equal(new SDate(2020, 12, 25, 10, 11, 12), jp);
				Assert.Equal("2020/12/25 10:11:12", jp.ToString());
				Assert.Equal(new SDate(2021, 2, 3), new SDate("2021-02-03"));
				SDate.Location = SDate.LocationType.US;
				var us = new SDate("12/25/2020 10:11:12");
				Assert.Equal(jp, us);
				Assert.Equal("12/25/2020 10:11:12", us.ToString());
				Assert.Equal(new SDate(2021, 2, 3), new SDate("02/03/2021"));
				SDate.Location = SDate.LocationType.JP;

				Assert.Equal(new SDate(2020, 3, 1), new SDate(2020, 1, 31) + new SDate(0, 1, 1));
				Assert.Equal(new SDate(2020, 2, 29, 23, 0, 0), new SDate(2020, 3, 1) - new SDate("1:00:00"));
				var span = new SDate(2020, 1, 2, 1, 1, 1) - new SDate(2020, 1, 1);
				Assert.Equal(new SDate(0, 0, 1, 1, 1, 1), span);
				Assert.Equal("1 01:01:01", span.ToString());
				Assert.Equal("-02:00", (-new SDate("2:00:00")).ToString());
				Assert.True(new SDate(2020, 1, 1) < new SDate(2020, 1, 2));
				Assert.Equal(1, new SDate(2021, 1, 1).CompareTo(new SDate(2020, 12, 31)));
				Assert.Throws<ArgumentException>(() => new SDate("2020/13"));
				Assert.Throws<ArgumentException>(() => new SDate(2020, 1, 1) + new SDate(2020, 1, 1));
			} finally {
				SDate.Location = location;
			}
		}
	}
}
