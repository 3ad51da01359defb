/*
 * Flag values for text-entry capitalization, correction and suggestion.
 */
using System;

namespace MivoTro.Controls
{
    [Flags]
    public enum AutoTextEntryTypeEnum
    {
        Suggestion = 0x0008,
        Correction = 0x0004,
        /// <summary>
        /// 0x0003 equals CapsAll | CapsSentences, so HasFlag(CapsSentences) is true for CapsWords.
        /// </summary>
        CapsWords = 0x0003,
        CapsSentences = 0x0002,
        CapsAll = 0x0001,
        NoCaps = 0x0000
    }
}
