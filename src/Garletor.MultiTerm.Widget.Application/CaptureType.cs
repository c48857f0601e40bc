/*
 * Bit flags naming capture methods; the values are distinct powers of two, so they combine.
 */
using System;

namespace Garletor.MultiTerm.Widget.Application
{
    [Flags]
    internal enum CaptureType : short { Native = 1, FullText = 2, OCR = 4 };
}
