using Galsanor.Meters;
using Galsanor.Utils;

namespace Galsanor.DAS.UI {
    /// <summary>
    /// Прочитанный архив тега в ячейке значения дерева: показывается числом записей,
    /// по двойному щелчку открывается в ViewHDAResults.
    /// </summary>
    public class MyHDASeries : HistoricalSeries {
        public MyHDASeries( HistoricalSeries series ) {
            ClientHandle = series.ClientHandle;
            Data = series.Data;
        }

        public override string ToString() {
            int count = Data == null ? 0 : Data.Count;
            return count.ToString() + " " + count.RecordsWord();
        }
    }
}
