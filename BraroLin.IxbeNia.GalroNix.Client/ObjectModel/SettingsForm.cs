/*
 * Edits program settings on a tabbed form. SettingsForm_Load copies values from the
 * Settings.Instance singleton, AppModel's weight-code masks and the reader's supported symbologies
 * into the controls. okButton_Click writes them back, checking some inputs on the way, then calls
 * Save and Reload and closes. CheckedChanged and CheckStateChanged handlers keep dependent
 * controls enabled in step, so a mode radio governs the price-edit box, and that box governs the
 * price-after-scan box. Printer formats, substitutes and captured hotkeys wait in private fields
 * until OK. Cancel and Escape call Reload instead of Save, and an InputPanel handler shrinks the
 * tabs while the soft keyboard is up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;

using log4net;

using Microsoft.WindowsCE.Forms;

using BraroLin.Barcode;
using BraroLin.IxbeNia.GalroNix.Client.CustomControls;
using BraroLin.Common.Translation;
using BraroLin.Drawing;
using BraroLin.Terminal.Hardware;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
  /// <summary>
  /// Описывает форму меню Настроек программы.
  /// </summary>
  internal class SettingsForm : Form
  {
    #region Поля

    /// <summary>
    /// Logger used only when moving the database file fails in okButton_Click.
    /// </summary>
    private ILog _log = LogManager.GetLogger("SettingsForm");

    /// <summary>
    /// Модель представления.
    /// </summary>
    private AppModel _Model;

    /// <summary>
    /// Format file names and substitute arrays for both printer types are copied from Settings in
    /// Load and replaced only when a format dialog returns OK. They are written back in
    /// okButton_Click, so the stored settings keep their old values until then.
    /// </summary>
    private string _priceTagFormatFileNameZebra;
    private string[] _priceTagSubstitutes;
    private string _labelFormatFileNameZebra;
    private string[] _labelSubstitutes;
    private string _priceTagFormatFileNameTspl;
    private string _labelFormatFileNameTspl;
    /// <summary>
    /// Raw key code for the camera hotkey, as captured in SettingsForm_KeyDown. It is shown through
    /// GetHotKeyString and saved on OK.
    /// </summary>
    private int _cameraHotKey;
    /// <summary>
    /// Raw key code for the quantity hotkey. Zero means no key, and okButton_Click also saves zero
    /// whenever chkQtyEnterHotkey is off, whatever this field holds.
    /// </summary>
    private int _qtyEnterHotkey;
    /// <summary>
    /// Soft keyboard object created in the constructor and released in SettingsForm_Closing,
    /// outside the components container.
    /// </summary>
    private InputPanel _inputPanel;
    /// <summary>
    /// Height of the strip below the tabs, measured the first time the soft keyboard appears and
    /// reused to restore the layout. Zero means not measured yet.
    /// </summary>
    private int _tabsBottomSpace;

    #endregion

    #region Флаги

    /// <summary>
    /// Показывает, менялись ли маски.
    /// </summary>
    private bool _WeightcodeMasksChanged;

    #endregion

    #region Элементы управления

    private System.ComponentModel.IContainer components;
    private TabControl tabControl;
    private TabPage modeTabPage;
    private RadioButton radBarcodeNameQtyPrice;
    private RadioButton radBarcodeNameQty;
    private RadioButton radBarcodeNameTotal;
    private RadioButton radBarcodeQty;
    private RadioButton radBarcode;
    private RadioButton radCellBarcodeNameQty;
    private RadioButton radRevaluation;
    private TabPage maskTabPage;
    private ListBox maskListBox;
    private TextBox maskTextBox;
    private Button addMaskButton;
    private Button deleteMaskButton;
    private RadioButton radPartNumbers;
    private TabPage commonTabPage;
    private RadioButton radBarcodeNotFoundAdd;
    private RadioButton radBarcodeNotFoundWarn;
    private Label label1;
    private CheckBox autoSelectCheckBox;
    private TextBox txtWiFiConnectionHost;
    private Label label2;
    private TabPage tabFile;
    private Label label3;
    private ComboBox cmbQuotingMode;
    private Label label4;
    private ComboBox cmbFieldDelimiter;
    private RadioButton radBarcodeNotFoundIgnore;
    private ComboBox cmbCodePage;
    private Label label5;
    private CheckBox chkAllowEditPrice;
    private TabPage tabPrinting;
    private Label label7;
    private RadioButton radUseComPort;
    private RadioButton radConnectByBT;
    private Button btnFindPrinter;
    private TextBox txtPrinterAddress;
    private TextBox txtPrinterCOMPort;
    private TextBox txtPrinterLineMaxLen;
    private CheckBox chkPrinterSplitOnWordBoundary;
    private CheckBox chkAutoCommitRecord;
    private TabPage tabView;
    private NumericUpDown udNameFontSize;
    private Label label13;
    private ComboBox cmbNameFontName;
    private CheckBox chkNameFontBold;
    private TabPage languagePage;
    private RadioButton radEnglish;
    private RadioButton radLatvian;
    private RadioButton radRussian;
    private Label label12;
    private Button btnLabelSettings;
    private Button btnPriceTagSettings;
    private CheckBox chkAllowSurplus;
    private CheckBox chkPrintMultipleCopies;
    private Button cancelButton;
    private Button okButton;
    private ComboBox cmbPrinterType;
    private Label label6;
    private TabPage tabCamera;
    private TextBox txtCameraHotKey;
    private Label lblCameraHotKey;
    private ComboBox cmbPhotoSize;
    private Label lblPhotoSize;
    private TabPage tabMisc;
    private Label lblQtyEnterHotkey;
    private TextBox txtQtyEnterHotkey;
    private CheckBox chkQtyEnterHotkey;
    private CheckBox chkActivatePriceFieldAfterScanning;
    private CheckBox chkReplaceOctothorpWithComma;
    private CheckBox chkConsolidateSingleEvents;
    private CheckBox chkOnlySound;
    private CheckBox chkSearchForStartLine;
    private CheckBox chkProhibitionChangeGoods;
    private Button btnOtherPath;
    private TextBox txtOtherPath;
    private RadioButton radOtherPath;
    private RadioButton radFlashDisk;
    private RadioButton radProgramFolder;
    private Label lblDbLocation;
    private TabPage tabBarcodeTypes;
    private Panel BarcodesPanel;
    private Label DefaultLabel;
    private Label DisableLabel;
    private Label EnableLabel;
    private Label BarcodeLabel;
    private Label DisplayDocumentTitleTypeLabel;
    private ComboBox DisplayDocumentTitleTypeComboBox;
    private ComboBox Gs1ModeComboBox;

    #endregion

    /// <summary>
    /// InitializeComponent has to run first, because MaximizeWindow, the InputPanel hookup,
    /// translation and font setup all work on the controls it creates. Values are not loaded here
    /// but in SettingsForm_Load.
    /// </summary>
    public SettingsForm(AppModel model)
    {
      _Model = model;
      InitializeComponent();
      Program.MaximizeWindow(this);

      // The handler is attached before the form is shown, so the first appearance of the keyboard
      // already resizes the tabs.
      _inputPanel = new InputPanel();
      _inputPanel.EnabledChanged += InputPanel_EnabledChanged;

      // переводим элементы управления
      TranslationTools.TranslateForm(this, new Control[] {radRussian, radLatvian, radEnglish, cmbFieldDelimiter});
      // Called last, after the control texts have been translated.
      FontCache.SetFontDeep(this);
    }

    /// <summary>
    /// Срабатывает перед отображением формы и инициализирует загрузку исходных значений.
    /// </summary>
    /// <param name="sender">Источник. </param>
    /// <param name="e">Аргументы события.</param>
    private void SettingsForm_Load(object sender, EventArgs e)
    {
      // Load only reads this shared instance. Nothing is written to it until OK is pressed.
      var settings = Settings.Instance;
      // эти элементы должны отображаться в несколько строк
      SetMultiline(radBarcodeNameQtyPrice);
      SetMultiline(radCellBarcodeNameQty);
      SetMultiline(chkAutoCommitRecord);

      // заполняем поля
      autoSelectCheckBox.Checked = settings.AutoSelectDocument;

      // A mode not covered here throws, and the form does not open.
      switch (settings.Mode)
      {
        // radBarcode is already checked by the designer, so selecting it here raises no
        // CheckedChanged. Every other case does, and radMode_CheckedChanged then runs
        // ChkAllowEditPriceSetEnableAndCheck. The explicit call further down covers the default
        // case.
        case Modes.Barcode:
          radBarcode.Checked = true;
          break;
        case Modes.BarcodeQuantity:
          radBarcodeQty.Checked = true;
          break;
        case Modes.BarcodeNameTotal:
          radBarcodeNameTotal.Checked = true;
          break;
        case Modes.BarcodeNameQuantity:
          radBarcodeNameQty.Checked = true;
          break;
        case Modes.BarcodeNameQuantityPrice:
          radBarcodeNameQtyPrice.Checked = true;
          break;
        case Modes.CellBarcodeNameQuantity:
          radCellBarcodeNameQty.Checked = true;
          break;
        case Modes.PartNumbers:
          radPartNumbers.Checked = true;
          break;
        case Modes.Revaluation:
          radRevaluation.Checked = true;
          break;
        default:
          throw new ApplicationException("Неопределенный режим работы!");
      }

      // radBarcodeNotFoundWarn is the designer default, so ErrorMessage raises no event and
      // chkOnlySound keeps its enabled default. The other two values check another radio, and
      // radBarcodeNotFound_CheckedChanged then disables chkOnlySound.
      switch (settings.BarcodeNotFoundBehavior)
      {
        case BarcodeNotFoundBehaviorTypes.AddBarcodeToDB:
          radBarcodeNotFoundAdd.Checked = true;
          break;
        case BarcodeNotFoundBehaviorTypes.ErrorMessage:
          radBarcodeNotFoundWarn.Checked = true;
          break;
        case BarcodeNotFoundBehaviorTypes.IgnoreUnknownNotifyKnown:
          radBarcodeNotFoundIgnore.Checked = true;
          break;
        default:
          throw new ApplicationException("Неизвестное поведение в случае отсутствия штрихкода!");
      }

      // The stored flag is shown even when the box ends up disabled. okButton_Click saves Checked
      // without looking at Enabled.
      chkOnlySound.Checked = settings.OnlySound;
      chkAllowSurplus.Checked = settings.AllowSurplus;

      // Only Load fills the list this way, and _WeightcodeMasksChanged stays false. Opening the
      // form and pressing OK without edits therefore leaves the stored masks alone.
      foreach (var mask in _Model.GetWeightcodeMasks())
      {
        maskListBox.Items.Add(mask);
      }

      // The host is shown and later saved as free text. No format check is made on it.
      txtWiFiConnectionHost.Text = settings.WiFiConnectionHost;

      // файл
      {
        var stringDelimiter = settings.FieldDelimiter;
        // A tab delimiter is shown as the two characters backslash and t, because a real tab
        // cannot be typed into the combo box. okButton_Click converts it back, so a stored tab
        // appears as \t and saving \t stores a tab again.
        stringDelimiter = stringDelimiter.Replace("\t", "\\t");
        cmbFieldDelimiter.Text = stringDelimiter;
        // The selected index is the enum value cast to int. The five strings in cmbQuotingMode
        // must therefore stay in the same order as the QuotingMode values.
        cmbQuotingMode.SelectedIndex = (int) settings.QuotingMode;
        // Four fixed code pages. ValueMember makes SelectedValue the int code page that
        // okButton_Click casts back, and DisplayMember supplies the visible text.
        var codePages = new List<CodePageItem>();
        codePages.Add(new CodePageItem() {CodePage = 866, DisplayName = "DOS (866)"});
        codePages.Add(new CodePageItem() {CodePage = 1251, DisplayName = "Windows (1251)"});
        codePages.Add(new CodePageItem() {CodePage = 1257, DisplayName = "Windows (1257)"});
        codePages.Add(new CodePageItem() {CodePage = 20866, DisplayName = "KOI8-R"});

        cmbCodePage.DataSource = codePages;
        cmbCodePage.ValueMember = "CodePage";
        cmbCodePage.DisplayMember = "DisplayName";
        cmbCodePage.SelectedValue = settings.FileExchangeCodePage;
      }

      chkAutoCommitRecord.Checked = settings.AutoCommitRecord;
      chkConsolidateSingleEvents.Checked = settings.ConsolidateSingleEvents;
      // The Enabled state is set here as well, because the CheckStateChanged handlers may not run
      // when the loaded value equals the designer default.
      chkConsolidateSingleEvents.Enabled = chkAutoCommitRecord.Checked;
      // Sets chkAllowEditPrice from the stored mode and flag. This matters when no mode radio
      // raised an event above. The next two lines then set the price-after-scan box directly from
      // the result.
      ChkAllowEditPriceSetEnableAndCheck(settings.Mode, settings.AllowPriceEdit);
      chkActivatePriceFieldAfterScanning.Checked = settings.ActivatePriceFieldAfterScanning;
      chkActivatePriceFieldAfterScanning.Enabled = chkAllowEditPrice.Checked;

      // radConnectByBT is the designer default. Checking radUseComPort raises
      // radPrinterConnection_CheckedChanged, which enables the port box and disables the Bluetooth
      // fields. When Bluetooth stays selected, no event fires and the designer states apply, with
      // the port box disabled.
      radUseComPort.Checked = settings.PrinterConnectionMode == PrinterConnectionMode.FixedCOMPort;
      radConnectByBT.Checked = settings.PrinterConnectionMode == PrinterConnectionMode.ConnectViaBluetooth;
      txtPrinterAddress.Text = settings.PrinterBluetoothAddress;
      // The port number is shown as decimal text. Whatever the user types here is parsed and
      // checked only on OK or by the format buttons.
      txtPrinterCOMPort.Text = settings.PrinterCOMPort.ToString();
      txtPrinterLineMaxLen.Text = settings.PrinterMaxLineLen.ToString();
      chkPrinterSplitOnWordBoundary.Checked = settings.PrinterSplitOnWordBoundary;
      chkPrintMultipleCopies.Checked = settings.PrintMultipleCopies;

      // Working copies for the format dialogs. The format buttons change only these fields.
      _priceTagFormatFileNameZebra = settings.PriceTagFormat;
      _priceTagSubstitutes = settings.PriceTagSubstitutes;
      _labelFormatFileNameZebra = settings.LabelFormat;
      _labelSubstitutes = settings.LabelSubstitutes;
      _priceTagFormatFileNameTspl = settings.PriceTagFileNameTSPL;
      _labelFormatFileNameTspl = settings.LabelFileNameTSPL;

      cmbPrinterType.Items.Clear();
      // Each item pairs a shown name with a PrinterType. The format buttons and OK read the type
      // back from SelectedItem.
      cmbPrinterType.Items.Add(new PrinterTypeItem() {Name = "Zebra (CPCL)", PrinterType = PrinterType.ZebraCPCL});
      cmbPrinterType.Items.Add(new PrinterTypeItem() {Name = "TSC (TSPL)", PrinterType = PrinterType.TSC_TSPL2});
      // The item is chosen by matching its PrinterType, because the combo holds item objects, not
      // enum values.
      foreach (PrinterTypeItem item in cmbPrinterType.Items)
      {
        if (item.PrinterType == Settings.Instance.PrinterType)
        {
          cmbPrinterType.SelectedItem = item;
          break;
        }
      }

      // Вид
      {
        // Every installed font family name is listed. The stored name must match one exactly for
        // IndexOf to find it.
        foreach (var fontFamily in new InstalledFontCollection().Families)
        {
          cmbNameFontName.Items.Add(fontFamily.Name);
        }

        // IndexOf returns -1 when the saved font is not installed. Nothing is selected then, and
        // okButton_Click keeps the old NameFontName.
        var nameFontIndex = cmbNameFontName.Items.IndexOf(settings.NameFontName);
        if (nameFontIndex >= 0)
        {
          cmbNameFontName.SelectedIndex = nameFontIndex;
        }

        // The value must lie within the 1 to 72 range set in the designer. Outside that range
        // NumericUpDown throws on this assignment.
        udNameFontSize.Value = settings.NameFontSize;
        chkNameFontBold.Checked = settings.NameFontBold;

        // Two display choices, selected by comparing DocumentTitleType in the same way as the
        // printer type.
        DisplayDocumentTitleTypeComboBox.Items.Add(new DocumentTitleTypeItem("Название документа полностью", DisplayDocumentTitleType.FullDocumentTitle));
        DisplayDocumentTitleTypeComboBox.Items.Add(new DocumentTitleTypeItem("Только номер документа", DisplayDocumentTitleType.DocumentNumberOnly));
        foreach (DocumentTitleTypeItem item in DisplayDocumentTitleTypeComboBox.Items)
        {
          if (item.DocumentTitleType == Settings.Instance.DisplayDocumentTitleType)
          {
            DisplayDocumentTitleTypeComboBox.SelectedItem = item;
            break;
          }
        }
      }

      // Язык
      {
        // If the stored language is none of ru, en or lv, all three radios end up cleared.
        // language then stays null on OK, and the stored value is left unchanged.
        radRussian.Checked = settings.Language == "ru";
        radEnglish.Checked = settings.Language == "en";
        radLatvian.Checked = settings.Language == "lv";
      }

      // Камера
      {
        // The key code stays in _cameraHotKey, and the text box only shows its name.
        _cameraHotKey = settings.CameraHotKey;
        txtCameraHotKey.Text = GetHotKeyString(_cameraHotKey);
        // The box is ReadOnly in the designer. Its background is set to the normal window colour.
        txtCameraHotKey.BackColor = SystemColors.Window;
        // Eight preset resolutions, largest first. Each Description appears in the combo through
        // PhotoSizeItem.ToString.
        var photoSizes = new List<PhotoSizeItem>(new PhotoSizeItem[]
        {
          new PhotoSizeItem {Size = new Size(2048, 1536), Description = "2048 x 1536  (3 Mpx, 4:3)"},
          new PhotoSizeItem {Size = new Size(1600, 1200), Description = "1600 x 1200  (1.9 Mpx, 4:3)"},
          new PhotoSizeItem {Size = new Size(1280, 960), Description = "1280 x 960  (1.2 Mpx, 4:3)"},
          new PhotoSizeItem {Size = new Size(1280, 720), Description = "1280 x 720  (0.9 Mpx, 16:9)"},
          new PhotoSizeItem {Size = new Size(1024, 768), Description = "1024 x 768  (0.75 Mpx, 4:3)"},
          new PhotoSizeItem {Size = new Size(960, 640), Description = "960 x 640  (0.6 Mpx, 3:2)"},
          new PhotoSizeItem {Size = new Size(640, 480), Description = "640 x 480  (0.3 Mpx, 4:3)"},
          new PhotoSizeItem {Size = new Size(320, 240), Description = "320 x 240  (0.075 Mpx, 4:3)"}
        });
        // Size compares by value, so a saved size that matches one of the listed resolutions finds
        // its entry.
        var selectedPhotoSize = photoSizes.Find(x => x.Size == settings.PhotoSize);
        // A stored size that matches no preset gets its own item at the end. For example, a saved
        // 800 x 600 adds an entry "800 x 600" after 320 x 240, so OK saves the same size back.
        if (selectedPhotoSize == null)
        {
          selectedPhotoSize = new PhotoSizeItem()
          {
            Size = settings.PhotoSize,
            Description = string.Format("{0} x {1}", settings.PhotoSize.Width, settings.PhotoSize.Height)
          };
          photoSizes.Add(selectedPhotoSize);
        }
        // SelectedItem is set after DataSource so that the item is looked up in the bound list.
        cmbPhotoSize.DataSource = photoSizes;
        cmbPhotoSize.SelectedItem = selectedPhotoSize;

        // если у устройства нет камеры -- удаляем закладку с камерой
        if (!SystemInfo.CameraPresent)
        {
          // IndexOf always finds the camera tab, because InitializeComponent adds it. After the
          // removal, the first tab is selected again.
          tabControl.TabPages.RemoveAt(tabControl.TabPages.IndexOf(tabCamera));
        }

        // Selects the first tab after the camera tab may have been removed.
        tabControl.SelectedIndex = 0;
      }

      // Штрихкоды
      {
        // Layout is suspended while the panels are added so that the panel is not laid out again
        // after every Add.
        BarcodesPanel.SuspendLayout();
        int row = 0;
        // Every code from 0x01 to 0x68 is tried, but a row is added only for values defined in
        // Symbology that the current reader supports. The row counter advances only for added
        // panels, so there are no gaps on screen. For example, the third added panel sits at y = 2
        // * Height.
        for (var i = 0x01; i <= 0x68; i++)
        {
          if (Enum.IsDefined(typeof (Symbology), i))
          {
            var symbology = (Symbology) i;
            // Support is read from the current reader, so the list of rows can differ from device
            // to device.
            if (BarcodeReader.CurrentReader.Symbologies[symbology].Supported)
            {
              // Each panel is as wide as BarcodesPanel and keeps its own symbology. okButton_Click
              // later calls SaveNewBarcodeState on every one.
              var control = new BarcodeEnablePanel(symbology, BarcodesPanel.Width);
              control.Location = new Point(0, row++*control.Height);
              // BarcodesPanel has AutoScroll on from the designer, so rows below its visible
              // height can be scrolled to.
              BarcodesPanel.Controls.Add(control);
            }
          }
        }
        BarcodesPanel.ResumeLayout();
      }

      // разное
      {
        _qtyEnterHotkey = settings.QtyEnterHotkey;
        // Zero means no quantity hotkey. In that case the checkbox stays at its designer default,
        // off.
        if (_qtyEnterHotkey != 0)
        {
          txtQtyEnterHotkey.Text = GetHotKeyString(_qtyEnterHotkey);
          chkQtyEnterHotkey.Checked = true;
        }
        else
        {
          txtQtyEnterHotkey.Text = string.Empty;
        }
        txtQtyEnterHotkey.BackColor = SystemColors.Window;
        chkReplaceOctothorpWithComma.Checked = settings.ReplaceOctothorpWithComma;
        chkSearchForStartLine.Checked = settings.SearchForStartLine;
        chkProhibitionChangeGoods.Checked = settings.ProhibitionChangeGoods;

        // путь до файла базы данных
        radFlashDisk.Text = string.Format("{0} ({1})", radFlashDisk.Text, settings.ConfigDir);
        // The stored file path is matched as an exact string against the two fixed locations. Any
        // other path counts as "other folder", and only its directory goes into the text box.
        if (settings.DatabaseFile == Path.Combine(Program.AppPath, Settings.Consts.DatabaseFileName))
        {
          radProgramFolder.Checked = true;
        }
        else if (settings.DatabaseFile == Path.Combine(settings.ConfigDir, Settings.Consts.DatabaseFileName))
        {
          radFlashDisk.Checked = true;
        }
        else
        {
          radOtherPath.Checked = true;
          // Path.GetDirectoryName drops the file name, so the text box holds only the folder.
          // okButton_Click appends the database file name again.
          txtOtherPath.Text = Path.GetDirectoryName(settings.DatabaseFile);
        }

        // The same index-to-enum rule applies here: the three items in Gs1ModeComboBox must follow
        // the order of the Gs1Mode values.
        Gs1ModeComboBox.SelectedIndex = (int) settings.Gs1Mode;
      }
    }

    /// <summary>
    /// Устанавливает состояния и значения флагов ввода цен и вводим ли несовпавшие с эталоном данные при сканировании,
    /// в соответствии с значением только что выбранного режима работы
    /// </summary>
    /// <param name="newMode">Выбранный режим работы</param>
    /// <param name="willChecked">Значение флага, если режим допускает изменение цены.</param>
    private void ChkAllowEditPriceSetEnableAndCheck(Modes newMode, bool willChecked)
    {
      // Only the BarcodeNameTotal and BarcodeNameQuantityPrice modes allow price editing. Every
      // other mode forces the box off and disables it. Its CheckStateChanged handler then also
      // disables the "enter price after scanning" box.
      if (newMode == Modes.BarcodeNameTotal || newMode == Modes.BarcodeNameQuantityPrice)
      {
        chkAllowEditPrice.Enabled = true;
        // In every call shown, willChecked is the stored AllowPriceEdit, not the box's current
        // state. If the user clears the box in BarcodeNameTotal, switches to Barcode and then
        // back, the box shows the stored value again.
        chkAllowEditPrice.Checked = willChecked;
      }
      else
      {
        chkAllowEditPrice.Enabled = false;
        chkAllowEditPrice.Checked = false;
      }
    }

    /// <summary>
    /// Событие вызывается при изменении значения переключателей "Режим работы".
    /// Работает только при включении переключателя.
    /// </summary>
    /// <param name="sender">Источник события.</param>
    /// <param name="e">Аргументы события.</param>
    private void radMode_CheckedChanged(object sender, EventArgs e)
    {
      // CheckedChanged fires both for the radio being cleared and for the one being set. Acting
      // only on the checked radio makes the work run once per switch.
      var radio = sender as RadioButton;
      // The handler is wired only to the mode radios, so any other sender throws.
      if (radio != null)
      {
        if (radio.Checked)
        {
          Modes newMode;
          // The radio is identified by its Name string. Renaming a radio in the designer therefore
          // means changing its case label too.
          switch (radio.Name)
          {
            case "radBarcode":
              newMode = Modes.Barcode;
              break;
            case "radBarcodeNameQty":
              newMode = Modes.BarcodeNameQuantity;
              break;
            case "radBarcodeNameQtyPrice":
              newMode = Modes.BarcodeNameQuantityPrice;
              break;
            case "radBarcodeNameTotal":
              newMode = Modes.BarcodeNameTotal;
              break;
            case "radBarcodeQty":
              newMode = Modes.BarcodeQuantity;
              break;
            case "radCellBarcodeNameQty":
              newMode = Modes.CellBarcodeNameQuantity;
              break;
            case "radPartNumbers":
              newMode = Modes.PartNumbers;
              break;
            case "radRevaluation":
              newMode = Modes.Revaluation;
              break;
            default:
              // Every mode radio must be listed here by its Name, and also in the switch in
              // SettingsForm_Load and the chain in okButton_Click. Otherwise this throws.
              throw new Exception();
          }

          // меняем, разрешено ли редактировать цену в отдельном методе
          ChkAllowEditPriceSetEnableAndCheck(newMode, Settings.Instance.AllowPriceEdit);
        }
      }
      else
      {
        throw new Exception();
      }
    }

    /// <summary>
    /// Срабатывает при включении радиокнопочек отвечающих за поведение в случае если штрихкод сканирован, однако в базе его нету
    /// </summary>
    /// <param name="sender">Источник события.</param>
    /// <param name="e">Аргументы события.</param>
    private void radBarcodeNotFound_CheckedChanged(object sender, EventArgs e)
    {
      var radio = sender as RadioButton;
      if (radio != null)
      {
        // chkOnlySound is enabled only by an event from radBarcodeNotFoundWarn while that radio is
        // checked. Every other event from the three radios disables it.
        if (radio.Checked && (radio.Name == "radBarcodeNotFoundWarn"))
        {
          chkOnlySound.Enabled = true;
        }
        else
        {
          chkOnlySound.Enabled = false;
        }
      }
      else
      {
        // Only the three not-found radios are wired to this handler.
        throw new Exception();
      }
    }

    /// <summary>
    /// Событие вызывается при изменении значения переключателей "Расположения БД".
    /// Работает только при включении переключателя.
    /// </summary>
    /// <param name="sender">Источник события.</param>
    /// <param name="e">Аргументы события.</param>
    private void radDbLocation_CheckedChanged(object sender, EventArgs e)
    {
      if (sender is RadioButton)
      {
        // The state is read from radOtherPath, not from the sender. The events for the radio being
        // cleared and for the one being set therefore give the same result.
        if (radOtherPath.Checked)
        {
          txtOtherPath.Enabled = true;
          btnOtherPath.Enabled = true;
        }
        else
        {
          txtOtherPath.Enabled = false;
          btnOtherPath.Enabled = false;
        }
      }
      else
      {
        throw new Exception();
      }
    }

    /// <summary>
    /// Всё написанное в этом методе позволяет изменить вид элементов управления
    /// в соответствии с заданными параметрами API Windows CE. Это важно для 
    /// некоторых контролов, размер которых программно менять проблематично.
    /// </summary>
    /// <param name="control">Ссылка на редактируемый элемент рабочей области.</param>
    private void SetMultiline(Control control)
    {
      // получаем стили
      int style = NativeMethods.GetWindowLong(control.Handle, NativeMethods.Consts.GWL_STYLE);
      // добавляем к стилям флаг мультилайн для контрола
      style |= NativeMethods.Consts.BS_MULTILINE;
      // устанавливаем стили
      NativeMethods.SetWindowLong(control.Handle, NativeMethods.Consts.GWL_STYLE, style);
    }

    /// <summary>
    /// Срабатывает при нажатии кнопки Отмена в меню Настроек. Перечитывает сохранённые настройки и закрывает форму.
    /// </summary>
    /// <param name="sender">Источник. </param>
    /// <param name="e">Аргументы события.</param>
    private void cancelButton_Click(object sender, EventArgs e)
    {
      // An OK press that stopped at a failed check may already have written part of the values
      // into Settings.Instance without saving them. Reload throws those away before the form
      // closes.
      Settings.Instance.Reload();
      Close();
    }

    /// <summary>
    /// Срабатывает при нажатии кнопки ОК в меню Настроек. Проверяет и сохраняет введённые настройки и закрывает форму.
    /// </summary>
    /// <param name="sender">Источник. </param>
    /// <param name="e">Аргументы события.</param>
    private void okButton_Click(object sender, EventArgs e)
    {
      // Values go into this shared instance one group at a time. Nothing reaches storage until
      // Save at the end.
      var settings = Settings.Instance;
      // определяем режим работы
      Modes mode = Modes.Barcode;
      // The mode radios are tested in a fixed order, and the first checked one wins. If none is
      // checked, the method throws.
      if (radBarcode.Checked == true)
      {
        mode = Modes.Barcode;
      }
      else if (radBarcodeQty.Checked == true)
      {
        mode = Modes.BarcodeQuantity;
      }
      else if (radBarcodeNameTotal.Checked == true)
      {
        mode = Modes.BarcodeNameTotal;
      }
      else if (radBarcodeNameQty.Checked == true)
      {
        mode = Modes.BarcodeNameQuantity;
      }
      else if (radBarcodeNameQtyPrice.Checked == true)
      {
        mode = Modes.BarcodeNameQuantityPrice;
      }
      else if (radCellBarcodeNameQty.Checked)
      {
        mode = Modes.CellBarcodeNameQuantity;
      }
      else if (radPartNumbers.Checked)
      {
        mode = Modes.PartNumbers;
      }
      else if (radRevaluation.Checked)
      {
        mode = Modes.Revaluation;
      }
      else
      {
        throw new ApplicationException("Неопределенный режим работы!");
      }

      // Changing the mode clears the whole base right away, before the COM-port, line-length and
      // database-path checks further down. If one of those checks returns, the form stays open
      // with settings.Mode already changed and the base already deleted. Pressing Cancel then
      // rereads the settings, but it cannot restore the base.
      if (mode != settings.Mode)
      {
        DialogResult result =
          MessageBox.Show(
            TranslationTools.Translate("Изменен режим работы и база будет очищена целиком! Вы уверены?"),
            TranslationTools.Translate("Подтверждение"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation,
            MessageBoxDefaultButton.Button2);
        // No is the default button, so an accidental Enter keeps the base. The method then returns
        // with nothing saved, and the form stays open.
        if (result == DialogResult.No)
        {
          return;
        }
        settings.Mode = mode;
        _Model.DeleteBase();
      }

      settings.AllowSurplus = chkAllowSurplus.Checked;
      settings.AutoSelectDocument = autoSelectCheckBox.Checked;
      // Saved as checked even while the box is disabled because another not-found radio is
      // selected.
      settings.OnlySound = chkOnlySound.Checked;

      if (radBarcodeNotFoundWarn.Checked)
      {
        settings.BarcodeNotFoundBehavior = BarcodeNotFoundBehaviorTypes.ErrorMessage;
      }
      else if (radBarcodeNotFoundAdd.Checked)
      {
        settings.BarcodeNotFoundBehavior = BarcodeNotFoundBehaviorTypes.AddBarcodeToDB;
      }
      else if (radBarcodeNotFoundIgnore.Checked)
      {
        settings.BarcodeNotFoundBehavior = BarcodeNotFoundBehaviorTypes.IgnoreUnknownNotifyKnown;
      }
      else
      {
        throw new ApplicationException("Неопределенное поведение при отсутствии штрихкода!");
      }

      settings.AutoCommitRecord = chkAutoCommitRecord.Checked;
      settings.ConsolidateSingleEvents = chkConsolidateSingleEvents.Checked;
      // Saved exactly as typed, including an empty string.
      settings.WiFiConnectionHost = txtWiFiConnectionHost.Text;

      // Masks are rewritten only after an add or a delete. All stored masks are then removed, and
      // every list entry is inserted again in list order.
      if (_WeightcodeMasksChanged)
      {
        // Delete-then-insert. An emptied list removes every stored mask and inserts none.
        _Model.DeleteWeightcodeMasks();
        // Items are cast to string as they are read back.
        foreach (string s in maskListBox.Items)
        {
          _Model.InsertWeightcodeMask(s);
        }
      }

      {
        var stringDelimiter = cmbFieldDelimiter.Text;
        // This reverses the conversion done on load: the text \t becomes a real tab character.
        // Other delimiters such as ";" or "," pass through unchanged.
        stringDelimiter = stringDelimiter.Replace("\\t", "\t");
        settings.FieldDelimiter = stringDelimiter;
        settings.ReplaceOctothorpWithComma = chkReplaceOctothorpWithComma.Checked;
        settings.QuotingMode = (QuotingMode) cmbQuotingMode.SelectedIndex;
        // SelectedValue is the CodePage int from the bound CodePageItem list, for example 1251 for
        // the Windows (1251) entry.
        settings.FileExchangeCodePage = (int) cmbCodePage.SelectedValue;
        // For modes other than BarcodeNameTotal and BarcodeNameQuantityPrice the box is forced
        // off, so false is stored.
        settings.AllowPriceEdit = chkAllowEditPrice.Checked;
        settings.ActivatePriceFieldAfterScanning = chkActivatePriceFieldAfterScanning.Checked;

        if (radUseComPort.Checked)
        {
          settings.PrinterConnectionMode = PrinterConnectionMode.FixedCOMPort;
        }
        else if (radConnectByBT.Checked)
        {
          settings.PrinterConnectionMode = PrinterConnectionMode.ConnectViaBluetooth;
        }
        else
        {
          throw new Exception("Тип подключения принтера неопределён.");
        }

        // The address is saved whichever connection mode is chosen, so it is still there if
        // Bluetooth is selected again later.
        settings.PrinterBluetoothAddress = txtPrinterAddress.Text;

        try
        {
          // A negative number, non-numeric text and a number beyond Int32 all end in the catch.
          // The form then stays open without saving.
          var val = Int32.Parse(txtPrinterCOMPort.Text.Trim());
          // Zero passes this check: "0" is stored, while "-1" is rejected.
          if (val < 0)
          {
            throw new Exception();
          }
          else
          {
            settings.PrinterCOMPort = val;
          }
        }
        catch
        {
          MessageBox.Show(TranslationTools.Translate("Введён неверный номер COM-порта."), TranslationTools.Translate("Настройки принтера"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
          return;
        }

        // When no format dialog was opened or accepted, these are the values Load copied, so the
        // stored settings stay as they were.
        settings.PriceTagFormat = _priceTagFormatFileNameZebra;
        settings.PriceTagSubstitutes = _priceTagSubstitutes;
        settings.LabelFormat = _labelFormatFileNameZebra;
        settings.LabelSubstitutes = _labelSubstitutes;

        settings.PriceTagFileNameTSPL = _priceTagFormatFileNameTspl;
        settings.LabelFileNameTSPL = _labelFormatFileNameTspl;

        try
        {
          // The line length must be at least 1. Any other input shows the message and keeps the
          // form open.
          var val = Int32.Parse(txtPrinterLineMaxLen.Text.Trim());
          // For example, "0" and "-5" are rejected, while " 32 " is trimmed and stored as 32.
          if (val <= 0)
          {
            throw new Exception();
          }
          else
          {
            settings.PrinterMaxLineLen = val;
          }
        }
        catch
        {
          MessageBox.Show(TranslationTools.Translate("Введёна неверная длина строки."), TranslationTools.Translate("Настройки принтера"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
          return;
        }

        settings.PrinterSplitOnWordBoundary = chkPrinterSplitOnWordBoundary.Checked;
        settings.PrintMultipleCopies = chkPrintMultipleCopies.Checked;
        // The printer type comes from the combo item, which holds the enum value beside its
        // display name.
        settings.PrinterType = ((PrinterTypeItem) cmbPrinterType.SelectedItem).PrinterType;
        // This runs after PrinterType and the format files have been assigned, so the check sees
        // the new printer values. It only warns: the save goes on.
        if (settings.Mode == Modes.Revaluation && !settings.PrinterIsSetUpForPriceTag)
        {
          // Уже не возможно отменить изменения регистров и записей в БД (((
          MessageBox.Show("Для работы в режиме \"Переоценка\" необходимо настроить принтер!");
        }
      }
      {
        if (cmbNameFontName.SelectedItem != null)
        {
          settings.NameFontName = (string) cmbNameFontName.SelectedItem;
        }
        // The decimal value is cast to int. The designer limits it to whole steps from 1 to 72.
        settings.NameFontSize = (int) udNameFontSize.Value;
        settings.NameFontBold = chkNameFontBold.Checked;
        settings.DisplayDocumentTitleType = ((DocumentTitleTypeItem) DisplayDocumentTitleTypeComboBox.SelectedItem).DocumentTitleType;
      }
      {
        settings.CameraHotKey = _cameraHotKey;
        // The selected item may be the extra entry that Load added for a non-preset size.
        settings.PhotoSize = ((PhotoSizeItem) cmbPhotoSize.SelectedItem).Size;
      }
      {
        // Zero is stored when the checkbox is off, matching the rule the load code reads back.
        settings.QtyEnterHotkey = chkQtyEnterHotkey.Checked ? _qtyEnterHotkey : 0;
        settings.SearchForStartLine = chkSearchForStartLine.Checked;
        settings.ProhibitionChangeGoods = chkProhibitionChangeGoods.Checked;
      }

      // Язык
      {
        string language = null, newLanguageName = null;
        // If several radios were checked, the later test would win. Only one is normally checked
        // because they share a container.
        if (radRussian.Checked)
        {
          language = "ru";
          newLanguageName = radRussian.Text;
        }
        if (radEnglish.Checked)
        {
          language = "en";
          newLanguageName = radEnglish.Text;
        }
        if (radLatvian.Checked)
        {
          language = "lv";
          newLanguageName = radLatvian.Text;
        }

        // The new language takes effect only after a restart, so the message names the chosen
        // language using the radio's own text.
        if (!String.IsNullOrEmpty(language) && settings.Language != language)
        {
          // The new code is written only when it differs from the stored one. Confirming the
          // language that is already set shows no restart message.
          settings.Language = language;
          MessageBox.Show(String.Format(TranslationTools.Translate("Для смены языка на {0} перезапустите программу."), 
            newLanguageName), Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }
      }

      // Штрихкоды
      {
        // Every child of BarcodesPanel is treated as a BarcodeEnablePanel, because the load code
        // adds nothing else to it.
        foreach (var control in BarcodesPanel.Controls)
        {
          (control as BarcodeEnablePanel).SaveNewBarcodeState();
        }
      }

      // путь до файла базы данных
      {
        string newPath;
        // The chosen folder is combined below with the fixed database file name. This matches how
        // Load recognised the two fixed locations.
        if (radProgramFolder.Checked)
        {
          newPath = Program.AppPath;
        }
        else if (radFlashDisk.Checked)
        {
          newPath = settings.ConfigDir;
        }
        else
        {
          // The text may have been typed or filled in by OnBtnOtherPath_Click.
          newPath = txtOtherPath.Text;
          // Only the "other folder" choice is checked for existence. The program folder and
          // ConfigDir are used as they are.
          if (!Directory.Exists(newPath))
          {
            MessageBox.Show("Неверно указан путь хранения БД!");
            return;
          }
        }
        // The move runs only when the combined target path differs from the stored one. For
        // example, choosing the program folder when the file already sits at AppPath plus the
        // database file name does nothing.
        if (settings.DatabaseFile != Path.Combine(newPath, Settings.Consts.DatabaseFileName))
        {
          try
          {
            // The connection is closed first so that the database file is not held open while
            // File.Move runs. DatabaseFile changes only after the move succeeds, and
            // RefreshConnectionString then builds the connection string from the new path. If the
            // move throws, DatabaseFile keeps the old location.
            _Model.CloseDataConnection();
            File.Move(settings.DatabaseFile, Path.Combine(newPath, Settings.Consts.DatabaseFileName));
            settings.DatabaseFile = Path.Combine(newPath, Settings.Consts.DatabaseFileName);
            _Model.RefreshConnectionString();
          }
          catch (Exception ex)
          {
            // The user sees the exception text, and the full exception is logged. The form stays
            // open and nothing is saved.
            MessageBox.Show(String.Format("Невозможно переместить БД! {0}", ex.Message));
            _log.Error("Невозможно переместить БД! ", ex);
            return;
          }
        }
      }

      // Gs1Mode is assigned after the database move, so a failed move leaves it unchanged in
      // memory as well.
      settings.Gs1Mode = (Gs1Mode) Gs1ModeComboBox.SelectedIndex;

      // The settings are written once, at the very end, after every check has passed.
      settings.Save();

      // обновление исходных значений
      settings.Reload();

      // Закрываем форму
      Close();
    }

    /// <summary>
    /// Удаляет из списка выбранную маску.
    /// </summary>
    /// <param name="sender">Источник события.</param>
    /// <param name="e">Аргументы события.</param>
    private void deleteMaskButton_Click(object sender, EventArgs e)
    {
      // With nothing selected the button does nothing.
      if (maskListBox.SelectedItem != null)
      {
        DialogResult result =
          MessageBox.Show(TranslationTools.Translate("Удалить маску?"), TranslationTools.Translate("Подтверждение"), MessageBoxButtons.YesNo,
                          MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
        // No is the default button, as for the mode-change prompt.
        if (result == DialogResult.No)
        {
          return;
        }
        maskListBox.Items.Remove(maskListBox.SelectedItem);
        // Marks the list so that OK rewrites all stored masks.
        _WeightcodeMasksChanged = true;
      }
    }

    /// <summary>
    /// Добавляет новый элемент в список.
    /// </summary>
    /// <param name="sender">Источник события.</param>
    /// <param name="e">Аргументы события.</param>
    private void addMaskButton_Click(object sender, EventArgs e)
    {
      // Masks are trimmed and upper-cased before validation, so "  ab" is added as "AB". The list
      // is not checked for duplicates.
      string s = maskTextBox.Text.Trim().ToUpper();
      // The format rules belong to the model's ValidateMask. In both branches the text box keeps
      // what was typed.
      if (_Model.ValidateMask(s))
      {
        maskListBox.Items.Add(s);
        _WeightcodeMasksChanged = true;
      }
      else
      {
        MessageBox.Show(TranslationTools.Translate("Неправильный формат маски!"), TranslationTools.Translate("Ошибка"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
      }
    }

    /// <summary>
    /// Обрабатывает нажатия клавиш на форме.
    /// </summary>
    /// <param name="sender">Источник события.</param>
    /// <param name="e">Аргументы события.</param>
    private void SettingsForm_KeyDown(object sender, KeyEventArgs e)
    {
      // KeyPreview is on, so the form sees every key before the focused control does. While a
      // hotkey box has focus, any key, including Escape, is stored as a raw key code instead of
      // closing the form.
      if (txtCameraHotKey.Focused)
      {
        // KeyCode is stored as a raw int. For example, F1 is stored as 112 and shown as "F1".
        _cameraHotKey = (int) e.KeyCode;
        txtCameraHotKey.Text = GetHotKeyString(_cameraHotKey);
        return;
      }

      if (txtQtyEnterHotkey.Focused)
      {
        // Pressing a key here also checks the box, so the captured key is saved without a separate
        // click.
        _qtyEnterHotkey = (int) e.KeyCode;
        txtQtyEnterHotkey.Text = GetHotKeyString(_qtyEnterHotkey);
        chkQtyEnterHotkey.Checked = true;
        return;
      }

      if (e.KeyCode == Keys.Escape)
      {
        // Escape leaves the form as Cancel does, so values that a stopped OK wrote are thrown away.
        Settings.Instance.Reload();
        Close();
      }
    }

    private void radPrinterConnection_CheckedChanged(object sender, EventArgs e)
    {
      // Both connection radios share this handler. Each line reads the radios' states rather than
      // the sender, so either event leaves the fields consistent.
      txtPrinterCOMPort.Enabled = radUseComPort.Checked;
      txtPrinterAddress.Enabled = radConnectByBT.Checked;
      btnFindPrinter.Enabled = radConnectByBT.Checked;
    }

    private void btnFindPrinter_Click(object sender, EventArgs e)
    {
      // The dialog is disposed when the using block ends. txtPrinterAddress is ReadOnly, so apart
      // from Load, this dialog is the only way the address changes.
      using (var frm = new EnumBluetoothDevicesForm())
      {
        if (frm.ShowDialog() == DialogResult.OK)
        {
          txtPrinterAddress.Text = frm.DeviceAddress;
        }
      }
    }

    private void btnPriceTagSettings_Click(object sender, EventArgs e)
    {
      // The dialog is chosen by the type now in the combo, even if that type has not been saved
      // yet.
      var printerType = ((PrinterTypeItem)cmbPrinterType.SelectedItem).PrinterType;

      // Only the Zebra branch needs a connection for its dialog, so only this branch reads and
      // checks the port box.
      if (printerType == PrinterType.ZebraCPCL)
      {
        string bluetoothAddress = null;
        // For Bluetooth the port stays 0 and the address is passed. For a COM port the address
        // stays null and the parsed port is passed.
        int comPortNumber = 0;
        if (radConnectByBT.Checked)
        {
          bluetoothAddress = txtPrinterAddress.Text;
        }
        else
        {
          // The port is parsed only for the COM-port connection. Zero or less, text or overflow
          // shows the message and opens no format dialog.
          try
          {
            var val = Int32.Parse(txtPrinterCOMPort.Text.Trim());
            // Here zero is rejected as well, so "0" shows the message.
            if (val <= 0)
            {
              throw new Exception();
            }
            else
            {
              comPortNumber = val;
            }
          }
          catch
          {
            MessageBox.Show(TranslationTools.Translate("Введён неверный номер COM-порта."), TranslationTools.Translate("Настройки принтера"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            return;
          }
        }

        // The chosen file and substitutes are kept only in fields. They reach Settings only when
        // OK saves the form.
        using (var frm = new PrintFormatZebraForm(PrintFormatZebraForm.Format.PriceTag, _priceTagFormatFileNameZebra, _priceTagSubstitutes, bluetoothAddress, comPortNumber))
        {
          // On Cancel, the fields keep their previous values.
          if (frm.ShowDialog() == DialogResult.OK)
          {
            _priceTagFormatFileNameZebra = frm.FormatFileName;
            _priceTagSubstitutes = frm.Substitutes;
          }
        }
      }
      else if (printerType == PrinterType.TSC_TSPL2)
      {
        // The TSPL dialog takes only the file name. No substitutes or connection details are
        // passed to it or returned from it.
        using (var frm = new PrintFormatTsplForm(PrintFormatTsplForm.Format.PriceTag, _priceTagFormatFileNameTspl))
        {
          if (frm.ShowDialog() == DialogResult.OK)
          {
            _priceTagFormatFileNameTspl = frm.FormatFileName;
          }
        }
      }
    }

    private void btnLabelSettings_Click(object sender, EventArgs e)
    {
      // Same flow as btnPriceTagSettings_Click, but it uses the label format and the label fields.
      var printerType = ((PrinterTypeItem)cmbPrinterType.SelectedItem).PrinterType;

      if (printerType == PrinterType.ZebraCPCL)
      {
        string bluetoothAddress = null;
        int comPortNumber = 0;
        if (radConnectByBT.Checked)
        {
          bluetoothAddress = txtPrinterAddress.Text;
        }
        else
        {
          // This applies the same port rule as the price-tag button before the label format dialog
          // opens.
          try
          {
            var val = Int32.Parse(txtPrinterCOMPort.Text.Trim());
            if (val <= 0)
            {
              throw new Exception();
            }
            else
            {
              comPortNumber = val;
            }
          }
          catch
          {
            MessageBox.Show(TranslationTools.Translate("Введён неверный номер COM-порта."), TranslationTools.Translate("Настройки принтера"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            return;
          }
        }

        using (var frm = new PrintFormatZebraForm(PrintFormatZebraForm.Format.Label, _labelFormatFileNameZebra, _labelSubstitutes, bluetoothAddress, comPortNumber))
        {
          if (frm.ShowDialog() == DialogResult.OK)
          {
            _labelFormatFileNameZebra = frm.FormatFileName;
            _labelSubstitutes = frm.Substitutes;
          }
        }
      }
      else if (printerType == PrinterType.TSC_TSPL2)
      {
        using (var frm = new PrintFormatTsplForm(PrintFormatTsplForm.Format.Label, _labelFormatFileNameTspl))
        {
          if (frm.ShowDialog() == DialogResult.OK)
          {
            _labelFormatFileNameTspl = frm.FormatFileName;
          }
        }
      }
    }

    private void InputPanel_EnabledChanged(object sender, EventArgs e)
    {
      try
      {
        if (_inputPanel.Enabled)
        {
          // Zero means "not measured yet". The first time the panel opens, the gap below the tabs
          // that holds OK and Cancel is remembered. For example, with a 276-pixel client area and
          // 248-pixel tabs, the gap is 28.
          if (_tabsBottomSpace == 0)
          {
            _tabsBottomSpace = ClientRectangle.Bottom - tabControl.Bottom;
          }
          // The tabs shrink to end 2 pixels above the soft keyboard. For example, with an 80-pixel
          // panel, a 276-pixel client area and the tabs at the top, the height becomes 276 - 0 -
          // 80 - 2 = 194. The buttons are hidden and three pages scroll so their lower fields stay
          // reachable.
          tabControl.Height = ClientRectangle.Bottom - tabControl.Top - _inputPanel.Bounds.Height - 2;
          okButton.Visible = cancelButton.Visible = false;
          modeTabPage.AutoScroll = true;
          commonTabPage.AutoScroll = true;
          tabPrinting.AutoScroll = true;
        }
        else
        {
          // This restores the height from the remembered gap, and the OK and Cancel buttons
          // reappear below the tabs.
          tabControl.Height = ClientRectangle.Bottom - _tabsBottomSpace;
          okButton.Visible = cancelButton.Visible = true;
          modeTabPage.AutoScroll = false;
          commonTabPage.AutoScroll = false;
          tabPrinting.AutoScroll = false;
        }
      }
      catch { }
    }

    private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        // The soft keyboard is hidden on every tab switch. That raises EnabledChanged, which
        // restores the full layout.
        _inputPanel.Enabled = false;
      }
      catch { }
    }

    private void SettingsForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // The InputPanel is created in the constructor, not in components, so it has to be unhooked
      // and released here.
      _inputPanel.EnabledChanged -= InputPanel_EnabledChanged;
      _inputPanel.Dispose();
    }

    /// <summary>
    /// Known key codes are shown by their Keys name. Any other code is shown as its number, so keys
    /// that Keys does not define can still be assigned.
    /// </summary>
    private static string GetHotKeyString(int keycode)
    {
      if (Enum.IsDefined(typeof(Keys), keycode))
      {
        return ((Keys)keycode).ToString();
      }
      else
      {
        return keycode.ToString();
      }
    }

    private void chkQtyEnterHotkey_CheckStateChanged(object sender, EventArgs e)
    {
      // During Load the form is not yet visible, so this return keeps the load code that sets
      // Checked from moving focus. When the box is cleared, only the text is emptied and
      // _qtyEnterHotkey is kept. Checking the box again shows the same key, and okButton_Click
      // saves 0 while the box is off.
      if (!txtQtyEnterHotkey.Visible)
      {
        return;
      }
      if (chkQtyEnterHotkey.Checked)
      {
        if (_qtyEnterHotkey != 0)
        {
          txtQtyEnterHotkey.Text = GetHotKeyString(_qtyEnterHotkey);
        }
        // Focus moves to the hotkey box, so the next key pressed is caught by SettingsForm_KeyDown
        // and stored.
        txtQtyEnterHotkey.Focus();
      }
      else
      {
        txtQtyEnterHotkey.Text = string.Empty;
      }
    }

    private void chkAllowEditPrice_CheckStateChanged(object sender, EventArgs e)
    {
      // Only Enabled follows the price box. The Checked value of the price-after-scan box is left
      // as it is and is still saved on OK.
      chkActivatePriceFieldAfterScanning.Enabled = chkAllowEditPrice.Checked;
    }

    private void chkAutoCommitRecord_CheckStateChanged(object sender, EventArgs e)
    {
      // As with the price box, only Enabled changes. The consolidation flag keeps its checked
      // state and is still saved on OK.
      chkConsolidateSingleEvents.Enabled = chkAutoCommitRecord.Checked;
    }

    private void OnBtnOtherPath_Click(object sender, EventArgs e)
    {
      // Only an OK result replaces the path text. Whether the folder exists is checked later, in
      // okButton_Click.
      using (var frm = new FolderBrowserDialogForm())
      {
        if (frm.ShowDialog() == DialogResult.OK)
        {
          txtOtherPath.Text = frm.SelectedPath;
        }
      }
    }

    /// <summary>
    /// Releases the designer container when disposing is true and the container exists, then lets
    /// Form release the rest.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds every control and tab and hooks up the handlers. Handlers are attached after the
    /// designer's Checked defaults, so radBarcode, radBarcodeNotFoundWarn and radConnectByBT start
    /// checked without raising events. The client area is 238 by 276 pixels with 248-pixel tabs,
    /// which leaves the 28-pixel strip for OK and Cancel that InputPanel_EnabledChanged measures.
    /// KeyPreview lets SettingsForm_KeyDown see every key first.
    /// </summary>
    private void InitializeComponent()
    {
      tabControl = new TabControl();
      languagePage = new TabPage();
      radEnglish = new RadioButton();
      radLatvian = new RadioButton();
      radRussian = new RadioButton();
      modeTabPage = new TabPage();
      chkAllowSurplus = new CheckBox();
      radPartNumbers = new RadioButton();
      radCellBarcodeNameQty = new RadioButton();
      radBarcodeNameQtyPrice = new RadioButton();
      radBarcodeNameQty = new RadioButton();
      radBarcodeNameTotal = new RadioButton();
      radBarcodeQty = new RadioButton();
      radBarcode = new RadioButton();
      radRevaluation = new RadioButton();
      maskTabPage = new TabPage();
      deleteMaskButton = new Button();
      addMaskButton = new Button();
      maskTextBox = new TextBox();
      maskListBox = new ListBox();
      commonTabPage = new TabPage();
      chkOnlySound = new CheckBox();
      chkConsolidateSingleEvents = new CheckBox();
      chkActivatePriceFieldAfterScanning = new CheckBox();
      chkAutoCommitRecord = new CheckBox();
      chkAllowEditPrice = new CheckBox();
      txtWiFiConnectionHost = new TextBox();
      label2 = new Label();
      autoSelectCheckBox = new CheckBox();
      radBarcodeNotFoundIgnore = new RadioButton();
      radBarcodeNotFoundAdd = new RadioButton();
      radBarcodeNotFoundWarn = new RadioButton();
      label1 = new Label();
      tabFile = new TabPage();
      cmbCodePage = new ComboBox();
      label5 = new Label();
      cmbQuotingMode = new ComboBox();
      label4 = new Label();
      label3 = new Label();
      cmbFieldDelimiter = new ComboBox();
      tabPrinting = new TabPage();
      cmbPrinterType = new ComboBox();
      label6 = new Label();
      chkPrintMultipleCopies = new CheckBox();
      btnLabelSettings = new Button();
      btnPriceTagSettings = new Button();
      chkPrinterSplitOnWordBoundary = new CheckBox();
      btnFindPrinter = new Button();
      txtPrinterAddress = new TextBox();
      txtPrinterLineMaxLen = new TextBox();
      txtPrinterCOMPort = new TextBox();
      radConnectByBT = new RadioButton();
      radUseComPort = new RadioButton();
      label7 = new Label();
      tabView = new TabPage();
      DisplayDocumentTitleTypeLabel = new Label();
      DisplayDocumentTitleTypeComboBox = new ComboBox();
      chkNameFontBold = new CheckBox();
      udNameFontSize = new NumericUpDown();
      label12 = new Label();
      label13 = new Label();
      cmbNameFontName = new ComboBox();
      tabCamera = new TabPage();
      cmbPhotoSize = new ComboBox();
      txtCameraHotKey = new TextBox();
      lblPhotoSize = new Label();
      lblCameraHotKey = new Label();
      tabBarcodeTypes = new TabPage();
      DefaultLabel = new Label();
      BarcodesPanel = new Panel();
      DisableLabel = new Label();
      BarcodeLabel = new Label();
      EnableLabel = new Label();
      tabMisc = new TabPage();
      Gs1ModeComboBox = new ComboBox();
      btnOtherPath = new Button();
      txtOtherPath = new TextBox();
      radOtherPath = new RadioButton();
      radFlashDisk = new RadioButton();
      radProgramFolder = new RadioButton();
      lblDbLocation = new Label();
      chkProhibitionChangeGoods = new CheckBox();
      chkSearchForStartLine = new CheckBox();
      chkReplaceOctothorpWithComma = new CheckBox();
      chkQtyEnterHotkey = new CheckBox();
      txtQtyEnterHotkey = new TextBox();
      lblQtyEnterHotkey = new Label();
      cancelButton = new Button();
      okButton = new Button();
      tabControl.SuspendLayout();
      languagePage.SuspendLayout();
      modeTabPage.SuspendLayout();
      maskTabPage.SuspendLayout();
      commonTabPage.SuspendLayout();
      tabFile.SuspendLayout();
      tabPrinting.SuspendLayout();
      tabView.SuspendLayout();
      tabCamera.SuspendLayout();
      tabBarcodeTypes.SuspendLayout();
      tabMisc.SuspendLayout();
      SuspendLayout();
      // 
      // tabControl
      // 
      tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      tabControl.Controls.Add(languagePage);
      tabControl.Controls.Add(modeTabPage);
      tabControl.Controls.Add(maskTabPage);
      tabControl.Controls.Add(commonTabPage);
      tabControl.Controls.Add(tabFile);
      tabControl.Controls.Add(tabPrinting);
      tabControl.Controls.Add(tabView);
      tabControl.Controls.Add(tabCamera);
      tabControl.Controls.Add(tabBarcodeTypes);
      tabControl.Controls.Add(tabMisc);
      tabControl.Location = new Point(0, 0);
      tabControl.Name = "tabControl";
      tabControl.SelectedIndex = 0;
      tabControl.Size = new Size(238, 248);
      tabControl.TabIndex = 0;
      tabControl.SelectedIndexChanged += tabControl_SelectedIndexChanged;
      // 
      // languagePage
      // 
      languagePage.Controls.Add(radEnglish);
      languagePage.Controls.Add(radLatvian);
      languagePage.Controls.Add(radRussian);
      languagePage.Location = new Point(4, 25);
      languagePage.Name = "languagePage";
      languagePage.Size = new Size(230, 219);
      languagePage.Text = "Язык";
      // 
      // radEnglish
      // 
      radEnglish.Checked = true;
      radEnglish.Location = new Point(8, 56);
      radEnglish.Name = "radEnglish";
      radEnglish.Size = new Size(215, 18);
      radEnglish.TabIndex = 0;
      radEnglish.Text = "English";
      // 
      // radLatvian
      // 
      radLatvian.Location = new Point(8, 32);
      radLatvian.Name = "radLatvian";
      radLatvian.Size = new Size(215, 18);
      radLatvian.TabIndex = 0;
      radLatvian.TabStop = false;
      radLatvian.Text = "Latviešu (Latvian)";
      // 
      // radRussian
      // 
      radRussian.Location = new Point(8, 8);
      radRussian.Name = "radRussian";
      radRussian.Size = new Size(215, 18);
      radRussian.TabIndex = 0;
      radRussian.TabStop = false;
      radRussian.Text = "Русский (Russian)";
      // 
      // modeTabPage
      // 
      modeTabPage.Controls.Add(chkAllowSurplus);
      modeTabPage.Controls.Add(radPartNumbers);
      modeTabPage.Controls.Add(radCellBarcodeNameQty);
      modeTabPage.Controls.Add(radBarcodeNameQtyPrice);
      modeTabPage.Controls.Add(radBarcodeNameQty);
      modeTabPage.Controls.Add(radBarcodeNameTotal);
      modeTabPage.Controls.Add(radBarcodeQty);
      modeTabPage.Controls.Add(radBarcode);
      modeTabPage.Controls.Add(radRevaluation);
      modeTabPage.Location = new Point(4, 25);
      modeTabPage.Name = "modeTabPage";
      modeTabPage.Size = new Size(230, 219);
      modeTabPage.Text = "Режимы";
      // 
      // chkAllowSurplus
      // 
      chkAllowSurplus.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      chkAllowSurplus.Location = new Point(2, 193);
      chkAllowSurplus.Name = "chkAllowSurplus";
      chkAllowSurplus.Size = new Size(224, 16);
      chkAllowSurplus.TabIndex = 8;
      chkAllowSurplus.Text = "Разрешить превышение";
      // 
      // radPartNumbers
      // 
      radPartNumbers.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      radPartNumbers.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radPartNumbers.Location = new Point(2, 145);
      radPartNumbers.Name = "radPartNumbers";
      radPartNumbers.Size = new Size(226, 16);
      radPartNumbers.TabIndex = 7;
      radPartNumbers.TabStop = false;
      radPartNumbers.Text = "Серийные номера";
      radPartNumbers.CheckedChanged += radMode_CheckedChanged;
      // 
      // radCellBarcodeNameQty
      // 
      radCellBarcodeNameQty.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      radCellBarcodeNameQty.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radCellBarcodeNameQty.Location = new Point(2, 122);
      radCellBarcodeNameQty.Name = "radCellBarcodeNameQty";
      radCellBarcodeNameQty.Size = new Size(226, 16);
      radCellBarcodeNameQty.TabIndex = 6;
      radCellBarcodeNameQty.TabStop = false;
      radCellBarcodeNameQty.Text = "Код ячейки, штрихкод, наим., кол-во";
      radCellBarcodeNameQty.CheckedChanged += radMode_CheckedChanged;
      // 
      // radBarcodeNameQtyPrice
      // 
      radBarcodeNameQtyPrice.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      radBarcodeNameQtyPrice.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radBarcodeNameQtyPrice.Location = new Point(2, 99);
      radBarcodeNameQtyPrice.Name = "radBarcodeNameQtyPrice";
      radBarcodeNameQtyPrice.Size = new Size(226, 16);
      radBarcodeNameQtyPrice.TabIndex = 5;
      radBarcodeNameQtyPrice.TabStop = false;
      radBarcodeNameQtyPrice.Text = "Штрихкод, наименование, кол-во, цена";
      radBarcodeNameQtyPrice.CheckedChanged += radMode_CheckedChanged;
      // 
      // radBarcodeNameQty
      // 
      radBarcodeNameQty.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      radBarcodeNameQty.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radBarcodeNameQty.Location = new Point(2, 76);
      radBarcodeNameQty.Name = "radBarcodeNameQty";
      radBarcodeNameQty.Size = new Size(226, 16);
      radBarcodeNameQty.TabIndex = 4;
      radBarcodeNameQty.TabStop = false;
      radBarcodeNameQty.Text = "Штрихкод, наименование, количество";
      radBarcodeNameQty.CheckedChanged += radMode_CheckedChanged;
      // 
      // radBarcodeNameTotal
      // 
      radBarcodeNameTotal.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      radBarcodeNameTotal.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radBarcodeNameTotal.Location = new Point(2, 53);
      radBarcodeNameTotal.Name = "radBarcodeNameTotal";
      radBarcodeNameTotal.Size = new Size(226, 16);
      radBarcodeNameTotal.TabIndex = 3;
      radBarcodeNameTotal.TabStop = false;
      radBarcodeNameTotal.Text = "Сбор по документам";
      radBarcodeNameTotal.CheckedChanged += radMode_CheckedChanged;
      // 
      // radBarcodeQty
      // 
      radBarcodeQty.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      radBarcodeQty.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radBarcodeQty.Location = new Point(2, 30);
      radBarcodeQty.Name = "radBarcodeQty";
      radBarcodeQty.Size = new Size(226, 16);
      radBarcodeQty.TabIndex = 2;
      radBarcodeQty.TabStop = false;
      radBarcodeQty.Text = "Штрихкод, количество";
      radBarcodeQty.CheckedChanged += radMode_CheckedChanged;
      // 
      // radBarcode
      // 
      radBarcode.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      radBarcode.Checked = true;
      radBarcode.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radBarcode.Location = new Point(2, 7);
      radBarcode.Name = "radBarcode";
      radBarcode.Size = new Size(226, 16);
      radBarcode.TabIndex = 1;
      radBarcode.Text = "Штрихкод";
      radBarcode.CheckedChanged += radMode_CheckedChanged;
      // 
      // radRevaluation
      // 
      radRevaluation.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      radRevaluation.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radRevaluation.Location = new Point(2, 168);
      radRevaluation.Name = "radRevaluation";
      radRevaluation.Size = new Size(226, 16);
      radRevaluation.TabIndex = 8;
      radRevaluation.TabStop = false;
      radRevaluation.Text = "Переоценка";
      radRevaluation.CheckedChanged += radMode_CheckedChanged;
      // 
      // maskTabPage
      // 
      maskTabPage.Controls.Add(deleteMaskButton);
      maskTabPage.Controls.Add(addMaskButton);
      maskTabPage.Controls.Add(maskTextBox);
      maskTabPage.Controls.Add(maskListBox);
      maskTabPage.Location = new Point(4, 25);
      maskTabPage.Name = "maskTabPage";
      maskTabPage.Size = new Size(230, 219);
      maskTabPage.Text = "Маски";
      // 
      // deleteMaskButton
      // 
      deleteMaskButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      deleteMaskButton.Font = new Font("Tahoma", 8F, FontStyle.Bold);
      deleteMaskButton.Location = new Point(6, 191);
      deleteMaskButton.Name = "deleteMaskButton";
      deleteMaskButton.Size = new Size(220, 21);
      deleteMaskButton.TabIndex = 1;
      deleteMaskButton.Text = "Удалить";
      deleteMaskButton.Click += deleteMaskButton_Click;
      // 
      // addMaskButton
      // 
      addMaskButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      addMaskButton.Font = new Font("Tahoma", 8F, FontStyle.Bold);
      addMaskButton.Location = new Point(6, 167);
      addMaskButton.Name = "addMaskButton";
      addMaskButton.Size = new Size(73, 19);
      addMaskButton.TabIndex = 3;
      addMaskButton.Text = "Добавить:";
      addMaskButton.Click += addMaskButton_Click;
      // 
      // maskTextBox
      // 
      maskTextBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      maskTextBox.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      maskTextBox.Location = new Point(85, 167);
      maskTextBox.Name = "maskTextBox";
      maskTextBox.Size = new Size(141, 19);
      maskTextBox.TabIndex = 0;
      // 
      // maskListBox
      // 
      maskListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      maskListBox.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      maskListBox.Location = new Point(6, 6);
      maskListBox.Name = "maskListBox";
      maskListBox.Size = new Size(220, 145);
      maskListBox.TabIndex = 2;
      // 
      // commonTabPage
      // 
      commonTabPage.Controls.Add(chkOnlySound);
      commonTabPage.Controls.Add(chkConsolidateSingleEvents);
      commonTabPage.Controls.Add(chkActivatePriceFieldAfterScanning);
      commonTabPage.Controls.Add(chkAutoCommitRecord);
      commonTabPage.Controls.Add(chkAllowEditPrice);
      commonTabPage.Controls.Add(txtWiFiConnectionHost);
      commonTabPage.Controls.Add(label2);
      commonTabPage.Controls.Add(autoSelectCheckBox);
      commonTabPage.Controls.Add(radBarcodeNotFoundIgnore);
      commonTabPage.Controls.Add(radBarcodeNotFoundAdd);
      commonTabPage.Controls.Add(radBarcodeNotFoundWarn);
      commonTabPage.Controls.Add(label1);
      commonTabPage.Location = new Point(4, 25);
      commonTabPage.Name = "commonTabPage";
      commonTabPage.Size = new Size(230, 219);
      commonTabPage.Text = "Общие";
      // 
      // chkOnlySound
      // 
      chkOnlySound.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      chkOnlySound.Location = new Point(110, 21);
      chkOnlySound.Name = "chkOnlySound";
      chkOnlySound.Size = new Size(100, 20);
      chkOnlySound.TabIndex = 11;
      chkOnlySound.Text = "Только звук";
      // 
      // chkConsolidateSingleEvents
      // 
      chkConsolidateSingleEvents.Anchor = AnchorStyles.Top;
      chkConsolidateSingleEvents.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      chkConsolidateSingleEvents.Location = new Point(1, 155);
      chkConsolidateSingleEvents.Name = "chkConsolidateSingleEvents";
      chkConsolidateSingleEvents.Size = new Size(224, 16);
      chkConsolidateSingleEvents.TabIndex = 7;
      chkConsolidateSingleEvents.Text = "Объединять одиночные записи";
      // 
      // chkActivatePriceFieldAfterScanning
      // 
      chkActivatePriceFieldAfterScanning.Anchor = AnchorStyles.Top;
      chkActivatePriceFieldAfterScanning.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      chkActivatePriceFieldAfterScanning.Location = new Point(1, 112);
      chkActivatePriceFieldAfterScanning.Name = "chkActivatePriceFieldAfterScanning";
      chkActivatePriceFieldAfterScanning.Size = new Size(224, 16);
      chkActivatePriceFieldAfterScanning.TabIndex = 5;
      chkActivatePriceFieldAfterScanning.Text = "Вводить цену после сканирования ШК";
      // 
      // chkAutoCommitRecord
      // 
      chkAutoCommitRecord.Anchor = AnchorStyles.Top;
      chkAutoCommitRecord.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      chkAutoCommitRecord.Location = new Point(1, 130);
      chkAutoCommitRecord.Name = "chkAutoCommitRecord";
      chkAutoCommitRecord.Size = new Size(220, 23);
      chkAutoCommitRecord.TabIndex = 6;
      chkAutoCommitRecord.Text = "Автоввод записи с количеством 1 после считывания ШК";
      chkAutoCommitRecord.CheckStateChanged += chkAutoCommitRecord_CheckStateChanged;
      // 
      // chkAllowEditPrice
      // 
      chkAllowEditPrice.Anchor = AnchorStyles.Top;
      chkAllowEditPrice.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      chkAllowEditPrice.Location = new Point(1, 95);
      chkAllowEditPrice.Name = "chkAllowEditPrice";
      chkAllowEditPrice.Size = new Size(224, 16);
      chkAllowEditPrice.TabIndex = 4;
      chkAllowEditPrice.Text = "Разрешать изменять цену";
      chkAllowEditPrice.CheckStateChanged += chkAllowEditPrice_CheckStateChanged;
      // 
      // txtWiFiConnectionHost
      // 
      txtWiFiConnectionHost.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      txtWiFiConnectionHost.Location = new Point(2, 189);
      txtWiFiConnectionHost.Name = "txtWiFiConnectionHost";
      txtWiFiConnectionHost.Size = new Size(224, 23);
      txtWiFiConnectionHost.TabIndex = 8;
      // 
      // label2
      // 
      label2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      label2.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      label2.Location = new Point(2, 173);
      label2.Name = "label2";
      label2.Size = new Size(228, 14);
      label2.Text = "Адрес для подключения к серверу:";
      // 
      // autoSelectCheckBox
      // 
      autoSelectCheckBox.Anchor = AnchorStyles.Top;
      autoSelectCheckBox.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      autoSelectCheckBox.Location = new Point(1, 78);
      autoSelectCheckBox.Name = "autoSelectCheckBox";
      autoSelectCheckBox.Size = new Size(220, 16);
      autoSelectCheckBox.TabIndex = 3;
      autoSelectCheckBox.Text = "Автоподбор документа";
      // 
      // radBarcodeNotFoundIgnore
      // 
      radBarcodeNotFoundIgnore.Anchor = AnchorStyles.Top;
      radBarcodeNotFoundIgnore.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radBarcodeNotFoundIgnore.Location = new Point(95, 61);
      radBarcodeNotFoundIgnore.Name = "radBarcodeNotFoundIgnore";
      radBarcodeNotFoundIgnore.Size = new Size(133, 17);
      radBarcodeNotFoundIgnore.TabIndex = 2;
      radBarcodeNotFoundIgnore.TabStop = false;
      radBarcodeNotFoundIgnore.Text = "тихо игнорировать";
      radBarcodeNotFoundIgnore.CheckedChanged += radBarcodeNotFound_CheckedChanged;
      // 
      // radBarcodeNotFoundAdd
      // 
      radBarcodeNotFoundAdd.Anchor = AnchorStyles.Top;
      radBarcodeNotFoundAdd.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radBarcodeNotFoundAdd.Location = new Point(95, 41);
      radBarcodeNotFoundAdd.Name = "radBarcodeNotFoundAdd";
      radBarcodeNotFoundAdd.Size = new Size(133, 17);
      radBarcodeNotFoundAdd.TabIndex = 1;
      radBarcodeNotFoundAdd.TabStop = false;
      radBarcodeNotFoundAdd.Text = "добавить в базу";
      radBarcodeNotFoundAdd.CheckedChanged += radBarcodeNotFound_CheckedChanged;
      // 
      // radBarcodeNotFoundWarn
      // 
      radBarcodeNotFoundWarn.Anchor = AnchorStyles.Top;
      radBarcodeNotFoundWarn.Checked = true;
      radBarcodeNotFoundWarn.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radBarcodeNotFoundWarn.Location = new Point(95, 3);
      radBarcodeNotFoundWarn.Name = "radBarcodeNotFoundWarn";
      radBarcodeNotFoundWarn.Size = new Size(133, 17);
      radBarcodeNotFoundWarn.TabIndex = 0;
      radBarcodeNotFoundWarn.Text = "сообщать об ошибке";
      radBarcodeNotFoundWarn.CheckedChanged += radBarcodeNotFound_CheckedChanged;
      // 
      // label1
      // 
      label1.Anchor = AnchorStyles.Top;
      label1.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      label1.Location = new Point(2, 10);
      label1.Name = "label1";
      label1.Size = new Size(87, 29);
      label1.Text = "Штрихкод не найден:";
      // 
      // tabFile
      // 
      tabFile.Controls.Add(cmbCodePage);
      tabFile.Controls.Add(label5);
      tabFile.Controls.Add(cmbQuotingMode);
      tabFile.Controls.Add(label4);
      tabFile.Controls.Add(label3);
      tabFile.Controls.Add(cmbFieldDelimiter);
      tabFile.Location = new Point(4, 25);
      tabFile.Name = "tabFile";
      tabFile.Size = new Size(230, 219);
      tabFile.Text = "Файл";
      // 
      // cmbCodePage
      // 
      cmbCodePage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      cmbCodePage.Font = new Font("Tahoma", 9F, FontStyle.Regular);
      cmbCodePage.Items.Add("Всегда");
      cmbCodePage.Items.Add("Только строки");
      cmbCodePage.Items.Add("Только непустые строки");
      cmbCodePage.Items.Add("Только строки, содержащие разделитель");
      cmbCodePage.Items.Add("Никогда");
      cmbCodePage.Location = new Point(4, 114);
      cmbCodePage.Name = "cmbCodePage";
      cmbCodePage.Size = new Size(220, 21);
      cmbCodePage.TabIndex = 2;
      // 
      // label5
      // 
      label5.Font = new Font("Tahoma", 9F, FontStyle.Regular);
      label5.Location = new Point(3, 96);
      label5.Name = "label5";
      label5.Size = new Size(200, 17);
      label5.Text = "Кодировка файлов:";
      // 
      // cmbQuotingMode
      // 
      cmbQuotingMode.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      cmbQuotingMode.Font = new Font("Tahoma", 9F, FontStyle.Regular);
      cmbQuotingMode.Items.Add("Всегда");
      cmbQuotingMode.Items.Add("Только строки");
      cmbQuotingMode.Items.Add("Только непустые строки");
      cmbQuotingMode.Items.Add("Только строки, содержащие разделитель");
      cmbQuotingMode.Items.Add("Никогда");
      cmbQuotingMode.Location = new Point(4, 72);
      cmbQuotingMode.Name = "cmbQuotingMode";
      cmbQuotingMode.Size = new Size(220, 21);
      cmbQuotingMode.TabIndex = 1;
      // 
      // label4
      // 
      label4.Font = new Font("Tahoma", 9F, FontStyle.Regular);
      label4.Location = new Point(3, 39);
      label4.Name = "label4";
      label4.Size = new Size(200, 30);
      label4.Text = "Помещать значения в двойные кавычки (например, \"abc\"):";
      // 
      // label3
      // 
      label3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      label3.Font = new Font("Tahoma", 9F, FontStyle.Regular);
      label3.Location = new Point(3, 7);
      label3.Name = "label3";
      label3.Size = new Size(145, 31);
      label3.Text = "Разделитель значений\r\nв текстовом файле:";
      // 
      // cmbFieldDelimiter
      // 
      cmbFieldDelimiter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      cmbFieldDelimiter.DropDownStyle = ComboBoxStyle.DropDown;
      cmbFieldDelimiter.Items.Add(";");
      cmbFieldDelimiter.Items.Add(",");
      cmbFieldDelimiter.Items.Add("\\t");
      cmbFieldDelimiter.Location = new Point(151, 10);
      cmbFieldDelimiter.Name = "cmbFieldDelimiter";
      cmbFieldDelimiter.Size = new Size(73, 23);
      cmbFieldDelimiter.TabIndex = 0;
      // 
      // tabPrinting
      // 
      tabPrinting.AutoScrollMargin = new Size(0, 4);
      tabPrinting.Controls.Add(cmbPrinterType);
      tabPrinting.Controls.Add(label6);
      tabPrinting.Controls.Add(chkPrintMultipleCopies);
      tabPrinting.Controls.Add(btnLabelSettings);
      tabPrinting.Controls.Add(btnPriceTagSettings);
      tabPrinting.Controls.Add(chkPrinterSplitOnWordBoundary);
      tabPrinting.Controls.Add(btnFindPrinter);
      tabPrinting.Controls.Add(txtPrinterAddress);
      tabPrinting.Controls.Add(txtPrinterLineMaxLen);
      tabPrinting.Controls.Add(txtPrinterCOMPort);
      tabPrinting.Controls.Add(radConnectByBT);
      tabPrinting.Controls.Add(radUseComPort);
      tabPrinting.Controls.Add(label7);
      tabPrinting.Location = new Point(4, 25);
      tabPrinting.Name = "tabPrinting";
      tabPrinting.Size = new Size(230, 219);
      tabPrinting.Text = "Печать";
      // 
      // cmbPrinterType
      // 
      cmbPrinterType.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      cmbPrinterType.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      cmbPrinterType.Location = new Point(97, 133);
      cmbPrinterType.Name = "cmbPrinterType";
      cmbPrinterType.Size = new Size(130, 19);
      cmbPrinterType.TabIndex = 8;
      // 
      // label6
      // 
      label6.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      label6.Location = new Point(4, 136);
      label6.Name = "label6";
      label6.Size = new Size(94, 18);
      label6.Text = "Тип принтера:";
      // 
      // chkPrintMultipleCopies
      // 
      chkPrintMultipleCopies.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      chkPrintMultipleCopies.Location = new Point(4, 112);
      chkPrintMultipleCopies.Name = "chkPrintMultipleCopies";
      chkPrintMultipleCopies.Size = new Size(204, 19);
      chkPrintMultipleCopies.TabIndex = 7;
      chkPrintMultipleCopies.Text = "Печатать несколько копий";
      // 
      // btnLabelSettings
      // 
      btnLabelSettings.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      btnLabelSettings.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      btnLabelSettings.Location = new Point(3, 182);
      btnLabelSettings.Name = "btnLabelSettings";
      btnLabelSettings.Size = new Size(224, 24);
      btnLabelSettings.TabIndex = 10;
      btnLabelSettings.Text = "Настройки этикетки";
      btnLabelSettings.Click += btnLabelSettings_Click;
      // 
      // btnPriceTagSettings
      // 
      btnPriceTagSettings.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      btnPriceTagSettings.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      btnPriceTagSettings.Location = new Point(3, 155);
      btnPriceTagSettings.Name = "btnPriceTagSettings";
      btnPriceTagSettings.Size = new Size(224, 24);
      btnPriceTagSettings.TabIndex = 9;
      btnPriceTagSettings.Text = "Настройки ценника";
      btnPriceTagSettings.Click += btnPriceTagSettings_Click;
      // 
      // chkPrinterSplitOnWordBoundary
      // 
      chkPrinterSplitOnWordBoundary.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      chkPrinterSplitOnWordBoundary.Location = new Point(4, 91);
      chkPrinterSplitOnWordBoundary.Name = "chkPrinterSplitOnWordBoundary";
      chkPrinterSplitOnWordBoundary.Size = new Size(204, 19);
      chkPrinterSplitOnWordBoundary.TabIndex = 6;
      chkPrinterSplitOnWordBoundary.Text = "Переносить слова целиком";
      // 
      // btnFindPrinter
      // 
      btnFindPrinter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      btnFindPrinter.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      btnFindPrinter.Location = new Point(149, 43);
      btnFindPrinter.Name = "btnFindPrinter";
      btnFindPrinter.Size = new Size(78, 24);
      btnFindPrinter.TabIndex = 4;
      btnFindPrinter.Text = "Поиск";
      btnFindPrinter.Click += btnFindPrinter_Click;
      // 
      // txtPrinterAddress
      // 
      txtPrinterAddress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      txtPrinterAddress.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      txtPrinterAddress.Location = new Point(25, 46);
      txtPrinterAddress.Name = "txtPrinterAddress";
      txtPrinterAddress.ReadOnly = true;
      txtPrinterAddress.Size = new Size(120, 19);
      txtPrinterAddress.TabIndex = 3;
      // 
      // txtPrinterLineMaxLen
      // 
      txtPrinterLineMaxLen.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      txtPrinterLineMaxLen.Location = new Point(176, 71);
      txtPrinterLineMaxLen.Name = "txtPrinterLineMaxLen";
      txtPrinterLineMaxLen.Size = new Size(33, 19);
      txtPrinterLineMaxLen.TabIndex = 5;
      // 
      // txtPrinterCOMPort
      // 
      txtPrinterCOMPort.Enabled = false;
      txtPrinterCOMPort.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      txtPrinterCOMPort.Location = new Point(176, 3);
      txtPrinterCOMPort.Name = "txtPrinterCOMPort";
      txtPrinterCOMPort.Size = new Size(33, 19);
      txtPrinterCOMPort.TabIndex = 1;
      // 
      // radConnectByBT
      // 
      radConnectByBT.Checked = true;
      radConnectByBT.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radConnectByBT.Location = new Point(3, 24);
      radConnectByBT.Name = "radConnectByBT";
      radConnectByBT.Size = new Size(198, 19);
      radConnectByBT.TabIndex = 2;
      radConnectByBT.Text = "Подключать через Bluetooth";
      radConnectByBT.CheckedChanged += radPrinterConnection_CheckedChanged;
      // 
      // radUseComPort
      // 
      radUseComPort.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radUseComPort.Location = new Point(3, 4);
      radUseComPort.Name = "radUseComPort";
      radUseComPort.Size = new Size(174, 19);
      radUseComPort.TabIndex = 0;
      radUseComPort.TabStop = false;
      radUseComPort.Text = "Использовать COM-порт:";
      radUseComPort.CheckedChanged += radPrinterConnection_CheckedChanged;
      // 
      // label7
      // 
      label7.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      label7.Location = new Point(6, 74);
      label7.Name = "label7";
      label7.Size = new Size(165, 16);
      label7.Text = "Длина строки, символов:";
      // 
      // tabView
      // 
      tabView.Controls.Add(DisplayDocumentTitleTypeLabel);
      tabView.Controls.Add(DisplayDocumentTitleTypeComboBox);
      tabView.Controls.Add(chkNameFontBold);
      tabView.Controls.Add(udNameFontSize);
      tabView.Controls.Add(label12);
      tabView.Controls.Add(label13);
      tabView.Controls.Add(cmbNameFontName);
      tabView.Location = new Point(4, 25);
      tabView.Name = "tabView";
      tabView.Size = new Size(230, 219);
      tabView.Text = "Вид";
      // 
      // DisplayDocumentTitleTypeLabel
      // 
      DisplayDocumentTitleTypeLabel.Location = new Point(6, 122);
      DisplayDocumentTitleTypeLabel.Name = "DisplayDocumentTitleTypeLabel";
      DisplayDocumentTitleTypeLabel.Size = new Size(210, 20);
      DisplayDocumentTitleTypeLabel.Text = "Отображение названия док-та:";
      // 
      // DisplayDocumentTitleTypeComboBox
      // 
      DisplayDocumentTitleTypeComboBox.Location = new Point(6, 143);
      DisplayDocumentTitleTypeComboBox.Name = "DisplayDocumentTitleTypeComboBox";
      DisplayDocumentTitleTypeComboBox.Size = new Size(216, 23);
      DisplayDocumentTitleTypeComboBox.TabIndex = 6;
      // 
      // chkNameFontBold
      // 
      chkNameFontBold.Location = new Point(65, 91);
      chkNameFontBold.Name = "chkNameFontBold";
      chkNameFontBold.Size = new Size(111, 17);
      chkNameFontBold.TabIndex = 3;
      chkNameFontBold.Text = "полужирный";
      // 
      // udNameFontSize
      // 
      udNameFontSize.Location = new Point(6, 87);
      udNameFontSize.Maximum = new decimal(new int[] {72, 0, 0, 0});
      udNameFontSize.Minimum = new decimal(new int[] {1, 0, 0, 0});
      udNameFontSize.Name = "udNameFontSize";
      udNameFontSize.Size = new Size(52, 24);
      udNameFontSize.TabIndex = 2;
      udNameFontSize.Value = new decimal(new int[] {10, 0, 0, 0});
      // 
      // label12
      // 
      label12.Location = new Point(6, 67);
      label12.Name = "label12";
      label12.Size = new Size(198, 21);
      label12.Text = "Шрифт поля \"наименование\":";
      // 
      // label13
      // 
      label13.Location = new Point(6, 8);
      label13.Name = "label13";
      label13.Size = new Size(198, 21);
      label13.Text = "Шрифт всей программы:";
      // 
      // cmbNameFontName
      // 
      cmbNameFontName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      cmbNameFontName.Location = new Point(6, 30);
      cmbNameFontName.Name = "cmbNameFontName";
      cmbNameFontName.Size = new Size(216, 23);
      cmbNameFontName.TabIndex = 0;
      // 
      // tabCamera
      // 
      tabCamera.Controls.Add(cmbPhotoSize);
      tabCamera.Controls.Add(txtCameraHotKey);
      tabCamera.Controls.Add(lblPhotoSize);
      tabCamera.Controls.Add(lblCameraHotKey);
      tabCamera.Location = new Point(4, 25);
      tabCamera.Name = "tabCamera";
      tabCamera.Size = new Size(230, 219);
      tabCamera.Text = "Камера";
      // 
      // cmbPhotoSize
      // 
      cmbPhotoSize.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      cmbPhotoSize.Location = new Point(3, 64);
      cmbPhotoSize.Name = "cmbPhotoSize";
      cmbPhotoSize.Size = new Size(224, 23);
      cmbPhotoSize.TabIndex = 3;
      // 
      // txtCameraHotKey
      // 
      txtCameraHotKey.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      txtCameraHotKey.Location = new Point(163, 10);
      txtCameraHotKey.Name = "txtCameraHotKey";
      txtCameraHotKey.ReadOnly = true;
      txtCameraHotKey.Size = new Size(64, 23);
      txtCameraHotKey.TabIndex = 1;
      // 
      // lblPhotoSize
      // 
      lblPhotoSize.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      lblPhotoSize.Font = new Font("Tahoma", 9F, FontStyle.Regular);
      lblPhotoSize.Location = new Point(2, 43);
      lblPhotoSize.Name = "lblPhotoSize";
      lblPhotoSize.Size = new Size(157, 18);
      lblPhotoSize.Text = "Разрешение фотографии:";
      // 
      // lblCameraHotKey
      // 
      lblCameraHotKey.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      lblCameraHotKey.Font = new Font("Tahoma", 9F, FontStyle.Regular);
      lblCameraHotKey.Location = new Point(2, 6);
      lblCameraHotKey.Name = "lblCameraHotKey";
      lblCameraHotKey.Size = new Size(157, 33);
      lblCameraHotKey.Text = "Горячая клавиша для включения камеры:";
      // 
      // tabBarcodeTypes
      // 
      tabBarcodeTypes.Controls.Add(DefaultLabel);
      tabBarcodeTypes.Controls.Add(BarcodesPanel);
      tabBarcodeTypes.Controls.Add(DisableLabel);
      tabBarcodeTypes.Controls.Add(BarcodeLabel);
      tabBarcodeTypes.Controls.Add(EnableLabel);
      tabBarcodeTypes.Location = new Point(4, 25);
      tabBarcodeTypes.Name = "tabBarcodeTypes";
      tabBarcodeTypes.Size = new Size(230, 219);
      tabBarcodeTypes.Text = "Типы ШК";
      // 
      // DefaultLabel
      // 
      DefaultLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      DefaultLabel.Location = new Point(180, 0);
      DefaultLabel.Name = "DefaultLabel";
      DefaultLabel.Size = new Size(50, 20);
      DefaultLabel.Text = "Умолч.";
      DefaultLabel.TextAlign = ContentAlignment.TopCenter;
      // 
      // BarcodesPanel
      // 
      BarcodesPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      BarcodesPanel.AutoScroll = true;
      BarcodesPanel.Location = new Point(0, 20);
      BarcodesPanel.Name = "BarcodesPanel";
      BarcodesPanel.Size = new Size(230, 200);
      // 
      // DisableLabel
      // 
      DisableLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      DisableLabel.Location = new Point(140, 0);
      DisableLabel.Name = "DisableLabel";
      DisableLabel.Size = new Size(40, 20);
      DisableLabel.Text = "Выкл";
      DisableLabel.TextAlign = ContentAlignment.TopCenter;
      // 
      // BarcodeLabel
      // 
      BarcodeLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      BarcodeLabel.Location = new Point(0, 0);
      BarcodeLabel.Name = "BarcodeLabel";
      BarcodeLabel.Size = new Size(100, 20);
      BarcodeLabel.Text = "ШК";
      BarcodeLabel.TextAlign = ContentAlignment.TopCenter;
      // 
      // EnableLabel
      // 
      EnableLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      EnableLabel.Location = new Point(100, 0);
      EnableLabel.Name = "EnableLabel";
      EnableLabel.Size = new Size(40, 20);
      EnableLabel.Text = "Вкл";
      EnableLabel.TextAlign = ContentAlignment.TopCenter;
      // 
      // tabMisc
      // 
      tabMisc.Controls.Add(Gs1ModeComboBox);
      tabMisc.Controls.Add(btnOtherPath);
      tabMisc.Controls.Add(txtOtherPath);
      tabMisc.Controls.Add(radOtherPath);
      tabMisc.Controls.Add(radFlashDisk);
      tabMisc.Controls.Add(radProgramFolder);
      tabMisc.Controls.Add(lblDbLocation);
      tabMisc.Controls.Add(chkProhibitionChangeGoods);
      tabMisc.Controls.Add(chkSearchForStartLine);
      tabMisc.Controls.Add(chkReplaceOctothorpWithComma);
      tabMisc.Controls.Add(chkQtyEnterHotkey);
      tabMisc.Controls.Add(txtQtyEnterHotkey);
      tabMisc.Controls.Add(lblQtyEnterHotkey);
      tabMisc.Location = new Point(4, 25);
      tabMisc.Name = "tabMisc";
      tabMisc.Size = new Size(230, 219);
      tabMisc.Text = "Разное";
      // 
      // Gs1ModeComboBox
      // 
      Gs1ModeComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      Gs1ModeComboBox.Items.Add("Не обрабатывать GS1");
      Gs1ModeComboBox.Items.Add("GS1: предпочитать EAN");
      Gs1ModeComboBox.Items.Add("GS1: предпочитать GTIN");
      Gs1ModeComboBox.Location = new Point(2, 189);
      Gs1ModeComboBox.Name = "Gs1ModeComboBox";
      Gs1ModeComboBox.Size = new Size(224, 23);
      Gs1ModeComboBox.TabIndex = 17;
      // 
      // btnOtherPath
      // 
      btnOtherPath.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      btnOtherPath.Location = new Point(107, 164);
      btnOtherPath.Name = "btnOtherPath";
      btnOtherPath.Size = new Size(20, 20);
      btnOtherPath.TabIndex = 14;
      btnOtherPath.Text = "...";
      btnOtherPath.Click += OnBtnOtherPath_Click;
      // 
      // txtOtherPath
      // 
      txtOtherPath.Font = new Font("Tahoma", 9F, FontStyle.Regular);
      txtOtherPath.Location = new Point(2, 163);
      txtOtherPath.Name = "txtOtherPath";
      txtOtherPath.Size = new Size(100, 21);
      txtOtherPath.TabIndex = 13;
      // 
      // radOtherPath
      // 
      radOtherPath.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radOtherPath.Location = new Point(0, 143);
      radOtherPath.Name = "radOtherPath";
      radOtherPath.Size = new Size(224, 20);
      radOtherPath.TabIndex = 12;
      radOtherPath.Text = "Другой каталог";
      radOtherPath.CheckedChanged += radDbLocation_CheckedChanged;
      // 
      // radFlashDisk
      // 
      radFlashDisk.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radFlashDisk.Location = new Point(0, 125);
      radFlashDisk.Name = "radFlashDisk";
      radFlashDisk.Size = new Size(224, 20);
      radFlashDisk.TabIndex = 11;
      radFlashDisk.Text = "Встроенный Flash";
      radFlashDisk.CheckedChanged += radDbLocation_CheckedChanged;
      // 
      // radProgramFolder
      // 
      radProgramFolder.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      radProgramFolder.Location = new Point(0, 107);
      radProgramFolder.Name = "radProgramFolder";
      radProgramFolder.Size = new Size(224, 20);
      radProgramFolder.TabIndex = 10;
      radProgramFolder.Text = "Папка программы";
      radProgramFolder.CheckedChanged += radDbLocation_CheckedChanged;
      // 
      // lblDbLocation
      // 
      lblDbLocation.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      lblDbLocation.Location = new Point(2, 91);
      lblDbLocation.Name = "lblDbLocation";
      lblDbLocation.Size = new Size(123, 20);
      lblDbLocation.Text = "Расположение БД:";
      // 
      // chkProhibitionChangeGoods
      // 
      chkProhibitionChangeGoods.Anchor = AnchorStyles.Top;
      chkProhibitionChangeGoods.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      chkProhibitionChangeGoods.Location = new Point(0, 71);
      chkProhibitionChangeGoods.Name = "chkProhibitionChangeGoods";
      chkProhibitionChangeGoods.Size = new Size(224, 16);
      chkProhibitionChangeGoods.TabIndex = 7;
      chkProhibitionChangeGoods.Text = "Запрет смены товара";
      // 
      // chkSearchForStartLine
      // 
      chkSearchForStartLine.Anchor = AnchorStyles.Top;
      chkSearchForStartLine.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      chkSearchForStartLine.Location = new Point(0, 51);
      chkSearchForStartLine.Name = "chkSearchForStartLine";
      chkSearchForStartLine.Size = new Size(224, 16);
      chkSearchForStartLine.TabIndex = 5;
      chkSearchForStartLine.Text = "Поиск только по началу строки";
      // 
      // chkReplaceOctothorpWithComma
      // 
      chkReplaceOctothorpWithComma.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      chkReplaceOctothorpWithComma.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      chkReplaceOctothorpWithComma.Location = new Point(0, 31);
      chkReplaceOctothorpWithComma.Name = "chkReplaceOctothorpWithComma";
      chkReplaceOctothorpWithComma.Size = new Size(227, 20);
      chkReplaceOctothorpWithComma.TabIndex = 2;
      chkReplaceOctothorpWithComma.Text = "Заменять '#' на ',' при вводе кол-ва";
      // 
      // chkQtyEnterHotkey
      // 
      chkQtyEnterHotkey.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      chkQtyEnterHotkey.Location = new Point(152, 4);
      chkQtyEnterHotkey.Name = "chkQtyEnterHotkey";
      chkQtyEnterHotkey.Size = new Size(22, 20);
      chkQtyEnterHotkey.TabIndex = 0;
      chkQtyEnterHotkey.CheckStateChanged += chkQtyEnterHotkey_CheckStateChanged;
      // 
      // txtQtyEnterHotkey
      // 
      txtQtyEnterHotkey.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      txtQtyEnterHotkey.Font = new Font("Tahoma", 9F, FontStyle.Regular);
      txtQtyEnterHotkey.Location = new Point(174, 3);
      txtQtyEnterHotkey.Name = "txtQtyEnterHotkey";
      txtQtyEnterHotkey.ReadOnly = true;
      txtQtyEnterHotkey.Size = new Size(53, 21);
      txtQtyEnterHotkey.TabIndex = 1;
      // 
      // lblQtyEnterHotkey
      // 
      lblQtyEnterHotkey.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      lblQtyEnterHotkey.Font = new Font("Tahoma", 8F, FontStyle.Regular);
      lblQtyEnterHotkey.Location = new Point(2, 2);
      lblQtyEnterHotkey.Name = "lblQtyEnterHotkey";
      lblQtyEnterHotkey.Size = new Size(148, 29);
      lblQtyEnterHotkey.Text = "Горячая клавиша для ввода количества:";
      // 
      // cancelButton
      // 
      cancelButton.Anchor = AnchorStyles.Bottom;
      cancelButton.Location = new Point(122, 249);
      cancelButton.Name = "cancelButton";
      cancelButton.Size = new Size(85, 26);
      cancelButton.TabIndex = 3;
      cancelButton.Text = "Отмена";
      cancelButton.Click += cancelButton_Click;
      // 
      // okButton
      // 
      okButton.Anchor = AnchorStyles.Bottom;
      okButton.Location = new Point(31, 249);
      okButton.Name = "okButton";
      okButton.Size = new Size(85, 26);
      okButton.TabIndex = 2;
      okButton.Text = "OK";
      okButton.Click += okButton_Click;
      // 
      // SettingsForm
      // 
      AutoScaleDimensions = new SizeF(96F, 96F);
      AutoScaleMode = AutoScaleMode.Dpi;
      AutoScroll = true;
      ClientSize = new Size(238, 276);
      Controls.Add(cancelButton);
      Controls.Add(okButton);
      Controls.Add(tabControl);
      KeyPreview = true;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "SettingsForm";
      Text = "Настройки";
      Load += SettingsForm_Load;
      Closing += SettingsForm_Closing;
      KeyDown += SettingsForm_KeyDown;
      tabControl.ResumeLayout(false);
      languagePage.ResumeLayout(false);
      modeTabPage.ResumeLayout(false);
      maskTabPage.ResumeLayout(false);
      commonTabPage.ResumeLayout(false);
      tabFile.ResumeLayout(false);
      tabPrinting.ResumeLayout(false);
      tabView.ResumeLayout(false);
      tabCamera.ResumeLayout(false);
      tabBarcodeTypes.ResumeLayout(false);
      tabMisc.ResumeLayout(false);
      ResumeLayout(false);
    }

    /// <summary>
    /// Pairs a photo resolution with the text shown in cmbPhotoSize. okButton_Click reads Size back
    /// from the selected item.
    /// </summary>
    private class PhotoSizeItem
    {
      public Size Size { get; set; }
      public string Description { get; set; }

      /// <summary>
      /// The combo box shows Description through ToString, so no DisplayMember is needed.
      /// </summary>
      public override string ToString()
      {
        return Description;
      }
    }
  }
}
