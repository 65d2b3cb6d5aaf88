/*
 * Exercises the library's gradient button and panel, date and number edit boxes, font combo box
 * and Excel colour-name parser through xUnit facts. Two small subclasses expose the protected
 * OnKeyPress and OnKeyDown, so a test can type characters and press keys without a keyboard. Most
 * tests first put the control on a shown Form, because focus and moving to the next control need a
 * live handle and parent. Painting is checked by rendering into a bitmap and comparing sampled
 * pixels within a tolerance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Torridex.Windows.Forms;
using Xunit;

namespace Torridex.Tests
{
	/// <summary>Sends keys to a DValEdit the way the form's message loop hands them on.</summary>
	class TypedDValEdit : DValEdit
	{
		/// <summary>
		/// Each character is raised only as KeyPress, with no KeyDown before it.
		/// </summary>
		public void Type(string keys)
		{
			foreach (char c in keys)
			{
				OnKeyPress(new KeyPressEventArgs(c));
			}
		}

		/// <summary>
		/// Navigation keys such as Home, End, Right and Return are raised only as KeyDown, with no
		/// KeyPress.
		/// </summary>
		public void Press(Keys key)
		{
			OnKeyDown(new KeyEventArgs(key));
		}
	}

	class TypedNValEdit : NValEdit
	{
		public void Type(string keys)
		{
			foreach (char c in keys)
			{
				OnKeyPress(new KeyPressEventArgs(c));
			}
		}
	}

	public class ControlTests
	{
		/// <summary>
		/// DrawToBitmap renders the control off screen, so pixels can be read without screenshots;
		/// the caller disposes the bitmap.
		/// </summary>
		static Bitmap Draw(Control control)
		{
			Bitmap bitmap = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
			return bitmap;
		}

		/// <summary>
		/// Each channel may differ by up to 39, which leaves room for blending near the sampled
		/// points.
		/// </summary>
		static void AssertNear(Color expected, Color actual)
		{
			Assert.True(Math.Abs(expected.R - actual.R) < 40 && Math.Abs(expected.G - actual.G) < 40 && Math.Abs(expected.B - actual.B) < 40,
				"expected about " + expected + ", got " + actual);
		}

		static T OnForm<T>(T control, Form form) where T : Control
		{
			form.Controls.Add(control);
			form.Show();
			return control;
		}

		[Fact]
		public void GradButtonPaintsItsGradientAndClicks()
		{
			using (Form form = new Form())
			{
				GradButton button = OnForm(new GradButton(), form);
				button.Size = new Size(100, 60);
				button.Color1st = Color.Red;
				button.Color2nd = Color.Red;
				button.Color3rd = Color.Blue;
				button.Color4th = Color.Blue;
				int clicks = 0;
				button.Click += delegate { clicks++; };
				using (Bitmap bitmap = Draw(button))
				{
					// Rows 4 and 54 of the 60-pixel height lie near the two ends, where the red
					// and blue pairs should dominate.
					AssertNear(Color.Red, bitmap.GetPixel(50, 4));
					AssertNear(Color.Blue, bitmap.GetPixel(50, 54));
				}
				button.PerformClick();
				Assert.Equal(1, clicks);
			}
		}

		[Fact]
		public void GradPanelPaintsFourColoursAlongItsDirection()
		{
			using (Form form = new Form())
			{
				GradPanel panel = OnForm(new GradPanel(), form);
				panel.Size = new Size(200, 40);
				panel.Direction = LinearGradientMode.Horizontal;
				panel.Color1st = Color.Red;
				panel.Color2nd = Color.Lime;
				panel.Color3rd = Color.Lime;
				panel.Color4th = Color.Blue;
				panel.Percent1st2nd = 20;
				panel.Percent3rd4th = 20;
				// The panel derives the middle band itself: 100 - 20 - 20 = 60.
				Assert.Equal(60, panel.Percent2nd3rd);
				using (Bitmap bitmap = Draw(panel))
				{
					// On 200 pixels the outer bands end at x 40 and x 160, so x 1 is red, x 100
					// lime and x 198 blue.
					AssertNear(Color.Red, bitmap.GetPixel(1, 20));
					AssertNear(Color.Lime, bitmap.GetPixel(100, 20));
					AssertNear(Color.Blue, bitmap.GetPixel(198, 20));
				}
			}
		}

		[Fact]
		public void GradPanelRefusesAnOuterBandWiderThanTheMiddleAllows()
		{
			GradPanel panel = new GradPanel();
			// 96 plus the other band's 5 would leave no middle, so the band ends as 5 and the
			// middle stays 100 - 5 - 5 = 90.
			panel.Percent1st2nd = 96;
			Assert.Equal(5, panel.Percent1st2nd);
			Assert.Equal(90, panel.Percent2nd3rd);
			panel.Percent3rd4th = -10;
			Assert.Equal(5, panel.Percent3rd4th);
			GradButton button = new GradButton();
			// The button's default is read first, so the check needs no knowledge of it.
			int outer = button.Percent1st2nd;
			button.Percent1st2nd = -10;
			Assert.Equal(outer, button.Percent1st2nd);
		}

		[Fact]
		public void DValEditTypedDigitsFillTheDateAndRaiseItsEvents()
		{
			using (Form form = new Form())
			{
				TypedDValEdit edit = OnForm(new TypedDValEdit(), form);
				edit.DisplayFormat = "yyyy/MM/dd";
				List<string> raised = new List<string>();
				edit.YearChanged += delegate { raised.Add("year"); };
				edit.MonthChanged += delegate { raised.Add("month"); };
				edit.DayChanged += delegate { raised.Add("day"); };
				edit.DateChanged += delegate { raised.Add("date"); };
				edit.Focus();
				edit.Type("20240517");
				edit.Press(Keys.Right);
				Assert.Equal("2024/05/17", edit.Text);
				Assert.Equal("20240517", edit.Value.StrDate);
				Assert.Equal(new[] { 2024, 5, 17 }, new[] { edit.Value.IntYear, edit.Value.IntMonth, edit.Value.IntDay });
				Assert.Contains("year", raised);
				Assert.Contains("month", raised);
				Assert.Contains("day", raised);
				// Home returns to the year part and 19 overwrites its first two digits: 2024
				// becomes 1924, with month and day kept.
				edit.Press(Keys.Home);
				edit.Type("19");
				edit.Press(Keys.End);
				Assert.Equal("1924/05/17", edit.Text);
				Assert.Equal("19240517", edit.Value.StrDate);
				// Digits typed after End stay past the last part, as after typing through it.
				edit.Press(Keys.Home);
				edit.Press(Keys.End);
				edit.Type("06");
				edit.Press(Keys.Right);
				Assert.StartsWith("1924/05/17", edit.Text);
				Assert.Equal("19240517", edit.Value.StrDate);
			}
		}

		[Fact]
		public void DValEditRefusesMonthThirteen()
		{
			using (Form form = new Form())
			{
				TypedDValEdit edit = OnForm(new TypedDValEdit(), form);
				edit.DisplayFormat = "yyyy/MM/dd";
				DateValueErrorEventArgs error = null;
				edit.SetDateValueError += delegate(object sender, DateValueErrorEventArgs e) { error = e; };
				edit.Focus();
				// 202413 gives year 2024 and month 13; the month is refused, the error names the
				// month area and the month stays 0.
				edit.Type("202413");
				edit.Press(Keys.Right);
				Assert.NotNull(error);
				Assert.Equal(TFirstSelection.Month, error.Area);
				Assert.Equal(0, edit.Value.IntMonth);
			}
		}

		[Fact]
		public void DValEditValueChecksTheDate()
		{
			TDateValue value = new TDateValue();
			value.IntYear = 2023;
			value.IntMonth = 2;
			Assert.Throws<InvalidDayDataException>(() => value.IntDay = 31);
			Assert.Throws<InvalidMonthDataException>(() => value.IntMonth = 13);
			value.StrDate = "20240131";
			// Moving 2024-01-31 to February throws, yet the value then reads 20240229: the day is
			// clamped to the leap February's 29.
			Assert.Throws<InvalidDayDataException>(() => value.IntMonth = 2);
			Assert.Equal("20240229", value.StrDate);
			Assert.Equal(20240229, value.IntDate);
			// 平成 began on 1989-01-08 and ended on 2019-04-30; 令和 follows it.
			TDateValue era = new TDateValue();
			era.Era = "平成";
			era.IntYear = 1;
			era.IntMonth = 2;
			era.IntDay = 20;
			// January 20 of 平成 1 is after the era's start, so the day survives the month change;
			// day 7 is before it and throws.
			era.IntMonth = 1;
			Assert.Equal(20, era.IntDay);
			Assert.Throws<InvalidDayDataException>(() => era.IntDay = 7);
			era.IntDay = 8;
			Assert.Equal(new DateTime(1989, 1, 8), era.GetDateTimeValue());
			// 平成 32 would be 2020, past the era's end.
			Assert.Throws<InvalidYearDataException>(() => era.IntYear = 32);
			era.Era = "令和";
			era.IntYear = 2;
			era.IntMonth = 3;
			era.IntDay = 4;
			Assert.Equal(new DateTime(2020, 3, 4), era.GetDateTimeValue());
		}

		[Fact]
		public void DValEditTwoDigitYearsAddTheBaseYear()
		{
			using (Form form = new Form())
			{
				TypedDValEdit edit = OnForm(new TypedDValEdit(), form);
				edit.DisplayFormat = "yy/MM/dd";
				// With base 1900, the digits 85 give 1900 + 85 = 1985.
				edit.BaseYear = 1900;
				edit.Focus();
				edit.Type("85");
				edit.Press(Keys.Right);
				Assert.Equal(1985, edit.Value.IntYear);
				edit.BaseYear = -1;
				edit.Press(Keys.Home);
				edit.Type("07");
				edit.Press(Keys.Right);
				// BaseYear -1 takes today's century, so in a year such as 2031 the digits 07 give
				// 2000 + 7 = 2007.
				Assert.Equal(DateTime.Today.Year / 100 * 100 + 7, edit.Value.IntYear);
				TypedDValEdit full = OnForm(new TypedDValEdit(), form);
				full.DisplayFormat = "yyyy/MM/dd";
				// LastTwo keeps the century of the stored year, so typing 24 over 2019 gives 2024
				// while month and day stay.
				full.SelectionOfYear = TSelectionOfYear.LastTwo;
				full.Value.StrDate = "20190305";
				full.Focus();
				full.Type("24");
				full.Press(Keys.Right);
				Assert.Equal("2024/03/05", full.Text);
				Assert.Equal(2024, full.Value.IntYear);
			}
		}

		[Fact]
		public void DValEditEnterAndArrowsMoveToTheNextControlWhenAsked()
		{
			using (Form form = new Form())
			{
				TypedDValEdit edit = OnForm(new TypedDValEdit(), form);
				TextBox next = OnForm(new TextBox(), form);
				edit.Focus();
				// Without EnterNext, Return leaves focus on the edit; with it, focus goes to the
				// next control in tab order.
				edit.Press(Keys.Return);
				Assert.True(edit.Focused);
				edit.EnterNext = true;
				edit.Press(Keys.Return);
				Assert.True(next.Focused);
				edit.Focus();
				edit.Press(Keys.Down);
				Assert.True(edit.Focused);
				edit.ArrowNext = true;
				edit.Press(Keys.Down);
				Assert.True(next.Focused);
			}
		}

		[Fact]
		public void NValEditTypedNumberGivesTheValue()
		{
			using (Form form = new Form())
			{
				TypedNValEdit edit = OnForm(new TypedNValEdit(), form);
				edit.PutAComma = true;
				edit.Focus();
				edit.Type("1234.5");
				Assert.Equal(1234.5m, edit.Value);
				Assert.Equal("1,234.5", edit.Text);
			}
		}

		[Fact]
		public void NValEditMinusNeedsPrmtNegativeAndUsesMinusColor()
		{
			using (Form form = new Form())
			{
				TypedNValEdit edit = OnForm(new TypedNValEdit(), form);
				edit.MinusColor = Color.Red;
				edit.PrmtNegative = false;
				edit.Focus();
				// Without PrmtNegative the minus sign is dropped, leaving 12.
				edit.Type("-12");
				Assert.Equal(12m, edit.Value);
				edit.PrmtNegative = true;
				edit.Value = 0;
				edit.Type("-12");
				Assert.Equal(-12m, edit.Value);
				Assert.Equal(Color.Red, edit.ForeColor);
				edit.Value = 0;
				edit.ForeColor = Color.Blue;
				edit.Type("7");
				Assert.Equal(Color.Blue, edit.ForeColor);
			}
		}

		[Fact]
		public void NValEditKeepsToMaxDigitsAndFixDecimal()
		{
			using (Form form = new Form())
			{
				TypedNValEdit edit = OnForm(new TypedNValEdit(), form);
				edit.MaxDigits = 5;
				edit.FixDecimal = 2;
				edit.Focus();
				// MaxDigits 5 with FixDecimal 2 leaves 3 integer digits: 12345 is cut to 123 and
				// .678 to .67, truncated rather than rounded.
				edit.Type("12345.678");
				Assert.Equal(123.67m, edit.Value);
				// A value too large is capped at the largest that fits, 999.99.
				edit.Value = 1000000m;
				Assert.Equal(999.99m, edit.Value);
				edit.FixDecimal = 5;
				Assert.Equal(2, edit.FixDecimal);
				edit.Value = 12.5m;
				Assert.Equal("12.50", edit.Text);
			}
		}

		[Fact]
		public void NValEditZeroDisplayAndLeadingChar()
		{
			NValEdit edit = new NValEdit();
			Assert.Equal("", edit.Text);
			edit.ZeroDisplay = true;
			Assert.Equal("0", edit.Text);
			edit.LeadingChar = '$';
			edit.Value = 5;
			Assert.Equal("$5", edit.Text);
		}

		[Fact]
		public void FontComboBoxListsInstalledFamiliesDrawnInTheirOwnFont()
		{
			using (Form form = new Form())
			{
				FontComboBox box = OnForm(new FontComboBox(), form);
				List<string> installed = new List<string>();
				using (System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection())
				{
					foreach (FontFamily family in fonts.Families)
					{
						// Only families with a regular style are counted, to match the number of
						// items the box lists.
						if (family.IsStyleAvailable(FontStyle.Regular))
						{
							installed.Add(family.Name);
						}
					}
				}
				Assert.NotEmpty(installed);
				Assert.Equal(installed.Count, box.Items.Count);
				Assert.Equal(DrawMode.OwnerDrawFixed, box.DrawMode);
				Assert.Equal(ComboBoxStyle.DropDownList, box.DropDownStyle);
			}
		}

		[Fact]
		public void ExcelColourNamesGiveColoursAndPaletteIndexes()
		{
			Color color;
			Assert.True(ExcelKnownColorsExtension.TryParse("Red", out color));
			Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), color.ToArgb());
			Assert.True(ExcelKnownColorsExtension.TryParse("Sky_blue", out color));
			Assert.Equal(Color.FromArgb(0x00, 0xCC, 0xFF).ToArgb(), color.ToArgb());
			Assert.True(ExcelKnownColorsExtension.TryParse("Grey_25_percent", out color));
			Assert.Equal(Color.Silver.ToArgb(), color.ToArgb());
			int index;
			Assert.True(ExcelKnownColorsExtension.TryParse("Custom5", out index));
			Assert.Equal(13, index);
			ExcelKnownColors known;
			Assert.True(ExcelKnownColorsExtension.TryParse("Teal", out known));
			Assert.Equal("Teal", known.ToName());
		}

		[Fact]
		public void ExcelColourNamesMissReturnFalse()
		{
			Color color;
			// Matching is case-sensitive: red fails and gives Color.Black, and an unknown name
			// gives index -1.
			Assert.False(ExcelKnownColorsExtension.TryParse("red", out color));
			Assert.Equal(Color.Black, color);
			int index;
			Assert.False(ExcelKnownColorsExtension.TryParse("Light Blue", out index));
			Assert.Equal(-1, index);
			Assert.Equal(-1, ((ExcelKnownColors)999).ToDefaultPaletteIndex());
		}
	}
}
