/*
 * A date-entry TextBox. It scans the display format for year, month and day digit runs, and the
 * user overwrites one digit at a time inside those runs while the literal characters between them
 * stay in place. Typed digits exist only in the text until the caret leaves the area, the mouse or
 * a key moves elsewhere, or focus is lost. Then RefreshCurrValue or RefreshSelectedValues parses
 * them into the shared TDateValue. Value's change events come back through the fValue_* handlers,
 * which rebuild the whole text from the format unless fChanging marks an edit in progress. Paste,
 * cut, clear, undo and set-text messages are rerouted so that those text changes also pass through
 * Value.
 */
namespace Torridex.Windows.Forms {
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Runtime.InteropServices;

	/// <summary>
	/// Most inherited TextBox members are hidden behind getter-only properties and fixed in the
	/// constructor, so the text keeps the layout of DisplayFormat: single line, no password
	/// character, no IME, and a length capped at the format's length.
	/// </summary>
	[ToolboxBitmap(typeof(DValEdit), "Images.DValEdit.bmp")]
	///<summary>
	///日付入力編集コントロールの実装
	///</summary>
	public class DValEdit : TextBox {
		#region ウィンドウメッセージ
		/// <summary>
		/// These are Win32 message numbers. WndProc handles mouse activation, paste, cut, clear,
		/// undo and set-text itself, and passes every other message unchanged to the TextBox.
		/// </summary>
		private const int WM_MOUSEACTIVATE = 0x0021;
		private const int WM_COPY = 0x0301;
		private const int WM_CUT = 0x0300;
		private const int WM_PASTE = 0x0302;
		private const int WM_CLEAR = 0x0303;
		private const int WM_UNDO = 0x0304;
		private const int EM_UNDO = 0x00C7;
		private const int EM_CANUNDO = 0x00C6;
		private const int WM_SETFOCUS = 0x0007;
		private const int WM_KILLFOCUS = 0x0008;
		private const int WM_SETTEXT = 0x000C;
		private const int WM_ERASEBKGND = 0x0014;
		private const int WM_HOTKEY = 0x0312;
		#endregion ウィンドウメッセージ

		/// <summary>
		/// This is the area selected on focus. The FirstSelection setter stores Nil instead when
		/// the current format has no area of the requested kind.
		/// </summary>
		private TFirstSelection fPrefArea = TFirstSelection.Year;
		/// <summary>
		/// The default pattern is eleven characters long: yyyy at 0-3, the literal 年 at 4, MM at
		/// 5-6, 月 at 7, dd at 8-9 and 日 at 10. The three TDigitsInfo values below use those same
		/// offsets until SetDigitsInfo rebuilds them.
		/// </summary>
		private string fDispFormat = "yyyy年MM月dd日";
		/// <summary>
		/// The constructor replaces these three objects through SetDigitsInfo. After that, each one
		/// is either the object stored in fAreaList for its kind or a Nil placeholder with start
		/// -1.
		/// </summary>
		private TDigitsInfo fDigitsYear = new TDigitsInfo(0, 4);
		private TDigitsInfo fDigitsMonth = new TDigitsInfo(5, 2);
		private TDigitsInfo fDigitsDay = new TDigitsInfo(8, 2);

		/// <summary>
		/// Holds the input areas in the order they appear in the format, at most one per kind.
		/// fCurrArea indexes this list.
		/// </summary>
		private ArrayList fAreaList = new ArrayList();
		/// <summary>
		/// This is an index into fAreaList, or -1 when there is no current area; CaretNext and
		/// CaretPrev do nothing at -1.
		/// </summary>
		private int fCurrArea = -1;
		/// <summary>
		/// This is the absolute text position of the one-character selection being edited. AreaNext
		/// and SetCurrPosToEnd may set it one past the last area, where the selection length
		/// becomes 0.
		/// </summary>
		private int fCurrCaretPos;
		/// <summary>
		/// The area object at fCurrArea. RefreshCurrValue, SetValToCurrArea and PasteCurrArea
		/// dispatch on its Area.
		/// </summary>
		private TDigitsInfo fCurrDigits;
		/// <summary>
		/// This is the date model behind the text. The constructor attaches the four change
		/// handlers, and the Value setter and Dispose detach them.
		/// </summary>
		private TDateValue fValue = new TDateValue();
		/// <summary>
		/// False while the control writes its own rendered text, so that the WM_SETTEXT this
		/// produces is not parsed back into Value by WndProcSetText.
		/// </summary>
		private bool fRefreshDisplay = true;

		#region 追加
		/// <summary>
		/// This holds the partly rendered string between the year, month and day passes of
		/// UpdateDisplayText and RefreshDisplayText.
		/// </summary>
		private string fLastDateString;
		/// <summary>
		/// True during key edits. The Value change handlers then skip re-rendering, which would
		/// overwrite digits still being typed, but they still raise the public events.
		/// </summary>
		private bool fChanging = false;
		/// <summary>
		/// Set after anything that may have moved the selection outside the control's own tracking,
		/// such as a mouse click, Select, Shift+arrow, Home or End, or a delete. The next edit then
		/// re-reads the current area from the real selection through SyncCurrPosWithUserSelection.
		/// </summary>
		private bool fByUserInput = true;
		/// <summary>
		/// 表示が更新されたとき True
		/// </summary>
		private bool fDisplayRefreshed;
		#endregion 追加

		/// <summary>
		/// ライセンス
		/// </summary>
		private License license;
		/// <summary>
		/// コンポーネント
		/// </summary>
		private System.ComponentModel.Container components;

