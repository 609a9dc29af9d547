using System;
using System.Windows.Forms;

namespace Galsanor.WinUtils
{
    /// <summary>
    /// Курсор ожидания на время блока using; при выходе возвращается прежний курсор.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor previous;

        public WaitCursor()
        {
            previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = previous;
        }
    }
}
