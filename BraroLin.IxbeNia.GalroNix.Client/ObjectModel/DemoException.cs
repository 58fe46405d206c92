/*
 * Declares an internal exception type whose two constructors add no state of their own beyond what
 * Exception holds.
 */
using System;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Отказ из-за ограничения демо-версии (AppModel.DemoLimitNomenclature).
    /// </summary>
    internal class DemoException : Exception
    {
        public DemoException()
        {
        }

        /// <summary>
        /// The message goes unchanged to the Exception base, which returns it through Message.
        /// </summary>
        public DemoException(string message)
            : base(message)
        {
        }
    }
}
