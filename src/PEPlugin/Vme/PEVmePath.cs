/*
 * Builds a camera path through a list of 3D points, using the straight-line distance travelled
 * from the first point as the path parameter. SetPoint, AddPoint and the bone and vertex loaders
 * fill PosList and call CreatePathCf. CreatePathCf recomputes the distance table and fits either
 * three Linear or three Spline objects, one per axis, according to PathType. GetPos and the
 * GetPathPoints overloads then sample that fit at chosen distances, usually between RangeMin and
 * RangeMax. The Register methods write sampled positions or directions into event operators, one
 * frame per array element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PEPlugin.Pmd;
using PEPlugin.SDX;
using PEPlugin.Vmd;
using SlimDX;
using CommonLib.MathProc;

namespace PEPlugin.Vme
{
    /// <summary>
    /// カメラ移動用の座標列クラス
    /// 複数の座標から移動するカメラの情報を算出します
    /// </summary>
    public class PEVmePath : IPEVmePath
    {
        /// <summary>
        /// Cumulative distance from the first point to each point; it is the shared parameter of
        /// all three per-axis fits and the source of RangeMin and RangeMax.
        /// </summary>
        double[] m_d;
        Spline m_splineX;
        Spline m_splineY;
        Spline m_splineZ;
        Linear m_linearX;
        Linear m_linearY;
        Linear m_linearZ;
        public List<Vector3> PosList { get; set; }

        PEVmePathType m_pathType = PEVmePathType.Spline;

        /// <summary>
        /// [ctor]
        /// </summary>
        public PEVmePath() { if (PMDEditor.PMDEditorLibClass.IsLocked()) return; Clear(); }

        public void CreatePathCf()
        {
            int len = PosList.Count;
            if (len <= 0)
                return;

            // Example: points (0,0,0), (3,4,0), (3,4,12) give m_d = 0, 5, 17, so the path runs
            // over distances 0 to 17; repeated consecutive points give repeated m_d values.
            m_d = new double[len];
            m_d[0] = 0;
            for (int i = 1; i < len; ++i)
                m_d[i] = m_d[i - 1] + Vector3.Distance(PosList[i - 1], PosList[i]);

            double[] xs = new double[len];
            double[] ys = new double[len];
            double[] zs = new double[len];

            for (int i = 0; i < len; ++i)
            {
                xs[i] = PosList[i].X;
                ys[i] = PosList[i].Y;
                zs[i] = PosList[i].Z;
            }
            // Only the fit for the current type is rebuilt; the other type's objects keep older
            // data, which is why the PathType setter calls this method again.
            if (PathType == PEVmePathType.Linear)
            {
                m_linearX.Set(m_d, xs);
                m_linearY.Set(m_d, ys);
                m_linearZ.Set(m_d, zs);
            }
            else if (PathType == PEVmePathType.Spline)
            {
                m_splineX.Set(m_d, xs);
                m_splineY.Set(m_d, ys);
                m_splineZ.Set(m_d, zs);
            }
        }

        /// <summary>
        /// Evaluates the three per-axis fits at distance d; if PathType matches neither branch,
        /// Vector3.Zero is returned.
        /// </summary>
        public Vector3 GetPos(double d)
        {
            Vector3 pos = Vector3.Zero;
            if (PathType == PEVmePathType.Linear)
            {
                pos = new Vector3((float)m_linearX[d], (float)m_linearY[d], (float)m_linearZ[d]);
            }
            else if (PathType == PEVmePathType.Spline)
            {
                pos = new Vector3((float)m_splineX[d], (float)m_splineY[d], (float)m_splineZ[d]);
            }
            return pos;
        }

        /// <summary>
        /// Both ranges are 0 when no points are set, because Clear leaves m_d empty.
        /// </summary>
        public double RangeMin { get { return m_d.Length <= 0 ? 0 : m_d[0]; } }
        public double RangeMax { get { return m_d.Length <= 0 ? 0 : m_d[m_d.Length - 1]; } }
        public PEVmePathType PathType 
        { 
            get { return m_pathType; } 
            // Changing the type refits immediately from the current PosList.
            set { m_pathType = value; CreatePathCf(); } 
        }

        public void Clear()
        {
            // The fit objects are replaced as well, so nothing from earlier points remains after a
            // Clear.
            PosList = new List<Vector3>();
            m_d = new double[0];
            m_splineX = new Spline();
            m_splineY = new Spline();
            m_splineZ = new Spline();
            m_linearX = new Linear();
            m_linearY = new Linear();
            m_linearZ = new Linear();
        }

        public void SetPoint(Vector3[] pos)
        {
            Clear();
            PosList.AddRange(pos);
            CreatePathCf();
        }

        public void AddPoint(Vector3 pos)
        {
            // Every addition refits the whole path, so adding n points one by one means n full
            // rebuilds.
            PosList.Add(pos);
            CreatePathCf();
        }

        public Vector3 GetPathPoint(double d) { return GetPos(d); }

        public Vector3[] GetPathPoints(double v) { return GetPathPoints(RangeMin, RangeMax, v); }

        public Vector3[] GetPathPoints(double st, double ed, double v)
        {
            // A step of zero or less would never advance the loop, so null is returned instead.
            if (v <= 0)
                return null;

            // size is only a capacity hint; e.g. range 0 to 17 with step 5 gives 4, matching
            // samples at 0, 5, 10 and 15, while accumulated floating-point error can decide
            // whether ed itself is reached.
            int size = (int)((ed - st) / v + 1);
            List<Vector3> ret = new List<Vector3>(size);

            for (double i = st; i <= ed; i+= v)
                ret.Add(GetPos(i));

            return ret.ToArray();
        }

        public Vector3[] GetPathPoints(Func<double,double> velProc) { return GetPathPoints(RangeMin, RangeMax, velProc); }

        public Vector3[] GetPathPoints(double st, double ed, Func<double, double> velProc)
        {
            List<Vector3> ret = new List<Vector3>();

            // velProc maps the current distance to the step to the next sample; a step of zero
            // ends sampling right after the current point.
            for(double i = st; i <= ed;)
            {
                ret.Add(GetPos(i));
                double d = velProc(i);
                if (d == 0)
                    break;
                i += d;
            }
            return ret.ToArray();
        }

        /// <summary>
        /// proc maps each frame number to a path distance, giving exactly one point per frame from
        /// frameSt to frameEd inclusive.
        /// </summary>
        public Vector3[] GetPathPoints(int frameSt, int frameEd, Func<int,double> proc)
        {
            List<Vector3> ret = new List<Vector3>(frameEd - frameSt + 1);

            for (int i = frameSt; i <= frameEd; ++i)
                ret.Add(GetPathPoint(proc(i)));

            return ret.ToArray();
        }



        public void SetPointFromBone(IPEPmd pmd, int maxCount = -1)
        {
            int len = pmd.Bone.Count;
            // A negative maxCount means no limit; otherwise at most that many leading entries are
            // used.
            if (maxCount >= 0)
                len = Math.Min(len, maxCount);
            Vector3[] pos = new Vector3[len];
            
            for (int i = 0; i < len; ++i)
                pos[i] = new V3(pmd.Bone[i].Position);
            
            SetPoint(pos);
        }

        public void SetPointFromVertex(IPEPmd pmd, int maxCount = -1)
        {
            int len = pmd.Vertex.Count;
            if (maxCount >= 0)
                len = Math.Min(len, maxCount);
            Vector3[] pos = new Vector3[len];

            for (int i = 0; i < len; ++i)
                pos[i] = new V3(pmd.Vertex[i].Position);

            SetPoint(pos);
        }

        /// <summary>
        /// Returns -1 for an index outside the point list, otherwise that point's cumulative
        /// distance.
        /// </summary>
        public double GetDistanceAtPoint(int pos)
        {
            if (pos < 0 || m_d.Length <= pos)
                return -1;
            return m_d[pos];
        }

        public void RegisterPositionEvent(IPEVmePositionEventOperator op, int frame, Vector3[] pos, int id = 0)
        {
            // Element i is written at frame + i, so the array is treated as one position per
            // consecutive frame.
            for (int i = 0; i < pos.Length; i++)
                op.Set(frame + i, pos[i], OpType.Direct, id);
        }

        public Vector3[] CreateFrontDirections(Vector3[] pos, int interval, bool sameLength = true)
        {
            // Each direction is the normalised vector from pos[i] to pos[i + interval]; e.g. 10
            // positions with interval 3 give 7 directions.
            int len = pos.Length - interval;

            if (len <= 0)
                return new Vector3[]{};

            Vector3[] dirs = new Vector3[len];
            for (int i = 0; i < len; ++i)
            {
                dirs[i] = pos[i + interval] - pos[i];
                dirs[i].Normalize();
            }

            // Pads the start with the first direction so there is one entry per input position,
            // with entry i taken from the segment that ends at pos[i].
            if (sameLength)
            {
                Vector3[] dirs2 = new Vector3[pos.Length];
                for (int i = 0; i < interval; ++i)
                    dirs2[i] = dirs[0];
                for (int i = interval; i < dirs2.Length; ++i)
                    dirs2[i] = dirs[i - interval];
                dirs = dirs2;
            }

            return dirs;
        }

        public void RegisterDirectionEvent(IPEVmeDirectionEventOperator op, int frame, Vector3[] dir, int id = 0)
        {
            // As with positions, element i becomes the rotation key at frame + i.
            for(int i = 0; i< dir.Length; ++i)
                op.Set(frame + i, (Quaternion)Q.Dir(dir[i], Vector3.UnitY, -Vector3.UnitZ, Vector3.UnitY), OpType.Direct, id);
        }
    }
}
