namespace CommonLib.MathProc
{
  /// <summary>
  /// Natural cubic spline through points (x[i], y[i]) with x ascending (second derivative zero at
  /// both ends); this[x] reads the value at x. Two points give a straight line.
  /// </summary>
  public class Spline : Linear
  {
    // 各点の二階微分
    double[] m_d2 = new double[0];

    public override void Set(double[] x, double[] y)
    {
      base.Set(x, y);
      int n = x.Length;
      m_d2 = new double[n];
      if (n < 3)
        return;

      // 三重対角方程式を解く (m_d2[0] = m_d2[n-1] = 0)
      double[] h = new double[n - 1];
      for (int i = 0; i < n - 1; i++)
        h[i] = x[i + 1] - x[i];
      double[] diag = new double[n];
      double[] rhs = new double[n];
      for (int i = 1; i < n - 1; i++)
      {
        diag[i] = 2 * (h[i - 1] + h[i]);
        rhs[i] = 6 * ((y[i + 1] - y[i]) / h[i] - (y[i] - y[i - 1]) / h[i - 1]);
      }
      for (int i = 2; i < n - 1; i++)
      {
        double w = h[i - 1] / diag[i - 1];
        diag[i] -= w * h[i - 1];
        rhs[i] -= w * rhs[i - 1];
      }
      for (int i = n - 2; i >= 1; i--)
        m_d2[i] = (rhs[i] - h[i] * m_d2[i + 1]) / diag[i];
    }

    public override double this[double x]
    {
      get
      {
        if (m_x.Length < 2)
          return base[x];
        int i = Segment(x);
        double h = m_x[i + 1] - m_x[i];
        double a = (m_x[i + 1] - x) / h;
        double b = (x - m_x[i]) / h;
        return a * m_y[i] + b * m_y[i + 1] + ((a * a * a - a) * m_d2[i] + (b * b * b - b) * m_d2[i + 1]) * h * h / 6;
      }
    }
  }
}
