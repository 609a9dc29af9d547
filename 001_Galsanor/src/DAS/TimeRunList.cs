/*
 * Keeps a set of time ranges sorted by start and joins ranges that touch end to start. TimeRun
 * holds one closed range and tests inclusion, overlap and adjacency. TimeRunList.Add inserts a
 * range keyed by its start, throws on overlap with either neighbour, then merges the range into
 * any touching neighbours.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Galsanor.Comms;

namespace Galsanor.DAS
{
    class TimeRun
    {
        public DateTime Start,End;
        /// <summary>
        /// Both endpoints count as inside the run.
        /// </summary>
        public bool Includes(DateTime dt)
        {
            return dt >= Start && dt <= End;
        }
        /// <summary>
        /// Runs that only touch end to start do not intersect, because the last comparison is
        /// strict.
        /// </summary>
        public bool IntersectsWith(TimeRun ts)
        {
            return (ts.Start >= Start || ts.End > Start) && ts.Start < End;
        }
        /// <summary>
        /// Extends this run by a neighbour that touches its end or its start; any other pair
        /// throws.
        /// </summary>
        internal void Coalesce(TimeRun ns)
        {
            if (End == ns.Start)
            {
                End = ns.End;
                return;
            }
            if (ns.End == Start)
            {
                Start = ns.Start;
                return;
            }
            throw new Exception("internal error: trying to coalesce non-linked time segments");
        }
        public override string ToString()
        {
            if (End.Millisecond == 0 || Start.Millisecond == 0)
            {
                return Start.ToString("dd.MM.yy HH") + " - " + End.ToString("dd.MM.yy HH");
            }
            return Start.ToString("dd.MM.yy HH:mm:ss.fff") + " - " + End.ToString("dd.MM.yy HH:mm:ss.fff");
        }
    }
    class TimeRunList
    {
        /// <summary>
        /// Each entry is keyed by its run's Start, so a run whose Start changes must be removed and
        /// added again under the new key.
        /// </summary>
        private SortedList<DateTime, TimeRun> list = new SortedList<DateTime, TimeRun>();

        private enum FindResult { NothingFound,RunIncludesPoint,RunIsRightNeighbour}
        private FindResult FindRunOrNearestRight(DateTime ts,out int RunIndex)
        {
            RunIndex = -1;
            if (list.Count == 0)
                return FindResult.NothingFound;

            int l = 0, h = list.Count - 1;
            int m;
            while (true)
            {
                m = (h - l) / 2;
                TimeRun trm = list.Values[m];
                if (trm.Includes(ts))
                {
                    RunIndex = m;
                    return FindResult.RunIncludesPoint;
                }
                if (ts < trm.Start)
                    h = m;
                else if (ts >= trm.End)
                    l = m;
                else
                    throw new Exception("internal error: median search failed");
                if (l == h)
                    break;
            }
            if (m < list.Count - 1)
            {
                RunIndex = m + 1;
                return FindResult.RunIsRightNeighbour;
            }
            else
                return FindResult.NothingFound;
        }
        public void Add(TimeRun newSegment)
        {
            if (list.ContainsKey(newSegment.Start))
                return;         /*     this happens if we are reconnect the DAS immidiately after meter reboot
                                in this condition the analyser may send an extra command to meter
                                and thet meter may reply two times to this identical comand */
            list.Add(newSegment.Start, newSegment);
            int p = list.IndexOfKey(newSegment.Start);
            TimeRun trl = null,trr=null ;
            if(p >0)
                trl = list.Values[p - 1];
            if(p+1<list.Count)
                trr = list.Values[p + 1];
            // On overlap the new entry is taken out again before throwing, which leaves the list
            // as it was.
            if((trl!=null && trl.IntersectsWith(newSegment))
                || (trr != null && trr.IntersectsWith(newSegment)))
            {
                list.Remove(newSegment.Start);
                throw new Exception("internal error: time segment overlap");
            }

            // Left merge: the new run leaves the list and the left run takes over its End; the
            // left run's key stays valid because only End changes.
            if (trl!=null && trl.End == newSegment.Start)
            {
                list.Remove(newSegment.Start);
                trl.Coalesce(newSegment);
            }
            if (trr != null && newSegment.End == trr.Start)
            {
                list.Remove(newSegment.Start);
                list.Remove(trr.Start);
                // This is true when the left run has just absorbed the new one. With [0,1] and
                // [2,3] stored, adding [1,2] gives [0,2] and then [0,3].
                if (trl != null && trl.End == trr.Start)
                    trl.Coalesce(trr);
                else
                {
                    // Without a left merge, the right run grows backwards, so it is re-added under
                    // its new, earlier Start.
                    trr.Coalesce(newSegment);
                    list.Add(trr.Start, trr);
                }
            }
        }
        public static void Test()
        {
            TimeRunList TRL = new TimeRunList();
            DateTime dt = new DateTime(2000, 1, 1, 0, 0, 0);
            // Twenty one-day runs separated by one-day gaps, so none touch and the list ends with
            // twenty entries.
            for (int i = 0; i < 20; i++)
            {
                TRL.Add(new TimeRun() { Start = dt, End = dt.AddDays(1) });
                dt = dt.AddDays(2);
            }
        }
    }
}
