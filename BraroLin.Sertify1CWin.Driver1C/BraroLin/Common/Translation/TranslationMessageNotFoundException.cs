/*
 * Exception type that only passes its message to the base Exception.
 */
using System;

namespace BraroLin.Common.Translation
{
    internal class TranslationMessageNotFoundException : Exception
    {
        public TranslationMessageNotFoundException(String message) : base(message) { }
    }
}
