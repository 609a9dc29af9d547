using System;
using System.Collections.Generic;
using System.Linq;
using Galsanor.Config;
using Galsanor.Meters;

namespace Galsanor.Core.Runtime
{
    /// <summary>
    /// Интервальный архив 4L (раскладка во флэш-памяти - в FlashRingBuffer.cs): время записи - из
    /// заголовка, значения - из записи ячейки, прочитанной UpdateData и хранимой до перезаписи ячейки.
    /// </summary>
    public class SyncArchive4 : Archive4
    {
        private const int HEADER_SIZE = 8;

        private readonly int recordsAddr, recordSize;
        private readonly Galsanor4L.SyncRecordField[] fields;
        private readonly Dictionary<int, byte[]> records = new Dictionary<int, byte[]>();

        public SyncArchive4(Counter4L counter, OpcArchiveType type, int indexAddr, int headersAddr, int recordsAddr,
            int capacity, int recordSize, Galsanor4L.SyncRecordField[] fields)
            : base(counter, indexAddr, headersAddr, HEADER_SIZE, capacity, AsyncArchive4.getAsyncRecordTime, null)
        {
            this.recordsAddr = recordsAddr;
            this.recordSize = recordSize;
            this.fields = fields;
        }

        protected override void InvalidateData(int[] outdated_indexes)
        {
            foreach (int i in outdated_indexes) { records.Remove(i); }
        }

        /// <summary>
        /// Читает записи ячеек списка (он упорядочен по ячейкам) одним чтением подряд, не больше
        /// FlashRingBuffer.MAX_READ_BYTES, и убирает прочитанные из списка.
        /// </summary>
        protected override void UpdateData(List<FRBIndex> indexesToRead)
        {
            indexesToRead.RemoveAll(x => records.ContainsKey(x.idx));
            if (indexesToRead.Count == 0) { return; }
            int first = indexesToRead[0].idx;
            int last = indexesToRead.Where(x => (x.idx - first + 1) * recordSize <= FlashRingBuffer.MAX_READ_BYTES).Max(x => x.idx);
            var buf = FlashRingBuffer.ReadFlash(this, recordsAddr + first * recordSize, (last - first + 1) * recordSize);
            for (int i = first; i <= last; i++)
            {
                var rec = new byte[recordSize];
                Array.Copy(buf, (i - first) * recordSize, rec, 0, recordSize);
                records[i] = rec;
            }
            indexesToRead.RemoveAll(x => x.idx <= last);
        }

        /// <summary> значение поля архивного тега; тег всего архива - значения всех полей записи </summary>
        protected override VQT GetDataPoint(Item4L item, int index)
        {
            var point = base.GetDataPoint(item, index);
            byte[] rec;
            if (point == null || !records.TryGetValue(index, out rec)) { return point; }
            var field = ((CItem)item.cfgNode).itemDef as ArchiveFieldDef4L;
            point.Value = field != null
                ? Galsanor4L.GetValue(field.InternalType, rec, field.FieldOffset)
                : fields.Select(f => Galsanor4L.GetValue(f.binType, rec, f.offset)).ToArray();
            return point;
        }
    }
}
