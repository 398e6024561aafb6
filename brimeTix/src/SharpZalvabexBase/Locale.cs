/*
 * Turns a yes/no flag into a language id, Japanese when true and English when false, and passes it
 * to Module1.frg.
 */
using System.Runtime.InteropServices;

namespace SharpZalvabexBase
{
    internal class Locale
    {
        public static void setJapanese([MarshalAs(UnmanagedType.U1)] bool flg)
        {
            zalvabexBase.Locale.LANGUAGEID id = flg ? zalvabexBase.Locale.LANGUAGEID.LANGUAGEID_JA : zalvabexBase.Locale.LANGUAGEID.LANGUAGEID_EN;
            Module1.frg(id);
        }
    };
}
