namespace BraroLin.Common.Adb
{
	/// <summary>
	/// Результат выполнения Intent-действия процесса на устройстве.
	/// </summary>
	public enum IntentResult : int
	{
		/// <summary>
		/// Действие завершилось успешно. Устройство вызвало метод setResult(RESULT_OK, ...).
		/// </summary>
		OK = -1,
		/// <summary>
		/// Действие не было завершено или устройство вызвало метод setResult(RESULT_CANCELED, ...).
		/// </summary>
		Cancelled = 0,
		/// <summary>
		/// Пользователь определил собственный вариант завершения.
		/// </summary>
		FirstUser = 1
	}
}
