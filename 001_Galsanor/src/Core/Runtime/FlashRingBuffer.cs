/*
 * Кольцевой архив прибора 4L во флэш-памяти - то, что читают FlashRingBuffer (указатель и
 * заголовки) и SyncArchive4 (записи). Адреса - из ArchiveDef4L: IndexAddr, HeadersAddr, RecordsAddr
 * (второй канал - IndexAddr2, HeadersAddr2, RecordsAddr2), Capacity ячеек; числа - младшим байтом
 * вперед.
 *   IndexAddr   указатель (своя страница): 4 байта - сколько записей записано всего, N. N = 0 - архив
 *               пуст; последняя запись - в ячейке (N-1) mod Capacity, более ранние - в ячейках перед
 *               ней по кругу.
 *   HeadersAddr заголовки интервального архива, по 8 байтов на ячейку: 16, ГГ ММ ДД чч мм (год от 2000),
 *               0, 0 - время записи (начало интервала) в той же форме, что у записи журнала
 *               (AsyncArchive4.getAsyncRecordTime); первый байт не 16 - ячейка пуста.
 *   RecordsAddr записи, по RecordSize байтов на ячейку. У интервального архива - поля по
 *               ArchiveFieldDef4L (FieldOffset, InternalType). У журналов (НС, ИЗМ) заголовков нет: их
 *               записи (100 ячеек; BinaryType.ServiceArchiveType или modification) начинаются тем же
 *               16, ГГ ММ ДД чч мм и сами служат заголовками.
 */
using System;
using System.Collections.Generic;

namespace Galsanor.Core.Runtime
{
    /// <summary>
    /// Ячейка кольцевого буфера (idx) и время ее записи.
    /// </summary>
    public class FRBIndex
    {
        public int idx;
        public DateTime time;

        /// <summary> по номеру ячейки - по адресу во флэш-памяти </summary>
        public static readonly IComparer<FRBIndex> IndexComparer = Comparer<FRBIndex>.Create((x, y) => x.idx - y.idx);
    }

    /// <summary>
    /// Заголовки кольцевого архива 4L: времена (Times) и значения (Values, если есть valueGetter)
    /// ячеек, прочитанные с прибора и хранимые, пока ячейка не перезаписана.
    /// </summary>
    public class FlashRingBuffer
    {
        /// <summary> байтов за одно чтение флэш-памяти (16 страниц) </summary>
        internal const int MAX_READ_BYTES = 1024;

        private readonly Archive4 owner;
        private readonly int indexAddr, headersAddr, count, size;
        private readonly GetObjectDelegate timeGetter, valueGetter;
        private bool[] loaded;
        // записей всего (N указателя) при последней проверке; -1 - не проверялся
        private int written;
        private bool sorted;

        public DateTime?[] Times { get; private set; }
        public object[] Values { get; private set; }

        public FlashRingBuffer(Archive4 owner, int indexAddr, int headersAddr, int count, int size,
            GetObjectDelegate timeGetter, GetObjectDelegate valueGetter)
        {
            this.owner = owner;
            this.indexAddr = indexAddr;
            this.headersAddr = headersAddr;
            this.count = count;
            this.size = size;
            this.timeGetter = timeGetter;
            this.valueGetter = valueGetter;
            Reset();
        }

        public void Reset()
        {
            loaded = new bool[count];
            Times = new DateTime?[count];
            Values = valueGetter == null ? null : new object[count];
            written = -1;
        }

        internal static byte[] ReadFlash(Archive4 archive, int addr, int n)
        {
            return ((Bus4)archive.Counter.OwnerBus).ReadFLASHBytes(archive.Counter, addr, n);
        }

