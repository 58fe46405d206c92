/*
 * Maps a few device model names reported by terminals to display names and passes any other name
 * through unchanged.
 */
using System.Collections.Generic;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess
{
    static class ModelTranslations
    {
        private static Dictionary<string, string> _translations;

        static ModelTranslations()
        {
            _translations = new Dictionary<string, string>();
            _translations["UBX SQ42"] = "Urovo i6200S";
            _translations["SQ50"] = "Urovo i6200S";
        }

        /// <summary>
        /// Unknown names come back as given; a null model throws from the dictionary lookup.
        /// </summary>
        public static string Translate(string model)
        {
            string result;
            if (_translations.TryGetValue(model, out result))
                return result;
            return model;
        }
    }
}
