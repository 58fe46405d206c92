namespace BraroLin.Sertify1CWin.Common
{
	/// <summary>
	/// Статус в каком состоянии сейчас процесс обмена
	/// </summary>
	public enum DataExchangeState
	{
		/// <summary>
		/// Не готов.
		/// </summary>
		Unready,

		/// <summary>
		/// Готов.
		/// </summary>
		Ready,

		/// <summary>
		/// Производится загрузка файла на сервер
		/// </summary>
		UploadInProgress,

		/// <summary>
		/// Производится закачка файла с сервера.
		/// </summary>
		DownloadInProgress,

		/// <summary>
		/// Загрузка файла на сервер завершена успешно.
		/// </summary>
		UploadDone,

		/// <summary>
		/// Закачка файла с сервера завершена успешно.
		/// </summary>
		DownloadDone,

		/// <summary>
		/// Завершен процесс обмена с сервером.
		/// </summary>
		TransmissionDone,

		/// <summary>
		/// Происходит процесс удаления файла-пакета с сервера
		/// </summary>
		DeleteInProgress,

		/// <summary>
		/// Файл успешно удален.
		/// </summary>
		DeleteDone,
	}
}
