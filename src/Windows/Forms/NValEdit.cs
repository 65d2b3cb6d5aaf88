using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;

namespace Torridex.Windows.Forms {
	/// <summary>
	/// 数値入力用のテキストボックスです。
	/// </summary>
	[ToolboxBitmap(typeof(NValEdit), "Images.NValEdit.bmp")]
	public class NValEdit:System.Windows.Forms.TextBox {
		// ヒステンット処理の導入により，一度に入力可能な値の制限が設けられる．
		// それにより，19桁 (前後合わせ) の制限がかかる．
		// しかし，FixDecimal で小数部桁数を 9 と指定すると，
		// 前後合わせて 20桁 必要となる．
		// これを無理に表示させると，ヒステレシスによる誤表示が起こる．
		// これを考慮して，小数部は 8 桁表示可能とした．
		// FixDecimal で小数部桁数が指定されない段階にて，1e-8 で評価すると，
		//		精度に誤差が生じ 1e-9 となる．
		// そのため，1e-9 にて評価を行う．

		#region 定数

		private const int MAX_DIGIT = 26;
		private const int MAX_DEC = 8;
		/// <summary>
		///	マウスによるアクティブ化を意味するメッセージ
		/// </summary>
		private const int WM_MOUSEACTIVATE = 0x0021;
		/// <summary>
		///	テキストボックスへのテキスト表示メッセージ
		/// </summary>
		private const int WM_SETTEXT = 0x000C;
		/// <summary>
		///	Windows メッセージ (テキストの貼付け)
		/// </summary>
		private const int WM_PASTE = 0x302;
		/// <summary>
		///	Windows メッセージ (テキストのコピー)
		/// </summary>
		private const int WM_COPY = 0x301;
		/// <summary>
		///	Windows メッセージ (テキストの切り取り)
		/// </summary>
		private const int WM_CUT = 0x300;
		/// <summary>
		///	Windows メッセージ (テキストの消去)
		/// </summary>
		private const int WM_CLEAR = 0x303;
		/// <summary>
		///	Windows メッセージ (元に戻す)
		/// </summary>
		private const int WM_UNDO = 0x304;
		/// <summary>
		///	エディットコントロールメッセージ (元に戻す)
		/// </summary>
		private const int EM_UNDO = 0x00C7;
		/// <summary>
		///	エディットコントロールメッセージ (元に戻せるか)
		/// </summary>
		private const int EM_CANUNDO = 0x00C6;
		/// <summary>
		///	Windows メッセージ (フォーカス取得)
		/// </summary>
		private const int WM_SETFOCUS = 0x0007;
		/// <summary>
		///	Windows メッセージ (フォーカス喪失)
		/// </summary>
		private const int WM_KILLFOCUS = 0x0008;
		/// <summary>
		///	Windows メッセージ (背景消去)
		/// </summary>
		private const int WM_ERASEBKGND = 0x0014;
		/// <summary>
		///	Windows メッセージ (ホットキー)
		/// </summary>
		private const int WM_HOTKEY = 0x0312;
		#endregion


		#region 変数宣言

		/// <summary>
		/// 描画する数字のデータ (最後の ゼロ を除く文字列長さ)
		/// </summary>
		/// <remarks>
		///		小数部指定と整数部指定の差は 残しておく必要がある
		/// </remarks>
		private int i_MyNumDigit = 0;

		/// <summary>
		/// 現在の表示小数部桁数
		/// </summary>
		private int i_MyNumDecDigit = 0;

		/// <summary>
		/// 小数部表示の有無指示フラグ
		/// </summary>
		private bool bl_PutDecDigit = false;

		/// <summary>
		/// NValEdit の 数値本体 (0 のときはゼロを返す)
		/// </summary>
		private decimal d_MyVal = 0;

		/// <summary>
		/// 数値の符号を保止するフラグ
		/// </summary>
		private bool bl_MyNegFlag = false;

		private bool bl_PrmtNegative = true; // 負数を許可するか
		private int i_MaxDigit=9; // 桁数制限
		private int i_FixDecimal=-1; // 小数部桁数指定
		private bool bl_PutAComma=true; // 桁区切りの有無
		private bool bl_ZeroDisplay=false; // 未入力時のゼロ表示の有無

		private char c_LeadingChar=' '; // 先頭文字

		private bool bl_EnterNext=false; // ENTERによるフォーカス移動の有無
		private bool bl_ArrowNext=false; // 矢印キーによるフォーカス移動の有無
		private System.Drawing.Color c_MinusColor = SystemColors.WindowText; // 負数字表示色指定
		private System.Drawing.Color c_ForeColor = SystemColors.WindowText; // 通常表示色
		private bool bl_DelAllClear = false; // デリートキーで全クリアする
		private bool bl_Protect = false; // 表示色変更中フラグ
		private bool bl_Selected = false; // マウスによるアクティブ化の有無
		private bool bl_DoubleClick = false; // ダブルクリックの有無
		private bool bl_SelectedAllText = false; // WM_SETTEXT を Value へ反映するか
		private bool bl_RefreshText = false; // 表示更新の可否
		private bool bl_TextChanged = false; // TextChanged 通知の抑止
		private decimal PreVal = 0; // フォーカス取得時の値
		#endregion


		#region イベントハンドラ

