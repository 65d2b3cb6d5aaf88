using System;
using System.Drawing;
using System.Windows.Forms;
using Torridex.Windows.Forms;
using Xunit;

namespace Torridex.Tests
{
	public class ControlTests
	{
		[Fact]
		public void Smoke()
		{
			using (Form form = new Form())
			{
				DValEdit d = new DValEdit();
				NValEdit n = new NValEdit();
				form.Controls.Add(d);
				form.Controls.Add(n);
				form.Show();
				d.Text = "2024/05/17";
				n.Text = "1234";
				Assert.Equal("x", d.Value.ToString() + "|" + n.Value + "|" + d.Text + "|" + n.Text);
			}
		}
	}
}
