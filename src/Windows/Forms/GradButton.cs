/*
 * Draws a button whose face is a four-color linear gradient painted over the standard button, with
 * the text and focus rectangle drawn on top. The four color stops sit at positions derived from
 * three band percentages that always sum to 100. Setting an outer band through UpdatePercent moves
 * the difference into the middle band and recomputes floatColorPos. OnMouseDown and OnMouseUp
 * track a pressed state that OnPaint uses to shrink and shift the gradient and text by one pixel.
 * Each visible property change invalidates the control, and the constructor validates a license
 * that Dispose releases.
 */
namespace Torridex.Windows.Forms
{
	/// <summary>
	/// Names the embedded bitmap resource the designer shows for this control in the toolbox.
	/// </summary>
	[System.Drawing.ToolboxBitmap(typeof(GradButton), "Images.GradButton.bmp")]
	public class GradButton : System.Windows.Forms.Button
	{
		/// <summary>
		/// Four gradient stops from start to end; FillGradRect hands this array itself to the
		/// ColorBlend, so its length must stay equal to that of floatColorPos.
		/// </summary>
		private System.Drawing.Color[] _colors = new System.Drawing.Color[4];
		private System.Drawing.Drawing2D.LinearGradientMode _direction = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
		/// <summary>
		/// Band widths in percent, with index 0 the first band, index 1 the middle band and index 2
		/// the last; the setters keep the three summing to 100.
		/// </summary>
		private int[] _percentage = new int[4];
		/// <summary>
		/// Stop positions from 0 to 1 matching _colors; entries 0 and 3 stay at 0 and 1, and
		/// UpdatePercent rewrites only entries 1 and 2 as running sums of _percentage.
		/// </summary>
		private float[] floatColorPos = new float[4];
		/// <summary>
		/// Pressed state from the last mouse press; Pushed may be combined with Flat, so OnPaint
		/// tests it as a bit.
		/// </summary>
		private System.Windows.Forms.ButtonState _state = System.Windows.Forms.ButtonState.Normal;

		private System.ComponentModel.License license = null;

		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// 左端（Vertical 指定時は上端）の色を設定
		/// </summary>
		[
		System.ComponentModel.Category("GradButton"),
		System.ComponentModel.DefaultValue(typeof(System.Drawing.Color), "White"),
		System.ComponentModel.Description("左端（Vertical 指定時は上端）の色を設定"),
		]
		public System.Drawing.Color Color1st
		{
			get{ return this._colors[0]; }
			set{ this.SetColor(0, value); }
		}

		/// <summary>
		/// 左（Vertical 指定時は上）から２番目の色を設定
		/// </summary>
		[
		System.ComponentModel.Category("GradButton"),
		System.ComponentModel.DefaultValue(typeof(System.Drawing.Color), "Silver"),
		System.ComponentModel.Description("左（Vertical 指定時は上）から２番目の色を設定")
		]
		public System.Drawing.Color Color2nd
		{
			get{ return this._colors[1]; }
			set{ this.SetColor(1, value); }
		}

		/// <summary>
		/// 左（Vertical 指定時は上）から３番目の色を設定
		/// </summary>
		[
		System.ComponentModel.Category("GradButton"),
		System.ComponentModel.DefaultValue(typeof(System.Drawing.Color), "Silver"),
		System.ComponentModel.Description("左（Vertical 指定時は上）から３番目の色を設定")
		]
		public System.Drawing.Color Color3rd
		{
			get{ return this._colors[2]; }
			set{ this.SetColor(2, value); }
		}

		/// <summary>
		/// 右端（Vertical 指定時は下端）の色を設定
		/// </summary>
		[
		System.ComponentModel.Category("GradButton"),
		System.ComponentModel.DefaultValue(typeof(System.Drawing.Color), "Black"),
		System.ComponentModel.Description("右端（Vertical 指定時は下端）の色を設定")
		]
		public System.Drawing.Color Color4th
		{
			get{ return this._colors[3]; }
			set{ this.SetColor(3, value); }
		}

