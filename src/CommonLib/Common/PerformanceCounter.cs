/*
 * Reads the Windows high-resolution counter and the multimedia timer through kernel32 and winmm
 * calls, and converts raw counter counts into seconds or milliseconds. The static constructor
 * reads the counter frequency once and caches its reciprocal, so every later conversion is a
 * single multiplication.
 */
using System.Runtime.InteropServices;

namespace CommonLib.Common
{
  /// <summary>
  /// 簡易的な時間分解能測定克
  /// </summary>
  public class PerformanceCounter
  {
    [DllImport("kernel32.dll")]
    public static extern short QueryPerformanceCounter(ref long x);
    [DllImport("kernel32.dll")]
    public static extern short QueryPerformanceFrequency(ref long x);

    [DllImport("winmm.dll")]
    public static extern int timeBeginPeriod(uint uPeriod);
    [DllImport("winmm.dll")]
    public static extern int timeEndPeriod(uint uPeriod);
    [DllImport("winmm.dll")]
    public static extern uint timeGetTime();

    public static int TimeBeginPeriod(uint uPeriod)
    {
      return timeBeginPeriod( uPeriod );
    }
    public static int TimeEndPeriod(uint uPeriod)
    {
      return timeEndPeriod( uPeriod );
    }
    public static uint TimeGetTime()
    {
      return timeGetTime();
    }
    
    public static long m_freq = 0;
    public static double m_freqInv;
    static PerformanceCounter()
    {
      QueryPerformanceFrequency(ref m_freq);
      // Dividing once here lets ToSeconds and ToMilliSeconds multiply instead of divide on every
      // call.
      m_freqInv = 1.0/((double)m_freq); // かけ算のがはやい
    }
    /// <summary>
    /// Raw counter value; subtract two readings and pass the difference to ToSeconds or
    /// ToMilliSeconds.
    /// </summary>
    public static long Now
    {
      get
      {
        long ct = 0;
        QueryPerformanceCounter(ref ct);
        return ct;
      }
    }
    public static double ToSeconds(long count)
    {
      return ((double)(count)) * m_freqInv;
    }
    public static double ToMilliSeconds(long count)
    {
      // The count is multiplied by 1000 as a long before conversion. For example, with a frequency
      // of 10,000,000 and a count of 25,000, the result is 25,000,000 × 1e-7 = 2.5 ms.
      return ((double)(count * 1000)) * m_freqInv;
    }
  }
}