		#region 継承プロパティ（メンバを非表示にする）
		/// <summary>
		/// プロパティ (ReadOnly) のみ。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public new bool AcceptsReturn {
			// Because this is a `new` member with only a getter, assignments made through a
			// DValEdit reference do not compile. The constructor sets the base value once.
			get { return base.AcceptsReturn; }
		}
		/// <summary>
		/// プロパティ (ReadOnly) のみ。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public new bool AcceptsTab {
			get { return base.AcceptsTab; }
		}
		/// <summary>
		/// プロパティ (ReadOnly) のみ。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		[DefaultValue(ImeMode.Disable)]
		public new ImeMode ImeMode {
			// Disable matches the constructor setting, because only digits are accepted in
			// OnKeyPress.
			get { return base.ImeMode; }
		}
		/// <summary>
		/// プロパティ (ReadOnly) のみ。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public new string[] Lines {
			get { return base.Lines; }
		}
		/// <summary>
		/// プロパティ (ReadOnly) のみ。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public override int MaxLength {
			// The DisplayFormat setter and the constructor keep the base MaxLength equal to the
			// format's length; this override only reads it.
			get { return base.MaxLength; }
		}
		/// <summary>
		/// プロパティ (ReadOnly) のみ。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public override bool Multiline {
			get { return base.Multiline; }
		}
		/// <summary>
		/// プロパティ (ReadOnly) のみ。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public new char PasswordChar {
			get { return base.PasswordChar; }
		}
		/// <summary>
		/// プロパティ (ReadOnly) のみ。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public override System.Windows.Forms.RightToLeft RightToLeft {
			get { return base.RightToLeft; }
		}
		/// <summary>
		/// プロパティ (ReadOnly) のみ。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public override string SelectedText {
			// OnKeyPress and KeyPressProcDelete still write a digit or spaces into the selection
			// through the base setter, which replaces the selected characters.
			get { return base.SelectedText; }
		}
		/// <summary>
		/// プロパティ (ReadOnly) のみ。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public override int SelectionLength {
			get { return base.SelectionLength; }
		}
		/// <summary>
		/// プロパティ (ReadOnly) のみ。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public new int SelectionStart {
			// This hiding member has no setter, so every write inside the class goes through
			// base.SelectionStart.
			get { return base.SelectionStart; }
		}
		/// <summary>
		/// プロパティ (ReadOnly) で、書式整形された日付が返る
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		[Category("DValEdit"), Description("書式整形された日付です（リードオンリー）")]
		public override string Text {
			// Read-only. The content comes from Value rendered through the format, and any
			// base.Text write arrives as WM_SETTEXT, which WndProcSetText handles.
			get { return base.Text; }
		}
		/// <summary>
		/// プロパティ (ReadOnly) のみ。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public new bool WordWrap {
			get { return base.WordWrap; }
		}
		#endregion 継承プロパティ（メンバを非表示にする）
		#region 定義
		/// <summary>
		/// 年選択状態の定義
		/// </summary>
		private TSelectionOfYear fSelectionOfYear;
		/// <summary>
		/// 入力した年値に加えられる加算値（ｼｽﾃﾑ日付から算出した年）
		/// </summary>
		private int fBaseYear = 0;
		/// <summary>
		/// 上下矢印キーにより編集中の年月日部分を移動させるか否かの設定
		/// </summary>
		private bool fArrowNext = false;
		/// <summary>
		/// Enter キーにより編集中の年月日部分を移動させるか否かの設定
		/// </summary>
		private bool fEnterNext = false;
		/// <summary>
		/// 選択状態に係わらず、Delete キーで全データを削除
		/// （true: 削除する、false: 削除しない）
		/// ※デフォルトは false
		/// </summary>
		private bool fDelAllClear = false;
		/// <summary>
		/// 表示中の全入力エリア（全桁）が選択時の Delete キーで、
		/// 非表示エリアも削除するか否かを指定（true: 削除する、false: 削除しない）
		/// ※デフォルトは false
		/// </summary>
		private bool fDelHideArea = false;
		#endregion 定義

		#region プロパティ
		#region パブリックプロパティ
		/// <summary>
		/// 実行時に入力された年データ値に加えられる値。
		/// -1 の場合、システム年から計算した適切な値を自動的に加算する。
		/// DisplayFormat が指定する年入力エリアの桁数に従い丸め処理が行われる点に注意。
		/// </summary>
		[DefaultValue(0)]
		[Category("DValEdit"), Description("実行時に入力された年データ値に加えられる値。-1 の場合、システム年から計算した適切な値を自動的に加算する。DisplayFormat が指定する年入力エリアの桁数に従い丸め処理が行われる点に注意。")]
		public int BaseYear {
			get {
				return this.fBaseYear;
			}
			set {
				// The value only takes effect when an entered year is committed: -1 selects the
				// system year in SetValOfYear, and any other value is rounded down by
				// RoundDownBaseYear.
				if (this.fBaseYear == value) { return; }
				this.fBaseYear = value;
			}
		}

		/// <summary>
		/// 上下矢印キーによりフォーカスを移動させるか否かの設定
		/// </summary>
		[Category("DValEdit"), DefaultValue(false)]
		[Description("上下矢印キーによりフォーカスを移動させるか否かの設定")]
		public bool ArrowNext {
			get {
				// This is read by KeyDownProcArrowUp and KeyDownProcArrowDown; when it is false,
				// Up and Down act like Left and Right.
				return this.fArrowNext;
			}
			set {
				if (this.fArrowNext == value) { return; }
				this.fArrowNext = value;
			}
		}

		/// <summary>
		/// Enter キーによりフォーカスを移動させるか否かの設定
		/// </summary>
		[Category("DValEdit"), DefaultValue(false)]
		[Description("Enter キーによりフォーカスを移動させるか否かの設定")]
		public bool EnterNext {
			get {
				return this.fEnterNext;
			}
			set {
				if (this.fEnterNext == value) { return; }
				this.fEnterNext = value;
			}
		}

		/// <summary>
		/// 選択状態に係わらず、Delete キーで全データを削除するか否か
		/// </summary>
		/// <value>選択状態に係わらず、Delete キーで全データを削除するか否かを指定（true: 削除する、false: 削除しない）。
		/// デフォルトは false</value>
		[DefaultValue(false), Category("DValEdit"), Description("選択状態に係わらず、Delete キーで全データを削除するか否かを指定(true: 削除する)")]
		public bool DelAllClear {
			// Read only by KeyDownProcDelete, so it affects the Delete key and not Backspace.
			get { return this.fDelAllClear; }
			set { this.fDelAllClear = value; }
		}

		/// <summary>
		/// 全入力エリア選択時の Delete キーで非表示エリアも削除するか否か
		/// </summary>
		/// <value>表示中の全入力エリア（全桁）が選択時の Delete キーで、
		/// 非表示エリアも削除するか否かを指定（true: 削除する、false: 削除しない）。
		/// デフォルトは false</value>
		[DefaultValue(false)]
		[Category("DValEdit"), Description("表示中の全入力エリア（全桁）が選択時の Delete キーで、非表示エリアも削除するか否かを指定(true: 削除する)")]
		public bool DelHideArea {
			// Read by both the Delete path and the Backspace path, and only when
			// IsAllAreasSelected is true after the digits have been blanked.
			get { return this.fDelHideArea; }
			set { this.fDelHideArea = value; }
		}

		/// <summary>
		/// 日付データの取得、設定
		/// </summary>
		[Category("DValEdit"), Description("日付データの取得、設定")]
		public TDateValue Value {
			get {
				return fValue;
			}
			set {
				// The same instance is ignored. Otherwise this control's handlers leave the old
				// value and are attached to the new one, whose other handlers stay.
				if (object.ReferenceEquals(fValue, value)) { return; }

				// 元の値を削除
				fValue.YearChanged -= new DateChangedEventHandler(fValue_YearChanged);
				fValue.MonthChanged -= new DateChangedEventHandler(fValue_MonthChanged);
				fValue.DayChanged -= new DateChangedEventHandler(fValue_DayChanged);
				fValue.DateChanged -= new DateChangedEventHandler(fValue_DateChanged);
				fValue = value;

				// 再度イベント登録
				fValue.YearChanged += new DateChangedEventHandler(fValue_YearChanged);
				fValue.MonthChanged += new DateChangedEventHandler(fValue_MonthChanged);
				fValue.DayChanged += new DateChangedEventHandler(fValue_DayChanged);
				fValue.DateChanged += new DateChangedEventHandler(fValue_DateChanged);

				// The handlers are attached after the swap, so the swap itself does not reach them
				// and the text has to be rebuilt here from the new value.
				this.RefreshDisplayText();
			}
		}

		/// <summary>
		/// 年の選択状態
		/// </summary>
		/// <value>年の選択状態を制御する。（既定値は TSelectionOfYear.All）</value>
		[DefaultValue(typeof(TSelectionOfYear), "All"), Category("DValEdit"), Description("年の選択状態を制御")]
		public TSelectionOfYear SelectionOfYear {
			// In the shown code its only effect is in SetCaretStartPos, where LastTwo puts the
			// caret on the last two digits of a year area wider than two.
			get { return this.fSelectionOfYear; }
			set {
				if (this.fSelectionOfYear == value) { return; }
				this.fSelectionOfYear = value;
			}
		}
		/// <summary>
		/// フォーカス取得時に選択される部分（年・月・日）
		/// </summary>
		[DefaultValue(typeof(TFirstSelection), "Year"), Category("DValEdit"), Description("フォーカス取得時に選択される部分を指定")]
		public TFirstSelection FirstSelection {
			get { return this.fPrefArea; }
			set {
				// The area list must exist before the requested kind can be checked against it.
				if (this.fAreaList == null || this.fAreaList.Count == 0) {
					SetDigitsInfo();
				}
				try {
					// The value is accepted only if some area in the current format has that kind.
					// For example, with format "MM/dd" a request for Year is stored as Nil, and
					// focus then goes to the first area, MM.
					for(int i = 0; i < this.fAreaList.Count; i++) {
						if (this.fAreaList[i] != null &&
							((TDigitsInfo)this.fAreaList[i]).Area == value) {
							this.fPrefArea = value;
							return;
						}
					}
					this.fPrefArea = TFirstSelection.Nil;
				} finally {
					// This runs on both the early return and the Nil path, so the caret always
					// moves to match the stored preference.
					this.SetCaretStartPos();
				}
			}
		}

		/// <summary>
		/// 表示形式。
		/// 設定時に MaxLength プロパティをセットする必要があるため、
		/// [TypeConverterAttribute(typeof(DisplayFormatConverter))] とクラス変換をつける。
		/// </summary>
		[DefaultValue("yyyy年MM月dd日")]
		[TypeConverterAttribute(typeof(DisplayFormatConverter)),RefreshProperties(System.ComponentModel.RefreshProperties.All)]
		[Category("DValEdit"), Description("表示形式指定")]
		public string DisplayFormat {
			get { return this.fDispFormat; }
			set {
				// The setter must run in this order: cap MaxLength to the new length, rebuild the
				// areas (which throws if none are found), render Value into the new layout, then
				// re-check the preferred area against the new areas through FirstSelection.
				if (this.fDispFormat == value) { return; }
				string oldDispFormat = this.fDispFormat;
				try {
					this.fDispFormat = value;
					base.MaxLength = this.fDispFormat.Length;
					SetDigitsInfo();
					this.RefreshDisplayText();
					this.FirstSelection = this.fPrefArea;
				}
				catch (Exception ex) {
					// On any failure the old format, length and areas are restored before the
					// message is rethrown as an ApplicationException. The text rendered from the
					// new format, if that step was reached, is not rebuilt here.
					this.fDispFormat = oldDispFormat;
					base.MaxLength = this.fDispFormat.Length;
					SetDigitsInfo();
					throw new ApplicationException(ex.Message);
				}
			}
		}
		[Category("DValEdit"), Description("年入力エリア桁数と開始位置"), Browsable(false)]
		public TDigitsInfo DigitsYear {
			get {
				// Each read re-parses the format, which replaces the contents of fAreaList and all
				// three area fields, so the returned object is a new one each time.
				SetDigitsInfo();
				return this.fDigitsYear;
			}
		}
		[Category("DValEdit"), Description("月入力エリア桁数と開始位置"), Browsable(false)]
		public TDigitsInfo DigitsMonth {
			get {
				SetDigitsInfo();
				return this.fDigitsMonth;
			}
		}
		[Category("DValEdit"), Description("日入力エリア桁数と開始位置"), Browsable(false)]
		public TDigitsInfo DigitsDay {
			get {
				SetDigitsInfo();
				return this.fDigitsDay;
			}
		}
		#endregion パブリックプロパティ
		#endregion プロパティ

		#region イベント
		#region 公開イベント
		#region 日付値が変更された
		/// <summary>
		/// 年が変更された。
		/// </summary>
		[Category("DValEdit")]
		public event DateChangedEventHandler YearChanged;
		/// <summary>
		/// 月が変更された。
		/// </summary>
		[Category("DValEdit")]
		public event DateChangedEventHandler MonthChanged;
		/// <summary>
		/// 日が変更された。
		/// </summary>
		[Category("DValEdit")]
		public event DateChangedEventHandler DayChanged;
		/// <summary>
		/// 日付が変更された。
		/// </summary>
		[Category("DValEdit")]
		public event DateChangedEventHandler DateChanged;

		/// <summary>
		/// All four handlers follow the same pattern: re-render unless an edit is in progress, then
		/// forward the same event arguments with this control as sender.
		/// </summary>
		private void fValue_YearChanged(object sender, DateChangedEventArgs e) {
			if (!this.fChanging)
				this.RefreshDisplayText();

			this.OnYearChanged(e);
		}
		private void fValue_MonthChanged(object sender, DateChangedEventArgs e) {
			if (!this.fChanging)
				this.RefreshDisplayText();

			this.OnMonthChanged(e);
		}
		private void fValue_DayChanged(object sender, DateChangedEventArgs e) {
			if (!this.fChanging)
				this.RefreshDisplayText();

			this.OnDayChanged(e);
		}
		private void fValue_DateChanged(object sender, DateChangedEventArgs e) {
			if (!this.fChanging)
				this.RefreshDisplayText();

			this.OnDateChanged(e);
		}
		#endregion 日付値が変更された

		/// <summary>
		/// SetDateValueError イベント
		/// DValEdit でセットした値が Value にセットできなかったときに処理が戻ってくるイベント
		/// </summary>
		[Description("編集中のデータが Value にセットできないときに発生するイベント")]
		[Category("DValEdit")]
		public event DateValueErrorEventHandler SetDateValueError;
		#endregion 公開イベント

		#region 継承イベント
		/// <summary>
		/// フォーカス取得時
		/// 最初に選択可能になっている部分に入力可能状態のカーソルを移動させます。
		/// </summary>
		/// <param name="e"></param>
		protected override void OnEnter(EventArgs e) {
			base.OnEnter(e);
			// The base call runs first, so Enter handlers run before the caret is placed on the
			// preferred area.
			this.SetCaretStartPos();
		}
		/// <summary>
		/// フォーカス解放時
		/// エリア単位で編集したデータを値に反映する
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLeave(EventArgs e) {
			base.OnLeave(e);
			// Digits typed into the current area exist only in the text until this commit parses
			// them into Value.
			this.RefreshCurrValue();
		}
		/// <summary>
		/// 数値の入力
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyPress(KeyPressEventArgs e) {
			base.OnKeyPress(e);
			if (e.Handled) {
				return;
			}
			// Ctrl+C is always left to the base TextBox. Ctrl+V, Ctrl+X and Ctrl+Z are left to it
			// only when the control is not ReadOnly; otherwise they fall through and are swallowed
			// below.
			if (e.KeyChar == (char)3) {	//Ctl+C コピー
				return;
			}
			if (!this.ReadOnly) {
				if (e.KeyChar == (char)22) {	//Ctl+V ペースト
					return;
				}
				if (e.KeyChar == (char)24) {	//Ctl+X カット
					return;
				}
				if (e.KeyChar == (char)26) {	//Ctl+Z アンドゥ
					return;
				}
			}

			// Char.IsNumber also accepts non-ASCII numeric characters, such as fullwidth digits,
			// so those are written as typed. Backspace is the only other character acted on.
			e.Handled = true; // 「"」や「,」などの他文字は入力を無効とする。
			if (Char.IsNumber(e.KeyChar)) {
				// This suppresses re-rendering from Value events for the duration of the
				// keystroke; the finally block clears it even if the write throws.
				this.fChanging = true;
				try {
					// If the user clicked or Shift-selected since the last edit, the current area
					// is first moved to where the selection actually is.
					this.SyncCurrPosWithUserSelection();
					// The selection is one character wide, so this overwrites one position and the
					// text length stays constant.
					SelectedText = e.KeyChar.ToString();
					// カーソルの位置を 1つ次に進める。
					this.CaretNext();
				}
				finally {
					this.fChanging = false;
				}
			} else if (e.KeyChar == (char)8) {	//BackSpace
				this.KeyPressProcDelete(e);
			}
		}
		/// <summary>
		/// キー押下
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);
			if (e.Handled) {
				return;
			}
			// Marking every key as handled stops the TextBox from moving the caret or deleting on
			// its own. Character keys still reach OnKeyPress because SuppressKeyPress is not set.
			// The Shift branches reset Handled so the base can extend the selection.
			e.Handled = true;

			switch (e.KeyCode) {
				//上矢印
				case Keys.Up:
					this.KeyDownProcArrowUp(e);
					break;
				//左矢印
				case Keys.Left:
					KeyDownProcArrowLeft(e);
					break;
				//下矢印
				case Keys.Down:
					KeyDownProcArrowDown(e);
					break;
				//右矢印
				case Keys.Right:
					KeyDownProcArrowRight(e);
					break;
				//Home
				case Keys.Home:
					KeyDownProcHome(e);
					break;
				//End
				case Keys.End:
					KeyDownProcEnd(e);
					break;
				//Enter
				case Keys.Return:
					KeyDownProcEnter(e);
					break;
				//Delete
				case Keys.Delete:
					this.KeyDownProcDelete(e);
					break;
			}
		}
		/// <summary>
		/// OnMouseUp
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);

			// By mouse-up the base has already placed the caret, so it is snapped onto an area. If
			// that is a different area, the old area's digits are committed first, since
			// RefreshCurrValue still reads fCurrDigits.
			int indexOfCurrArea = this.AdjustSelectionStart();
			if (this.fCurrArea != indexOfCurrArea) {
				this.RefreshCurrValue();
			}
			// Passing false keeps a dragged multi-character selection instead of shrinking it to
			// one character.
			this.SetCurrPosToCaretPos(false);
			this.fByUserInput = true;
		}
		/// <summary>
		/// OnMouseDown
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
		}
		#endregion 継承イベント
		#endregion イベント

		/// <summary>
		/// ウィンドウプロシージャー
		/// </summary>
		/// <param name="m"></param>
		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
		protected override void WndProc(ref Message m) {
			// Paste and cut never reach the native edit control, so raw clipboard text is never
			// inserted as typed characters. Clear, undo and set-text let the base act first and
			// then re-sync Value.
			switch (m.Msg) {
				case WM_MOUSEACTIVATE:
					this.WndProcMouseActivate(ref m);
					break;
				case WM_PASTE:
					this.WndProcPaste(ref m);
					break;
				case WM_CUT:
					this.WndProcCut(ref m);
					break;
				case WM_CLEAR:
					this.WndProcClear(ref m);
					break;
				case WM_UNDO:
					this.WndProcUndo(ref m);
					break;
				case WM_SETTEXT:
					this.WndProcSetText(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		#region コンストラクタ、デストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DValEdit() {
			//文字体系左から右
			base.RightToLeft = RightToLeft.No;
			// The base setters are used because the public members of the same name have no
			// setters.
			base.AcceptsReturn = false;
			base.AcceptsTab = false;
			base.ImeMode = ImeMode.Disable;
			base.Multiline = false;
			base.PasswordChar = '\0';		//NULL文字
			base.WordWrap = false;
			// TextBox の MaxLength プロパティはデフォルトで 32767 コードとなる。
			base.MaxLength = fDispFormat.Length;
			this.fCurrCaretPos = 0;
			// 入力情報一覧を取得
			this.SetDigitsInfo();
			// 入力位置設定
			if (this.fAreaList.Count > 0) {
				this.fCurrArea = 0;
				this.fCurrDigits = (TDigitsInfo)this.fAreaList[this.fCurrArea];
			} else {
				this.fCurrArea = -1;
				this.fCurrDigits = this.fDigitsYear;
			}
			// 表示書式を当てはめる
			this.RefreshDisplayText();
			this.InitializeComponent();
			// LicenseManager.Validate throws when no valid license is granted, which makes
			// construction fail.
			this.license = System.ComponentModel.LicenseManager.Validate(typeof(DValEdit), this);

			this.fValue.ResetEvent_Changed();

			// 再度イベント登録
			this.fValue.YearChanged += new DateChangedEventHandler(fValue_YearChanged);
			this.fValue.MonthChanged += new DateChangedEventHandler(fValue_MonthChanged);
			this.fValue.DayChanged += new DateChangedEventHandler(fValue_DayChanged);
			this.fValue.DateChanged += new DateChangedEventHandler(fValue_DateChanged);
		}
		/// <summary>
		/// 使用中のリソースを解放する
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (this.license != null) {
					this.license.Dispose();
					this.license = null;
				}
				if (this.components != null) {
					this.components.Dispose();
				}
				// The value may outlive this control, so it is let go of here.
				this.fValue.YearChanged -= new DateChangedEventHandler(fValue_YearChanged);
				this.fValue.MonthChanged -= new DateChangedEventHandler(fValue_MonthChanged);
				this.fValue.DayChanged -= new DateChangedEventHandler(fValue_DayChanged);
				this.fValue.DateChanged -= new DateChangedEventHandler(fValue_DateChanged);
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// デストラクタ
		/// </summary>
		~DValEdit() {
			// A finalizer must not touch managed controls, so it disposes with disposing false.
			Dispose(false);
		}
		/// <summary>
		/// コンポーネントの初期化
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
		#endregion コンストラクタ、デストラクタ

		#region メソッド
		#region 継承メソッド
		public void AppendText(string text) {
			// Do Nothing
		}
		/// <summary>
		/// Clear
		/// </summary>
		public void Clear() {
			// An empty string goes to StrDate for the whole date, and the caret is then reset by
			// SetDateValue.
			this.SetDateValue(""); 
		}
		/// <summary>
		/// Cut
		/// </summary>
		public void Cut() {
			//全選択の場合は、カット＆クリップボードにコピー
			if(SelectionStart == 0 && SelectionLength == this.Text.Length){
				// When the selection spans the whole text, the formatted text is copied and the
				// entire date is cleared.
				Copy();
				//すべて選択の場合はすべてを空文字を代入
				this.SetDateValue("");
			}else{
				// Otherwise the whole area under the selection is selected first, so Copy takes
				// all of its digits, and then that area alone is emptied through SetValToCurrArea,
				// which reports failures via SetDateValueError.
				SelectCurrArea();
				this.Copy();

				this.SetValToCurrArea("");
			}
		}
		/// <summary>
		/// Paste
		/// 全選択の場合はまとめて日付として、それ以外は現在の入力エリアにペーストする
		/// </summary>
		public void Paste(){
			IDataObject iData = Clipboard.GetDataObject();
			// Only clipboard text is considered, and an empty string is ignored.
			if(!iData.GetDataPresent(DataFormats.Text)){
				return;
			}
			string strVal = (string)iData.GetData(DataFormats.Text);
			if(strVal == ""){
				return;
			}
			//全選択の場合は、ペーストしたデータを代入し、まとめて処理
			if(SelectionStart == 0 && SelectionLength == this.Text.Length){
				// Exceptions from either path are swallowed here, so a rejected paste raises no
				// SetDateValueError on this path.
				try{
					this.SetDateValue(strVal);
				}catch{
				}
			}else{
				try{
					this.PasteCurrArea(strVal);
				}catch{
				}
			}
		}
		/// <summary>
		/// 名前：ResetText
		/// 概要：今日の日付をセットする
		/// </summary>
		public override void ResetText(){
			// This replaces the base behaviour of emptying the text with setting today's date,
			// which then re-renders through the Value events.
			this.SetValueToDateOfToday();
		}
		/// <summary>
		/// Select
		/// </summary>
		/// <param name="start"></param>
		/// <param name="length"></param>
		public void Select(int start, int length){
			base.Select(start, length);
			// The selection is snapped onto an area, and the flag makes the next edit re-read it.
			this.AdjustSelectionStart();
			this.fByUserInput = true;
		}
		#endregion 継承メソッド

		#region 公開メソッド

		/// <summary>
		/// 名前：UpdateDisplayText
		/// 概要：表示中の書式に Value のデータを当てはめる。
		/// 機能：表示の更新
		/// </summary>
		public virtual void UpdateDisplayText() {
			// Unlike RefreshDisplayText, this starts from the current text and overwrites each
			// area by position through GetDisplayText. This works after the format letters are
			// already replaced, and it does not set fDisplayRefreshed.
			fLastDateString = this.GetDisplayText(this.Text, this.fDigitsYear);
			fLastDateString = this.GetDisplayText(fLastDateString, this.fDigitsMonth);
			this.fRefreshDisplay = false;
			try {
				this.SetBaseText(
					this.GetDisplayText(fLastDateString, this.fDigitsDay));
			}
			finally {
				this.fRefreshDisplay = true;
			}
		}
		/// <summary>
		/// 名前：RefreshDisplayText
		/// 概要：表示書式に Value のデータを当てはめて表示する。
		/// 機能：表示の更新
		/// </summary>
		public virtual void RefreshDisplayText() {
			// Rendering starts from the format itself, so the letter runs are still there to
			// match. For example, if StrYear is "2024", StrMonth is "03" and StrDay is empty, the
			// default format becomes "2024年03月  日".
			fLastDateString = this.GetValueString(this.fDispFormat, this.fDigitsYear);
			fLastDateString = this.GetValueString(fLastDateString, this.fDigitsMonth);
			// Clearing this flag stops the WM_SETTEXT sent by SetBaseText from parsing the
			// rendered text back into Value; the finally block restores it.
			this.fRefreshDisplay = false;
			try {
				this.SetBaseText(
					this.GetValueString(fLastDateString, this.fDigitsDay));
				// RefreshCurrValue clears this flag and checks it afterwards, to learn whether a
				// Value event has already redrawn the text.
				this.fDisplayRefreshed = true;
			}
			finally {
				this.fRefreshDisplay = true;
			}
		}
		/// <summary>
		/// 名前：AreaNext
		/// 概要：次の入力エリアの先頭にカーソルを移動させる。
		/// 機能：カーソル移動
		/// </summary>
		public virtual void AreaNext(bool fUpdateValue) {
			if (this.fAreaList.Count == 0) { return; }
			// Any value below -1 is treated as "before the first area", so the next call moves to
			// area 0.
			if (this.fCurrArea < -1) {
				this.fCurrArea = -1;
			}
			//－－－－－－－－－－－－－－－－－
			if (fUpdateValue) { this.RefreshCurrValue(); }
			//－－－－－－－－－－－－－－－－－
			if (this.fCurrArea >= (this.fAreaList.Count - 1)) {
				// There is no wrap-around. From the last area the caret goes one past its end with
				// nothing selected; for the default format that is position 10, on 日.
				this.fCurrArea = this.fAreaList.Count - 1;
				this.fCurrCaretPos = this.fCurrDigits.EndIndex + 1;
				//入力可能なエリアがない --> 先頭に戻らない
				base.SelectionStart = this.fCurrCaretPos;
				base.SelectionLength = 0;
			} else {
			this.fCurrArea += 1;
			this.fCurrDigits = (TDigitsInfo)this.fAreaList[this.fCurrArea];
			this.fCurrCaretPos = this.fCurrDigits.StartIndex;
			base.SelectionStart = this.fCurrCaretPos;
				base.SelectionLength = 1;
			}
		}
		/// <summary>
		/// 名前：AreaPrevEnd
		/// 概要：直前の入力エリアの終端にカーソルを移動させる。
		/// 機能：カーソル移動
		/// </summary>
		public virtual void AreaPrevEnd(bool fUpdateValue) {
			//前のエリアがあれば、カーソル＝前のエリアの終端とする
			//前のエリアがなければ、現在のエリアの開始位置にカーソルを移動させる
			if (this.fAreaList.Count == 0) {
				return;
			}
			if (fUpdateValue) { this.RefreshCurrValue(); }

			// At the first area the caret goes to that area's start instead of leaving the area
			// list.
			if (this.fCurrArea <= 0) {
				this.fCurrArea = 0;
				this.fCurrCaretPos = this.fCurrDigits.StartIndex;
			}else{
			this.fCurrArea -= 1;
			this.fCurrDigits = (TDigitsInfo)this.fAreaList[this.fCurrArea];
			this.fCurrCaretPos = this.fCurrDigits.EndIndex;
			}
			base.SelectionStart = this.fCurrCaretPos;
			base.SelectionLength = 1;
		}
		/// <summary>
		/// 名前：AreaPrevStart
		/// 概要：直前の入力エリアの開始位置にカーソルを移動させる。
		/// 機能：カーソル移動
		/// </summary>
		public virtual void AreaPrevStart(bool fUpdateValue) {
			if (this.fAreaList.Count == 0) {
				return;
			}
			if (fUpdateValue) { this.RefreshCurrValue(); }

			// Same as AreaPrevEnd, except that the caret lands on the first digit of the previous
			// area.
			if (this.fCurrArea <= 0) {
				this.fCurrArea = 0;
				this.fCurrCaretPos = this.fCurrDigits.StartIndex;
			}else{
			this.fCurrArea -= 1;
			this.fCurrDigits = (TDigitsInfo)this.fAreaList[this.fCurrArea];
			this.fCurrCaretPos = this.fCurrDigits.StartIndex;
			}
			base.SelectionStart = this.fCurrCaretPos;
			base.SelectionLength = 1;
		}
		/// <summary>
		/// 名前：CaretNext
		/// 概要：１つとなりの入力位置にカーソルを移動させる。
		/// 機能：カーソル移動
		/// </summary>
		public virtual void CaretNext() {
			// When there is no current area, nothing moves.
			if (this.fCurrArea == -1) { return; }
			this.fCurrCaretPos += 1;
			// Stepping past the area's last digit commits it and moves to the next area. For
			// example, after the fourth year digit in the default format, position 4 is past 3, so
			// the caret jumps to the month at 5.
			if (this.fCurrCaretPos > this.fCurrDigits.EndIndex) {
				this.AreaNext(true);
				return;
			}
			base.SelectionStart = this.fCurrCaretPos;
			base.SelectionLength = 1;
		}
		/// <summary>
		/// 名前：CaretPrev
		/// 概要：１つ前の入力位置にカーソルを移動させる。
		/// 機能：カーソル移動
		/// </summary>
		public virtual void CaretPrev() {
			if (this.fCurrArea == -1) { return; }
			// Stepping before the area's first digit commits it and moves to the last digit of the
			// previous area.
			this.fCurrCaretPos -= 1;
			//入力エリアの開始位置より左へ戻したときは、左の入力エリア終端へ移動する
			if (this.fCurrCaretPos < this.fCurrDigits.StartIndex) {

				this.AreaPrevEnd(true);
				return;
			}
			base.SelectionStart = this.fCurrCaretPos;
			base.SelectionLength = 1;
		}
		/// <summary>
		/// 名前：SetCaretStartPos
		/// 概要：開始時のフォーカスセットメソッド
		/// 機能：入力エリアが存在するとき
		///         ・指定されていれば、その入力エリアの始端
		///         ・指定されていなければ、最初の入力エリアの始端
		///       入力エリアが存在しないとき
		///         ・最初の入力位置
		/// 注意：書式を変更した場合も呼ばなくてはならない
		/// </summary>
		public virtual void SetCaretStartPos() {
			// When the text is empty or there are no areas, the caret goes to 0 with nothing
			// selected.
			if (this.Text == "" || this.fAreaList.Count == 0) {
				base.SelectionStart = 0;
				base.SelectionLength = 0;
				return;
			}
			try {
				switch (this.fPrefArea) {
					case TFirstSelection.Year:
						// LastTwo skips the century digits. With yyyy at 0 and four digits, the
						// caret starts at 2.
						if (this.fSelectionOfYear == TSelectionOfYear.LastTwo && this.fDigitsYear.Digits > 2) {
							this.fCurrCaretPos = fDigitsYear.StartIndex + fDigitsYear.Digits - 2;
						} else {
							this.fCurrCaretPos = fDigitsYear.StartIndex;
						}
						this.fCurrDigits = fDigitsYear;
						// fDigitsYear is the same object that SetDigitsInfo added to the list, and
						// FirstSelection only keeps a kind present in the list, so IndexOf finds
						// it.
						this.fCurrArea = this.fAreaList.IndexOf(this.fCurrDigits);
						break;
					case TFirstSelection.Month:
						this.fCurrCaretPos = fDigitsMonth.StartIndex;
						this.fCurrDigits = fDigitsMonth;
						this.fCurrArea = this.fAreaList.IndexOf(this.fCurrDigits);
						break;
					case TFirstSelection.Day:
						this.fCurrCaretPos = fDigitsDay.StartIndex;
						this.fCurrDigits = fDigitsDay;
						this.fCurrArea = this.fAreaList.IndexOf(this.fCurrDigits);
						break;
					case TFirstSelection.Nil:
						// The caret is cleared first, so that if no non-null area is found, the
						// finally block falls back to position 0 with nothing selected.
						this.fCurrCaretPos = -1;
						this.fCurrDigits = null;
						this.fCurrArea = -1;
						// 最初のエリア
						for(int i = 0; i < this.fAreaList.Count; i++) {
							if (this.fAreaList[i] != null) {
								this.fCurrCaretPos = ((TDigitsInfo)this.fAreaList[i]).StartIndex;
								this.fCurrDigits = (TDigitsInfo)this.fAreaList[i];
								this.fCurrArea = i;
								// Returning from inside the try still runs the finally block,
								// which applies the one-character selection at the area's start.
								return;
							}
						}
						break;
				}
			}finally{
				// A caret at -1 comes only from the Nil reset and is shown as an empty selection
				// at 0.
				if (fCurrCaretPos >= 0) {
				base.SelectionStart = this.fCurrCaretPos;
				base.SelectionLength = 1;
				}else{
					base.SelectionStart = 0;
					base.SelectionLength = 0;
				}
			}
		}
		/// <summary>
		/// 名前：AdjustSelectionStart
		/// 概要：選択開始位置を入力エリア上に調整する。
		/// 機能：現在の選択範囲を調整する。
		/// 注意：入力エリアが無い時には -1 を返す。
		/// 返値：いま選択している入力エリアのインデックスを返す。
		/// </summary>
		public virtual int AdjustSelectionStart() {
			//入力ｴﾘｱなし
			if (this.fAreaList.Count == 0) { return -1; }

			// This tracks the end of the last area passed, so a caret sitting right after an area
			// can be snapped back onto that area's last digit.
			int prevIndex = 0;
			int caretPos = this.SelectionStart;
			int selLength = this.SelectionLength;

			for (int i = 0; i < this.fAreaList.Count; i++) {
				if (this.fAreaList[i] != null) {
					TDigitsInfo digits = (TDigitsInfo)this.fAreaList[i];

					if (digits.StartIndex <= caretPos && caretPos <= digits.EndIndex) {
						// A plain caret inside an area becomes a one-character selection, matching
						// the overwrite model used by OnKeyPress.
						if (selLength == 0) {
							base.SelectionLength = 1;
						}
						return i;
					}
					if (caretPos < digits.StartIndex) {
						// For the default format, a caret at 4 (年) with nothing selected is one
						// past year's end at 3, so it selects position 3 and reports area 0.
						if (caretPos == prevIndex + 1 && selLength == 0) {
							// 直前の入力エリアの終端へ移動する
							base.SelectionStart = prevIndex;
							base.SelectionLength = 1;
							return i - 1;
						}
						// Otherwise the selection start moves forward to the area. A ranged
						// selection keeps its end: start 4 with length 3 becomes start 5 with
						// length 2.
						base.SelectionStart = digits.StartIndex;
						selLength -= digits.StartIndex - caretPos;
						if (selLength > 0) {
							base.SelectionLength = selLength;
						} else {
							base.SelectionLength = 1;
						}
						return i;
					}
					prevIndex = digits.EndIndex;
				}
			}
			// Past every area, the caret sits one after the last area with nothing selected. For
			// the default format that is position 10 for a click on 10 or 11.
			base.SelectionStart = prevIndex + 1;
			base.SelectionLength = 0;
			//最後の入力エリアの後ろ
			return this.fAreaList.Count - 1;
		}
		/// <summary>
		/// 名前：SetCurrPosToCaretPos
		/// 概要：カーソル位置の入力エリアをカレントにする。
		/// 機能：カレント入力エリアの更新
		/// 注意：SelectionStart プロパティ変更時に呼ばなくてはならない。
		/// </summary>
		public virtual void SetCurrPosToCaretPos() { this.SetCurrPosToCaretPos(true); }
		public virtual void SetCurrPosToCaretPos(bool changeSelection) {
			this.fCurrArea = this.AdjustSelectionStart();
			if (this.fCurrArea == -1) { return; }
			// Shrinking to one character is what the key handlers want; OnMouseUp passes false to
			// keep a drag selection.
			if (changeSelection && SelectionLength > 1) { SelectionLength = 1; }
			this.fCurrCaretPos = this.SelectionStart;
			this.fCurrDigits = (TDigitsInfo)this.fAreaList[this.fCurrArea];
		}
		/// <summary>
		/// 名前：SetCaretPosToCurrPos
		/// 概要：カーソル位置を現在の入力位置にする
		/// 機能：最後の入力エリアより後ろの場合は選択長を 0 にする。
		/// </summary>
		public virtual void SetCaretPosToCurrPos() {
			// -1 is the value SetCaretStartPos leaves when there is no area.
			if (this.fCurrCaretPos == -1) {
				return;
			}
			int indexOfFinalArea = this.fAreaList.Count - 1;
			if (indexOfFinalArea < 0) {
				return;
			}

			base.SelectionStart = this.fCurrCaretPos;
			int selLength;
			// A position past the final area, as SetCurrPosToEnd produces, gets an empty
			// selection, because there is no digit to overwrite there.
			if (this.fCurrCaretPos > ((TDigitsInfo)this.fAreaList[
				indexOfFinalArea]).EndIndex) {
					selLength = 0;
			}else{
				selLength = 1;
			}
			base.SelectionLength = selLength;
		}
		/// <summary>
		/// 名前：SelectCurrArea
		/// 概要：カーソル位置の入力エリア全体を選択する。
		/// 機能：カレント入力エリアの更新
		/// </summary>
		public virtual void SelectCurrArea() {
			// Snapping first makes a caret on a separator pick the area chosen by
			// AdjustSelectionStart's rules before the whole area is selected.
			int indexOfCurrArea = this.AdjustSelectionStart();
			if (indexOfCurrArea == -1) { return; }

			TDigitsInfo curDigits = (TDigitsInfo)this.fAreaList[indexOfCurrArea];
			this.fCurrArea = indexOfCurrArea;
			this.fCurrCaretPos = curDigits.StartIndex;
			this.fCurrDigits = curDigits;

			base.SelectionStart = this.fCurrCaretPos;
			base.SelectionLength = curDigits.Digits;
		}

		
		/// <summary>
		/// エリアを取得
		/// </summary>
		/// <returns></returns>
		public virtual TFirstSelection GetCurrArea() {
			return this.fCurrDigits.Area;
		}
		/// <summary>
		/// 現在の入力エリアとその値を取得
		/// </summary>
		/// <param name="fCurrArea">現在の入力エリア</param>
		/// <returns>入力エリアの値</returns>
		public virtual string GetCurrAreaValue(out TFirstSelection fCurrArea) {
			fCurrArea = this.GetCurrArea();
			return this.GetCurrAreaValue();
		}
		/// <summary>
		/// メソッド
		/// 現在の入力エリアの値を取得
		/// </summary>
		/// <returns></returns>
		public virtual string GetCurrAreaValue() {
			// This reads from Value and not from the text, so digits typed in the area but not yet
			// committed are not included.
			switch (this.fCurrDigits.Area) {
				case TFirstSelection.Year:
					return this.fValue.StrYear;
				case TFirstSelection.Month:
					return this.fValue.StrMonth;
				case TFirstSelection.Day:
					return this.fValue.StrDay;
			}
			return "";
		}
		/// <summary>
		/// 名前：SetValToCurrArea
		/// 概要：現在の入力エリアに値をセットする。
		/// </summary>
		/// <param name="fValue">セットする値</param>
		public virtual void SetValToCurrArea(string fValue) {
			#region 入力エラー
			string badValue = fValue;
			string prevValue = "";
			#endregion 入力エラー

			try {
				// Any exception from the Value setters becomes a SetDateValueError event. Unlike
				// RefreshCurrValue, the year string is stored as given, without BaseYear.
				switch (this.fCurrDigits.Area) {
						//年
					case TFirstSelection.Year:
						prevValue = this.fValue.StrYear;
						Value.StrYear = fValue;
						break;
						//月
					case TFirstSelection.Month:
						prevValue = this.fValue.StrMonth;
						Value.StrMonth = fValue;
						break;
						//日
					case TFirstSelection.Day:
						prevValue = this.fValue.StrDay;
						Value.StrDay = fValue;
						break;
				}
				return;
			} catch (Exception ex) {
				// badValue is what the caller tried to set, and prevValue is the part as it was
				// before the attempt.
				DateValueErrorEventArgs e = new DateValueErrorEventArgs(ex.Message,
					this.fCurrDigits.Area, badValue, prevValue);
				// If no handler sets Handled, the current area is rewritten from Value's current
				// content.
				this.OnSetDateValueError(e);
				//アプリ側でエラーの処理をしていないときは表示を確定しておく
				if (!e.Handled) {
					//表示の確定
					SetBaseText(this.GetDisplayText(Text, this.fCurrDigits));
				}
			}
		}
		/// <summary>
		/// SetCurrPosToHome
		/// </summary>
		public virtual void SetCurrPosToHome() {
			if (this.fAreaList.Count == 0) { return; }
			// The area being left is committed before the caret jumps to the first area's start.
			this.RefreshCurrValue();
			for(int i = 0; i < this.fAreaList.Count; i++) {
				if (this.fAreaList[i] != null) {
					this.fCurrArea = i;
					this.fCurrCaretPos = ((TDigitsInfo)this.fAreaList[i]).StartIndex;
					this.fCurrDigits = (TDigitsInfo)this.fAreaList[i];
					this.SetCaretPosToCurrPos();
					return;
				}
			}
		}
		/// <summary>
		/// SetCurrPosToEnd
		/// </summary>
		public virtual void SetCurrPosToEnd() {
			if (this.fAreaList.Count == 0) { return; }
			// The caret ends one past the last area with nothing selected, through
			// SetCaretPosToCurrPos.
			this.RefreshCurrValue();
			for(int i = this.fAreaList.Count - 1; i >= 0; i--) {
				if (this.fAreaList[i] != null) {
					this.fCurrArea = i;
					this.fCurrCaretPos = ((TDigitsInfo)this.fAreaList[i]).EndIndex + 1;
					this.fCurrDigits = (TDigitsInfo)this.fAreaList[i];
					this.SetCaretPosToCurrPos();
					return;
				}
			}
		}

		/// <summary>
		/// 日付の今日の日付をセットする
		/// </summary>
		public virtual void SetValueToDateOfToday() {
			// The control is updated through Value's own change events, not directly.
			this.Value.SetDateTimeValue(DateTime.Today);
		}

		/// <summary>
		/// 全入力エリアが選択されているかどうかを調べる
		/// </summary>
		/// <returns></returns>
		public virtual bool IsAllAreasSelected() {
			// Each real area must lie entirely inside the selection, but literal characters need
			// not be selected. For the default format, start 0 with length 10 (end 9) is true,
			// while length 9 (end 8) is false because dd ends at 9.
			if (this.fAreaList == null ||
				this.fAreaList.Count == 0) {
				return false;
			}
			// 選択開始位置
			int start = this.SelectionStart < 0 ? 0 : this.SelectionStart;
			// 選択長
			int length = this.SelectionLength < 0 ? 0 : this.SelectionLength;
			// An empty selection never counts, even when there is only one area.
			if (length == 0) { return false; }
			// 選択終了位置
			int end = start + length - 1;

			foreach (TDigitsInfo di in this.fAreaList) {
				if (di != null && di.Area != TFirstSelection.Nil) { // 入力エリア
					if (di.StartIndex < start ||
						di.StartIndex > end) {
						return false; // 選択外
					}
					if (di.EndIndex < start ||
						di.EndIndex > end) {
						return false; // 選択外
					}
				}
			}
			return true;
		}

		/// <summary>
		/// カーソルが最後の入力エリアの末尾にあるかどうかを調べる
		/// </summary>
		/// <returns></returns>
		public virtual bool IsLastAreaEnd() {
			if (this.fAreaList == null ||
				this.fAreaList.Count == 0) {
				return false;
			}

			int start = this.SelectionStart;
			TDigitsInfo di = (TDigitsInfo)this.fAreaList[this.fAreaList.Count - 1]; // 最後のエリア
			// This is true when the caret is one past the last area. For the default format that
			// is position 10.
			return (start == di.EndIndex + 1);
		}

		/// <summary>
		/// 年の切り捨て初期値を求める
		/// </summary>
		/// <param name="fRoundDownDigits"></param>
		/// <returns></returns>
		public virtual int RoundDownBaseYear(int fRoundDownDigits) {
			// The base year is rounded down to the area's width, and the typed value is added to
			// it. For example, a BaseYear of 1950 with two digits gives 1900, so typing 7 stores
			// 1907. With four digits the divisor is 10000, so any BaseYear below 10000 adds 0.
			if (fRoundDownDigits <= 0) { return fBaseYear; }
			int divInt = Convert.ToInt32(Math.Pow(10, fRoundDownDigits));
			return ((fBaseYear / divInt) * divInt);
		}
		/// <summary>
		/// システム日付から年の切り捨て初期値を求める
		/// </summary>
		/// <param name="fRoundDownDigits"></param>
		/// <returns></returns>
		public virtual int GetBaseYearFormSysDate(int fRoundDownDigits) {
			// This works the same way as RoundDownBaseYear but starts from today's year, which is
			// used when BaseYear is -1. Two digits round today's year down to its hundreds.
			if (fRoundDownDigits <= 0) { return DateTime.Today.Year; }
			int divInt = Convert.ToInt32(Math.Pow(10, fRoundDownDigits));
			return ((DateTime.Today.Year / divInt) * divInt);
		}
		#endregion 公開メソッド
		#endregion メソッド

		#region プロテクトメソッド
		/// <summary>
		/// 年が変更されると発生する
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnYearChanged(DateChangedEventArgs e) {
			// Derived classes can override these raisers. The arguments from Value are passed
			// through unchanged, with this control as the sender.
			if (this.YearChanged != null) { this.YearChanged(this, e); }
		}
		/// <summary>
		/// 月が変更されると発生する
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnMonthChanged(DateChangedEventArgs e) {
			if (this.MonthChanged != null) { this.MonthChanged(this, e); }
		}
		/// <summary>
		/// 日が変更されると発生する
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDayChanged(DateChangedEventArgs e) {
			if (this.DayChanged != null) { this.DayChanged(this, e); }
		}
		/// <summary>
		/// 全体が変更されると発生する
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDateChanged(DateChangedEventArgs e) {
			if (this.DateChanged != null) { this.DateChanged(this, e); }
		}

		/// <summary>
		/// 日付値が設定できないときに発生する
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnSetDateValueError(DateValueErrorEventArgs e) {
			// Callers check e.Handled after this returns, to decide whether to rewrite the area
			// themselves.
			if (this.SetDateValueError != null) { this.SetDateValueError(this, e); }
		}
		#endregion プロテクトメソッド

		#region 入力処理共通デリゲート
		#region KeyPressイベント
		/// <summary>
		/// 入力エリア削除
		/// </summary>
		/// <param name="e">押したキー</param>
		private void KeyPressProcDelete(KeyPressEventArgs e) {
			this.fChanging = true;
			try {
				//選択文字が空白なら１つ前の入力位置へ移動する
				if (SelectedText.Trim() == "") {
					CaretPrev();
				}
				int iSelectionStart = SelectionStart;		//選択位置を保存
				int iSelectionLength = SelectionLength;		//選択長を保存

				//選択範囲の数字を空白にする
				base.SelectedText = Regex.Replace(SelectedText, @"\d", " ");
				// Assigning SelectedText collapses the selection to a caret after the inserted
				// text, so the saved range is restored for the commit below.
				base.SelectionStart = iSelectionStart < 0 ? 0 : iSelectionStart;
				base.SelectionLength = iSelectionLength < 0 ? 0 : iSelectionLength;
				if (fDelHideArea && this.IsAllAreasSelected()) {
					// 全データを削除
					Value.StrDate = "";
				} else {
					// Only areas whose first character is inside the selection are committed.
					// Blanking the second month digit at position 6 commits nothing, because MM
					// starts at 5; it is committed when the caret leaves the area.
					this.RefreshSelectedValues();
				}
				this.fByUserInput = true;
				// Backspace sets the flag and then syncs right away, so the current area follows
				// the restored selection.
				this.SyncCurrPosWithUserSelection();
			} finally {
				this.fChanging = false;
			}
		}
		#endregion KeyPressイベント
		#region KeyDownイベント
		/// <summary>
		/// Enter押下
		/// </summary>
		/// <param name="e"></param>
		private void KeyDownProcEnter(KeyEventArgs e) {
			if (this.Parent != null && this.fEnterNext) {
				// Shift+Enter moves backwards. The remaining arguments limit the move to tab
				// stops, include nested controls, and wrap around.
				this.Parent.SelectNextControl(this, !e.Shift, true, true, true);
			}
		}
		/// <summary>
		/// 上矢印押下
		/// </summary>
		/// <param name="e"></param>
		private void KeyDownProcArrowUp(KeyEventArgs e) {
			if (this.Parent != null && this.fArrowNext) {
				// With ArrowNext set and a parent present, Up moves focus to the previous control;
				// otherwise it acts like Left.
				this.Parent.SelectNextControl(this, false, true, true, true);
			} else {
				this.KeyDownProcArrowLeft(e);
			}
		}
		/// <summary>
		/// 下矢印押下
		/// </summary>
		/// <param name="e"></param>
		private void KeyDownProcArrowDown(KeyEventArgs e) {
			if (this.Parent != null && this.fArrowNext) {
				this.Parent.SelectNextControl(this, true, true, true, true);
			} else {
				this.KeyDownProcArrowRight(e);
			}
		}
		/// <summary>
		/// ←矢印押下
		/// </summary>
		/// <param name="e"></param>
		private void KeyDownProcArrowLeft(KeyEventArgs e) {
			if (e.Shift) {
				// The base is allowed to extend the selection, and the flag makes the next edit
				// re-read where it ended.
				e.Handled = false;
				this.fByUserInput = true;
				return;
			}
			// The current area is re-synced before the step, because CaretPrev works from
			// fCurrCaretPos.
			this.RefreshValueCheckSelection(e);
			this.CaretPrev();
		}
		/// <summary>
		/// →矢印押下
		/// </summary>
		/// <param name="e"></param>
		private void KeyDownProcArrowRight(KeyEventArgs e) {
			if (e.Shift) {
				e.Handled = false;
				this.fByUserInput = true;
				return;
			}
			this.RefreshValueCheckSelection(e);
			this.CaretNext();
		}
		/// <summary>
		/// Home押下
		/// </summary>
		/// <param name="e"></param>
		private void KeyDownProcHome(KeyEventArgs e) {
			if (e.Shift) {
				e.Handled = false;
				this.fByUserInput = true;
				return;
			}
			this.RefreshValueCheckSelection(e);
			this.SetCurrPosToHome();
		}
		/// <summary>
		/// End押下
		/// </summary>
		/// <param name="e"></param>
		private void KeyDownProcEnd(KeyEventArgs e) {
			if (e.Shift) {
				e.Handled = false;
				this.fByUserInput = true;
				return;
			}

			this.RefreshValueCheckSelection(e);
			this.SetCurrPosToEnd();
		}
		/// <summary>
		/// Delete押下
		/// </summary>
		/// <param name="e"></param>
		private void KeyDownProcDelete(KeyEventArgs e) {
			this.fChanging = true;
			try {
				// With DelAllClear set, the whole date is cleared regardless of the selection, and
				// the digit-blanking below is skipped.
				if (this.fDelAllClear) {
					Value.StrDate = "";
				} else {
					int iSelectionStart = SelectionStart;		//選択位置を保存
					int iSelectionLength = SelectionLength;		//選択長を保存

					//選択範囲の数字を空白にする
					base.SelectedText = Regex.Replace(SelectedText, @"\d", " ");
					base.SelectionStart = iSelectionStart < 0 ? 0 : iSelectionStart;
					base.SelectionLength = iSelectionLength < 0 ? 0 : iSelectionLength;
					if (fDelHideArea && this.IsAllAreasSelected()) {
						// 全データを削除
						Value.StrDate = "";
					} else {
				this.RefreshSelectedValues();
			}
				}
			} finally {
				// This runs in finally so that even a failed delete makes the next edit re-read
				// the selection.
				this.fByUserInput = true;
				this.fChanging = false;
			}
		}
		/// <summary>
		/// カーソル移動前の選択状態の調整
		/// </summary>
		/// <param name="e"></param>
		private void RefreshValueCheckSelection(KeyEventArgs e) {
			// A ranged selection is snapped onto an area and flagged; the sync that follows then
			// shrinks it to one character.
			if (SelectionLength > 0) {
				this.AdjustSelectionStart();
				this.fByUserInput = true;
			}
			this.SyncCurrPosWithUserSelection();
		}

		#endregion KeyDownイベント
		#endregion 入力処理共通デリゲート

		#region プロテクト メソッド
		/// <summary>
		/// 値をベースクラスの Text にセットする
		/// </summary>
		/// <param name="fTxt"></param>
		protected virtual void SetBaseText(string fTxt) {
			// base.Text resets the selection, so it is captured here and restored afterwards as
			// far as the new text allows. Callers that do not clear fRefreshDisplay get this text
			// parsed back into Value by WndProcSetText when the control has a parent.
			int selStart = this.SelectionStart < 0 ? 0 : this.SelectionStart;
			int selLength = this.SelectionLength < 0 ? 0 : this.SelectionLength;


			base.Text = fTxt;
			// After an empty text, no selection is restored.
			if (fTxt == "") { return; }

			if (fTxt.Length - 1 >= selStart) {
				base.SelectionStart = selStart;
			}
			// A selection that would run past the end is cut short. With 11 characters, start 10
			// and length 3 becomes length 1.
			if (fTxt.Length >= (selStart + selLength)) {
				base.SelectionLength = selLength;
			} else {
				// fTxt.Length < selStart + selLength の時
				selLength = fTxt.Length - selStart;
				if (selLength > 0) {
					base.SelectionLength = selLength;
				}
			}
		}
		#endregion プロテクト メソッド

		#region プライベート メソッド

		/// <summary>
		/// 表示書式から入力エリア一覧を作成する
		/// </summary>
		private void SetDigitsInfo() {
			// All three area fields are reset to Nil placeholders before scanning, so a kind
			// missing from the format stays at start -1. GetDisplayText and GetValueString then
			// skip it.
			if (this.fDispFormat == null) { return; }
			this.fDigitsYear = new TDigitsInfo(-1, 0, TFirstSelection.Nil);
			this.fDigitsMonth = new TDigitsInfo(-1, 0, TFirstSelection.Nil);
			this.fDigitsDay = new TDigitsInfo(-1, 0, TFirstSelection.Nil);
			this.fAreaList.Clear();
			// yyyy is listed before yy, so a four-letter run is one year area and not two. For
			// example, "yy/MM/dd" gives areas at 0, 3 and 6, each two wide. Single letters such as
			// "M" do not match.
			Regex regex = new Regex("(yyyy|yy|MM|dd){1}");
			for (Match match = regex.Match(this.fDispFormat); match.Success; match = match.NextMatch()) {
				TDigitsInfo digits = new TDigitsInfo(match.Index, match.Length);
				if (match.Value.IndexOf("y") != -1) {
					digits.Area = TFirstSelection.Year;
					// 最初の年エリアのみ有効
					if (this.fDigitsYear.Area != TFirstSelection.Nil) { continue; }
					this.fDigitsYear = digits;
				} else if (match.Value.IndexOf("M") != -1) {
					digits.Area = TFirstSelection.Month;
					if (this.fDigitsMonth.Area != TFirstSelection.Nil) { continue; }
					this.fDigitsMonth = digits;
				} else {
					if (match.Value.IndexOf("d") == -1) { continue; }
					digits.Area = TFirstSelection.Day;
					if (this.fDigitsDay.Area != TFirstSelection.Nil) { continue; }
					this.fDigitsDay = digits;
				}
				this.fAreaList.Add(digits);
			}
			if (this.fAreaList.Count == 0) {
				// A format with no matching runs is rejected here; the DisplayFormat setter
				// catches this and restores the previous format.
				throw new ApplicationException("DisplayFormat が正しくありません。");
			}
		}

		/// <summary>
		/// 表示文字を指定エリアの内容に更新する
		/// 注意：selectionStart, selectionLength は必要な場合以外更新しない
		/// </summary>
		/// <param name="txt">現在の表示文字列</param>
		/// <param name="digits">指定エリア文字数と開始位置</param>
		/// <returns>生成した文字列</returns>
		private string GetDisplayText(string txt, TDigitsInfo digits) {
			if (digits.StartIndex == -1 || digits.Digits <= 0) {
				return txt;
			}
			// Text too short to hold the area is returned unchanged.
			if (txt.Length < digits.StartIndex + digits.Digits) {
				return txt;
			}

			StringBuilder rStr;
			if (txt == "") {
				rStr = new StringBuilder(this.fDispFormat);
			} else {
				rStr = new StringBuilder(txt);
			}
			TFirstSelection digitsArea = digits.Area;
			string displayString;
			switch (digitsArea) {
				case TFirstSelection.Year:
					// The value is fitted to the area width: the right-most digits are kept when
					// it is longer, and it is left-padded with spaces when it is shorter. For
					// example, "2024" in a two-digit area shows "24", and "3" shows " 3".
					displayString = fValue.StrYear.Length >= digits.Digits ?
						fValue.StrYear.Substring(fValue.StrYear.Length - digits.Digits, digits.Digits) :
						fValue.StrYear.PadLeft(digits.Digits, ' ');
					break;
				case TFirstSelection.Month:
					displayString = fValue.StrMonth.Length >= digits.Digits ?
						fValue.StrMonth.Substring(fValue.StrMonth.Length - digits.Digits, digits.Digits) :
						fValue.StrMonth.PadLeft(digits.Digits, ' ');
					break;
				case TFirstSelection.Day:
					displayString = fValue.StrDay.Length >= digits.Digits ?
						fValue.StrDay.Substring(fValue.StrDay.Length - digits.Digits, digits.Digits) :
						fValue.StrDay.PadLeft(digits.Digits, ' ');
					break;
				default:
					return "";
			}
			// Inserting and then removing the same number of characters overwrites the area in
			// place without changing the text length.
			rStr.Insert(digits.StartIndex, displayString);
			rStr.Remove(digits.StartIndex + displayString.Length, digits.Digits);
			return rStr.ToString();
		}

		/// <summary>
		/// 書式文字列の指定エリアを値に置き換えて返す
		/// </summary>
		/// <param name="txt">現在の書式文字列</param>
		/// <param name="digits">指定エリア文字数と開始位置</param>
		/// <returns>生成した文字列</returns>
		private string GetValueString(string txt, TDigitsInfo digits) {
			// This builds a pattern from the area's letter run, such as "(MM){1}", and replaces
			// every occurrence in the text with the value fitted to the width. A run repeated in
			// the format, which SetDigitsInfo skipped as an area, is filled as well.
			if (txt == "" || digits.StartIndex == -1 || digits.Digits <= 0) {
				return txt;
			}
			char mask;
			string valueString;

			TFirstSelection digitsArea = digits.Area;
			switch (digitsArea) {
				case TFirstSelection.Year:
					mask = 'y';
					valueString = fValue.StrYear;
					break;
				case TFirstSelection.Month:
					mask = 'M';
					valueString = fValue.StrMonth;
					break;
				case TFirstSelection.Day:
					mask = 'd';
					valueString = fValue.StrDay;
					break;
				default:
					return txt;
			}
			try {
				string areaString = "";
				areaString = "(" + areaString.PadLeft(digits.Digits, mask) + "){1}";
				string areaValue = valueString.Length >= digits.Digits ?
					valueString.Substring(valueString.Length - digits.Digits, digits.Digits) :
					valueString.PadLeft(digits.Digits, ' ');
				return Regex.Replace(txt, areaString, areaValue);
			} catch {
				return txt;
			}
		}

		/// <summary>
		/// 入力された年を基準年に加えて Value に格納する
		/// </summary>
		/// <param name="fValue">入力された年</param>
		/// <param name="fDigits">年入力エリアの桁数</param>
		private void SetValOfYear(int fValue, int fDigits) {
			// The typed number is added to a base year. With BaseYear 0 and no system year, the
			// stored year is exactly what was typed; RoundDownBaseYear shows a worked case.
			if (this.fBaseYear == -1) {
				this.Value.IntYear = this.GetBaseYearFormSysDate(fDigits) + fValue;
			} else {
				this.Value.IntYear = this.RoundDownBaseYear(fDigits) + fValue;
			}
		}

		/// <summary>
		/// 現在の入力エリアの内容を Value に格納する
		/// </summary>
		private void RefreshCurrValue() {
			string txtVal = "";
			string lastVal = "";
			try {
				// A Value event handler that re-renders sets this back to true. While fChanging is
				// set the handlers skip that step, so the check below does the re-render itself.
				this.fDisplayRefreshed = false;
				switch (this.fCurrDigits.Area) {
					case TFirstSelection.Year:
						txtVal = Text.Substring(this.fCurrDigits.StartIndex, this.fCurrDigits.Digits).Trim();
						lastVal = fValue.StrYear;
						if (txtVal == "") {
							fValue.StrYear = "";
						} else {
							// Convert.ToInt32 throws on inner spaces, such as "2 4" after a single
							// digit is blanked; the catch below turns that into SetDateValueError.
							SetValOfYear(Convert.ToInt32(txtVal), this.fCurrDigits.Digits);
						}
						break;
					case TFirstSelection.Month:
						txtVal = Text.Substring(this.fCurrDigits.StartIndex, this.fCurrDigits.Digits);
						lastVal = fValue.StrMonth;
						fValue.StrMonth = txtVal.Trim();
						break;
					case TFirstSelection.Day:
						txtVal = Text.Substring(this.fCurrDigits.StartIndex, this.fCurrDigits.Digits);
						lastVal = fValue.StrDay;
						fValue.StrDay = txtVal.Trim();
						break;
				}
				//表示が更新されていなければ更新する
				if (!this.fDisplayRefreshed && !txtVal.Equals(lastVal)) {
					this.RefreshDisplayText();
				}
			} catch (Exception ex) {
				// The display is rebuilt from Value before the error event is raised, so handlers
				// see the previous value in the text and the rejected digits are gone.
				this.RefreshDisplayText();
				DateValueErrorEventArgs e = new DateValueErrorEventArgs(ex.Message,
					this.fCurrDigits.Area, txtVal , lastVal);
				this.OnSetDateValueError(e);
				if (!e.Handled) {
					//表示の確定
					SetBaseText(this.GetDisplayText(Text, this.fCurrDigits));
				}
			}
		}

		/// <summary>
		/// 選択範囲内に始まる入力エリアの内容を Value に格納する
		/// </summary>
		private void RefreshSelectedValues() {
			string txtVal = "";
			string lastVal = "";
			TFirstSelection currArea = TFirstSelection.Nil;
			// The selection is read once before committing, so it can be restored after an
			// unhandled error re-renders the text.
			int selStart = this.SelectionStart < 0 ? 0 : this.SelectionStart;
			int selLength = this.SelectionLength < 0 ? 0 : this.SelectionLength;
			try {
				foreach (TDigitsInfo digits in this.fAreaList) {
					if (digits != null && digits.Area != TFirstSelection.Nil &&
						digits.StartIndex >= selStart && selStart + selLength - 1 >= digits.StartIndex) {
						currArea = digits.Area;
						txtVal = Text.Substring(digits.StartIndex, digits.Digits).Trim();
						switch (currArea) {
							case TFirstSelection.Year:
								lastVal = fValue.StrYear;
								if (txtVal == "") {
									fValue.StrYear = "";
								} else {
									SetValOfYear(Convert.ToInt32(txtVal), digits.Digits);
								}
								break;
							case TFirstSelection.Month:
								lastVal = fValue.StrMonth;
								fValue.StrMonth = txtVal;
								break;
							case TFirstSelection.Day:
								lastVal = fValue.StrDay;
								fValue.StrDay = txtVal;
								break;
						}
					}
				}
			}catch (Exception ex) {
				DateValueErrorEventArgs e = new DateValueErrorEventArgs(ex.Message,
					currArea, txtVal, lastVal);
				this.OnSetDateValueError(e);
				if (!e.Handled) {
					this.RefreshDisplayText();
					base.SelectionStart = selStart;
					base.SelectionLength = selLength;
				}
			}
		}

		/// <summary>
		/// ユーザーがカーソルを動かした後なら、カレント入力エリアをカーソル位置に合わせる
		/// </summary>
		private void SyncCurrPosWithUserSelection() {
			// This consumes the flag, so repeated edits without a selection change keep using the
			// tracked position.
			if (this.fByUserInput) {
				this.SetCurrPosToCaretPos();
				this.fByUserInput = false;
			}
		}
		#endregion プライベート メソッド

		#region ウィンドウメッセージ処理
		/// <summary>
		/// WM_MOUSEACTIVATE
		/// </summary>
		/// <param name="m"></param>
		private void WndProcMouseActivate(ref Message m) {
			// Mouse activation is passed straight to the base.
			base.WndProc(ref m);
		}
		/// <summary>
		/// ペーストが押下されたとき
		/// </summary>
		/// <param name="m"></param>
		private void WndProcPaste(ref Message m) {
			// The base is not called, so the native edit control never inserts the clipboard text
			// itself.
			Paste();
		}
		/// <summary>
		/// カットが押下されたとき
		/// </summary>
		/// <param name="m"></param>
		private void WndProcCut(ref Message m) {
			Cut();
		}
		/// <summary>
		///	クリアが押下されたとき
		/// </summary>
		/// <param name="m"></param>
		private void WndProcClear(ref Message m) {
			// The native clear runs first, then the whole date is emptied and the caret reset.
			base.WndProc(ref m);
			SetDateValue("");
		}
		/// <summary>
		///	アンドゥ押下されたとき
		/// </summary>
		/// <param name="m"></param>
		private void WndProcUndo(ref Message m) {
			// After the native undo restores earlier text, that whole text is parsed as a date;
			// parse failures are swallowed.
			base.WndProc(ref m);

			try {
				Value.StrDate = base.Text;
			}catch{
			}
		}
		/// <summary>
		/// テキストが設定されたとき
		/// 設定された文字列を日付として Value に取り込む
		/// </summary>
		/// <param name="m"></param>
		private void WndProcSetText(ref Message m) {
			// The base applies the text first. Only when there is a parent and the write did not
			// come from the control's own rendering is the raw string parsed. A parse failure
			// clears the date. The re-render that follows runs with fRefreshDisplay false, so it
			// does not come back here.
			base.WndProc(ref m);
			if (this.Parent != null && this.fRefreshDisplay) {
				try {
					Value.StrDate = Marshal.PtrToStringAuto(m.LParam);
				}catch{
					Value.StrDate = "";
				}
				SetCaretStartPos();
			}
		}
		#endregion ウィンドウメッセージ処理
		#region 日付を当てる
		/// <summary>
		/// 日付文字列を Value にセットする
		/// </summary>
		/// <param name="strDate"></param>
		private void SetDateValue(string strDate) {
			// The whole string is parsed by Value, whose events re-render the text, and then the
			// caret returns to the preferred area.
			Value.StrDate = strDate;
			SetCaretStartPos();
		}

		/// <summary>
		/// ペーストの挙動
		/// </summary>
		/// <param name="fValue"></param>
		private void PasteCurrArea(string fValue) {
			SelectCurrArea();
			// The pasted text is fitted to the area width: a longer string keeps its first
			// characters, and a shorter one is zero-padded. For example, "5" into MM becomes "05",
			// and "2024" into MM becomes "20". The year is stored without BaseYear.
			if (fValue.Length > this.fCurrDigits.Digits) {
				fValue = fValue.Substring(0, this.fCurrDigits.Digits);
			} else if (fValue.Length < this.fCurrDigits.Digits) {
				fValue = fValue.PadLeft(this.fCurrDigits.Digits, '0');
			}
			switch (this.fCurrDigits.Area) {
				case TFirstSelection.Year:
					Value.StrYear = fValue;
					break;
				case TFirstSelection.Month:
					Value.StrMonth = fValue;
					break;
				case TFirstSelection.Day:
					Value.StrDay = fValue;
					break;
				// When the area has no kind, the text is ignored and the caret stays on the
				// selected area.
				default:
					return;
			}
			//再入力に備えて
			AreaNext(false); 
		}
		#endregion 日付を当てる
	}
}