		/// <summary>
		/// グラデーションの方向を設定
		/// </summary>
		[
		System.ComponentModel.Category("GradButton"),
		System.ComponentModel.DefaultValue(typeof(System.Drawing.Drawing2D.LinearGradientMode), "Vertical"),
		System.ComponentModel.Description("グラデーションの方向を設定"),
		]
		public System.Drawing.Drawing2D.LinearGradientMode Direction
		{
			get{ return this._direction; }
			set
			{
				if (value != this._direction)
				{
					this._direction = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// 左（Vertical 指定時は上） のグラデーション領域の幅を全体に対する比率（％）で指定する。
		/// </summary>
		[
		System.ComponentModel.Category("GradButton"),
		System.ComponentModel.DefaultValue(30),
		System.ComponentModel.Description("左（Vertical 指定時は上） のグラデーション領域の幅を全体に対する比率（％）で指定する。"),
		System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)
		]
		public int Percent1st2nd
		{
			get{ return this._percentage[0]; }
			set{ this.UpdatePercent(0, value); }
		}

		/// <summary>
		/// 中央のグラデーション領域の幅を全体に対する比率（％）を取得する。
		/// </summary>
		[
		System.ComponentModel.Category("GradButton"),
		System.ComponentModel.DefaultValue(40),
		System.ComponentModel.Description("中央のグラデーション領域の幅を全体に対する比率（％）を取得する。")
		]
		public int Percent2nd3rd
		{
			// Read-only: the middle band changes only as a result of setting Percent1st2nd or
			// Percent3rd4th, whose RefreshProperties attribute makes the designer read this value
			// again.
			get{ return this._percentage[1]; }
		}

		/// <summary>
		/// 右（Vertical 指定時は下） のグラデーション領域の幅を全体に対する比率（％）で指定する。
		/// </summary>
		[
		System.ComponentModel.Category("GradButton"),
		System.ComponentModel.DefaultValue(30),
		System.ComponentModel.Description("右（Vertical 指定時は下） のグラデーション領域の幅を全体に対する比率（％）で指定する。"),
		System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)
		]
		public int Percent3rd4th
		{
			get{ return this._percentage[2]; }
			set{ this.UpdatePercent(2, value); }
		}

		/// <summary>
		/// 新しいパーセンテージを指定する。
		/// 両端のパーセンテージを指定すると中央のパーセンテージが自動更新される。
		/// </summary>
		/// <param name="type">0：左（Vertical 指定時は上）　2：右（Vertical 指定時は下）</param>
		/// <param name="newValue">新しいパーセンテージ</param>
		private void UpdatePercent(int type, int newValue)
		{
			if (newValue == this._percentage[type])
				// 新しい値が元の値と等しい場合は何もしない
				return;

			// The middle band absorbs the change so the total stays 100. Example: from 30/40/30,
			// setting the first band to 20 gives 40 - 20 + 30 = 50, so the bands become 20/50/30.
			int newMiddle = this._percentage[1] - newValue + this._percentage[type];
			// A value the middle band cannot absorb is dropped silently. Setting 80 from 30/40/30
			// gives 40 - 80 + 30 = -10, so nothing changes; neither does a negative value.
			if (newMiddle < 0 || newValue < 0)
				return;

			this._percentage[1] = newMiddle;
			this._percentage[type] = newValue;

			// Recomputes stops 1 and 2 as cumulative sums: for 20/50/30, stop 1 is 20/100 = 0.2
			// and stop 2 is (20 + 50)/100 = 0.7.
			for (int i=1;i<3;i++)
			{
				int total = 0;
				for (int j=0;j<i;j++)
				{
					total += this._percentage[j];
				}
				this.floatColorPos[i] = (float)total / 100;
			}

			this.Invalidate();
		}

		/// <summary>
		/// 新しい色を設定する。<br />
		/// 現在の色と等しい場合は何もしない。
		/// </summary>
		/// <param name="type">色を取得するインデックス</param>
		/// <param name="newColor">新しい色</param>
		private void SetColor(int type, System.Drawing.Color newColor)
		{
			// A repaint is requested only when the stored color actually changes.
			if (newColor != this._colors[type])
			{
				this._colors[type] = newColor;
				this.Invalidate();
			}
		}

		internal static System.Drawing.StringAlignment GetHorizontalAlignment(System.Drawing.ContentAlignment contentAlignment)
		{
			// デフォルトは Near（左寄せ・上寄せ）
			System.Drawing.StringAlignment result = System.Drawing.StringAlignment.Near;
			// Right-column alignments map to Far and center-column ones to Center, while each
			// left-column value keeps the Near default.
			switch (contentAlignment)
			{
				case System.Drawing.ContentAlignment.TopRight:
				case System.Drawing.ContentAlignment.MiddleRight:
				case System.Drawing.ContentAlignment.BottomRight:
					result = System.Drawing.StringAlignment.Far;
					break;
				case System.Drawing.ContentAlignment.TopCenter:
				case System.Drawing.ContentAlignment.MiddleCenter:
				case System.Drawing.ContentAlignment.BottomCenter:
					result = System.Drawing.StringAlignment.Center;
					break;
			}
			return result;
		}

		internal static System.Drawing.StringAlignment GetVerticalAlignment(System.Drawing.ContentAlignment contentAlignment)
		{
			System.Drawing.StringAlignment result = System.Drawing.StringAlignment.Near;
			// Bottom-row values map to Far and middle-row ones to Center, while the top row keeps
			// Near.
			switch (contentAlignment)
			{
				case System.Drawing.ContentAlignment.BottomLeft:
				case System.Drawing.ContentAlignment.BottomCenter:
				case System.Drawing.ContentAlignment.BottomRight:
					result = System.Drawing.StringAlignment.Far;
					break;
				case System.Drawing.ContentAlignment.MiddleLeft:
				case System.Drawing.ContentAlignment.MiddleCenter:
				case System.Drawing.ContentAlignment.MiddleRight:
					result = System.Drawing.StringAlignment.Center;
					break;
			}
			return result;
		}
		/// <summary>
		/// 長方形をグラデーション描画する。
		/// </summary>
		/// <remarks>
		///  グラデーションの方向およびグラデーション領域の幅は
		/// Direction プロパティおよび Percent1st2nd，Percent3rd4th プロパティで指定する。
		/// </remarks>
		/// <param name="fRect">四角形領域</param>
		/// <param name="fStart">開始色</param>
		/// <param name="fEnd">終了色</param>
		/// <param name="e">イベント</param>
		protected virtual void FillGradRect(System.Drawing.Rectangle fRect, System.Drawing.Color fStart, System.Drawing.Color fEnd, System.Windows.Forms.PaintEventArgs e)
		{
			// Rectangle のサイズがゼロの場合は例外が発生してしまうのでその対策
			if (fRect.Width == 0 || fRect.Height == 0) return;

			// Once InterpolationColors is set below, the painted colors come from _colors at
			// floatColorPos rather than from the two colors given to this constructor.
			System.Drawing.Drawing2D.LinearGradientBrush lgb = new System.Drawing.Drawing2D.LinearGradientBrush(
				fRect, fStart, fEnd, this._direction);
			try
			{
				// グラデーション合成済みのパレットを作成
				// Direction プロパティによるベリファイを回避。
				System.Drawing.Drawing2D.ColorBlend cb = new System.Drawing.Drawing2D.ColorBlend();
				cb.Colors = this._colors; // カラーはそのまま Colors プロパティを利用
				cb.Positions = this.floatColorPos; // グラデーション配置にあたる Position には
				// どのような数値を指定しても、内部にて正規化され、
				// その値同士の比率でグラデーション配置が算出されます

				lgb.InterpolationColors = cb;
				e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				e.Graphics.FillRectangle( lgb, fRect);
			}
			finally
			{
				// リソースを解放する
				lgb.Dispose();
			}

		}
		/// <summary>
		/// テキストを描画する。
		/// </summary>
		/// <param name="g">グラフィックス領域</param>
		/// <param name="r">テキスト領域</param>
		/// <param name="c">テキスト色</param>
		/// <param name="disabledText3D">ボタンが無効化されている場合は 3 次元表示とする。</param>
		protected virtual void DrawText(System.Drawing.Graphics g,
			System.Drawing.Rectangle r,
			System.Drawing.Color c, bool disabledText3D)
		{
			// Builds the string format from RightToLeft, TextAlign and ShowKeyboardCues, so hotkey
			// prefixes are shown only when keyboard cues are on.
			System.Drawing.StringFormat format = new System.Drawing.StringFormat();

			if (this.RightToLeft == System.Windows.Forms.RightToLeft.Yes)
				format.FormatFlags |= System.Drawing.StringFormatFlags.DirectionRightToLeft;

			//水平・垂直位置の設定
			format.Alignment = GradButton.GetHorizontalAlignment(this.TextAlign);
			format.LineAlignment = GradButton.GetVerticalAlignment(this.TextAlign);
			if (this.ShowKeyboardCues)
				format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
			else
				format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Hide;


			// 斜体のときでも CenterAlign で文字が中央からわずかにずれているように見える対策
			if (format.Alignment == System.Drawing.StringAlignment.Center)
				r.X -= 1;
			// Widened by one pixel in every case, after the optional one-pixel left shift for
			// centered text.
			r.Width += 1;
			// Disabled text is drawn twice, first in the highlight color one pixel down and right,
			// then in the dark color at the original spot, which gives an embossed look.
			if (disabledText3D && !this.Enabled)
			{
				r.Offset(1,1);
				using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(System.Drawing.SystemColors.HighlightText))
				{
					g.DrawString(this.Text, this.Font, b, r, format);
					r.Offset(-1,-1);
					b.Color = System.Drawing.SystemColors.ControlDarkDark;
					g.DrawString(this.Text, this.Font, b, r, format);
				}
			}
			else
			{
				System.Drawing.Brush b;
				// Brushes from SystemBrushes are shared system objects and are not disposed here;
				// only a brush created for a non-system color is disposed after drawing.
				if (c.IsSystemColor)
					b = System.Drawing.SystemBrushes.FromSystemColor(c);
				else
					b = new System.Drawing.SolidBrush(c);
				
				g.DrawString(this.Text, this.Font, b, r, format);
				
				if (!c.IsSystemColor)
					b.Dispose();
			}

			format.Dispose();
		}