        /// <summary>
        /// Читает указатель. Ячейки, записанные после прошлой проверки (после Reset - все), устаревают:
        /// они в outdated и будут перечитаны. idx - ячейка последней записи, -1 - архив пуст.
        /// sorted: времена ячеек возрастают по кругу (интервальный архив) - просмотр назад кончается
        /// на первой записи раньше запроса.
        /// </summary>
        public void ManageOutdatedElements(bool sorted, out int[] outdated, out int idx)
        {
            this.sorted = sorted;
            int n = Math.Max(0, BitConverter.ToInt32(ReadFlash(owner, indexAddr, 4), 0));
            var cells = new List<int>();
            int from = (written < 0 || n < written) ? n - count : Math.Max(written, n - count);
            for (int i = from; i < n; i++)
            {
                int cell = (i % count + count) % count;
                cells.Add(cell);
                loaded[cell] = false;
            }
            written = n;
            outdated = cells.ToArray();
            idx = n > 0 ? (n - 1) % count : -1;
        }

        /// <summary>
        /// Ячейки с временами в запрошенном диапазоне, по порядку чтения (в будущее - по возрастанию
        /// времени, в прошлое - по убыванию), не больше numValues (0 - все); bounds - и соседние
        /// записи за границами, если на границе записи нет. Просмотр идет от ячейки idx назад; за вызов
        /// читается не больше одной порции заголовков: пока нужны еще - false (restartPoint и pct -
        /// докуда дошли).
        /// </summary>
        public bool GetElementIndexesInRange(DateTime start, DateTime stop, ReadDir dir, int numValues, bool bounds,
            int idx, ref int restartPoint, List<FRBIndex> into, out double pct)
        {
            DateTime lo = dir == ReadDir.ToFuture ? start : stop;
            DateTime hi = dir == ReadDir.ToFuture ? (stop == DateTime.MinValue ? DateTime.MaxValue : stop) : start;
            int filled = Math.Min(written, count);
            FRBIndex before = null, after = null;
            bool headersRead = false;
            into.Clear();
            for (int k = 0; idx >= 0 && k < filled; k++)
            {
                int cell = (idx - k + count) % count;
                if (!loaded[cell])
                {
                    if (headersRead)
                    {
                        restartPoint = k;
                        pct = 100D * k / filled;
                        return false;
                    }
                    load(cell);
                    headersRead = true;
                }
                DateTime? t = Times[cell];
                if (t == null || t == DateTime.MinValue) { continue; }
                var e = new FRBIndex { idx = cell, time = t.Value };
                if (t < lo)
                {
                    if (before == null || t > before.time) { before = e; }
                    if (sorted) { break; }
                }
                else if (t > hi)
                {
                    if (after == null || t < after.time) { after = e; }
                }
                else { into.Add(e); }
            }

            into.Sort((x, y) => dir == ReadDir.ToFuture ? x.time.CompareTo(y.time) : y.time.CompareTo(x.time));
            if (numValues > 0 && into.Count > numValues) { into.RemoveRange(numValues, into.Count - numValues); }
            if (bounds)
            {
                FRBIndex first = dir == ReadDir.ToFuture ? before : after, last = dir == ReadDir.ToFuture ? after : before;
                if (first != null && (into.Count == 0 || into[0].time != start)) { into.Insert(0, first); }
                if (last != null && numValues == 0 && (into.Count == 0 || into[into.Count - 1].time != stop)) { into.Add(last); }
            }
            restartPoint = -1;
            pct = 100D;
            return true;
        }

        // заголовки порцией: ячейка cell и до MAX_READ_BYTES перед ней (без перехода через начало)
        private void load(int cell)
        {
            int first = Math.Max(0, cell - MAX_READ_BYTES / size + 1);
            var buf = ReadFlash(owner, headersAddr + first * size, (cell - first + 1) * size);
            for (int c = first; c <= cell; c++)
            {
                Times[c] = (DateTime?)timeGetter(owner, buf, (c - first) * size);
                if (Values != null) { Values[c] = valueGetter(owner, buf, (c - first) * size); }
                loaded[c] = true;
            }
        }
    }
}
