namespace CommonLib.MathProc
{
  /// <summary>
  /// Piecewise-linear interpolation through points (x[i], y[i]) with x ascending; this[x] reads
  /// the value at x. Before the first and after the last point the end segments carry on.
  /// </summary>
  public class Linear
  {
    protected double[] m_x = new double[0];
    protected double[] m_y = new double[0];

    public virtual void Set(double[] x, double[] y)
    {
      m_x = (double[])x.Clone();
      m_y = (double[])y.Clone();
    }

    public virtual double this[double x]
    {
      get
      {
        if (m_x.Length == 0)
          return 0;
        if (m_x.Length == 1)
          return m_y[0];
        int i = Segment(x);
        double b = (x - m_x[i]) / (m_x[i + 1] - m_x[i]);
        return m_y[i] + (m_y[i + 1] - m_y[i]) * b;
      }
    }

    /// <summary>
    /// Index i of the segment [x[i], x[i+1]] that holds x, clamped to the first and last segment.
    /// Needs at least two points.
    /// </summary>
    protected int Segment(double x)
    {
      int lo = 0;
      int hi = m_x.Length - 1;
      while (hi - lo > 1)
      {
        int mid = (lo + hi) / 2;
        if (m_x[mid] <= x)
          lo = mid;
        else
          hi = mid;
      }
      return lo;
    }
  }
}