		protected virtual void DrawFocus(
			System.Drawing.Graphics g, System.Drawing.Rectangle r)
		{
			// Drawn only while focused and when focus cues are shown, using the control's fore and
			// back colors.
			if (this.Focused && this.ShowFocusCues)
			{
				System.Windows.Forms.ControlPaint.DrawFocusRectangle(g, r, this.ForeColor, this.BackColor);
			}
		}

		/// <summary>
		/// マウスを押したときの処理
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown (e);
			// Only a left-button press counts as Pushed, and the Flat bit is added for the flat
			// style so that both can be kept.
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
				this._state = System.Windows.Forms.ButtonState.Pushed;
			else
				this._state = System.Windows.Forms.ButtonState.Normal;
			if (this.FlatStyle == System.Windows.Forms.FlatStyle.Flat)
				this._state |= System.Windows.Forms.ButtonState.Flat;
		}

		/// <summary>
		/// マウスを離したときの処理
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseUp (e);
			// Release clears Pushed, keeping only Flat for the flat style, and repaints so the
			// face returns to the unpressed rectangle.
			if (this.FlatStyle == System.Windows.Forms.FlatStyle.Flat)
				this._state = System.Windows.Forms.ButtonState.Flat;
			else
				this._state = System.Windows.Forms.ButtonState.Normal;
			this.Invalidate();
		}

		/// <summary>
		/// 描画処理
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// The standard button is painted first, and the gradient, text and focus rectangle are
			// drawn over it.
			base.OnPaint (e);
			int nButtonHeight = this.ClientSize.Height;
			int nButtonWidth = this.ClientSize.Width;
			// Example for a 100 x 30 client area: the text and focus rectangle is (5, 5, 90, 20);
			// the gradient is (1, 1, 97, 27) normally, or (2, 2, 95, 25) when pushed, with the
			// text moved to (6, 6).
			System.Drawing.Rectangle btnRect = new System.Drawing.Rectangle(5, 5, 
				nButtonWidth - 10, nButtonHeight - 10);
			System.Drawing.Rectangle textRect = new System.Drawing.Rectangle(5, 5, 
				nButtonWidth - 10, nButtonHeight - 10);

			System.Drawing.Rectangle rc;
			if ((this._state & System.Windows.Forms.ButtonState.Pushed) != 0) //ボタンが押されていれば
			{
				rc = new System.Drawing.Rectangle(1, 1, nButtonWidth - 5, nButtonHeight - 5);
				rc.Offset(1,1);
				textRect.Offset(1,1);
			}
			else
				rc = new System.Drawing.Rectangle(1, 1, nButtonWidth - 3, nButtonHeight - 3);
			this.FillGradRect(rc, this._colors[0], this._colors[3], e);
			this.DrawText(e.Graphics, textRect, this.ForeColor, true);

			this.DrawFocus(e.Graphics, btnRect);
		}


		protected override void OnPaintBackground(
			System.Windows.Forms.PaintEventArgs pevent)
		{
			base.OnPaintBackground (pevent);
		}


		/// <summary>
		/// サイズ変更のイベント
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize (e);
			// The drawing rectangles are computed from ClientSize on each paint, so a resize
			// repaints the whole face.
			this.Invalidate();
		}

		public GradButton()
		{
			// デフォルト値を設定
			this._colors[0] = System.Drawing.Color.White;
			this._colors[1] = System.Drawing.Color.Silver;
			this._colors[2] = System.Drawing.Color.Silver;
			this._colors[3] = System.Drawing.Color.Black;
			this._direction = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this._percentage[0] = 30;
			this._percentage[1] = 40;
			this._percentage[2] = 30;
			this.floatColorPos[0] = 0;
			this.floatColorPos[1] = 0.3F;
			this.floatColorPos[2] = 0.7F;
			this.floatColorPos[3] = 1;

			// この呼び出しは、Windows.Forms フォーム デザイナで必要です。
			InitializeComponent();

			// LicenseManager.Validate throws when no valid license is granted, which makes
			// construction fail; the license it returns is disposed in Dispose.
			this.license = System.ComponentModel.LicenseManager.Validate(typeof(GradButton), this);
		}

		/// <summary> 
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (this.license != null)
				{
					license.Dispose();
					this.license = null;
				}

				if(components != null)
					components.Dispose();
			}

			base.Dispose( disposing );
		}

		#region コンポーネント デザイナで生成されたコード 
		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
