// The library's one short example: prints the MIME type and size of each file named on the
// command line, as a caller of mellatix would. "-width n" sets the width of the name column.
using System;
using mellatix;

namespace Example {
	internal class Program
	{
		static int Main(string[] args)
		{
			var output = new OutputDelegateManager();
			ArgumentMap map;
			try {
				map = new ArgumentMap(args, "+Iwidth");
			} catch (ArgumentException e) {
				output.Error("%s\n", e.Message);
				return 2;
			}
			String format = "%-" + map.GetOptionInt("width", 24) + "s %-24s %s\n";
			int result = 0;
			foreach (String file in map.MainArgs) {
				SPath path = SPath.FromPath(file);
				if (!path.IsFile) {
					output.Error("%s: no such file\n", file);
					result = 1;
					continue;
				}
				output.Notify(format, path.Name, SMime.Instance.GetMimeFromFile(file), StringUtil.ByteSizeString(path.Size));
			}
			return result;
		}
	}
}
