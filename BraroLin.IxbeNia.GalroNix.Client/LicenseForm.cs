/*
 * Shows a full-screen notice whose message, loaded from resources, gets the barcode reader's
 * serial number in place of the {SerialNumber} placeholder when the form loads. Its one button
 * ends the dialog with OK. The constructor applies translation and the shared font.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using BraroLin.Barcode;

namespace BraroLin.IxbeNia.GalroNix.Client
{
	/// <summary>
	/// Форма сообщения о нехватке лицензии в магазине.
	/// </summary>
	public class LicenseForm : Form
	{
		#region Private fields
		private System.ComponentModel.IContainer components;
		private Label lblTitle;
		private PictureBox picErrorIcon;
		private Label lblMessageText;
		private Button btnContinueInDemo;
		#endregion

		#region Constructors
		/// <summary>
		/// Конструктор класса.
		/// </summary>
		public LicenseForm()
		{
			// The controls must exist before TranslateForm and SetFontDeep run, because both work
			// on the form's controls.
			InitializeComponent();

			// Подключаем переводчик.
			BraroLin.Common.Translation.TranslationTools.TranslateForm(this);

			// Выставляем тот же шрифт, которым была нарисована основная форма.
			FontCache.SetFontDeep(this);
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// The placeholder is replaced here, after the constructor's translation call, so it acts
		/// on whatever text that call left. Text without "{SerialNumber}" stays unchanged.
		/// </summary>
		private void LicenseForm_Load(object sender, EventArgs e)
		{
			// Разворачиваем окно на весь экран.
			Program.MaximizeWindow(this);

			// Выводим инфо в сообщении формы.
			lblMessageText.Text = lblMessageText.Text.Replace("{SerialNumber}", BarcodeReader.SerialNumber);

			// Выполняет инвалидацию поля сообщения, чтобы перерисовать его (решение проблемы
			// с некорректной работой механизма прокрутки).
			lblMessageText.BackColor = SystemColors.Window;
		}

		/// <summary>
		/// Setting DialogResult ends a modal ShowDialog call with OK.
		/// </summary>
		private void OnBtnContinueInDemo_Click(object sender, EventArgs e)
		{
			// Закрываем форму, указывая, что можно продолжить в демо-режиме.
			DialogResult = DialogResult.OK;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseForm));
			this.lblTitle = new Label();
			this.picErrorIcon = new PictureBox();
			this.lblMessageText = new Label();
			this.btnContinueInDemo = new Button();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new Font("Tahoma", 12F, FontStyle.Bold);
			this.lblTitle.Location = new Point(42, 10);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new Size(190, 22);
			this.lblTitle.Text = "Нет лицензии!";
			// 
			// picErrorIcon
			// 
			this.picErrorIcon.Image = ((Image)(resources.GetObject("picErrorIcon.Image")));
			this.picErrorIcon.Location = new Point(4, 4);
			this.picErrorIcon.Name = "picErrorIcon";
			this.picErrorIcon.Size = new Size(32, 32);
			this.picErrorIcon.SizeMode = PictureBoxSizeMode.CenterImage;
			// 
			// lblMessageText
			// 
			this.lblMessageText.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
				| AnchorStyles.Left)
				| AnchorStyles.Right)));
			this.lblMessageText.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			this.lblMessageText.Location = new Point(4, 42);
			this.lblMessageText.Name = "lblMessageText";
			this.lblMessageText.Size = new Size(230, 208);
			this.lblMessageText.Text = resources.GetString("lblMessageText.Text");
			// 
			// btnContinueInDemo
			// 
			this.btnContinueInDemo.Anchor = AnchorStyles.Bottom;
			this.btnContinueInDemo.Location = new Point(24, 253);
			this.btnContinueInDemo.Name = "btnContinueInDemo";
			this.btnContinueInDemo.Size = new Size(190, 30);
			this.btnContinueInDemo.TabIndex = 3;
			this.btnContinueInDemo.TabStop = false;
			this.btnContinueInDemo.Text = "Продолжить в демо режиме";
			this.btnContinueInDemo.Click += new EventHandler(this.OnBtnContinueInDemo_Click);
			// 
			// LicenseForm
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new Size(238, 291);
			this.Controls.Add(this.btnContinueInDemo);
			this.Controls.Add(this.picErrorIcon);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.lblMessageText);
			this.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LicenseForm";
			this.Text = "Нет лицензии";
			this.Load += new EventHandler(this.LicenseForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
