using System;
using System.Diagnostics;
using System.IO;

namespace Torridex.Tests
{
	/// <summary>
	/// A folder tree under the temporary folder: sub/ (with inner/ and b.dat), a.txt (5 bytes),
	/// .hidden and link.txt, a symbolic link to a.txt.
	/// </summary>
	class TempTree : IDisposable
	{
		public readonly string Root;

		public TempTree()
		{
			Root = Path.Combine(Path.GetTempPath(), "torridex-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Root, "sub", "inner"));
			File.WriteAllText(Path.Combine(Root, "a.txt"), "hello");
			File.WriteAllText(Path.Combine(Root, ".hidden"), "h");
			File.WriteAllText(Path.Combine(Root, "sub", "b.dat"), "123456789");
			Process.Start(new ProcessStartInfo("ln", "-s a.txt link.txt") { WorkingDirectory = Root, UseShellExecute = false }).WaitForExit();
		}

		public string this[string relative]
		{
			get { return Path.Combine(Root, relative); }
		}

		public void Dispose()
		{
			Directory.Delete(Root, true);
		}
	}
}
