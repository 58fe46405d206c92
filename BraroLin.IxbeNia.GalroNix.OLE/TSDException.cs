using System;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.OLE
{
    class TSDException: System.Exception
    {
         private ErrorCode errorCode;
        /// <summary>
        /// Создает исключение, инициализируя его переданным кодом ошибки.
        /// </summary>
        public TSDException(ErrorCode code)
            : base(GetCodeDescription(code))
        {
            this.errorCode = code;
        }

        /// <summary>
        /// Возвращает описание ошибки, соответствующий переданному коду.
        /// </summary>
        private static string GetCodeDescription(ErrorCode code)
        {
            switch (code)
            {
                case ErrorCode.RAPIError: return TranslationTools.Translate("Ошибка RAPI. Возможно, терминал извлечён из подставки.");
                case ErrorCode.NotInitialized: return TranslationTools.Translate("Терминал не подключен.");
                case ErrorCode.MethodParamError: return TranslationTools.Translate("Передано неверное значение.");
                case ErrorCode.MethodCallError: return TranslationTools.Translate("Ошибка при вызове метода.");
                case ErrorCode.NoDbRead: return TranslationTools.Translate("Не считана база терминала! Перед вызовом методов ПрочитатьЗначение, ДобавитьЗапись и др. необходимо вызвать метод СчитатьВсё.");
                case ErrorCode.InternalError: return TranslationTools.Translate("Внутренняя ошибка.");
                default: return code.ToString();
            }
        }

        /// <summary>
        /// Создает исключение, инициализируя его переданным кодом и текстом ошибки.<br/>
        /// Создание исключений в прикладном коде с использованием этого конструктора обычно бессмысленно.
        /// </summary>
        public TSDException(ErrorCode code, string message)
            : base(string.IsNullOrEmpty(message) ? code.ToString() : message)
        {
            this.errorCode = code;
        }

        /// <summary>
        /// Возвращает код ошибки.
        /// </summary>
        public ErrorCode ErrorCode
        {
            get { return errorCode; }
        }
    }
}
