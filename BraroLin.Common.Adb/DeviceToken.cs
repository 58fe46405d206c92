using System;

namespace BraroLin.Common.Adb
{
	/// <summary>
	/// Представляет устройство.
	/// </summary>
	public class DeviceToken : IEquatable<DeviceToken>
	{
		/// <summary>
		/// Уникальный идентификатор устройства.
		/// Задается при вызове конструктора.
		/// </summary>
		public string DeviceId { get; private set; }

		/// <summary>
		/// Модель устройства.
		/// Задается при вызове конструктора.
		/// </summary>
		public string Model { get; private set; }

		/// <summary>
		/// Альтернативный серийный номер устройства.
		/// Задается при вызове конструктора.
		/// </summary>
		public string AlternateSerialNumber { get; private set; }

		/// <summary>
		/// Создает экземпляр класса с заданными параметрами.
		/// </summary>
		/// <param name="deviceId">Уникальный идентификатор устройства.</param>
		/// <param name="model">Модель устройства.</param>
		/// <param name="alternateSerialNumber">Альтернативный серийный номер устройства.</param>
		public DeviceToken(string deviceId, string model, string alternateSerialNumber)
		{
			this.DeviceId = deviceId;
			this.Model = model;
			this.AlternateSerialNumber = alternateSerialNumber;
		}

		/// <summary>
		/// Возвращает значение, определяющее равенство двух экземпляров класса.
		/// </summary>
		/// <param name="obj">Объект для сравнения.</param>
		public override bool Equals(object obj)
		{
			return this.Equals(obj as DeviceToken);
		}

		/// <summary>
		/// Возвращает значение, определяющее равенство двух экземпляров класса.
		/// </summary>
		/// <param name="other">Объект для сравнения.</param>
		public bool Equals(DeviceToken other)
		{
			// This == goes through the operator to object.Equals(other, null), which returns
			// without calling back into this method.
			if (other == null)
				return false;
			// Identity is the adb serial alone. Model and alternate serial take no part in
			// equality or hashing.
			return this.DeviceId == other.DeviceId;
		}

		/// <summary>
		/// Возвращает код, хэширующий объект.
		/// </summary>
		public override int GetHashCode()
		{
			return this.DeviceId.GetHashCode();
		}

		/// <summary>
		/// Оператор "Равно".
		/// </summary>
		public static bool operator ==(DeviceToken left, DeviceToken right)
		{
			// Calls the static object.Equals: true for two nulls, false for one null, otherwise
			// the instance Equals.
			return Equals(left, right);
		}

		/// <summary>
		/// Оператор "Не равно".
		/// </summary>
		public static bool operator !=(DeviceToken left, DeviceToken right)
		{
			return !Equals(left, right);
		}

		/// <summary>
		/// Возвращает строку, представляющую объект.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} (model: {1})", this.DeviceId, this.Model);
		}
	}
}
