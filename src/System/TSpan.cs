/*
 * Measures elapsed time with Stopwatch and prints it to the console in microseconds or
 * milliseconds. TSpan holds one static stopwatch shared by all callers, so overlapping
 * measurements overwrite each other. TSpan0 gives each instance its own stopwatch and also returns
 * raw ticks or converted values instead of printing.
 */
using System;
using System.Diagnostics;

namespace System
{
  /// <summary>
  /// [staticのクラス版]
  /// LINQで処理時間を調べるのに便利なやつ。
  /// 引数のないほうはコンソールに画面表示始め。
  /// </summary>
  public class TSpan
  {
    public static System.Diagnostics.Stopwatch m_sw;
    static TSpan()
    {
      m_sw = new System.Diagnostics.Stopwatch();
    }
    public static void Start()
    {
      // Stopping and resetting before starting drops any earlier elapsed time, even if a previous
      // measurement was never ended.
      m_sw.Stop();
      m_sw.Reset();
      m_sw.Start();
    }
    public static void EndToOut(bool msec = false)
    {
      EndToOut("", msec);
    }
    public static void EndToOut(string msg, bool msec = false)
    {
      m_sw.Stop();
      if (msec)
      {
        // ElapsedTicks are Stopwatch ticks, so they are divided by Stopwatch.Frequency. For
        // example, 25,000 ticks at a frequency of 10,000,000 give 2.5 ms, or 2500 us in the other
        // branch.
        double val = ((double)m_sw.ElapsedTicks * 1000) / System.Diagnostics.Stopwatch.Frequency;
        Console.WriteLine(msg + val.ToString() + " [ms]");
      }
      else
      {
        double val = ((double)m_sw.ElapsedTicks * 1000 * 1000) / System.Diagnostics.Stopwatch.Frequency;
        Console.WriteLine(msg + val.ToString() + " [us]");
      }
    }
  }


  /// <summary>
  /// [インスタンスのクラス版]
  /// LINQで処理時間を調べるのに便利なやつ。
  /// 引数のないほうはコンソールに画面表示始め。
  /// </summary>
  public class TSpan0
  {
    /// <summary>
    /// Each TSpan0 owns its own stopwatch, so separate instances can time nested or overlapping
    /// sections.
    /// </summary>
    public System.Diagnostics.Stopwatch m_sw;
    public System.Diagnostics.Stopwatch SW
    {
      get { return m_sw; }
    }
    
    public TSpan0()
    {
      m_sw = new System.Diagnostics.Stopwatch();
    }
    public void Start()
    {
      m_sw.Stop();
      m_sw.Reset();
      m_sw.Start();
    }
    public void Stop()
    {
      m_sw.Stop();
    }
    /// <summary>
    /// Returns raw Stopwatch ticks, which must be divided by Stopwatch.Frequency to get seconds.
    /// </summary>
    public long Ticks() 
    {
      return m_sw.ElapsedTicks;
    }
    public double MiliSec()
    {
      return ((double)m_sw.ElapsedTicks * 1000) / System.Diagnostics.Stopwatch.Frequency;
    }
    public double MicroSec()
    {
      return ((double)m_sw.ElapsedTicks * 1000 * 1000) / System.Diagnostics.Stopwatch.Frequency;
    }
    public void EndToOut()
    {
      // With no arguments the result is printed in microseconds with no message prefix.
      EndToOut("", false);
    }
    public void EndToOut(string msg, bool msec = false)
    {
      m_sw.Stop();
      if (msec)
      {
        double val = ((double)m_sw.ElapsedTicks * 1000) / System.Diagnostics.Stopwatch.Frequency;
        Console.WriteLine(msg + val.ToString() + " [ms]");
      }
      else
      {
        double val = ((double)m_sw.ElapsedTicks * 1000 * 1000) / System.Diagnostics.Stopwatch.Frequency;
        Console.WriteLine(msg + val.ToString() + " [us]");
      }
    }
  }
}