		/// <summary>
		/// エディットボックスに表示されているテキストを返す
		/// </summary>
		/// <remarks>
		///		備考参照
		/// </remarks>
		/// <value>
		///		明らかに場違いなので，Surpessed
		/// </value>
		[Browsable(false), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string Text {
			get {
				return base.Text;
			}
		}

		/// <summary>
		/// テキスト表示方法 : 右寄せ
		/// </summary>
		/// <value>
		///		表示されているテキストの表示形式
		///		明らかに場違いなので，Surpessed
		///		コンストラクタに Right で指示
		/// </value>
		[Browsable(false), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new HorizontalAlignment TextAlign {
			get {
				return base.TextAlign;
			}
		}

		/// <summary>
		/// 最大文字数
		/// </summary>
		/// <value>
		///		文字列の最大文字数
		///		明らかに場違いなので，Surpessed
		/// </value>
		[Browsable(false), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override int MaxLength {
			get {
				return base.MaxLength;
			}
		}

		/// <summary>
		/// ImeMode を取得
		/// </summary>
		/// <value>
		///		明らかに場違いなので，Surpessed
		/// </value>
		[Browsable(false), ReadOnly(true), DefaultValue(typeof(ImeMode), "Disable"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new ImeMode ImeMode {
			get {
				return base.ImeMode;
			}
		}

		/// <summary>
		/// デフォルトのImeModeを取得
		/// </summary>
		/// <value>
		///		NValEdit については ImeMode.Off
		///		protected フィールド
		///		明らかに場違いなので，Surpessed
		/// </value>
		[Browsable(false), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected override ImeMode DefaultImeMode {
			get {
				return ImeMode.Off;
			}
		}

		/// <summary>
		/// 複数行入力を許可するか否か
		/// </summary>
		/// <value>
		///		明らかに場違いなので，非表示
		/// </value>
		[Browsable(false), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(false)]
		public override bool Multiline {
			get {
				return base.Multiline;
			}
		}

		/// <summary>
		/// スクロールバーの有無
		/// </summary>
		/// <value>
		///		面プロパティではないが，場違いなので，非表示
		/// </value>
		[Browsable(false), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(typeof(ScrollBars), "None")]
		public new ScrollBars ScrollBars {
			get {
				return base.ScrollBars;
			}
		}

		/// <summary>
		/// 単語単位での行折り返しを行うか
		/// </summary>
		/// <value>
		///		NValEdit は常に禁止
		///		明らかに場違いなので，非表示
		/// </value>
		[Browsable(false), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(false)]
		public new bool WordWrap {
			get {
				return base.WordWrap;
			}
		}

		/// <summary>
		/// ENTER キーでマルチライン内で確定を行うか否か
		/// </summary>
		/// <value>
		///		NValEdit については，常に禁止する
		///		明らかに場違いなので，非表示
		/// </value>
		[Browsable(false), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(false)]
		public new bool AcceptsReturn {
			get {
				return base.AcceptsReturn;
			}
		}

		/// <summary>
		/// Tab キーをテキストボックス内の文字列の入力に用いるか否か
		/// </summary>
		/// <value>
		///		NValEdit については常に禁止
		///		明らかに場違いなので，非表示
		/// </value>
		[Browsable(false), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(false)]
		public new bool AcceptsTab {
			get {
				return base.AcceptsTab;
			}
		}

		/// <summary>
		/// パスワード文字を使用するか
		/// </summary>
		/// <value>
		///		NValEdit では禁止
		///		明らかに場違いなので，非表示
		/// </value>
		[Browsable(false), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(typeof(Char), "")]
		public new char PasswordChar {
			get {
				return base.PasswordChar;
			}
		}

		/// <summary>
		/// TextBox 内の文字列行配列を返す
		/// </summary>
		/// <value>
		///		明らかに場違いなので，非表示
		/// </value>
		[Browsable(false), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new string[] Lines {
			get {
				return base.Lines;
			}
		}

		/// <summary>
		/// 大文字小文字の変換方法
		/// </summary>
		/// <value>
		///		常に Normal
		///		明らかに場違いなので，非表示
		/// </value>
		[Browsable(false), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new CharacterCasing CharacterCasing {
			get {
				return CharacterCasing.Normal;
			}
		}

		/// <summary>
		/// MaxDigits の前後合わせてで何桁まで入力できるかを 数値でセット/取得 可能
		///	入力が多いと数値の後半部が切り捨てられる
		/// </summary>
		/// <value>
		/// MaxDigits の前後合わせてで何桁まで入力できるか
		///
		/// 引数には int 型
		/// </value>
		[DefaultValue(9), Category("NValEdit"), Description("最大桁数")]
		public int MaxDigits {
			get {
				return i_MaxDigit;
			}
			set {
				if(i_MaxDigit == value) {
					return;
				}

				if(value < 1 || value > MAX_DIGIT) {
					if(DesignMode) {
						MessageBox.Show("MaxDigits は 1 から " + MAX_DIGIT.ToString() + " までです。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					return;
				}
				// MaxDigits must stay above FixDecimal, or no integer digit could remain.
				if(value <= i_FixDecimal) {
					if (DesignMode) {
						MessageBox.Show("小数桁指定と矛盾しています。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					return;
				}

				string sWork;
				int i_Work;

				// Counts the digits of the current value without the point. 1234.5 gives 5. At run
				// time an over-long value is then reapplied, which clamps it.
				sWork = Convert.ToString(Math.Abs(d_MyVal));
				i_Work = sWork.Length;
				if (sWork.IndexOf('.') != -1) {
					i_Work --;
				}
				i_MaxDigit = value;

				if (i_Work > value) {
					if (DesignMode) {
						MessageBox.Show("最大桁数を超えるため Value をゼロにします。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						Value = 0;
					} else {
						Value = d_MyVal;
					}
				}
			}
		}
		/// <summary>
		/// 負数入力を許可するか否か
		/// </summary>
		/// <value>
		/// false で負数の入力を抑止
		/// 
		/// 引数には bool ( true=許可する / false=抑止する )
		/// </value>
		[Description("負数を許可するか否かを指定"), Category("NValEdit"), DefaultValue(true)]
		public bool PrmtNegative {
			get {
				return bl_PrmtNegative;
			}
			set {
				if (bl_PrmtNegative == value) {
					return;
				}
				bl_PrmtNegative = value;
				if (!bl_PrmtNegative && d_MyVal < 0) {
					if(DesignMode) {
						MessageBox.Show("現在の数値は負数です。Value を正数に変換します。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					Value = -d_MyVal;
				}
			}
		}
		/// <summary>
		/// 小数部桁数を何桁で切り上げるか
		/// </summary>
		/// <remarks>
		///		-1 は制限なしを意味する
		/// </remarks>
		/// <value>
		///		-1 は制限なしを意味する．
		///		引数には int．
		///		小数部桁数制限
		/// </value>
		[Description("小数部桁数指定"), Category("NValEdit"), DefaultValue(-1)]
		public int FixDecimal {
			get {
				return i_FixDecimal;
			}
			set {
				if( i_FixDecimal == value) {
					return;
				}
				int i_Work = value;

				// In the designer an out-of-range value is rejected. At run time it is clamped to
				// -1..MAX_DEC.
				if(value < -1 || value > MAX_DEC) {
					if(DesignMode) {
						MessageBox.Show("値が不正です。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					} else {
						if(value < -1) {
							i_Work = -1;
						} else if(value > MAX_DEC) {
							i_Work = MAX_DEC;
						}
					}
				}
				// FixDecimal must stay below MaxDigits, or no integer digit could remain.
				if(i_Work >= i_MaxDigit) {
					if (DesignMode) {
						MessageBox.Show("小数桁指定と矛盾しています。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					return;
				}
				i_FixDecimal = i_Work;

				// 現在値の小数部桁数よりも少なくなる場合は，メッセージボックスにて警告する
				string sWork = Convert.ToString(Math.Abs(d_MyVal));
				int i_Leng = sWork.Length;
				int i_Separator = sWork.IndexOf('.') + 1;

				if(i_Separator > 0 && DesignMode && i_Leng - i_Separator > value) {
					MessageBox.Show("小数部桁数を現在よりも少なくします。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				// Reapplying Value redraws the number with the new decimal count.
				Value = d_MyVal;
			}
		}

		/// <summary>
		/// Delete キー押下時に全クリアするか否かを指定
		/// </summary>
		/// <value>
		/// true = 全クリアする
		/// false = SelectionLength が 0 にならない限り全クリアできない
		/// デフォルト値：false 
		/// </value>
		[DefaultValue(false), Description("Delete キーで全クリアするか否かの指定"), Category("NValEdit")]
		public bool DelAllClear {
			get {
				return bl_DelAllClear;
			}
			set {
				bl_DelAllClear = value;
			}
		}

		/// <summary>
		/// 先頭に \ や $ といった通貨表記などのために確保している文字指定
		/// </summary>
		/// <remarks>
		///		これを使用しないのであれば，半角スペースを推奨する
		///		このコントロールでは最大桁数は常に確保しないで，表示するときのみに利用する
		/// </remarks>
		/// <value>
		/// 引数は char 型, デフォルト値：半角スペース (コントロール文字は禁止)
		/// </value>
		[DefaultValue(' '), Description("\\, $ といった先頭文字指定"), Category("NValEdit")]
		public char LeadingChar {
			get {
				return c_LeadingChar;
			}
			set {
				if(c_LeadingChar == value) {
					return;
				}

				// Control characters fall back to a space, and a space means no prefix.
				if(char.IsControl(value)) {
					c_LeadingChar = ' ';
				} else {
					c_LeadingChar = value;
				}

				Value = d_MyVal;
			}
		}

		/// <summary>
		/// 未入力時にゼロを表示するか否か
		/// </summary>
		/// <value>
		/// 引数は bool 型
		/// </value>
		[Description("未入力時にゼロを表示するか否かの指定"), DefaultValue(false), Category("NValEdit")]
		public bool ZeroDisplay {
			get {
				return bl_ZeroDisplay;
			}
			set {
				if (bl_ZeroDisplay == value){
					return;
				}
				bl_ZeroDisplay = value;
				Value = d_MyVal;
			}
		}


		/// <summary>
		/// 符号を判定し，絶対値を返す
		/// </summary>
		/// <param name="vac">負数が許可されていない場合は正数に変換される引数</param>
		/// <returns>クラス内では，常に正の値を扱う</returns>
		private decimal Minus(ref decimal vac){
			// The sign flag is reset on every call, so a later positive value clears a negative
			// state left over from earlier.
			bl_MyNegFlag = false;

			if ( vac < 0 ) {
				if (bl_PrmtNegative) {
					bl_MyNegFlag = true;
					return Math.Abs(vac);
				} else {
					if (DesignMode) {
						MessageBox.Show("負数は許可されていません。Value を正数に変換します。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					vac = - vac;
				}
			}
			return vac;
		}

		/// <summary>
		/// ヒステレシス処理用の数値を返す
		/// </summary>
		/// <param name="dMax">表示可能な上限値</param>
		/// <param name="dMin">表示可能な下限値</param>
		private void Hysteresis(out decimal dMax, out decimal dMin) {
			// 実際の仕様とは違い，指定がない場合は 1e-9 まで精度保障をしている
			//		理由は 表示可能な桁数が最大値間近まで逼迫しているから
			if (i_FixDecimal == -1) {
				// With no FixDecimal the lower bound is 1e-9, one place finer than MAX_DEC allows,
				// and the upper bound is 10^MaxDigits - 1. With MaxDigits 9 this gives 999999999
				// and 0.000000001.
				dMin = (decimal)double.Parse("1.0E-"+Convert.ToString(MAX_DEC+1));
				dMax = (decimal)double.Parse("1.0E+"+i_MaxDigit.ToString()) - 1;
				i_MyNumDecDigit = 0;
			} else {
				// With FixDecimal 2 and MaxDigits 9 the bounds are 0.01 and 10^7 - 0.01 =
				// 9999999.99, so the integer part gets MaxDigits - FixDecimal places.
				dMin = (decimal)double.Parse("1.0E-"+Convert.ToString(i_FixDecimal));
				dMax = (decimal)double.Parse("1.0E+"+Convert.ToString(i_MaxDigit-i_FixDecimal)) - dMin;
				i_MyNumDecDigit = i_FixDecimal;
			}
			// i_MyNumDigit is reset here and recomputed by Resolve before anything is drawn.
			i_MyNumDigit = i_MaxDigit;
		}

		/// <summary>
		/// decimal.ToString("f",,,) 時の引数を取得
		/// </summary>
		/// <param name="vac"></param>
		private void Resolve(ref decimal vac) {
			// i_MyNumDigit ends up as the display width in characters, decimal point included. For
			// 123.45 with FixDecimal -1: separator is 4, there are 2 decimals, and the width is 4
			// + 2 - 1 = 5.
			string sWork = vac.ToString();
			int separator = sWork.IndexOf('.') + 1;
			i_MyNumDigit = sWork.Length;

			// 引数のデータは必ずしも整数部が MaxDigits 以内とは限らないので，切り落とす
			if(separator > 0 && i_MyNumDigit > i_MaxDigit + 1) {
				if(DesignMode) {
					MessageBox.Show("MaxDigits と矛盾します。修正します。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				// Keeps the first MaxDigits digits with the point among them, cuts the rest and
				// reparses the result. With MaxDigits 3, "1.2345" loses "45" and becomes 1.23.
				sWork = decimal.Parse(sWork.Remove(i_MaxDigit + 1,(i_MyNumDigit-i_MaxDigit)-1)).ToString();
				separator = sWork.IndexOf('.') + 1;
				i_MyNumDigit = sWork.Length;
			}

			// 小数部の桁数を決める
			if (separator > 0) {
				if (i_FixDecimal == -1) {
					i_MyNumDecDigit = (i_MyNumDigit - separator);
				} else {
					if(DesignMode && i_MyNumDigit - separator > i_FixDecimal) {
						MessageBox.Show("FixDecimal と矛盾します。修正します。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					i_MyNumDecDigit = i_FixDecimal;
				}

				// Width is the integer digits, plus the point, plus i_MyNumDecDigit decimals,
				// minus one because separator already counts the point.
				i_MyNumDigit = separator + i_MyNumDecDigit - 1;
			} else {
				// 小数点が何処にもない場合は，小数部桁数の指定に応じて値を補正しなければならない
				if (i_FixDecimal == -1) {
					i_MyNumDecDigit = 0;
				} else {
					i_MyNumDecDigit = i_FixDecimal;
				}
				// For an integer with a fixed decimal count, the decimal places that will be
				// padded on are added to the width.
				i_MyNumDigit += i_MyNumDecDigit;
			}

			// This flag decides whether the value is shown with a decimal part. Key handling
			// relies on it to tell integer entry from fraction entry.
			bl_PutDecDigit = i_MyNumDecDigit > 0;

		}


		/// <summary>
		/// エディットボックスの更新
		/// </summary>
		private void RefreshText(decimal vac) {
			// This is false until the constructor finishes, so property setters run during
			// construction do not touch the text.
			if(!bl_RefreshText) {
				return;
			}
			// 負数字表示色が通常色と異なるときのみ色を切り替える
			if(c_MinusColor != c_ForeColor) {
				// bl_Protect tells OnForeColorChanged that this colour change comes from here, so
				// that it does not take the minus colour as the new normal colour.
				bl_Protect = true;
				if(vac >= 0 && !bl_MyNegFlag) {
					this.ForeColor = c_ForeColor;
				} else {
					this.ForeColor = c_MinusColor;
				}
				bl_Protect = false;
			}

			string sWork;
			// 前処理 & ゼロ表示チェック
			if(vac == 0 && !bl_PutDecDigit) {
				i_MyNumDecDigit = i_MyNumDigit = 0;
				if(bl_ZeroDisplay) {
					sWork = "0";
				} else {
					sWork = "";
				}
			} else {
				// 桁表示
				if(bl_PutAComma) {
					// Only argument {1} (the decimal count) is used, so "n2" gives grouped output
					// such as 1,234.50. Argument {0} has no effect.
					sWork = vac.ToString (string.Format("n{1}", i_MyNumDigit, i_MyNumDecDigit)).Trim();
				} else {
					sWork = vac.ToString (string.Format("f{1}", i_MyNumDigit, i_MyNumDecDigit)).Trim();
				}

				// 小数部桁数通知によるピリオド付加
				if(bl_PutDecDigit && i_MyNumDecDigit == 0 && i_MaxDigit > i_MyNumDigit) {
					sWork += ".";
				}
			}
 
			// 負数
			if(bl_MyNegFlag && sWork.IndexOf('-') == -1) {
				sWork = "-" + sWork;
			}

			// 先頭文字
			if(c_LeadingChar != ' '){
				// The prefix is left off an empty display, so an empty box stays fully empty.
				if(bl_ZeroDisplay || vac != 0 || bl_MyNegFlag || bl_PutDecDigit) {
					sWork = c_LeadingChar + sWork;
				}
			}

			// Keeps WmSettext from parsing our own formatted text, which has separators and a
			// prefix, back into Value.
			bl_SelectedAllText = false;
			base.Text = sWork;
			bl_SelectedAllText = true;

			// カーソルの位置設定
			this.SelectionStart = sWork.Length;
		}
	
		/// <summary>
		/// 値を保持して画面を更新する
		/// </summary>
		/// <param name="vac"></param>
		private void PutVal(decimal vac) {
			d_MyVal = vac;
			RefreshText(vac);
		}

		/// <summary>
		/// 上限値・下限値を考慮して画面更新を行うメソッド
		/// </summary>
		/// <param name="dAbsVal">渡される実数値 (絶対値)</param>
		/// <param name="dMax">表示可能な上限値</param>
		/// <param name="dMin">表示可能な下限値</param>
		private void PutDecVal(ref decimal dAbsVal, ref decimal dMax, ref decimal dMin) {
			// Values below the smallest displayable step are drawn as zero. d_MyVal still keeps
			// the exact signed value.
			if ( dAbsVal < dMin) {
				if(bl_ZeroDisplay) {
					i_MyNumDigit = 1;
				} else {
					i_MyNumDigit = 0;
				}
				i_MyNumDecDigit = 0;
				bl_PutDecDigit = false;
				if(bl_MyNegFlag) {
					d_MyVal = - dAbsVal;
				} else {
					d_MyVal = dAbsVal;
				}
				RefreshText(0);
				return;
			} else if (dAbsVal >= dMax) {
				if (DesignMode) {
					if (dAbsVal > dMax) {
						MessageBox.Show("表示可能な最大値を超えています。最大値に置き換えます。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
				// Values at or above the upper bound are clamped to it, so 1e9 with MaxDigits 9
				// becomes 999999999.
				dAbsVal = dMax;
			}

			// 表示桁数を決定する
			Resolve (ref dAbsVal);

			if(bl_MyNegFlag) {
				PutVal (-dAbsVal);
			} else {
				PutVal (dAbsVal);
			}
		}

		/// <summary>
		/// 数値プロパティ
		/// </summary>
		/// <value>
		/// このコントロールに表示されている数値
		///
		/// 値は decimal
		/// 
		/// デフォルト値 : 0
		/// </value>
		[DefaultValue(0), Category("NValEdit"), Description("decimal型の数値を格納")]
		public decimal Value {
			get {
				return d_MyVal;
			}
			set {
				// 符号 & 負値チェック
				decimal dVac = Minus (ref value);
				// ヒステレシス値
				decimal dMax, dMin;
				// Bounds must come from the current MaxDigits and FixDecimal before the clamp
				// below.
				Hysteresis (out dMax, out dMin);

				// 画面及びプロパティの変更
				PutDecVal (ref dVac, ref dMax, ref dMin);
			}
		}
		/// <summary>
		/// 数値表示用の位取り文字表示の有無を指定
		/// </summary>
		/// <value>
		/// true で表示
		/// 
		/// 引数には bool
		/// </value>
		[Description("位取り文字を表示制御"), Category("NValEdit"), DefaultValue(true)]
		public bool PutAComma {
			get {
				return bl_PutAComma;
			}
			set {
				bl_PutAComma = value;
				Value = d_MyVal;
			}
		}

		/// <summary>
		/// ENTER キーをフォーカス移動に使用するかを指定
		/// </summary>
		/// <value>
		/// true で制御機能を有効とする．
		/// 引数には bool．
		/// デフォルト値：false
		/// </value>
		[Description("ENTER キーによるフォーカス移動制御"), Category("NValEdit"), DefaultValue(false)]
		public bool EnterNext {
			get {
				return bl_EnterNext;
			}
			set {
				bl_EnterNext = value;
			}
		}
		/// <summary>
		/// 矢印キーをフォーカス移動に使用するか否か
		/// </summary>
		/// <value>
		/// true でこの機能を有効とする．
		/// 引数には bool．
		/// デフォルト値：false
		/// </value>
		[DefaultValue(false), Description("矢印キーによるフォーカス移動制御"),Category("NValEdit")]
		public bool ArrowNext {
			get {
				return bl_ArrowNext;
			}
			set {
				bl_ArrowNext = value;
			}
		}
		/// <summary>
		/// 負数字ものインクカラー
		/// </summary>
		/// <value>
		/// -数値に対して色をかける
		/// 引数には Color． 
		/// デフォルト値 : WindowText
		/// </value>
		[Description("負数字表示色指定"), Category("NValEdit"), DefaultValue(typeof(Color), "WindowText")]
		public Color MinusColor {
			get {
				return c_MinusColor;
			}
			set {
				c_MinusColor = value;
				PutVal(d_MyVal);
			}
		}

		/// <summary>
		/// フォーカスを取得した時，テキストボックスの内容を全選択するため
		/// </summary>
		/// <value>全選択指示</value>
		[DefaultValue(true), Category("NValEdit"), Description("フォーカス取得時の全選択制御")]
		public bool AutoSelect {
			get {
				return bl_AutoSelect;
			}
			set {
				bl_AutoSelect=value;
			}
		}

		/// <summary>
		/// TextBoxのForeColorを取得
		/// </summary>
		/// <param name="e">イベント引数</param>
		protected override void OnForeColorChanged(EventArgs e) {
			base.OnForeColorChanged(e);
			Color fc = this.ForeColor;
			if(!bl_Protect) {
				// This reacts to ForeColor differing from the stored normal colour. When both
				// colours are equal, the new colour becomes both the normal and the minus colour.
				if(fc != c_ForeColor || d_MyVal < 0 || bl_MyNegFlag) {
					if(c_ForeColor == c_MinusColor) {
						if(DesignMode) {
							MinusColor = fc;
						}else {
							c_MinusColor = fc;
						}
						c_ForeColor = fc;
						return;
					}
					// While a negative value is shown, the colour that was set becomes the normal
					// colour, and the minus colour is put back on screen.
					if(d_MyVal < 0 || bl_MyNegFlag) {
						if(fc != c_MinusColor) {
							bl_Protect = true;
							this.ForeColor = c_MinusColor;
							c_ForeColor = fc;
							return;
						}else {
							return;
						}
					}else {
						c_ForeColor = fc;
						return;
					}
				}
			}

			// Clears the guard that RefreshText or the branch above set for a colour change this
			// control made itself.
			bl_Protect = false;
		}

		/// <summary>
		/// 入力された数字を現在値に追加した値を求める
		/// </summary>
		/// <param name="n">入力された数字．追加後の値に置き換えられる</param>
		/// <param name="length">小数部入力時，変更前の小数部桁数が格納される</param>
		private void ResolveInternal(ref decimal n, ref int length){	
			// Integer entry shifts the old value left one place and appends the digit. 12 followed
			// by 3 gives 123. For a negative value the digit is subtracted, so -12 gives -123.
			if (!bl_PutDecDigit) {
				if (d_MyVal >= 0) {
					// Rounds to the nearest integer before shifting, so a stored fraction does not
					// spread into the new digits.
					d_MyVal = decimal.Truncate( d_MyVal + 0.5m );
					if(d_MyVal == 0 && i_MyNumDigit == 1){
						i_MyNumDigit = 0;
					}
					n = bl_MyNegFlag ? d_MyVal * 10.0m - n : d_MyVal * 10.0m + n;
					return;
				}
				d_MyVal = decimal.Truncate( d_MyVal - 0.5m );
				if(d_MyVal == 0 && i_MyNumDigit == 1){
					i_MyNumDigit = 0;
				}
				n = d_MyVal * 10.0m - n;
				return;
			}
			// length records the decimal count before this keystroke, so CheckMaxDigits can roll
			// it back.
			length = i_MyNumDecDigit;
			i_MyNumDecDigit ++;
			// Fraction entry adds the digit at the next decimal place. With 1.2 and digit 5 the
			// place is 2, so 5/100 is added and the result is 1.25.
			n = n / (decimal)Math.Pow(10, i_MyNumDecDigit); // n = 1e-n
			n = d_MyVal >= 0 && !bl_MyNegFlag ? d_MyVal + n : d_MyVal - n;
		}

		/// <summary>
		/// キーが 押された時の MaxDigits 及び FixDecimal 判定
		/// </summary>
		/// <remarks>
		///		変更された値が MaxDigits を超えた状態となっているとき，
		///		値の変更を行わないように監視するメソッドである。
		///	</remarks>
		/// <param name="n">
		///		呼び出し元で変更された値
		/// </param>
		/// <param name="prevNumDigit">変更前の表示桁数</param>
		/// <param name="length">変更前の小数部桁数</param>
		private void CheckMaxDigits(ref decimal n, ref int prevNumDigit, ref int length) {
			// Over the limit, only the counters are restored and PutVal is not called. The
			// keystroke is dropped and d_MyVal keeps its old value.
			if(i_MaxDigit >= i_MyNumDigit) {
				if (!bl_PutDecDigit){
					// With a fixed decimal count the integer part may use only MaxDigits -
					// FixDecimal digits. With 9 and 2 that is 7.
					if (i_FixDecimal >= 0 && i_MyNumDigit > (i_MaxDigit - i_FixDecimal)) {
						i_MyNumDigit = i_MaxDigit - i_FixDecimal;
						return;
					}
					// Rounds n to the current decimal count before storing it, which drops any
					// binary noise from Math.Pow.
					n = decimal.Parse (n.ToString (string.Format ("f{1}", i_MyNumDigit, i_MyNumDecDigit)));
					PutVal (n);
				} else {
					// An extra decimal beyond FixDecimal, or beyond MAX_DEC when FixDecimal is
					// unset, is ignored. The counters go back to their values before the key.
					if (i_FixDecimal >= 0 && i_MyNumDecDigit > i_FixDecimal) {
						i_MyNumDecDigit = i_FixDecimal;
						i_MyNumDigit = prevNumDigit;
					} else if (i_FixDecimal <= -1 && i_MyNumDecDigit > MAX_DEC) {
						i_MyNumDecDigit = MAX_DEC;
						i_MyNumDigit = prevNumDigit;
					} else {
						n = decimal.Parse (n.ToString (string.Format ("f{1}", i_MyNumDigit, i_MyNumDecDigit)));
						PutVal (n);
					}
				}
			} else {
				i_MyNumDigit = i_MaxDigit;
				if (bl_PutDecDigit) {
					i_MyNumDecDigit = length;
				}
			}
		}

		/// <summary>
		/// 数字キーが押されたときのメソッド
		/// </summary>
		/// <param name="c">押された文字キー</param>
		private void KeyNum(char c) {
			// Typing over a selection replaces the whole value rather than part of the text,
			// because the text is rebuilt from the number.
			if(SelectionLength > 0) {
				d_MyVal = 0;
				i_MyNumDecDigit = 0;
				i_MyNumDigit = 0;
				bl_PutDecDigit = false;
				bl_MyNegFlag = false;
				PutVal(d_MyVal);
			}

			// Turns the digit character into its value, so '7' becomes 7.
			decimal n = (byte)c-0x30;
			int length = 0;
			ResolveInternal(ref n, ref length);
			// prevNumDigit holds the display width before this digit, for rollback in CheckMaxDigits.
			int prevNumDigit = i_MyNumDigit;

			// The first decimal typed after a zero integer part ("0.") counts as width 2, for the
			// "0" and the digit.
			i_MyNumDigit = i_MyNumDecDigit == 1 && d_MyVal == 0 ? 2 : i_MyNumDigit + 1;

			CheckMaxDigits(ref n, ref prevNumDigit, ref length);
		}

		/// <summary>
		/// 負号キーが押されたときのメソッド
		/// </summary>
		/// <param name="c">負号キー</param>
		private void KeyMinus(char c) {
			if(bl_PrmtNegative) {
				if(SelectionLength > 0) {
					d_MyVal = 0;
					i_MyNumDecDigit = 0;
					i_MyNumDigit = 0;
					bl_PutDecDigit = false;
					bl_MyNegFlag = false;
				}
				// Minus toggles the sign instead of inserting a character. A zero can carry the
				// negative flag.
				bl_MyNegFlag = !bl_MyNegFlag;
				PutVal(-d_MyVal);
			}
		}


		/// <summary>
		/// 小数点が押されたとみなすメソッド
		/// </summary>
		/// <param name="c">ピリオドキー</param>
		private void KeyPeriod(char c) {
			// With FixDecimal 0 the point key only clears decimal state, so no fraction can be
			// started.
			if(i_FixDecimal != 0) {
				if(SelectionLength > 0) {
					d_MyVal = 0;
					i_MyNumDecDigit = 0;
					i_MyNumDigit = 0;
					bl_PutDecDigit = false;
				}
				if(i_MaxDigit > i_MyNumDigit) {
					// A leading "." is taken as "0.", so the width starts at 1.
					if(i_MyNumDigit == 0) {
						i_MyNumDigit = 1;
					}
					if(!bl_PutDecDigit) {
						bl_PutDecDigit = true;
					}
					PutVal(d_MyVal);
				}
			} else {
				bl_PutDecDigit = false;	
				i_MyNumDecDigit = 0;
			}
		}

		/// <summary>
		/// キーが押されたときの監視ルーチンへのメソッド
		/// </summary>
		/// <param name="e">イベント引数</param>
		protected override void OnKeyPress(KeyPressEventArgs e) {
			base.OnKeyPress(e);

			// 既に処理済みのとき
			if(e.Handled){
				return;
			}

			// コピー (Ctrl+C) は既定の処理に任せる
			if(e.KeyChar == 0x03) {
				return;
			}

			// 読み取り専用でなければ既定の処理に任せる
			if(!this.ReadOnly) {
				if(e.KeyChar == 0x16) {// Paste
					return;
				}
				if(e.KeyChar == 0x18) {// Cut
					return;
				}
				if(e.KeyChar == 0x1A) {// Undo
					return;
				}
			}

			// 既定の文字入力を抑止する
			e.Handled = true;

			// 後処理
			if(this.ReadOnly) {
				// 読み取り専用
				return;
			}

			if( e.KeyChar >= '0' && e.KeyChar <= '9' ) {
				// 数値キーを監視
				KeyNum(e.KeyChar);
			}else if( e.KeyChar == '-' ) {
				// 符号を変更
				KeyMinus(e.KeyChar);
			}else if( e.KeyChar == '.' ) {
				// ピリオドキーを監視
				KeyPeriod(e.KeyChar);
			}
		}

		/// <summary>
		/// バックスペースが押されたときの操作
		/// </summary>
		private void KeyBack() {
			if(this.ReadOnly) {
				return;
			}
			if (SelectionLength > 0) {
				d_MyVal = 0;
				i_MyNumDecDigit = 0;
				i_MyNumDigit = 0;
				bl_PutDecDigit = false;
				bl_MyNegFlag = false;
				PutVal(d_MyVal);
			}

			if(i_MyNumDigit > 0) {

				// Backspace works on the formatted digits without separators. It removes the last
				// character and reparses. 12.34 becomes 12.3.
				string s = d_MyVal.ToString (string.Format ("f{1}", i_MyNumDigit, i_MyNumDecDigit));
				// 桁数を削除 
				s = s.Remove (s.Length - 1, 1);
				i_MyNumDigit--;

				if(i_MyNumDecDigit > 0) {
					i_MyNumDecDigit--;
				} else {
					// Removing the last integer digit, or the point, ends fraction mode and clears
					// the negative flag.
					i_MyNumDecDigit = 0;
					bl_PutDecDigit = false;
					bl_MyNegFlag = false;
				}
				// An emptied string, or a bare "-", would fail to parse, so it becomes zero.
				if(s != "" && s != "-") {
					PutVal(decimal.Parse(s));
				}else{
					// 数値をゼロ
					PutVal(0);
				}
			} else {
				// 数値を完全にゼロ
				i_MyNumDecDigit = 0;
				i_MyNumDigit = 0;
				bl_PutDecDigit = false;
				bl_MyNegFlag = false;
				PutVal(0);
			}
		}

		/// <summary>
		/// ENTER キーが押されたとき
		/// </summary>
		private void KeyEnter(KeyEventArgs e) {
			if(bl_EnterNext && this.Parent != null) {
				this.Parent.SelectNextControl(this, !e.Shift, true, true, true);
			}
		}
		
		/// <summary>
		/// Escape キーが押されたとき
		/// </summary>
		private void KeyEscape() {
			if(!this.ReadOnly) {
				// Escape restores the value saved by OnEnter.
				Value = PreVal;
			}
		}

		/// <summary>
		/// Home キーが押されたとき
		/// </summary>
		private void KeyHome() {
			this.SelectAll();
		}

		/// <summary>
		/// Up キーが押されたとき
		/// </summary>
		/// <param name="e">イベント引数</param>
		private void KeyUp(KeyEventArgs e) {
			if(bl_ArrowNext && this.Parent != null) {
				this.Parent.SelectNextControl(this, false, true, true, true);
			}
		}

		/// <summary>
		/// Down キーが押されたとき
		/// </summary>
		/// <param name="e">イベント引数</param>
		private void KeyDown(KeyEventArgs e) {
			if(bl_ArrowNext && this.Parent != null) {
				this.Parent.SelectNextControl(this, true, true, true, true);
			}
		}

		/// <summary>
		/// Delete キーが押されたとき
		/// </summary>
		private void KeyDelete() {
			if(this.ReadOnly) {
				return;
			}
			if(SelectionLength > 0 || bl_DelAllClear) {
				d_MyVal = 0;
				i_MyNumDecDigit = 0;
				i_MyNumDigit = 0;
				bl_PutDecDigit = false;
				bl_MyNegFlag = false;
				PutVal(d_MyVal);
			}
		}

		/// <summary>
		/// KeyDownイベント時に実行するイベントハンドラ
		/// </summary>
		/// <param name="e">イベント引数</param>
		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);

			if(e.Handled) {
				return;
			}

			// Keys handled here are marked handled, so the base control does not also move the
			// caret or delete text. Left is swallowed for the same reason, and the caret stays at
			// the end.
			e.Handled = true;

			switch(e.KeyCode) {
				case Keys.Back:
					KeyBack();
					break;
				case Keys.Return:
					KeyEnter(e);
					break;
				case Keys.Escape:
					KeyEscape();
					break;
				case Keys.Home:
					KeyHome();
					break;
				case Keys.Up:
					KeyUp(e);
					break;
				case Keys.Down:
					KeyDown(e);
					break;
				case Keys.Delete:
					KeyDelete();
					break;
				case Keys.Left:
					break;
				default:
					e.Handled = false;
					break;
			}

		}

		/// <summary>
		/// ダブルクリックされたとき
		/// </summary>
		/// <param name="e">イベント引数</param>
		protected override void OnDoubleClick(EventArgs e){
			base.OnDoubleClick(e);
			// A double click keeps the selection the user made. OnMouseUp otherwise moves the
			// caret to the end.
			bl_DoubleClick = true; // カーソル位置の補正を抑止
		}

		bool bl_MouseLeft = false; // マウスボタン判定
		protected override void OnMouseDown(MouseEventArgs e){
			base.OnMouseDown(e);

			bl_MouseLeft = (e.Button == MouseButtons.Left);
		}

		/// <summary>
		/// マウスボタンが離されたとき
		/// </summary>
		/// <param name="e">イベント状態</param>
		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);

			if(!bl_DoubleClick) {
				int n = this.Text.Length;
				// A click keeps a full selection. Any other click puts the caret at the end,
				// because partial editing is not supported.
				if(SelectionStart == 0 && SelectionLength == n) {
					this.SelectionStart = n;
					this.SelectAll() ;
				} else {
					this.SelectionStart = n;
				}
			}
			bl_DoubleClick = false;
			bl_MouseLeft = false;
		}

		/// <summary>
		/// メッセージ
		/// </summary>
		/// <param name="m"></param>
		[PermissionSet(SecurityAction.Demand, Name="FullTrust")]
			protected override void WndProc(ref Message m) {
			switch(m.Msg) {
				case WM_MOUSEACTIVATE:	// マウスによるアクティブ化
					WmMouseActivate(ref m);
					break;
				// base.WndProc is not called for paste, so the clipboard text never goes into the
				// box as it is. Unparsable or non-text content sets zero.
				case WM_PASTE:	// コピーしていた文字列を強引に Value へ投げる
					WmPaste(ref m);
					break;
				case WM_CLEAR:	// テキストボックスの文字列クリアを投げてくる
					WmClear(ref m);
					break;
				case WM_CUT:	// テキストボックスの文字列クリアを投げてくる
					WmCut(ref m);
					break;
				case WM_UNDO:	// 元に戻した文字列を Value へ反映
					WmUndo(ref m);
					break;
				case WM_SETTEXT:	// テキストボックスに文字列を格納
					WmSettext(ref m);
					break;
				default:			// それ以外 任せる
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// NValEdit ボックスがフォーカスを奪取したとき呼ばれるイベント
		/// </summary>
		/// <param name="e">イベント状態</param>
		protected override void OnEnter(EventArgs e) {
			base.OnEnter(e);

			// Saved so that Escape can go back to the value held when focus arrived.
			PreVal = d_MyVal;

			base.ImeMode = ImeMode.Off;

			// Select-all on entry is skipped when entry was by mouse, so a click positions as
			// OnMouseUp decides.
			if(bl_AutoSelect && !bl_MouseLeft && !bl_Selected) {
				SelectAll();
			}

			bl_Selected = false;
		}

		/// <summary>
		/// NValEdit ボックスがフォーカスを失ったとき呼ばれるイベント
		/// </summary>
		/// <param name="e">イベント状態</param>
		protected override void OnLeave(EventArgs e) {
			base.OnLeave(e);

			PreVal = d_MyVal;
			bl_Selected = false;
			// Reapplying Value on leave redraws a half-typed entry such as "12." in final form.
			Value = d_MyVal;
		}

		/// <summary>
		/// テキストボックスのテキストに変化があったとき
		/// </summary>
		/// <param name="e"></param>
		protected override void OnTextChanged(EventArgs e) {
			// bl_TextChanged is set only in the constructor, so the first render raises no
			// TextChanged.
			if(!bl_TextChanged) {
				base.OnTextChanged(e);
			}
		}

		private void WmMouseActivate(ref Message m) {
			bl_Selected = true;
			base.WndProc(ref m);
		}
		/// <summary>
		/// Text set from outside is parsed into Value and redrawn in this control's format.
		/// Unparsable text becomes zero.
		/// </summary>
		private void WmSettext(ref Message m) {
			// 親がないとき，及び内部からの表示更新時は Value へ反映しない
			base.WndProc(ref m);
			// Without a parent, for example during construction, Text is not parsed into Value.
			if(Parent != null && bl_SelectedAllText) {
				try {
					Value = decimal.Parse(Text);
				}catch{
					Value = 0;
				}
				this.SelectionStart = this.Text.Length;
			}
		}
		private void WmPaste(ref Message m) {
			IDataObject d = Clipboard.GetDataObject();
			if(d.GetDataPresent(DataFormats.Text)) {
				try {
					Value = decimal.Parse((string)d.GetData(DataFormats.Text));
				}catch{
					Value = 0;
				}
			}else{
				Value = 0;
			}
		}
		private void WmClear(ref Message m) {
			base.WndProc(ref m);
			Value = 0;
		}
		private void WmCut(ref Message m) {
			// With nothing selected nothing is cut, and the value stays.
			if(this.SelectionLength == 0) {
				return;
			}
			base.WndProc(ref m);
			Value = 0;
		}
		private void WmUndo(ref Message m) {
			base.WndProc(ref m);
			try {
				Value = decimal.Parse(this.Text);
			}catch{
				Value = 0;
			}
		}

		private bool bl_AutoSelect = true; // フォーカス取得時の全選択機能
		#endregion   
		/// <summary>
		/// このクラスはライセンスされています。
		/// </summary>
		private System.ComponentModel.License license = null;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		public NValEdit() {
			// Display updates stay off while the fields are set up, and turn on just before the
			// first Value assignment.
			bl_RefreshText = false; // 表示更新を抑止
			base.TextAlign = System.Windows.Forms.HorizontalAlignment.Right; // 右詰め
			base.Multiline = false; // 強制的にシングルライン
			base.WordWrap = false; // 折り返しは禁止
			bl_PrmtNegative = true; // 負数を許可するか
			i_MaxDigit = 9; // 桁数制限
			i_FixDecimal = -1; // 小数部桁数指定
			c_LeadingChar = ' '; // 先頭文字
			bl_PutAComma = true; // 桁区切りの有無
			c_MinusColor = SystemColors.WindowText; // 負数字表示色指定
			c_ForeColor = SystemColors.WindowText; // 通常表示色
			bl_Protect = false; // 表示色変更中フラグ

			InitializeComponent();
			// The licence object is kept and disposed in Dispose.
			this.license = LicenseManager.Validate(typeof(NValEdit), this);
			bl_MyNegFlag = false;
			i_MyNumDecDigit = 0;
			i_MyNumDigit = 0;
			bl_PutDecDigit = false;
			bl_Selected = false;
			bl_DoubleClick = false;
			bl_SelectedAllText = false;
			base.ImeMode = ImeMode.Off;
			base.Multiline = false;
			bl_RefreshText = true;
			bl_TextChanged = true;
			try{

				Value = d_MyVal;
				PreVal = d_MyVal;

			}finally{
				// TextChanged 通知の抑止を解除
				bl_TextChanged = false;
			}
		}

		/// <summary> 
		/// コンポーネントが使用しているリソースに後処理を実行します。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(license != null) {
					license.Dispose();
					license = null;
				}
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナで生成されたコード
		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}

	public class FontComboBox : System.Windows.Forms.ComboBox
    {
        private int itemHeight;

        /// <summary>
        /// The readonly list of available font families.
        /// </summary>
        private static List<string> fontFamilies;

        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Built once per process. Only families with a regular style are listed, because
        /// OnDrawItem creates each font in the default regular style.
        /// </summary>
        static FontComboBox()
        {
            fontFamilies = new List<string>();

            using ( System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection() )
            {
                foreach ( FontFamily family in fonts.Families )
                {
                    if ( family.IsStyleAvailable( FontStyle.Regular ) )
                    {
                        string familyName = family.Name;
                        if ( familyName != null && familyName != String.Empty )
                            fontFamilies.Add( familyName );
                    }
                }
            }
        }

        public FontComboBox()
            : base()
        {
            InitializeComponent();
        }

        private void FillItems()
        {
            // Skipped in the designer, so no font list is serialized into the form.
            if ( !this.DesignMode )
            {
                this.Items.Clear();
                this.Items.AddRange( fontFamilies.ToArray() );
            }
        }
    
        protected override void InitLayout()
        {
            base.InitLayout();

            // Owner drawing is needed so that each name is drawn in its own font. DropDownList
            // prevents typing names that are not in the list.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.DrawMode = DrawMode.OwnerDrawFixed;

            FillItems();
        }

        protected override void OnMeasureItem( MeasureItemEventArgs e )
        {
            base.OnMeasureItem( e );
        }

        protected override void OnDrawItem( DrawItemEventArgs e )
        {
            // Index -1 is passed when there is no item to draw, for example an empty selection.
            if ( e.Index >= 0 )
            {
                string familyName = this.Items[e.Index].ToString();

                e.DrawBackground();

                using ( Font font = new Font( familyName, this.Font.Size ) )
                {
                    using ( Brush brush = new SolidBrush( e.ForeColor ) )
                    {
                        e.Graphics.DrawString( familyName, font, brush, e.Bounds.X, e.Bounds.Y );
                    }
                }

                e.DrawFocusRectangle();
            }

            base.OnDrawItem( e );
        }

        protected override void OnDropDown( EventArgs e )
        {
            base.OnDropDown( e );
        }

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( this.components != null )
                    this.components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region コンポーネント デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
