using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using log4net;
using Microsoft.WindowsCE.Forms;
using Microsoft.WindowsMobile.Forms;
using BraroLin.Barcode;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.Client
{
	/// <summary>
	/// Takes one photo for a nomenclature item on the first activation and shrinks it. The user can
	/// then add comments or scanned barcodes. OK passes the file's bytes to the model. The photo
	/// file is deleted on closing whether or not the user pressed OK.
	/// </summary>
	internal class CameraForm : Form
	{
		#region Private fields
		private ILog _log;
		private AppModel _model;
		private Nomenclature _nomenclature;
		private string _imageFileName;
		private bool _photoTaken;
		private int _originalCommentsTop;
		private int _commentsTopMargin;
		private BarcodeConsumer _barcodeConsumer;
		private InputPanel _inputPanel;
		private System.ComponentModel.IContainer components;
		private PictureBox picPhoto;
		private TextBox txtComments;
		private Button btnCancel;
		private Button btnOK;
		private Timer tmrTakePhoto;
		#endregion

		#region Constructors
		/// <summary>
		/// Конструктор формы.
		/// </summary>
		/// <param name="model">Модель приложения.</param>
		/// <param name="nomenclature">Объект номенклатуры, к которому добавляется фото.</param>
		public CameraForm(AppModel model, Nomenclature nomenclature)
		{
			_log = LogManager.GetLogger("PhotoForm");
			_nomenclature = nomenclature;
			_model = model;

			InitializeComponent();

			// Запоминаем исходное положение поля комментариев и вычисляем зазор до фото.
			_originalCommentsTop = txtComments.Top;
			// This is the gap between the photo and the comments, and ResizePictureBox keeps it.
			// At designer size it is 181 - (3 + 174) = 4 px.
			_commentsTopMargin = txtComments.Top - picPhoto.Bottom;

			// Подключаем потребителя сообщений от сканера.
			_barcodeConsumer = new BarcodeConsumer();
			_barcodeConsumer.Owner = this;
			_barcodeConsumer.BarcodeRead += BarcodeConsumer_BarcodeRead;

			// Выполняем дополнительные установки.
			Program.MaximizeWindow(this);

			_inputPanel = new InputPanel();
			_inputPanel.EnabledChanged += InputPanel_EnabledChanged;

			// Подключаем переводчик.
			TranslationTools.TranslateForm(this);

			// Выставляем тот же шрифт, которым была нарисована основная форма.
			FontCache.SetFontDeep(this);
		}
		#endregion

		#region Event handlers
		private void CameraForm_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The trigger is enabled only while the form is active. Deactivate turns it off again.
		/// </summary>
		private void CameraForm_Activated(object sender, EventArgs e)
		{
			// Если это первый вызов формы, то снимаем фотографию.
			if (!_photoTaken)
			{
				// Activated fires again when the camera dialog and message boxes close. The flag
				// keeps a second photo from being taken.
				tmrTakePhoto.Enabled = true;
			}

			// Включаем прием штрих-кодов.
			BarcodeReader.CurrentReader.EnableTrigger(true);
		}

		private void tmrTakePhoto_Tick(object sender, EventArgs e)
		{
			// The timer is stopped and the flag is set before the camera dialog opens. That
			// dialog's message loop could otherwise let the timer tick again.
			tmrTakePhoto.Enabled = false;
			_photoTaken = true;
			try
			{
				// Показываем камеру и запускаем процедуру съемки фотографии.
				_imageFileName = TakePhoto();
				if (string.IsNullOrEmpty(_imageFileName))
				{
					DialogResult = DialogResult.Cancel;
					return;
				}

				// Уменьшаем размер фотографии до максимально возможного значения.
				// The bitmap is read from the file's bytes, so it does not hold the file, which is
				// rewritten below and deleted on closing.
				Bitmap bitmap = new Bitmap(new MemoryStream(File.ReadAllBytes(_imageFileName)));
				// ShrinkImage returns the same instance when the photo already fits. The file is
				// rewritten only when a smaller copy was made.
				Bitmap shrunkBitmap = ShrinkImage(bitmap, Settings.Instance.PhotoSize);
				if (shrunkBitmap != bitmap)
				{
					shrunkBitmap.Save(_imageFileName, ImageFormat.Jpeg);
					shrunkBitmap.Dispose();
				}
				shrunkBitmap = null;

				// Выводим изображение в соответствии с размером элемента управления.
				shrunkBitmap = ShrinkImage(bitmap, picPhoto.Size);
				if (shrunkBitmap != bitmap)
					bitmap.Dispose();
				bitmap = null;
				picPhoto.Image = shrunkBitmap;

				// Подстраиваем размер контролов в соответствии с изображением фотографии.
				ResizePictureBox();
			}
			catch (Exception ex)
			{
				_log.Error("Ошибка при открытии формы камеры.", ex);
				MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
					MessageBoxDefaultButton.Button1);
				DialogResult = DialogResult.Cancel;
			}
		}

		/// <summary>
		/// Returns the image itself if it fits within size. Otherwise it returns a new 32bpp bitmap
		/// that fits within size and keeps the aspect ratio. For example, 1600x1200 into 640x640
		/// gives 640x480.
		/// </summary>
		private static Bitmap ShrinkImage(Bitmap image, Size size)
		{
			Size fitSize = size;

			// Если размеры изображения позволяют полностью втиснуть его в размер поля для
			// фото, то возвращаем его без изменения.
			if (image.Width <= fitSize.Width && image.Height <= fitSize.Height)
			{
				return image;
			}

			// Если изображение шире, чем высоко, то высоту поля для фото сокращаем таким
			// образом, чтобы картина не искажалась.
			if (image.Width * fitSize.Height >= fitSize.Width * image.Height)
			{
				// The cross-multiplication compares aspect ratios without fractions. When the
				// image is relatively wider, the width is kept and the height is scaled, truncated
				// by integer division.
				fitSize.Height = fitSize.Width * image.Height / image.Width;
			}
			else
			{
				fitSize.Width = fitSize.Height * image.Width / image.Height;
			}

			// Создаем битмап для уменьшенного изображения.
			Bitmap newImage = new Bitmap(fitSize.Width, fitSize.Height, PixelFormat.Format32bppRgb);

			// Рисуем старое изображение в новом битмапе, изменяя размер.
			using (Graphics graphics = Graphics.FromImage(newImage))
			{
				graphics.DrawImage(
					image,
					new Rectangle(0, 0, newImage.Width, newImage.Height),
					new Rectangle(0, 0, image.Width, image.Height),
					GraphicsUnit.Pixel);
			}

			// Возвращаем битмап с уменьшенным изображением.
			return newImage;
		}

		private string TakePhoto()
		{
			// Создаем диалог камеры.
			using (CameraCaptureDialog dlgCamera = new CameraCaptureDialog())
			{
				dlgCamera.Owner = this;
				dlgCamera.Mode = CameraCaptureMode.Still;
				dlgCamera.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				dlgCamera.Resolution = Settings.Instance.PhotoSize;

				// Подбираем номер фотографии, чтобы оно не совпало с существующим файлом. 
				int counter = 1;
				string candidateName;
				// Picks the first unused CSW_n.jpg name in the Personal folder. For example, if
				// CSW_1 and CSW_2 exist, it picks CSW_3.
				while (true)
				{
					candidateName = string.Format("CSW_{0}.jpg", counter);
					if (!File.Exists(Path.Combine(dlgCamera.InitialDirectory, candidateName)))
					{
						dlgCamera.DefaultFileName = candidateName;
						break;
					}

					counter++;
				}

				// Запускаем приложение для съемки.
				if (dlgCamera.ShowDialog() != DialogResult.OK)
				{
					// Null means no usable photo, and the caller closes the form with Cancel.
					return null;
				}

				// Если пользователь успешно отснял изображение, то запоминаем полное имя созданного файла.
				string capturedImageFileName = dlgCamera.FileName;

				// Удостоверяемся, что файл существует и что его имеет смысл обрабатывать.
				if (string.IsNullOrEmpty(capturedImageFileName) || !File.Exists(capturedImageFileName))
				{
					return null;
				}
				return capturedImageFileName;
			}
		}

		/// <summary>
		/// Fits the photo above the comments, keeping the margin and the image's aspect ratio, and
		/// centres it horizontally. The bottom of the comments stays where it was. Example: top 3,
		/// comments at 181, margin 4, image 232x174 gives height 174, width 232 and left (238 -
		/// 232) / 2 = 3. picPhoto.Image must be set.
		/// </summary>
		private void ResizePictureBox()
		{
			// Запоминаем положение нижнего поля комментариев.
			int commentsBottom = txtComments.Bottom;

			// Определяем длину и ширину изображения, чтобы выдержать пропорции при подгонке размера.
			Image img = picPhoto.Image;
			picPhoto.Height = txtComments.Top - _commentsTopMargin - picPhoto.Top;
			picPhoto.Width = picPhoto.Height * img.Width / img.Height;
			picPhoto.Left = (ClientSize.Width - picPhoto.Width) / 2;

			// Устанавливаем новое положение поля комментариев и сообразно растягиваем. 
			txtComments.Top = picPhoto.Bottom + _commentsTopMargin;
			txtComments.Height = commentsBottom - txtComments.Top;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Считываем фотографию в поток данных.
			byte[] photoContent;
			// The bytes are copied now because Closing deletes the file right after this.
			using (FileStream stream = File.Open(_imageFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				photoContent = new byte[stream.Length];
				stream.Read(photoContent, 0, photoContent.Length);
			}

			// Создаем объект фотографии.
			Photo photo = new Photo();
			photo.Item = _nomenclature;
			photo.Data = photoContent;
			photo.Comments = txtComments.Text;

			// Сохраняем фотографию.
			_model.InsertPhoto(photo);

			// Закрываем форму.
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// Отказ от использования фотографии.
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// KeyPreview lets Esc reach the form even while the comments box has focus.
		/// </summary>
		private void CameraForm_KeyDown(object sender, KeyEventArgs e)
		{
			// При нажатии Esc закрываем форму.
			if (e.KeyCode == Keys.Escape)
			{
				DialogResult = DialogResult.Cancel;
			}
		}

		private void InputPanel_EnabledChanged(object sender, EventArgs e)
		{
			// При появлении или исчезновении входной панели перемещаем поле комментариев в такой позиции,
			// чтобы не мешать набору текста с помощью входной панели.
			try
			{
				if (_inputPanel.Enabled)
				{
					// Moves the comments to sit 2 px above the input panel. ResizePictureBox then
					// shrinks the photo to fit above them.
					txtComments.Top = ClientRectangle.Bottom - txtComments.Height - _inputPanel.Bounds.Height - 2;
				}
				else
				{
					txtComments.Top = _originalCommentsTop;
				}

				// Скрываем также кнопки OK и Отмена, чтобы они не мешали вводу и нажатию клавиш.
				btnCancel.Visible = btnOK.Visible = !_inputPanel.Enabled;

				// Выполняем повторное определение размера и положения картинки фотографии в соответствии
				// с новой высотой формы.
				ResizePictureBox();
			}
			catch { }
		}

		/// <summary>
		/// Runs for both OK and Cancel. After this, the scanner and input panel no longer call into
		/// the closed form.
		/// </summary>
		private void CameraForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Отключаем обработчик.
			_inputPanel.EnabledChanged -= InputPanel_EnabledChanged;
			_inputPanel.Dispose();

			// Отключаем приемник сообщений сканера.
			_barcodeConsumer.BarcodeRead -= BarcodeConsumer_BarcodeRead;
			_barcodeConsumer.Owner = null;

			// Очищаем картинку фотографии.
			Image image = picPhoto.Image;
			picPhoto.Image = null;
			if (image != null)
				image.Dispose();

			// Удаляем временный файл с фотографией.
			if (!string.IsNullOrEmpty(_imageFileName) && File.Exists(_imageFileName))
			{
				File.Delete(_imageFileName);
			}
		}

		private void picPhoto_Click(object sender, System.EventArgs e)
		{
			// Обработка щелчка мышью на фотографии.
			// Скрываем клавиатуру.
			_inputPanel.Enabled = false;
		}

		/// <summary>
		/// The barcode replaces any selection at the caret. The caret then stays after the inserted
		/// text, so consecutive scans follow one another in order.
		/// </summary>
		private void BarcodeConsumer_BarcodeRead(object sender, BarcodeReadEventArgs e)
		{
			// Обработка сканирования штрих-кода. Штрих-код добавим в поле комментария в точку
			// вставки. После вставки точка выделения автоматически сдвигается за вставленный 
			// текст.

			// Вставляем в текущую позицию курсора.
			txtComments.SelectedText = e.Barcode;

			// Выделение по результатам присвоения стало нулевой длины. Фиксируем позицию. 
			int start = txtComments.SelectionStart + txtComments.SelectionLength;
			txtComments.SelectionLength = 0;
			txtComments.SelectionStart = start;
		}

		private void CameraForm_Deactivate(object sender, EventArgs e)
		{
			// Выключаем прием штрих-кодов.
			BarcodeReader.CurrentReader.EnableTrigger(false);
		}
		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CameraForm));
			this.picPhoto = new PictureBox();
			this.txtComments = new TextBox();
			this.btnCancel = new Button();
			this.btnOK = new Button();
			this.tmrTakePhoto = new Timer();
			this.SuspendLayout();
			// 
			// picPhoto
			// 
			this.picPhoto.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
				| AnchorStyles.Right)));
			this.picPhoto.Image = ((Image)(resources.GetObject("picPhoto.Image")));
			this.picPhoto.Location = new Point(3, 3);
			this.picPhoto.Name = "picPhoto";
			this.picPhoto.Size = new Size(232, 174);
			this.picPhoto.SizeMode = PictureBoxSizeMode.CenterImage;
			this.picPhoto.Click += new EventHandler(this.picPhoto_Click);
			// 
			// txtComments
			// 
			this.txtComments.AcceptsReturn = true;
			this.txtComments.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
				| AnchorStyles.Left)
				| AnchorStyles.Right)));
			this.txtComments.Location = new Point(3, 181);
			this.txtComments.Multiline = true;
			this.txtComments.Name = "txtComments";
			this.txtComments.ScrollBars = ScrollBars.Vertical;
			this.txtComments.Size = new Size(232, 75);
			this.txtComments.TabIndex = 0;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = AnchorStyles.Bottom;
			this.btnCancel.Location = new Point(122, 262);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(112, 26);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Отмена";
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = AnchorStyles.Bottom;
			this.btnOK.Location = new Point(5, 262);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(112, 26);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// tmrTakePhoto
			// 
			this.tmrTakePhoto.Enabled = true;
			this.tmrTakePhoto.Interval = 1;
			this.tmrTakePhoto.Tick += new EventHandler(this.tmrTakePhoto_Tick);
			// 
			// CameraForm
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new Size(238, 291);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtComments);
			this.Controls.Add(this.picPhoto);
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CameraForm";
			this.Text = "Камера";
			this.Deactivate += new EventHandler(this.CameraForm_Deactivate);
			this.Load += new EventHandler(this.CameraForm_Load);
			this.Activated += new EventHandler(this.CameraForm_Activated);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CameraForm_Closing);
			this.KeyDown += new KeyEventHandler(this.CameraForm_KeyDown);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
