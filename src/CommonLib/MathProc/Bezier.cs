namespace CommonLib.MathProc
{
  /// <summary>
  /// Cubic Bezier curve from (0,0) to (1,1) with the control points (X1,Y1) and (X2,Y2), all in
  /// 0..1; this[x] solves the curve's x for its parameter and reads y there (x outside 0..1 reads
  /// the ends). Control points on the diagonal (as a new curve's) give y = x.
  /// </summary>
  public class Bezier
  {
    public double X1;
    public double Y1;
    public double X2;
    public double Y2;

    public void Set(double x1, double y1, double x2, double y2)
    {
      X1 = x1;
      Y1 = y1;
      X2 = x2;
      Y2 = y2;
    }

    public double this[double x]
    {
      get
      {
        // With X1, X2 in 0..1 the curve's x grows with the parameter, so bisection finds it.
        double lo = 0;
        double hi = 1;
        double t = 0.5;
        for (int i = 0; i < 40; i++)
        {
          t = (lo + hi) / 2;
          if (Curve(X1, X2, t) < x)
            lo = t;
          else
            hi = t;
        }
        return Curve(Y1, Y2, t);
      }
    }

    static double Curve(double p1, double p2, double t)
    {
      double s = 1 - t;
      return 3 * s * s * t * p1 + 3 * s * t * t * p2 + t * t * t;
    }
  }
}
