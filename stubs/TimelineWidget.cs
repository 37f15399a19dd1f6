/*
 * Stand-in for the host editor's hkClipTimeline assembly: the timeline widget that a trigger panel
 * edits. Only the members that LanroRen uses.
 */
namespace hkClipTimeline
{
    using System.Collections;

    /// <summary>
    /// One trigger on the timeline, or one set of triggers shared by several clips.
    /// </summary>
    public class TimelineWidget
    {
        public object ParentObj;
        public IList ParentObjList;
        public float realMin;
        public float realMax;
        public bool m_negated;
        public float Value;
    }
}
