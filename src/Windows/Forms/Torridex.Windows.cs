/*
 * Holds the building blocks of a date-entry control. GradPanel paints its background with a
 * four-colour linear gradient whose band widths are kept in percent. TDateValue holds a year,
 * month and day, either Gregorian or in a Japanese era set through Era, and checks each part
 * before storing it. Its numeric and string fields are refreshed together, and each accepted
 * change is reported as a DateChangedEventArgs through its events; rejected values raise the
 * DateOutsideRangeException family. TDigitsInfo records where one part of a date string starts and
 * ends. The two converters and DateValueErrorEventArgs serve the designer's PropertyGrid and error
 * reporting.
 */
using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Torridex.Windows.Forms
{
    #region class GradPanel

    /// <summary>
    /// グラデーションの描画が可能な Panel クラスです。
    /// </summary>
    [ToolboxBitmap(typeof (GradPanel), "Images.GradPanel.bmp")]
    public class GradPanel : Panel
    {
        // Fields...
        private Color[] _colorStops = new Color[4];
        /// <summary>
        /// Band widths in percent for the first, middle and last gradient band. FitPercent keeps
        /// their sum unchanged by moving any difference into element 1.
        /// </summary>
        private int[] _percentStops = new int[4];
        /// <summary>
        /// Blend positions from 0 to 1, one per colour stop. Element 0 stays 0 and element 3 stays
        /// 1, because FitPercent rewrites only elements 1 and 2.
        /// </summary>
        private float[] _positions = new float[4];
        /// <summary>
        /// The gradient direction is passed to every LinearGradientBrush, so it also decides
        /// whether "first" means left or top.
        /// </summary>
        private LinearGradientMode _mode = LinearGradientMode.Vertical;

        #region +++   Properties +++

        /// <summary>
        /// 左端（Vertical 指定時は上端）の色を設定します。
        /// </summary>
        [Category("GradPanel"),
         Description("左端（Vertical 指定時は上端）の色を設定"),
         DefaultValue(typeof (Color), "White")]
        public Color Color1st
        {
            get { return _colorStops[0]; }
            set
            {
                // An unchanged colour returns without invalidating, so setting the same value
                // again causes no repaint.
                if (value != _colorStops[0])
                {
                    // Element 0 is also the start colour handed to FillGradRect from
                    // OnPaintBackground.
                    _colorStops[0] = value;
                    // Invalidate only queues a repaint; the new colour shows on the next
                    // OnPaintBackground.
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// 左（Vertical 指定時は上）から２番目の色を設定します。
        /// </summary>
        [Category("GradPanel"),
         Description("左（Vertical 指定時は上）から２番目の色を設定"),
         DefaultValue(typeof (Color), "Silver")]
        public Color Color2nd
        {
            get { return _colorStops[1]; }
            set
            {
                if (value != _colorStops[1])
                {
                    _colorStops[1] = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// 左（Vertical 指定時は上）から３番目の色を設定します。
        /// </summary>
        [Category("GradPanel"),
         Description("左（Vertical 指定時は上）から３番目の色を設定"),
         DefaultValue(typeof (Color), "Silver")]
        public Color Color3rd
        {
            get { return _colorStops[2]; }
            set
            {
                if (value != _colorStops[2])
                {
                    _colorStops[2] = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// 右端（Vertical 指定時は下端）の色を設定します。
        /// </summary>
        [Category("GradPanel"),
         Description("右端（Vertical 指定時は下端）の色を設定"),
         DefaultValue(typeof (Color), "Black")]
        public Color Color4th
        {
            get { return _colorStops[3]; }
            set
            {
                if (value != _colorStops[3])
                {
                    _colorStops[3] = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// グラデーションの方向を設定します。
        /// </summary>
        [Category("GradPanel"),
         Description("グラデーションの方向を設定"),
         DefaultValue(typeof (LinearGradientMode), "Vertical")]
        public LinearGradientMode Direction
        {
            get { return _mode; }
            set
            {
                // Same no-repaint-on-equal rule as the colour setters.
                if (value != _mode)
                {
                    _mode = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// 左（Vertical 指定時は上） のグラデーション領域の幅を全体に対する比率（％）で指定します。
        /// </summary>
        [Category("GradPanel"),
         RefreshProperties(RefreshProperties.All),
         Description("左（Vertical 指定時は上） のグラデーション領域の幅を全体に対する比率（％）で指定する。"),
         DefaultValue(5)]
        public int Percent1st2nd
        {
            get { return _percentStops[0]; }
            // The first band widens or narrows at the expense of the middle band; a value that
            // would leave the middle band below zero is dropped without an error.
            set { FitPercent(0, value); }
        }

        /// <summary>
        /// 中央のグラデーション領域の幅を全体に対する比率（％）を取得します。
        /// </summary>
        [Category("GradPanel"),
         Description("中央のグラデーション領域の幅を全体に対する比率（％）を取得する。"),
         DefaultValue(90)]
        public int Percent2nd3rd
        {
            // There is no setter, because the middle width only changes as a side effect of
            // FitPercent on index 0 or 2.
            get { return _percentStops[1]; }
        }

        /// <summary>
        /// 右（Vertical 指定時は下） のグラデーション領域の幅を全体に対する比率（％）で指定します。
        /// </summary>
        [Category("GradPanel"),
         RefreshProperties(RefreshProperties.All),
         Description("右（Vertical 指定時は下） のグラデーション領域の幅を全体に対する比率（％）で指定する。"),
         DefaultValue(5)]
        public int Percent3rd4th
        {
            get { return _percentStops[2]; }
            // Works like Percent1st2nd, but on index 2, so the last band trades width with the
            // middle band.
            set { FitPercent(2, value); }
        }
	
        /// <summary>
        /// Resizes the band at index (0 or 2) and gives or takes the difference from the middle
        /// band. With the defaults 5/90/5, setting index 0 to 10 gives a middle band of 90 - 10 + 5
        /// = 85. The positions then become 0.10 and 0.95. Setting index 0 to 100 would make the
        /// middle band 90 - 100 + 5 = -5, so that value is refused and nothing changes.
        /// </summary>
        private void FitPercent(int index, int newPercent)
        {
            // An equal value leaves the widths, the positions and the screen untouched.
            if (newPercent == _percentStops[index])
            {
                // not changed, so exit...
                return;
            }

            // 領域2の幅
            int second = _percentStops[1] - newPercent + _percentStops[index];

            // チェック: a negative band is refused as well
            if (second < 0 || newPercent < 0)
            {
                // index が引数にセットされた領域の width がはみ出たので、
                // セットをキャンセルする
                return;
            }

            // 正しい値を入力した
            _percentStops[1] = second;
            // The middle band is written first, but both values are stored before the positions
            // are rebuilt, so the loop below sees a consistent set.
            _percentStops[index] = newPercent;

            // 位置の配列も調整する
            for (int i = 1; i < 3; i++)
            {
                // Position i is the sum of the widths of bands 0 to i-1, divided by 100. With
                // widths 10/85/5, position 1 is 10/100 = 0.10 and position 2 is (10+85)/100 =
                // 0.95.
                int width = 0;
                for (int n = 0; n < i; n++)
                {
                    width = width + _percentStops[n];
                }
                // Casting to float before dividing keeps the fraction; integer division would turn
                // 10/100 into 0.
                _positions[i] = (float)width / 100;
            }
            // A refused value returns earlier and never reaches this line, so only an accepted
            // change repaints.
            this.Invalidate();
        }
        #endregion

        #region Delegate's Function
        /// <summary>
        /// Fills fRect with the panel's four-stop blend. The brush is built from fStart and fEnd,
        /// but its InterpolationColors are then replaced by the whole colour table, and that table
        /// decides the colours drawn.
        /// </summary>
        protected virtual void FillGradRect(Rectangle fRect, Color fStart, Color fEnd, PaintEventArgs e)
        {
            // Fill the supplied rectangle of the client area...
            if (fRect.Width == 0 || fRect.Height == 0)
            {
                return;
            }
            // The empty-rectangle check above runs first, so no brush is ever built for a panel
            // with zero width or height.
            LinearGradientBrush brush = new LinearGradientBrush(
                    fRect,
                    fStart,
                    fEnd,
                    _mode);
            try
            {
                // The blend pairs _colorStops[i] with _positions[i]. Both arrays have four
                // elements and start at 0 and end at 1, as GDI+ blends require.
                ColorBlend blend = new ColorBlend();
                blend.Colors = _colorStops;
                blend.Positions = _positions;
                // Once InterpolationColors is set, the brush paints the four colours at their
                // positions rather than a two-colour ramp from fStart to fEnd.
                brush.InterpolationColors = blend;
                // This changes the smoothing mode on the Graphics object shared with the rest of
                // this paint pass.
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.FillRectangle(brush, fRect);
            }
            finally
            {
                // Disposing in finally frees the native brush even when setting the blend or
                // filling throws.
                brush.Dispose();
            }
        }

        /// <summary>
        /// The gradient is drawn in OnPaintBackground, so this override adds nothing to the base
        /// paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        /// <summary>
        /// The base call paints BackColor first, and the gradient then covers the whole client
        /// area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
            // The rectangle is re-read from ClientRectangle on each pass, so the gradient always
            // spans the current size.
            this.FillGradRect(
                this.ClientRectangle,
                this._colorStops[0],
                this._colorStops[1],
                pevent);
        }

        /// <summary>
        /// Invalidating on resize repaints the whole panel; otherwise only newly exposed strips
        /// would be repainted and the stretched gradient would not line up.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The base handler runs before Invalidate, so the repaint sees the new client size.
            this.Invalidate();
        }

        #endregion

        #region +++   Constructors / Destructor +++
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GradPanel() : base()
        {
            // Default colors
            _colorStops[0] = Color.White;
            // These defaults match the DefaultValue attributes above, so the designer does not
            // write unchanged values into generated code.
            _colorStops[1] = Color.Silver;
            _colorStops[2] = Color.Silver;
            _colorStops[3] = Color.Black;
            // Default direction
            _mode = LinearGradientMode.Vertical;
            // Default band widths
            _percentStops[0] = 5;
            // 5 + 90 + 5 makes 100, the total that FitPercent preserves from here on.
            _percentStops[1] = 90;
            _percentStops[2] = 5;
            // Default positions
            _positions[0] = 0f;
            // 0.05 and 0.95 are the cumulative widths 5/100 and (5+90)/100, matching what
            // FitPercent would compute for the default widths.
            _positions[1] = 0.05f;
            _positions[2] = 0.95f;
            _positions[3] = 1f;

            // Creates the component container that Dispose releases later.
            this.InitializeComponent();

            // ライセンスの検証
            license = LicenseManager.Validate(typeof(GradPanel), this);
        }
        #region Component ライセンス

        /// <summary>
        /// Holds the license returned by LicenseManager.Validate in the constructor.
        /// LicenseManager.Validate throws a LicenseException when no valid license is found, so
        /// construction fails in that case.
        /// </summary>
        private License license = null;

        #endregion

        #region Component Designer generated code
		
        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.Container components = null;
        #endregion
		
        #region Component ライセンス

        /// <summary> 
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Managed resources are released only on an explicit Dispose, not on the finalizer
            // path.
            if( disposing )
            {
                // The field is cleared after disposal, so a second Dispose call skips it.
                if(license != null)
                {
                    license.Dispose();
                    license = null;
                }
                // Releases the container created in InitializeComponent.
                if(components != null)
                {
                    components.Dispose();
                }
            }
            // The base Panel cleanup runs on both paths, after this class's own resources.
            base.Dispose( disposing );
        }

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion	
        #endregion
    }
    #endregion
}

namespace Torridex.Windows.Forms
{
    #region class DateOutsideRangeException

    /// <summary>
    /// 和暦の有効範囲を超えた日付が存在する場合にスローされます。
    /// </summary>
    public class DateOutsideRangeException : System.ApplicationException
    {
        /// <summary>
        /// DateOutsideRangeException の新しいインスタンスを初期化します。
        /// </summary>
        public DateOutsideRangeException()
        {}
        
        /// <summary>
        /// 指定したエラー メッセージを使用して、DateOutsideRangeException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="message">このインスタンスの原因を説明するメッセージ。</param>
        /// <seealso cref="">
        /// DateOutsideRangeException
        /// InvalidYearDataException
        /// InvalidMonthDataException
        /// InvalidDayDataException
        /// InvalidDateDataException
        /// </seealso>
        public DateOutsideRangeException(string message)
            : base(message)
        {}

        /// <summary>
        /// 指定したエラー メッセージと、この例外の原因となった内部例外への参照を使用して、DateOutsideRangeException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="message">このインスタンスの原因を説明するメッセージ。</param>
        /// <param name="inner">現行の例外の原因となった例外。inner パラメータが null 参照 (Visual Basic の場合は Nothing) ではない場合、現行の例外は、内部例外を処理する catch ブロック内で発生します。</param>
        /// <seealso cref="">
        /// DateOutsideRangeException
        /// InvalidYearDataException
        /// InvalidMonthDataException
        /// InvalidDayDataException
        /// InvalidDateDataException
        /// </seealso>
        public DateOutsideRangeException(string message, System.Exception inner)
            : base(message, inner)
        {}
    }
    #endregion

    #region class InvalidYearDataException

    /// <summary>
    /// 和暦の年の値が範囲外の場合にスローされます。
    /// </summary>
    public class InvalidYearDataException : DateOutsideRangeException
    {
        /// <summary>
        /// InvalidYearDataException の新しいインスタンスを初期化します。
        /// </summary>
        public InvalidYearDataException()
        {}
        
        /// <summary>
        /// 指定したエラー メッセージを使用して、InvalidYearDataException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="message">このインスタンスの原因を説明するメッセージ。</param>
        /// <seealso cref="">
        /// DateOutsideRangeException
        /// InvalidYearDataException
        /// InvalidMonthDataException
        /// InvalidDayDataException
        /// InvalidDateDataException
        /// </seealso>
        public InvalidYearDataException(string message)
            : base(message)
        {}

        /// <summary>
        /// 指定したエラー メッセージと、この例外の原因となった内部例外への参照を使用して、InvalidYearDataException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="message">このインスタンスの原因を説明するメッセージ。</param>
        /// <param name="inner">現行の例外の原因となった例外。inner パラメータが null 参照 (Nothing) ではない場合、現行の例外は、内部例外を処理する catch ブロック内で発生します。</param>
        /// <seealso cref="">
        /// DateOutsideRangeException
        /// InvalidYearDataException
        /// InvalidMonthDataException
        /// InvalidDayDataException
        /// InvalidDateDataException
        /// </seealso>
        public InvalidYearDataException(string message, System.Exception inner)
            : base(message, inner)
        {}
    }
    #endregion

    #region class InvalidMonthDataException

    /// <summary>
    /// 和暦の月の値が範囲外の場合にスローされます。
    /// </summary>
    public class InvalidMonthDataException : DateOutsideRangeException
    {
        /// <summary>
        /// InvalidMonthDataException の新しいインスタンスを初期化します。
        /// </summary>
        public InvalidMonthDataException()
        {}
        
        /// <summary>
        /// 指定したエラー メッセージを使用して、InvalidMonthDataException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="message">このインスタンスの原因を説明するメッセージ。</param>
        /// <seealso cref="">
        /// DateOutsideRangeException
        /// InvalidYearDataException
        /// InvalidMonthDataException
        /// InvalidDayDataException
        /// InvalidDateDataException
        /// </seealso>
        public InvalidMonthDataException(string message)
            : base(message)
        {}

        /// <summary>
        /// 指定したエラー メッセージと、この例外の原因となった内部例外への参照を使用して、InvalidMonthDataException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="message">このインスタンスの原因を説明するメッセージ。</param>
        /// <param name="inner">現行の例外の原因となった例外。inner パラメータが null 参照 (Nothing) ではない場合、現行の例外は、内部例外を処理する catch ブロック内で発生します。</param>
        /// <seealso cref="">
        /// DateOutsideRangeException
        /// InvalidYearDataException
        /// InvalidMonthDataException
        /// InvalidDayDataException
        /// InvalidDateDataException
        /// </seealso>
        public InvalidMonthDataException(string message, System.Exception inner)
            : base(message, inner)
        {}
    }
    #endregion

    #region class InvalidDayDataException

    /// <summary>
    /// 和暦の日の値が範囲外の場合にスローされます。
    /// </summary>
    public class InvalidDayDataException : DateOutsideRangeException
    {
        /// <summary>
        /// InvalidDayDataException の新しいインスタンスを初期化します。
        /// </summary>
        public InvalidDayDataException()
        {}
        
        /// <summary>
        /// 指定したエラー メッセージを使用して、InvalidDayDataException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="message">このインスタンスの原因を説明するメッセージ。</param>
        /// <seealso cref="">
        /// DateOutsideRangeException
        /// InvalidYearDataException
        /// InvalidMonthDataException
        /// InvalidDayDataException
        /// InvalidDateDataException
        /// </seealso>
        public InvalidDayDataException(string message)
            : base(message)
        {}

        /// <summary>
        /// 指定したエラー メッセージと、この例外の原因となった内部例外への参照を使用して、InvalidDayDataException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="message">このインスタンスの原因を説明するメッセージ。</param>
        /// <param name="inner">現行の例外の原因となった例外。inner パラメータが null 参照 (Nothing) ではない場合、現行の例外は、内部例外を処理する catch ブロック内で発生します。</param>
        /// <seealso cref="">
        /// DateOutsideRangeException
        /// InvalidYearDataException
        /// InvalidMonthDataException
        /// InvalidDayDataException
        /// InvalidDateDataException
        /// </seealso>
        public InvalidDayDataException(string message, System.Exception inner)
            : base(message, inner)
        {}
    }
    #endregion

    #region class InvalidDateDataException

    /// <summary>
    /// 不正な日付が入力された場合にスローされます。
    /// </summary>
    public class InvalidDateDataException : DateOutsideRangeException
    {
        /// <summary>
        /// InvalidDateDataException の新しいインスタンスを初期化します。
        /// </summary>
        public InvalidDateDataException()
        {}
        
        /// <summary>
        /// 指定したエラー メッセージを使用して、InvalidDateDataException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="message">このインスタンスの原因を説明するメッセージ。</param>
        /// <seealso cref="">
        /// DateOutsideRangeException
        /// InvalidYearDataException
        /// InvalidMonthDataException
        /// InvalidDayDataException
        /// InvalidDateDataException
        /// </seealso>
        public InvalidDateDataException(string message)
            : base(message)
        {}

        /// <summary>
        /// 指定したエラー メッセージと、この例外の原因となった内部例外への参照を使用して、InvalidDateDataException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="message">このインスタンスの原因を説明するメッセージ。</param>
        /// <param name="inner">現行の例外の原因となった例外。inner パラメータが null 参照 (Nothing) ではない場合、現行の例外は、内部例外を処理する catch ブロック内で発生します。</param>
        /// <seealso cref="">
        /// DateOutsideRangeException
        /// InvalidYearDataException
        /// InvalidMonthDataException
        /// InvalidDayDataException
        /// InvalidDateDataException
        /// </seealso>
        public InvalidDateDataException(string message, System.Exception inner)
            : base(message, inner)
        {}
    }
    #endregion

    #region class TDigitsInfo

    /// <summary>
    /// 和暦の日付の文字列における、ある一つの部分の文字列を表します。
    /// </summary>
    /// <remarks>
    /// TDigitsInfo.StartIndex, TDigitsInfo.Digits, TDigitsInfo.EndIndex プロパティは
    /// 拡張エディットでの文字列オブジェクトのスタート位置、桁数、終了位置の情報を保持しています。
    /// </remarks>
    public class TDigitsInfo
    {
        /// <summary>
        /// Zero-based index of the part's first character in the edit text.
        /// </summary>
        private int _startIndex;
        /// <summary>
        /// Number of characters in the part. It always equals _endIndex - _startIndex + 1 after any
        /// setter or constructor.
        /// </summary>
        private int _digits;
        /// <summary>
        /// Zero-based index of the part's last character, inclusive.
        /// </summary>
        private int _endIndex;
        /// <summary>
        /// Which area of the edit the part belongs to; Nil when the two-argument constructor is
        /// used.
        /// </summary>
        private TFirstSelection _Area;

        /// <summary>
        /// 開始位置を取得または設定します。
        /// </summary>
        /// <value>
        /// このプロパティから取得する値は
        /// 0 から始まるコントロールの範囲内の
        /// 文字列オブジェクトのスタート位置です。
        /// </value>
        /// <remarks>
        /// このプロパティに値を設定すると、桁数はプロパティに値に合わせて再計算されます。
        /// TDigitsInfo.Digits プロパティとは用途が異なっています。
        /// </remarks>
        /// <example>
        /// <code>
        /// 訂正する文字列
        /// 
        ///     0    4    7    10   14   18   22
        ///     |    |    |    |    |    |    |
        /// ~~~~2005年05月06日
        ///     |    |    |    | ^  |    |    |
        ///     |    |    |    | |  |    |    |
        ///     :----+----+----+-:---+----+----:
        ///                      |
        ///                   StartIndex == 15  
        /// </code>
        /// </example>
        public int StartIndex
        {
            // Only _digits follows a change of StartIndex, so the end position stays put.
            get { return _startIndex; }
            set 
            {
                // An equal value skips the recalculation.
                if (value == _startIndex)
                {
                    return;
                }
                _startIndex = value;
                // Start 4 with end 7 gives 4 characters; moving the start to 5 leaves end 7 and
                // makes Digits 7 - 5 + 1 = 3.
                CalcSelectionLength();            
            }
        }

        /// <summary>
        /// 桁数を取得または設定します。
        /// </summary>
        /// <value>
        /// このプロパティから取得する値は
        /// 0 より大きい値で文字列の桁数です。
        /// </value>
        /// <remarks>
        /// このプロパティに値を設定すると、終了位置はプロパティに値に合わせて再計算されます。
        /// 数値で取得する日付と桁数が異なっています。日付が一桁の場合は 2桁で取得される
        /// ようになっているからです。
        /// </remarks>
        /// <example>
        /// <code>
        /// 訂正する文字列
        /// 
        ///  StartIndex 0    4    7    10   14   18   22
        ///             |    |    |    |    |    |    |
        /// ~~~~2005年05月06日
        ///             :----|----|+--------------->Digits == 4
        ///                  | 
        ///                        |---------------->Digits == 3
        ///                             |----------->Digits == 2
        /// </code>
        /// </example>
        public int Digits
        {
            // Unlike StartIndex, changing Digits moves the end and keeps the start.
            get { return _digits; }
            set 
            {
                if (value == _digits)
                {
                    return;
                }
                _digits = value; 
                // With start 4, setting Digits to 2 gives EndIndex 4 + 2 - 1 = 5.
                CalcEndIndex();
            }
        }

        /// <summary>
        /// 終了位置を取得または設定します。
        /// </summary>
        /// <value>
        /// このプロパティから取得する値は
        /// 0 から始まるコントロールの範囲内の文字列オブジェクトの終了位置です。
        /// </value>
        /// <remarks>
        /// このプロパティに値を設定すると、桁数はプロパティに値に合わせて再計算されます。
        /// TDigitsInfo.Digits プロパティとは用途が異なっています。
        /// </remarks>
        /// <example>
        /// <code>
        /// 訂正する文字列
        /// 
        ///     0    4    7    10   14   18   22
        ///     |    |    |    |    |    |    |
        /// ~~~~2005年05月06日
        ///     |    |    :----|----|+--------------->EndIndex == 11
        ///     |    |         | 
        ///    :|----|---------------------------->EndIndex == 7
        ///     |          |---------------------->EndIndex == 6
        ///     |               |----------------->EndIndex == 5
        /// </code>
        /// </example>
        public int EndIndex
        {
            // Changing EndIndex keeps the start and recomputes the length.
            get { return _endIndex; }
            set 
            {
                if (value == _endIndex)
                {
                    return;
                }
                _endIndex = value; 
                // With start 4, setting EndIndex to 9 gives Digits 9 - 4 + 1 = 6.
                CalcSelectionLength();            
            }
        }
		
        /// <summary>
        /// 拡張エディットの範囲を取得または設定します。
        /// </summary>
        /// <value>
        /// このプロパティから取得する値は
        /// 拡張エディットの範囲です。
        /// </value>
        /// <remarks>
        /// この型の値は 拡張エディット内での位置を確認するためにのみ使用されます。
        /// </remarks>
        /// <seealso cref="">
        /// TDigitsInfo
        /// TFirstSelection
        /// </seealso>
        public TFirstSelection Area
        {
            // Only the stored value is kept; setting the area recalculates no index.
            get { return this._Area; }
            set
            {
                if (value == this._Area)
                {
                    return;
                }
                // Changing the area never touches the index fields.
                this._Area = value;
            }
        }

        #region +++   Constructors / Destructor +++
        /// <summary>
        /// 指定可能な引数の組み合わせを全て定義します。
        /// </summary>
        /// <param name="fStartIndex">スタート位置</param>
        /// <param name="fDigits">桁数</param>
        /// <param name="fArea">属する領域</param>
        public TDigitsInfo(int fStartIndex, int fDigits, TFirstSelection fArea)
        {
            // Fields are written directly instead of through the properties, so the setters'
            // recalculation does not run part-way through construction.
            this._startIndex = fStartIndex;
            this._digits = fDigits;
            // The end is inclusive: start 4 with 4 digits ends at 7. A length of 0 gives an end of
            // start - 1.
            this._endIndex = this._startIndex + this._digits - 1;
            this._Area = fArea;
        }

        /// <summary>
        /// 初期化不要のコンストラクタです。
        /// </summary>
        /// <param name="fStartIndex">スタート位置</param>
        /// <param name="fDigits">桁数</param>
        public TDigitsInfo(int fStartIndex, int fDigits)
            : this(fStartIndex, fDigits, TFirstSelection.Nil)
        {
        }
        #endregion

        #region +++   Calculation Function   +++

        /// <summary>
        /// 開始位置と終了位置から桁数を再計算します。
        /// (this.EndIndex は変更されません。)
        /// </summary>
        private void CalcSelectionLength()
        {
            // Used by the StartIndex and EndIndex setters; the inclusive range needs the + 1.
            this._digits = this._endIndex - this._startIndex + 1;
        }
		
        /// <summary>
        /// 開始位置と桁数から終了位置を計算し直します。
        /// (this.StartIndex は変更されません。)
        /// </summary>
        private void CalcEndIndex()
        {
            // Used by the Digits setter; this is the inverse of CalcSelectionLength.
            _endIndex = _startIndex + _digits - 1;
        }
		
        #endregion
    }
    #endregion

    #region class DateValueConverter

    /// <summary>
    /// TDateValue を拡張して TypeConverter のメソッドを再実装しました。
    /// </summary>
    public class DateValueConverter : System.ComponentModel.ExpandableObjectConverter
    {
        #region 実装

        /// <summary>
        /// TDateValue への変換が可能であることを返します。
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
        {
            // Advertises conversion to TDateValue itself, then defers every other target type to
            // the expandable-object base.
            if (destinationType == typeof(TDateValue))
            {
                return true;
            }
            // The base converter decides any other destination type, including string.
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// PropertyGrid の地のテキスト（展開子は変更しない）
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, System.Object value, System.Type destinationType)
        {
            // Only the summary text for a TDateValue is customised; expansion into the year, month
            // and day rows stays with ExpandableObjectConverter.
            if (destinationType == typeof(string) && value is TDateValue) 
            {
                TDateValue tDateValue = (TDateValue) value;
                // Each empty part is left out. Year "2005", month "05" and day "" give "Year:
                // 2005, Month: 05". With no year, the text begins with ", Month:".
                return (tDateValue.StrYear == "" ? "" : "Year: " + tDateValue.StrYear)
                       + (tDateValue.StrMonth == "" ? "" : ", Month: " + tDateValue.StrMonth)
                       + (tDateValue.StrDay == "" ? "" : ", Day: " + tDateValue.StrDay);
            }
            // Any other type or value falls back to the base converter.
            return base.ConvertTo(context, culture, value, destinationType);
        }

        #endregion

    }
    #endregion

    #region class TDateValue

    /// <summary>
    /// TDateValue クラスの定義
    /// </summary>
    [TypeConverter(typeof(DateValueConverter))]
    public class TDateValue
    {
        #region Implementation of TDateValue

        /// <summary>
        /// Era number within JapaneseCalendar.Eras; -1 while the value is Gregorian.
        /// </summary>
        private int _era = -1;							// 元号（JapaneseCalendar の era 番号）
        /// <summary>
        /// An empty string means Gregorian mode; any other value must match a name from _culture's
        /// era names, as enforced by the Era setter.
        /// </summary>
        private string _GengouName = "";						// 元号名
        /// <summary>
        /// Year in the current mode: the Western year, or the year within the era. 0 means not
        /// entered.
        /// </summary>
        private int _Int_year;						        // 年（ｙｙｙｙ）
        private int _Int_mon;						        // 月（Ｍｍ）
        private int _Int_mday;						        // 日（ｄｄ）
        /// <summary>
        /// Packed yyyyMMdd number rebuilt by CalcF_Date. For example, 2005-05-06 is 20050506; a
        /// missing part counts as 0.
        /// </summary>
        private int _Int_date;						        // 日付（ｙｙｙｙＭｍｄｄ）
        private string _Str_year = "";						// 年（ｙｙｙｙ）
        private string _Str_mon = "";						// 月（ｍｍ）
        private string _Str_mday = "";						// 日（ｄｄ）
        /// <summary>
        /// Same packed date as text, or "" when year, month and day are all 0.
        /// </summary>
        private string _Str_date = "";						// 日付（ｙｙｙｙｍｍｄｄ）
        /// <summary>
        /// The era's last valid year, month and day, filled by GetLastDateOfWareki when an era is
        /// chosen and reset to 0 for Gregorian mode.
        /// </summary>
        private int _last_year;						// 元号の最終年
        private int _last_mon;						// 元号の最終月
        private int _last_mday;
        /// <summary>
        /// The era's first valid year, month and day, filled by GetFirstDateOfWareki. The year
        /// starts at 1 because every era begins in its year 1.
        /// </summary>
        private int _first_year = 1;
        private int _first_mon;
        private int _first_mday;
        /// <summary>
        /// Calendar used for era month lengths and era lookup.
        /// </summary>
        private System.Globalization.JapaneseCalendar _Jp = new System.Globalization.JapaneseCalendar();
        /// <summary>
        /// CreateSpecificCulture returns a new instance, so the constructor can replace its
        /// calendar with _Jp without affecting the shared ja-JP culture.
        /// </summary>
        private System.Globalization.CultureInfo _culture = System.Globalization.CultureInfo.CreateSpecificCulture("ja-JP");
        #endregion

        #region Implementation of TDateValue Constructor

        /// <summary>
        /// DateTimePicker と同等にするために利用宣言した
        /// </summary>
        /// <remarks>
        /// 無しでも動作する。
        /// 特にデザインイベント対応のためにはあった方が良いとのこと
        /// </remarks>
        public TDateValue()
            : this("")
        {
        }

        /// <summary>
        /// 通過初期化付き（デザインイベントより拡張エディットの初期化を行う場合向き）
        /// </summary>
        /// <param name="fStrDate"></param>
        public TDateValue(string fStrDate)
        {
            // 元号用にカルチャ情報をつける
            _culture.DateTimeFormat.Calendar = _Jp;

            // もう一度日付に日付文字列を代入して年、月、日毎に取得し直す
            this.StrDate = fStrDate;
        }
        #endregion

        #region 日付が変化したことを通知するための、関連定義

        /// <summary>
        /// Backing delegates for the four events. The On... methods invoke them directly, and the
        /// ResetEvent_ methods clear them.
        /// </summary>
        private DateChangedEventHandler HandlerYearChanged;
        private DateChangedEventHandler HandlerMonthChanged;
        private DateChangedEventHandler HandlerDayChanged;
        private DateChangedEventHandler HandlerDateChanged;

        #endregion

        #region 増減後の結果を計算

        /// <summary>
        /// 年・月・日から日付フィールド（数値／文字）を計算し直す
        /// </summary>
        private void CalcF_Date()
        {
            // Year 2005, month 5, day 6 give 2005*10000 + 5*100 + 6 = 20050506. Era year 31, month
            // 4, day 30 give 310430.
            this._Int_date = this._Int_year * 10000 +
                             this._Int_mon * 100 +
                             this._Int_mday;

            // Only a fully cleared date becomes "". A partial date keeps its zeros, so year 2005
            // alone becomes "20050000".
            if (this._Int_year == 0 && this._Int_mon == 0 && this._Int_mday == 0)
            {
                this._Str_date = "";
            }
            else
            {
                // Fixed-width formatting keeps the string at 8 characters. Era year 31 becomes
                // "0031", so StrDate reads back as "00310430".
                this._Str_date = this._Int_year.ToString("0000") +
                                 this._Int_mon.ToString("00") +
                                 this._Int_mday.ToString("00");
            }
        }
        #endregion

        #region 判定のロジック

        // 年：初期＝0 / set_year（無効な値のセット時は初期化）
        // 月：初期＝0 / set_mon（無効な値のセット時は初期化）
        // 日：初期＝0 / set_mday（無効な値のセット時は初期化）
        // date：初期＝"" / set_date（無効な値のセット時は初期化）

        /// <summary>
        /// 指定した元号の日付が有効かどうか判定する
        /// </summary>
        /// <param name="fIntWarekiYear">和暦の年</param>
        /// <param name="fIntWarekiMonth">月</param>
        /// <param name="fIntWarekiDay">日</param>
        /// <param name="fStrGengoName">元号名</param>
        /// <returns>日付として解釈できれば true</returns>
        private bool CheckExistJpDate(int fIntWarekiYear, int fIntWarekiMonth, int fIntWarekiDay, string fStrGengoName)
        {
            // Builds text such as "平成31年4月30日" from the era name and the numbers, and reports
            // whether it parses.
            System.DateTime realDate;
            // The text is parsed under _culture, whose Japanese calendar knows the era names,
            // whatever the thread culture is.
            string sourceString = fStrGengoName + fIntWarekiYear.ToString() + "年" +
                                  fIntWarekiMonth.ToString() + "月" + fIntWarekiDay.ToString() + "日";

            // TryParse returns false instead of throwing on a date the era does not contain, and
            // the parsed value is discarded.
            return System.DateTime.TryParse(sourceString, this._culture, DateTimeStyles.None, out realDate);
        }

        /// <summary>
        /// 元号の最終日を取得（和暦の年・月・日は out で戻す）
        /// </summary>
        /// <param name="fEra">元号名</param>
        /// <param name="fYear"></param>
        /// <param name="fMonth"></param>
        /// <param name="fDay"></param>
        /// <returns></returns>
        public System.DateTime GetLastDateOfWareki(string fEra, out int fYear, out int fMonth, out int fDay)
        {
            // Returns the last day of a named era as a DateTime, and the same day as era year,
            // month and day through the out parameters. The Era setter uses those out values as
            // the upper bounds for ChkYear, ChkMonth, ChkDay and CalcGoodDays.
            switch (fEra)
            {
                case "令和":
                    // For 令和 the bound is the calendar's own limit: the era year and month of
                    // DateTime.MaxValue in _Jp, and the day count of that month.
                    fYear = this._Jp.GetYear(System.DateTime.MaxValue);
                    // The era month of DateTime.MaxValue; the day is then that month's length in
                    // that era year.
                    fMonth = this._Jp.GetMonth(System.DateTime.MaxValue);
                    fDay = this._Jp.GetDaysInMonth(fYear, fMonth);
                    // Because the current era has no end in this table, its bound is the largest
                    // date DateTime can hold.
                    return System.DateTime.MaxValue;
                // Each fixed era returns matching era and Gregorian values for the same day:
                // 平成31年4月30日 is 2019-04-30.
                case "平成":
                    fYear = 31;
                    fMonth = 4;
                    fDay = 30;
                    return new System.DateTime(2019, 4, 30);
                case "昭和":
                    fYear = 64;
                    fMonth = 1;
                    fDay = 7;
                    return new System.DateTime(1989, 1, 7);
                case "大正":
                    fYear = 15;
                    fMonth = 12;
                    fDay = 25;
                    return new DateTime(1926, 12, 25);
                case "明治":
                    fYear = 45;
                    fMonth = 7;
                    fDay = 30;
                    return new DateTime(1912, 7, 30);
                default:
                    // Any name outside the five listed throws, so the Era setter's lookup can only
                    // finish for these names.
                    throw new System.ArgumentOutOfRangeException("fEra");
            }
        }
        /// <summary>
        /// Mirror of GetLastDateOfWareki for the first day of an era. The first year is always 1,
        /// and the month and day give the lower bound that ChkMonth and ChkDay apply in that year.
        /// </summary>
        public System.DateTime GetFirstDateOfWareki(string fEra, out int fYear, out int fMonth, out int fDay)
        {
            switch (fEra) 
            {
                // 令和 starts in month 5, so ChkMonth refuses months 1 to 4 of 令和1.
                case "令和":
                    fYear = 1;
                    fMonth = 5;
                    fDay = 1;
                    return new System.DateTime(2019, 5, 1);
                // 平成 starts on day 8 of month 1, so ChkDay refuses days 1 to 7 of 平成1年1月.
                case "平成":
                    fYear = 1;
                    fMonth = 1;
                    fDay = 8;
                    return new System.DateTime(1989, 1, 8);
                // The 昭和 start day equals the 大正 end day in the other table, and the 大正 start
                // equals the 明治 end, so those transition days are valid in both eras.
                case "昭和":
                    fYear = 1;
                    fMonth = 12;
                    fDay = 25;
                    return new System.DateTime(1926, 12, 25);
                case "大正":
                    fYear = 1;
                    fMonth = 7;
                    fDay = 30;
                    return new System.DateTime(1912, 7, 30);
                case "明治":
                    fYear = 1;
                    fMonth = 9;
                    fDay = 8;
                    return new System.DateTime(1868, 9, 8);
                default:
                    // Unknown names throw as in GetLastDateOfWareki.
                    throw new System.ArgumentOutOfRangeException("fEra");
            }
        }


        /// <summary>
        /// 日が指定の年・月で実在する日の数を超えていれば、最大日に修正する
        /// </summary>
        private void CalcGoodDays()
        {
            // 結果エラーにはなるが整合性を考え、日の修正は上位で実施
            // 日の判定／修正は年・月が交換された後に起こるのでその辺りに注意
            this.CalcF_Date();

            // Without both a year and a month there is no month length to test, so a partial date
            // only has its packed fields refreshed.
            if (_Int_mon == 0 ||
                _Int_year == 0)
            {
                return;
            }

            int maxDay;							// 結果
            // In era mode the month length comes from JapaneseCalendar for the era year; in
            // Gregorian mode it comes from DateTime.DaysInMonth.
            if (_GengouName != null && _GengouName != string.Empty)
            {
                // In the era's last month, the bound is that era's last day rather than the month
                // length; its first month runs to the month's end.
                if (_Int_year == this._last_year &&
                    _Int_mon == this._last_mon)
                {
                    // In 平成31, month 4 the limit is 30, the era's last day.
                    maxDay = this._last_mday;
                }
                else if (_Int_year == this._first_year && _Int_mon == this._first_mon)
                {
                    // The era's first month uses the full month length here; the first-day lower
                    // bound is applied only by ChkDay.
                    maxDay = this._Jp.GetDaysInMonth(_Int_year, _Int_mon, _era);
                }
                else
                {
                    maxDay = this._Jp.GetDaysInMonth(_Int_year, _Int_mon, _era);
                }
            }
            else
            {
                // For 2005-02 this gives 28 and for 2004-02 it gives 29, so a day of 29 that was
                // valid in 2004 is clamped when the year changes to 2005.
                maxDay = System.DateTime.DaysInMonth(_Int_year, _Int_mon);
            }

            // 日が最大値を超えていたら最大日に修正する
            int intDayInRange = 1;
            // A day over the limit is clamped rather than cleared, and then reported both by event
            // and by exception.
            if (_Int_mday > maxDay)
            {
                string newStr = maxDay.ToString("00");
                // The event arguments capture the old day before the fields are overwritten, so
                // OldInt/OldStr hold the rejected day and NewInt/NewStr hold the clamped one.
                DateChangedEventArgs e = new DateChangedEventArgs(_Int_mday, maxDay, _Str_mday, newStr, TDatePart.Day);
                _Int_mday = maxDay;
                this._Str_mday = newStr;
                this.CalcF_Date();

                // Error 勧告用にここ（内部関数）からイベント実行
                this.OnDayChanged(e);
                // The flag defers the throw until the clamp and the DayChanged notification have
                // both happened.
                intDayInRange = 0;
            }

            if (intDayInRange == 0)
            {
                // The exception reaches the IntYear, IntMonth, IntDay or StrDate setter that
                // called this method, so that setter never raises its own changed event. The
                // clamped day remains stored.
                throw new InvalidDayDataException("日が月の最大日を超えましたので、最大日に修正しました");
            }
        }

        /// <summary>
        /// 指定された年が有効かどうか判定し、有効ならフィールドの年（文字／数値）を変更する
        /// </summary>
        /// <param name="value"></param>
        private bool ChkYear(int value)
        {
            // Equal values skip validation, but the year string is still re-derived below.
            bool blnChanged = (value != this._Int_year);

            if (blnChanged)
            {
                // Gregorian years are limited to 0 to DateTime.MaxValue.Year; 0 means not entered.
                if (this._GengouName == null || this._GengouName == string.Empty)
                {
                    // 和暦の指定がない場合は西洋暦で判定
                    if ((value < 0)
                        || (value > System.DateTime.MaxValue.Year))
                    {
                        // 範囲外
                        this._Int_year = 0;
                        // A refused year is cleared to 0 rather than left at its old value, and
                        // the date fields are not recalculated here.
                        this._Str_year = "";
                        throw new InvalidYearDataException("範囲外の値がセットされました（年）");
                    }
                }
                else
                {
                    // 和暦での指定がある場合
                    if (value > _last_year)
                    {
                        // In era mode only the upper bound is tested: 平成32 is refused because the
                        // era ends in year 31.
                        this._Int_year = 0;
                        this._Str_year = "";
                        throw new InvalidYearDataException("範囲外の値がセットされました（年）");
                    }
                }
                // Only _Int_year is written here; _Int_date is left for CalcF_Date, which callers
                // run through CalcGoodDays or directly.
                this._Int_year = value;
            }

            // Era year 3 becomes "0003" and year 2005 stays "2005". Zero gives "", which is how an
            // empty year shows in the edit.
            if (this._Int_year != 0)
            {
                // 年の数値または文字が
                // 少なくともどちらかは最初にセットする!!
                // n.u が一致しなくなる
                this._Str_year = this._Int_year.ToString("0000");
            }
            else
            {
                this._Str_year = "";
            }

            return blnChanged;
        }

        /// <summary>
        /// 指定された月が有効かどうか判定し、有効ならフィールドの月（文字／数値）を変更する
        /// </summary>
        /// <param name="value"></param>
        private bool ChkMonth(int value)
        {
            // Months are limited to 0 to 12 in both modes; 0 clears the month.
            bool blnChanged = (value != this._Int_mon);

            if (blnChanged)
            {
                // Gregorian mode tests only the 0..12 range.
                if (this._GengouName == null || this._GengouName == string.Empty)
                {
                    // 和暦の指定がない場合は西洋暦基準で判定
                    if ((value < 0) || (value > 12))
                    {
                        // A refused month is cleared to 0; the year and day stay as they were.
                        this._Int_mon = 0;
                        this._Str_mon = "";
                        throw new InvalidMonthDataException("範囲外の値がセットされました（月）");
                    }
                }
                else
                {
                    // Months outside 0..12 are refused as in Gregorian mode. The era bound reads
                    // the current year, so the year has to be set before the month for it to apply.
                    if ((value < 0) || (value > 12) || (this._Int_year == this._last_year && value > this._last_mon))
                    {
                        // 年・月 の指定があり
                        // 年が最大値年と同じで、
                        // 月も最大値より大きい場
                        this._Int_mon = 0;
                        this._Str_mon = "";
                        throw new InvalidMonthDataException("範囲外の値がセットされました（月）");
                    }
                    else if (this._Int_year == this._first_year && value > 0 && value < this._first_mon)
                    {
                        // In the era's first year, months before its start month are refused: 令和1
                        // with month 4 is rejected, and month 0 is still allowed.
                        this._Int_mon = 0;
                        this._Str_mon = "";
                        throw new InvalidMonthDataException("範囲外の値がセットされました（月）");
                    }
                }
                // The month is stored without checking the existing day; CalcGoodDays, run by the
                // callers, clamps a day that no longer fits.
                this._Int_mon = value;
            }
            // Month 5 becomes "05"; 0 gives "".
            if (this._Int_mon != 0)
            {
                this._Str_mon = this._Int_mon.ToString("00");
            }
            else
            {
                this._Str_mon = "";
            }

            return blnChanged;
        }

        /// <summary>
        /// 指定された日が有効かどうか判定し、有効ならフィールドの日（文字／数値）を変更する
        /// </summary>
        /// <param name="value"></param>
        private bool ChkDay(int value)
        {
            // An equal day skips the range test, so a day left over from an earlier month is only
            // caught later by CalcGoodDays.
            bool blnChanged = (value != this._Int_mday);

            if (blnChanged)
            {
                // The upper bound depends on how much of the date is known.
                int lastDayOfTheMonth;
                // The lower bound stays 0 except in an era's first month, where it becomes the
                // era's first day.
                int firstDayOfTheMonth = 0;
                // With both year and month known, the real month length is used. With only a
                // month, the current year's length is used, so February allows 29 only when the
                // current year is a leap year. With no month, 31 is allowed.
                if (this._Int_year != 0 && this._Int_mon != 0)
                {
                    // 通常はこれを使う
                    if (this._GengouName == null || this._GengouName == string.Empty)
                    {
                        // 和暦の指定がない場合は西暦で判定
                        lastDayOfTheMonth = System.DateTime.DaysInMonth(this._Int_year, this._Int_mon);
                    }
                    else
                    {
                        // 和暦の指定がある場合
                        // 上が最大値なら最大値の日付を参照
                        if ((this._Int_year == this._last_year) && (this._Int_mon == this._last_mon))
                        {
                            // The era's last month ends on its last day: 昭和64年1月 allows days 1 to
                            // 7.
                            lastDayOfTheMonth = this._last_mday;
                            // 上が最小値なら最小値の日付を参照
                        }
                        else if ((this._Int_year == this._first_year) && (this._Int_mon == this._first_mon))
                        {
                            // The era's first month runs from its first day to the month's end.
                            firstDayOfTheMonth = this._first_mday;
                            // 平成1年1月 has first day 8, so day 7 is refused while days 8 to 31 pass.
                            lastDayOfTheMonth = this._Jp.GetDaysInMonth(this._Int_year, this._Int_mon, this._era);
                        }
                        else
                        {
                            // 通常のメソッドを一応使う
                            lastDayOfTheMonth = this._Jp.GetDaysInMonth(this._Int_year, this._Int_mon, this._era);
                        }
                    }
                }
                else if (this._Int_mon != 0)
                {
                    // 月のみの場合は今年の日数にあわせる
                    lastDayOfTheMonth = System.DateTime.DaysInMonth(System.DateTime.Now.Year, this._Int_mon);
                }
                else
                {
                    // 月がセットなしなら日数が多い大の月にあわせる
                    lastDayOfTheMonth = 31;
                }

                // 範囲外の場合の処理
                if (value < 0 || (value != 0 && value < firstDayOfTheMonth) || value > lastDayOfTheMonth)
                {
                    // Day 0 always passes the test, since it means "not entered"; a negative day,
                    // a day below the era's first day or a day past the month end clears the day
                    // and throws.
                    this._Int_mday = 0;
                    this._Str_mday = "";
                    throw new InvalidDayDataException("範囲外の値がセットされました（日）");
                }
                // The day is stored without rebuilding _Int_date; the callers do that next.
                this._Int_mday = value;
            }

            // Day 6 becomes "06"; 0 gives "".
            if (this._Int_mday != 0)
            {
                this._Str_mday = this._Int_mday.ToString("00");
            }
            else
            {
                this._Str_mday = "";
            }
            return blnChanged;
        }
        #endregion

        #region Declaration of TDateValue Event

        /// <summary>
        /// Custom add/remove accessors store handlers in the private backing fields, which lets the
        /// On... methods and ResetEvent_ methods reach the delegates directly.
        /// </summary>
        public event DateChangedEventHandler YearChanged
        {
            // MethodImplOptions.Synchronized takes a lock on this instance, so concurrent
            // subscriptions to the same object are serialized.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.HandlerYearChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.HandlerYearChanged -= value; }
        }

        public event DateChangedEventHandler MonthChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.HandlerMonthChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.HandlerMonthChanged -= value; }
        }

        public event DateChangedEventHandler DayChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.HandlerDayChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.HandlerDayChanged -= value; }
        }

        public event DateChangedEventHandler DateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.HandlerDateChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.HandlerDateChanged -= value; }
        }

        /// <summary>
        /// Drops every YearChanged subscriber at once, which the event's remove accessor cannot do
        /// without each delegate.
        /// </summary>
        public void ResetEvent_YearChanged()
        {
            this.HandlerYearChanged = null;
        }

        public void ResetEvent_MonthChanged()
        {
            this.HandlerMonthChanged = null;
        }

        public void ResetEvent_DayChanged()
        {
            this.HandlerDayChanged = null;
        }

        public void ResetEvent_DateChanged()
        {
            this.HandlerDateChanged = null;
        }

        /// <summary>
        /// Clears all four subscriber lists in one call.
        /// </summary>
        public void ResetEvent_Changed()
        {
            this.ResetEvent_YearChanged();
            this.ResetEvent_MonthChanged();
            this.ResetEvent_DayChanged();
            this.ResetEvent_DateChanged();
        }
        
        /// <summary>
        /// YearChanged subscribers are called first, and DateChanged follows only when at least one
        /// YearChanged handler exists. A DateChanged-only subscriber therefore does not see changes
        /// made through IntYear or StrYear.
        /// </summary>
        protected virtual void OnYearChanged(DateChangedEventArgs e)
        {
            // The check and the call read the field separately.
            if (this.HandlerYearChanged != null)
            {
                this.HandlerYearChanged(this, e);
                // The same arguments are passed on, so DateChanged sees DatePart.Year and the year
                // values, not the packed date.
                this.OnDateChanged(e);
            }
        }

        protected virtual void OnMonthChanged(DateChangedEventArgs e)
        {
            if (this.HandlerMonthChanged != null)
            {
                this.HandlerMonthChanged(this, e);
                this.OnDateChanged(e);
            }
        }

        protected virtual void OnDayChanged(DateChangedEventArgs e)
        {
            if (this.HandlerDayChanged != null)
            {
                this.HandlerDayChanged(this, e);
                this.OnDateChanged(e);
            }
        }

        /// <summary>
        /// DateChanged is also raised directly by SetDateTimeValue and the StrDate setter, with
        /// DatePart set to all three parts and the packed date values.
        /// </summary>
        protected virtual void OnDateChanged(DateChangedEventArgs e)
        {
            if (this.HandlerDateChanged != null)
            {
                this.HandlerDateChanged(this, e);
            }
        }
		
        #endregion

        #region Declaration of TDateValue Public Function

        /// <summary>
        /// 日付を System.DateTime 型で返す
        /// </summary>
        public System.DateTime GetDateTimeValue()
        {
            // Converts using the current Era: Gregorian when it is empty, otherwise the era's
            // calendar.
            return GetDateTimeValue(this.Era);
        }

        /// <summary>
        /// 指定した元号での日付を System.DateTime 型で返す
        /// </summary>
        /// <param name="strGengou">元号名（空なら西暦）</param>
        /// <returns></returns>
        public System.DateTime GetDateTimeValue(string strGengou)
        {
            // 年だけ or 年月だけ(例.1933年12月｜1933年）
            // ToDateTimeValue は拡張エディット上はあり得ない日付を吐くことがあるが、
            // ToDateTimeValue 専用
            if (this._Int_year == 0 || this._Int_mon == 0)
            {
                // A date with only a year, or no month, cannot become a DateTime; a missing day
                // alone is accepted.
                throw new ApplicationException("DateTime 型へ変換できません");
            }

            // Assigned by the Gregorian branch; the era branch returns from inside.
            System.DateTime dtBuff;
            if (strGengou == null || strGengou == string.Empty)
            {

                //  存在しない日付を入力
                // 例）9月31日 2月30日 等
                // 変な日付なので、GetDateTimeValue() 実行時にエラーが起きる
                // この場合は期待値を問わず DateTime にキャストする側で
                // エラーを知ることになる
                // 基本的に事故にあっても直ちに障害にはつながらず、
                // また不正な入力値はアプリ側に返さない方向で
                // スルーしている
                try
                {
                    // Day 0 is treated as the 1st, so year 2005 and month 5 with no day give
                    // 2005-05-01.
                    dtBuff = _Int_mday == 0 ? new System.DateTime(_Int_year, _Int_mon, 1) : new System.DateTime(_Int_year, _Int_mon, _Int_mday);
                }
                catch
                {
                    // An impossible day such as 2005-02-30 makes the DateTime constructor throw,
                    // and that is rethrown as ApplicationException.
                    throw new ApplicationException("DateTime 型へ変換できません");
                }
            }
            else 
            {
                // 和暦
                // 和暦の年、月、日から DateTime にする
                string dateString = strGengou + this._Int_year.ToString() + "年" + this._Int_mon.ToString()
                                    + "月" + (this._Int_mday == 0 ? "1日" : this._Int_mday.ToString() + "日");
                // Builds text such as "平成31年4月30日", with day 0 written as "1日", and parses it
                // under _culture's Japanese calendar.
                if (System.DateTime.TryParse(dateString, this._culture, DateTimeStyles.None, out dtBuff))
                {
                    return dtBuff;
                }
                else
                {
                    // Text the era calendar cannot parse ends in the same ApplicationException as
                    // the Gregorian branch.
                    throw new ApplicationException("DateTime 型へ変換できません");
                }
            }
            
            // Reached only from the Gregorian branch.
            return dtBuff;
        }

        /// <summary>
        /// プロパティの日付情報を引数で上書き
        /// </summary>
        /// <param name="fValue"></param>
        public void SetDateTimeValue(DateTime fValue)
        {
            // The value is taken as a Gregorian date.
            SetDateTimeValue(fValue, false);
        }

        /// <summary>
        /// プロパティの日付情報を引数で上書き。和暦に変換した日付を与える場合は第二引数に true をセット
        /// </summary>
        /// <param name="fValue"></param>
        /// <param name="convertToWareki"></param>
        public void SetDateTimeValue(DateTime fValue, bool convertToWareki)
        {
            // The old packed values are saved for the DateChanged arguments raised at the end.
            int lastDate = this._Int_date;
            string lastDateStr = this._Str_date;
            System.Globalization.JapaneseCalendar JPC;

            // 西暦と年域の数値を取得
            if (convertToWareki)
            {
                // 年月を再セット(念のため）
                JPC = new System.Globalization.JapaneseCalendar();
                // JapaneseCalendar gives the era year of fValue: 2019-05-01 gives year 1 and month
                // 5. The current Era setting is not changed, so these numbers are checked against
                // whatever era bounds are already set.
                this.ChkYear(JPC.GetYear(fValue));
                this.ChkMonth(JPC.GetMonth(fValue));
                this.ChkDay(fValue.Day);
            }
            else
            {
                // 年月を再セット(念のため）
                this.ChkYear(fValue.Year);
                // Year, month and day are set in that order, so the month check sees the new year
                // and the day check sees the new month. If one of them throws, the earlier parts
                // stay changed and the failing part is cleared.
                this.ChkMonth(fValue.Month);
                this.ChkDay(fValue.Day);
            }
            // The Chk methods do not rebuild the packed fields, so this call brings IntDate and
            // StrDate in line with the new parts.
            this.CalcF_Date();

            // The three parts are combined with |, since year, month and day may all have changed
            // together.
            TDatePart u_date = TDatePart.Year | TDatePart.Month | TDatePart.Day;
            DateChangedEventArgs tDtcea = new DateChangedEventArgs(lastDate, this._Int_date, lastDateStr, this._Str_date, u_date);
            // Only DateChanged is raised here; YearChanged, MonthChanged and DayChanged are not,
            // even when those parts changed.
            this.OnDateChanged(tDtcea);
        }
        #endregion

        #region Declaration of TDateValue Public Property

        /// <summary>
        /// Hidden from the PropertyGrid; StrYear is the browsable form of the same value.
        /// </summary>
        [Browsable(false), RefreshPropertiesAttribute(RefreshProperties.All)]
        public int IntYear
        {
            get { return this._Int_year; }
            set
            {
                // The old values are read before ChkYear overwrites them, so the event reports the
                // old and new year.
                int preValue = this._Int_year;
                string preStrValue = this._Str_year;
                // ChkYear returns false for an equal value, so no check or event follows. A
                // refused year throws from inside ChkYear after clearing the year.
                if (this.ChkYear(value))
                {
                    // 日の最大値（うるう年）の多重チェック
                    this.CalcGoodDays();
                    // CalcGoodDays runs before the event. For example, from 2004-02-29, setting
                    // the year to 2005 clamps the day to 28 and throws, so YearChanged is not
                    // raised.
                    DateChangedEventArgs tdec = new DateChangedEventArgs(preValue, this._Int_year, preStrValue, this._Str_year, TDatePart.Year);
                    // Raises YearChanged, which also triggers DateChanged when YearChanged has
                    // handlers.
                    this.OnYearChanged(tdec);
                }
            }
        }

        /// <summary>
        /// Text entry point for the year; it writes through IntYear, so the same checks and events
        /// apply.
        /// </summary>
        [RefreshPropertiesAttribute(RefreshProperties.All)]
        public string StrYear
        {
            set
            {
                //	ParseDouble を使わなくする
                if (value == "")
                {
                    // An empty string clears the year to 0.
                    this.IntYear = 0;
                    return;
                }
                try
                {
                    // Convert.ToInt32 turns a null string into 0, so null also clears the year.
                    // Non-numeric text throws FormatException.
                    this.IntYear = Convert.ToInt32(value);
                }
                catch (Exception excNg)
                {
                    // Every failure, including the InvalidYearDataException or
                    // InvalidDayDataException from IntYear, is rethrown as a plain
                    // ApplicationException with only the message kept, so callers cannot catch the
                    // specific type here.
                    throw new ApplicationException(excNg.Message);
                }
            }
            get { return this._Str_year; }
        }


        /// <summary>
        /// Hidden from the PropertyGrid in favour of StrMonth.
        /// </summary>
        [Browsable(false), RefreshPropertiesAttribute(RefreshProperties.All)]
        public int IntMonth
        {
            get { return this._Int_mon; }
            set
            {
                int preValue = this._Int_mon;
                string preStrValue = this._Str_mon;
                // Same flow as IntYear: the check, then the day clamp, then MonthChanged. Moving
                // from January 31 to month 2 clamps the day and throws before MonthChanged.
                if (this.ChkMonth(value))
                {
                    // 日の最大値（うるう年）の多重チェック
                    this.CalcGoodDays();
                    DateChangedEventArgs tdem = new DateChangedEventArgs(preValue, this._Int_mon, preStrValue, this._Str_mon, TDatePart.Month);
                    // MonthChanged is followed by DateChanged only if MonthChanged has handlers.
                    this.OnMonthChanged(tdem);
                }
            }
        }

        [RefreshPropertiesAttribute(RefreshProperties.All)]
        public string StrMonth
        {
            set
            {
                // ParseDouble を使わなくする
                if (value == "")
                {
                    this.IntMonth = 0;
                    return;
                }
                try
                {
                    // Null becomes 0 and clears the month, as in StrYear.
                    this.IntMonth = Convert.ToInt32(value);
                }
                catch (Exception excNg)
                {
                    // The specific exception type is lost here as well; only the message survives.
                    throw new ApplicationException(excNg.Message);
                }
            }
            get { return this._Str_mon; }
        }

        /// <summary>
        /// Hidden from the PropertyGrid in favour of StrDay.
        /// </summary>
        [Browsable(false), RefreshPropertiesAttribute(RefreshProperties.All)]
        public int IntDay
        {
            get { return this._Int_mday; }
            set
            {
                int preValue = this._Int_mday;
                string preStrValue = this._Str_mday;
                // ChkDay has already bounded the day, so CalcGoodDays mostly serves to rebuild
                // _Int_date and _Str_date before the event.
                if (this.ChkDay(value))
                {
                    // 日の最大値（うるう年）の多重チェック
                    this.CalcGoodDays();
                    DateChangedEventArgs tdec = new DateChangedEventArgs(preValue, this._Int_mday, preStrValue, this._Str_mday, TDatePart.Day);
                    // DayChanged is followed by DateChanged only if DayChanged has handlers.
                    this.OnDayChanged(tdec);
                }
            }
        }

        [RefreshPropertiesAttribute(RefreshProperties.All)]
        public string StrDay
        {
            set
            {
                // ParseDouble を使わなくする
                if (value == "")
                {
                    this.IntDay = 0;
                    return;
                }
                try
                {
                    // Null becomes 0 and clears the day; failures are wrapped as in StrYear.
                    this.IntDay = Convert.ToInt32(value);
                }
                catch (Exception excNg)
                {
                    throw new ApplicationException(excNg.Message);
                }
            }
            get { return this._Str_mday; }
        }

        /// ////////////////////////////////////
        /// DateTimePicker の Value に相当する
        /// ////////////////////////////////////

        [RefreshPropertiesAttribute(RefreshProperties.All),Browsable(false)]
        public int IntDate
        {
            // The packed yyyyMMdd number, 0 when nothing is set.
            get { return this._Int_date; }
            set
            {
                // An equal value returns before StrDate runs, so no DateChanged is raised.
                if (this._Int_date == value)
                {
                    return;
                }

                // 0 clears the whole date through the empty-string path of StrDate.
                if (value == 0)
                {
                    this.StrDate = "";
                    return;
                }
                try
                {
                    // The number is turned into digits and parsed by StrDate. 20050506 becomes
                    // "20050506" and gives 2005-05-06; a number with fewer than 6 digits fails
                    // StrDate's pattern.
                    this.StrDate = value.ToString();
                }
                catch
                {
                    // Whatever StrDate throws, including the day-clamp exception from
                    // CalcGoodDays, becomes InvalidDateDataException.
                    throw new InvalidDateDataException("不正な日付です");
                }
            }
        }

        /// <summary>
        /// Accepts 6 or 8 digits, optionally with one separator between the parts: "2005/05/06",
        /// "20050506" and "2005-05" all pass. Year, month and day are then set in order.
        /// CalcGoodDays follows, then DateChanged is raised for all parts.
        /// </summary>
        [RefreshPropertiesAttribute(RefreshProperties.All)]
        public string StrDate
        {
            set
            {
                // The values from before the change are kept for the DateChanged arguments.
                int preValue = this._Int_date;
                string preStrValue = this._Str_date;

                // Blank or whitespace-only text clears all three parts.
                if (value.Trim() == "")
                {
                    // The Chk methods accept 0 in both modes, so clearing never throws. The Era
                    // setter relies on this to reset the date.
                    this.ChkYear(0);
                    this.ChkMonth(0);
                    this.ChkDay(0);
                }
                else
                {
                	// 日付上の入力エラー概略
                	if (value.Length > 11) 
                	{
                        // The longest accepted form is 8 digits plus up to three separators, which
                        // is 11 characters.
                        throw new InvalidDateDataException("不正な日付です（例：20050525 のように８桁で入力して下さい）");
                	}
                	// 日付上の入力エラー概略２			
                    // --- 文字は 8 桁数字と区切り文字が使用できるものとしている
                    Regex datePattern =
                        new Regex("^[0-9]{4}\\D?(?:0[1-9]|1[0-2])\\D?(?:0[1-9]|1[0-9]|2[0-9]|3[0-1])?\\D?");
                    // The pattern is anchored only at the start: a 4-digit year, a month 01 to 12,
                    // and an optional day 01 to 31, each optionally followed by one non-digit.
                    // Month "13" or day "32" fail here, before any field is touched.
                    if (!datePattern.IsMatch(value))
                    {
                        throw new InvalidDateDataException("不正な日付です");
                    }

                	// Stripping every non-digit leaves "20050506" from "2005/05/06". Text such as
                	// "200505061" matches the pattern's start but leaves 9 digits and is refused
                	// below.
                	string strDateFrm = Regex.Replace(value, @"\D", "");
                    // Six digits mean year and month without a day; eight mean a full date.
                    if (strDateFrm.Length != 8 && strDateFrm.Length != 6)
                    {
                        throw new InvalidDateDataException("不正な日付です（例：20050525 のように８桁で入力して下さい）");
                    }

                    int intBuff;
                    try
                    {

                        // The year is taken as the first four digits in both modes, so an era year
                        // is written with leading zeros, as in "00310430".
                        intBuff = Convert.ToInt32(strDateFrm.Substring(0, 4));
                        this.ChkYear(intBuff);
                        intBuff = Convert.ToInt32(strDateFrm.Substring(4, 2));
                        this.ChkMonth(intBuff);
                        // With 6 digits the day is set to 0, which clears it.
                        if (strDateFrm.Length == 8)
                        {
                            intBuff = Convert.ToInt32(strDateFrm.Substring(6, 2));
                        }
                        else
                        {
                            intBuff = 0;
                        }
                        
                        // A failure here leaves the year and month already replaced and the day
                        // cleared.
                        this.ChkDay(intBuff);
                    }
                    catch 
                    {
                        // Failures in the try block become InvalidDateDataException. A day clamp
                        // from CalcGoodDays below is outside the try and propagates as
                        // InvalidDayDataException instead.
                        throw new InvalidDateDataException("不正な日付です");
                    }
                }

                // 日付に変動があったら
                CalcGoodDays();
                // DateChanged is raised even when the text matched the existing date, for instance
                // when clearing an already empty value.
                TDatePart u_date = TDatePart.Year | TDatePart.Month | TDatePart.Day;
                DateChangedEventArgs tdec = new DateChangedEventArgs(preValue, this._Int_date, preStrValue, this._Str_date, u_date);
                // Only DateChanged is raised; the per-part events are not.
                this.OnDateChanged(tdec);
            }
            get { return this._Str_date; }
        }

        /// /////////////////////////////////////////////////////
        /// 以下は和暦に関するもの  
        /// /////////////////////////////////////////////////////
        /// <summary>
        /// CultureInfo のうち、日本固有の機能。
        /// </summary>
        [Description("和暦として取り扱う場合の元号を設定／取得。")]
        public string Era
        {
            // "" means Gregorian; otherwise the era name as _culture spells it.
            get { return this._GengouName; }
            set
            {
                // Setting the current era again does nothing, so the date is kept.
                if (this._GengouName != value)
                {
                    // The era is stored before clearing the date, so the clear runs in the new
                    // mode. A name that matches no era puts the previous one back.
                    string previousEra = this._GengouName;
                    this._GengouName = value;

                    // Clearing the date is safe whatever the old bounds are, because the Chk
                    // methods accept 0. It also raises DateChanged once per era change, including
                    // a change that is then refused.
                    this.StrDate = "";       // CalcGoodDays の実行を兼ねて

                    // Back to Gregorian: the era bounds are zeroed and the first year returns to
                    // 1, matching a new instance.
                    if (value == null || value == string.Empty)
                    {
                        this._last_year = 0;
                        this._last_mon = 0;
                        this._last_mday = 0;
                        this._first_year = 1;
                        this._first_mon = 0;
                        this._first_mday = 0;
                        this._era = -1;
                        return;
                    }

                    // JapaneseCalendar.Eras lists era numbers; each is mapped to its name through
                    // _culture, whose calendar is _Jp.
                    foreach (int intEra in this._Jp.Eras)
                    {
                        // The comparison is exact, so the name must be the full era name such as
                        // "平成".
                        if (this._culture.DateTimeFormat.GetEraName(intEra) == value)
                        {
                            // The era number is stored for the GetDaysInMonth calls in ChkDay and
                            // CalcGoodDays.
                            this._era = intEra;

                            // 最小日付、最大日付の準備
                            GetFirstDateOfWareki(value, out this._first_year, out this._first_mon, out this._first_mday);
                            // The out parameters write straight into the bound fields, so ChkYear,
                            // ChkMonth and ChkDay use the new era's limits from here on.
                            GetLastDateOfWareki(value, out this._last_year, out this._last_mon, out this._last_mday);

                            return;
                        }
                    }
                    // The old name is put back before throwing, but its bounds were never changed
                    // and the date has already been cleared.
                    this._GengouName = previousEra;
                    throw new ArgumentOutOfRangeException("正しくない元号です。");
                }
            }
        }
        #endregion
    }
    #endregion

    #region class DateChangedEventArgs

    /// <summary>
    /// 日付の変更を通知するイベントのデータです。
    /// </summary>
    public class DateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly fields set once in the constructor, so handlers can read but not alter the
        /// reported change.
        /// </summary>
        private readonly int _NewInt;
        private readonly int _OldInt;
        private readonly string _OldStr;
        private readonly string _NewStr;
        private readonly TDatePart _DatePart;

        #region ::: Property ::::::::::::::
        /// <summary>
        /// 変更前の Int 値
        /// </summary>
        public int OldInt
        {
            get { return this._OldInt; }
        }

        /// <summary>
        /// 変更後の Int 値
        /// </summary>
        public int NewInt  
        {
            get { return this._NewInt; }
        }

        /// <summary>
        /// 変更前の Str 値
        /// </summary>
        public string OldStr
        {
            get { return this._OldStr; }
        }

        /// <summary>
        /// 変更後の Str 値
        /// </summary>
        public string NewStr  
        {
            get { return this._NewStr; }
        }

        /// <summary>
        /// 変更された日付の部分
        /// </summary>
        public TDatePart DatePart
        {
            get { return _DatePart; }
        }

        #endregion

        #region ::: Constructor ::::::::::::::
        /// <summary>
        /// DateChangedEventArgs
        /// </summary>
        /// <param name="fOldInt">変更前の Int 値</param>
        /// <param name="fNewInt">変更後の Int 値</param>
        /// <param name="fOldStr">変更前の Str 値</param>
        /// <param name="fNewStr">変更後の Str 値</param>
        /// <param name="fDatePart">変更された日付の部分</param>
        public DateChangedEventArgs(int fOldInt, int fNewInt, string fOldStr, string fNewStr, TDatePart fDatePart)
        {
            // The constructor takes old values before new ones, whatever order the fields are
            // stored in. DatePart tells which part the integers describe: a single part's value,
            // or the packed yyyyMMdd date when all parts are flagged.
            this._NewInt = fNewInt;
            this._NewStr = fNewStr;

            this._OldInt = fOldInt;
            this._OldStr = fOldStr;

            this._DatePart = fDatePart;
        }
        #endregion
    }
    #endregion

    #region class DisplayFormatConverter

    /// <summary>
    /// １つのプロパティに対するリストコンバータの実装
    /// </summary>
    public class DisplayFormatConverter : StringConverter
    {
        #region +++   Static Field   ++++++++++

        /// <summary>
        /// Static, so the list is built once and shared by every converter instance and every
        /// property that uses this converter.
        /// </summary>
        private static StandardValuesCollection Values; // 表示フォーマットの書式文字列のリスト（固定値）

        #endregion

        #region +++   Converter functions   ++++++++++

        /// <summary>
        /// This Converter は StandardValueClass を持っている。
        /// それを実装する
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Returning true makes the PropertyGrid offer a dropdown for the property.
            return true;
        }

        /// <summary>
        /// This Converter は、StandardValueClass で指定した文字/数値以外は
        /// PropertyGrid で編集できない（ドロップダウンリストにない場合はエラー）
        /// って事をする
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Exclusive values turn the dropdown into a fixed list, so text outside it is not
            // accepted in the grid.
            return true;
        }

        /// <summary>
        /// StandardValuesClass の中身をつくる
        /// StandardValuesClass は Converter のフィールド
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The same shared collection is returned for every context.
            return Values;
        }
        #endregion

        #region +++   Static Constructor   ++++++
        /// <summary>
        /// 静的コンストラクタ 
        /// ドロップダウンリスト内のデータの用意
        /// </summary>
        static DisplayFormatConverter()
        {
            // The 16 entries cover 4- and 2-digit years, with and without the day, each with the
            // separators 年/月, slash, dot and hyphen.
            Values = new StandardValuesCollection(new[]
                {
                    "yyyy年MM月dd日", "yyyy/MM/dd", "yyyy.MM.dd", "yyyy-MM-dd",
                    "yy年MM月dd日", "yy/MM/dd", "yy.MM.dd", "yy-MM-dd",
                    "yyyy年MM月", "yyyy/MM", "yyyy.MM", "yyyy-MM",
                    "yy年MM月", "yy/MM", "yy.MM", "yy-MM"
                });
        }
        #endregion
    }
    #endregion

    #region class DateValueErrorEventArgs

    /// <summary>
    /// 日付の入力エラーを通知するイベントのデータです。
    /// </summary>
    public class DateValueErrorEventArgs:EventArgs
    {
        /// <summary>
        /// The message, area and both strings are readonly; only Handled can be changed by
        /// handlers.
        /// </summary>
        private readonly string _Message;
        private readonly TFirstSelection _Area;
        private readonly string _StrBadValue;
        private readonly string _StrValue;

        #region ::: Properties ::::::::::::::

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string ErrorMessage
        {
            get { return this._Message; }
        }

        /// <summary>
        /// エラーが発生した領域
        /// </summary>
        public TFirstSelection Area
        {
            get { return this._Area; }
        }

        /// <summary>
        /// 不正な値
        /// </summary>
        public string StrBadValue
        {
            get { return this._StrBadValue; }
        }

        /// <summary>
        /// 値
        /// </summary>
        public string StrValue
        {
            get { return this._StrValue; }
        }
        /// <summary>
        /// open に変更する
        /// Error 勧告やるならこれを参考に
        /// </summary>
        public bool Handled;

        #endregion

        #region ::: Constructor :::::::::::::

        /// <summary>
        /// DateValueErrorEventArgs
        /// </summary>
        /// <param name="fMessage">エラーメッセージ</param>
        /// <param name="fArea">エラーが発生した領域</param>
        /// <param name="fStrBadValue">不正な値</param>
        /// <param name="fStrValue">値</param>
        public DateValueErrorEventArgs(string fMessage, TFirstSelection fArea, string fStrBadValue, string fStrValue)
        {
            // The bad input and the value are kept as separate strings, so a handler can show
            // both.
            this._Message = fMessage;
            this._Area = fArea;
            this._StrBadValue = fStrBadValue;
            this._StrValue = fStrValue;
            // Handled starts false on each new instance; a handler can set it to true for the code
            // that raised the event to read back.
            this.Handled = false;

        }

        #endregion
    }
    #endregion
}
