/*
 * Subclasses Archive4M with empty reset and caching overrides, so nothing is ever stored or
 * cleared, and each record maps to a VQT carrying its own timestamp.
 */
using Galsanor.Comms.Protocols;
using Galsanor.Comms.Protocols.M4;
using Galsanor.Config;
using Galsanor.Meters;
using System;

namespace Galsanor.Core.Runtime {
    public class AsyncArchive4M : Archive4M {

        public AsyncArchive4M(Counter4M parent, OpcArchiveType type) : base(parent, type) {
        }

        public override void Reset() {
        }

        internal override void CheckReset() {
        }

        protected override VQT hdpFromRecord(M4ArchiveRecord rec, Item4M item) {
            // Only the first element of rec.values is used, and the cast requires values to be an
            // object array.
            VQT rt = new VQT() { Value = ((object[])rec.values)[0], Quality = 0x400C0, Timestamp = rec.dt };
            if (null == rt.Value)
                rt.Quality = 0x240000;
            return rt;
        }

        protected override void CacheRecords(DateTime RangeStart, M4ArchiveRecord[] Records, DateTime nextData) {
        }

        protected override void ReadCache(ref DateTime sStart, ref DateTime sEnd, int numValues, out M4ArchiveRecord[] records) {
            // The result is an empty, non-null array, and sStart and sEnd are left unchanged.
            records = new M4ArchiveRecord[0];
        }

    }

}
