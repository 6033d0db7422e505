namespace ZENLELIO.MTB.MicControl
{
  using System;
  using System.Collections;
  using System.Windows.Forms;
  using ZENLELIO.MTB.Api;
  using ZENLELIO.MTB.MicControl;

  /// <summary>
  /// Cubic spline over a two-row table: row 0 holds x samples, which must ascend, row 1 the y
  /// values. Every integer x from the first to the last sample is precomputed once.
  /// </summary>
  public class SplineTable
  {
    private double[,] m_Samples; // the whole table
    private int m_nSamples;      // nuber of samples in the table
    private double[] m_ScndDerivates; // array of second derivates at the samples
    /// <summary>
    /// Interpolate only moves this window forward, so it must be reset before each fresh ascending
    /// pass.
    /// </summary>
    private int m_IxLo, m_IxHi;         // init with 0, 1
    private ArrayList m_AllValues;
    private int m_FromX; // x value of first sample

    public SplineTable()
    {
      m_Samples = null;
      m_ScndDerivates = null;
      m_AllValues = null;
      m_IxLo = m_IxHi = 0;
      m_FromX = 0;
    }

    public void SetScaleTable(double[,] scaleTable)
    {
      m_Samples = scaleTable;
      m_nSamples = m_Samples.GetLength(1);
      // The first x is truncated to int; all lookups are offsets from it.
      m_FromX = (int)scaleTable[0, 0];

      // calculate and store the second derivates at the samples (spline fitting)
      CalculateSpline();

      // fill the interpolation table with interpolated values between adjacent samples
      // from m_FromX until the final entry

      int num = (int)scaleTable[0, m_nSamples - 1] - m_FromX + 1;

      // now init the ArrayList with the calculated values
      m_AllValues = new ArrayList(num);

      m_IxLo = 0;
      // Reset so the forward-only search in Interpolate starts at the first interval.
      m_IxHi = 1; // Init for the interpolation (see Interpolate())

      for (int n = 0; n < num; n++)
        m_AllValues.Add(Interpolate(n + m_FromX));
    }

    /// <summary>
    /// Natural spline: second derivatives at both ends are zero. A forward sweep of the tridiagonal
    /// system, then back substitution. Needs at least two samples, and equal adjacent x values
    /// divide by zero.
    /// </summary>
    private void CalculateSpline()
    {
      double[] c = new double[m_nSamples];
      m_ScndDerivates = new double[m_nSamples];
      m_ScndDerivates[0] = c[0] = 0;

      double q, e;
      int i;

      for (i = 1; i < m_nSamples - 1; i++)
      {
        q = (m_Samples[0, i] - m_Samples[0, i - 1]) / (m_Samples[0, i + 1] - m_Samples[0, i - 1]);
        e = q * m_ScndDerivates[i - 1] + 2;
        m_ScndDerivates[i] = (q - 1) / e;
        c[i] = (m_Samples[1, i + 1] - m_Samples[1, i]) / (m_Samples[0, i + 1] - m_Samples[0, i]) -
          (m_Samples[1, i] - m_Samples[1, i - 1]) / (m_Samples[0, i] - m_Samples[0, i - 1]);
        c[i] = (6 * c[i] / (m_Samples[0, i + 1] - m_Samples[0, i - 1]) - q * c[i - 1]) / e;
      }

      m_ScndDerivates[m_nSamples - 1] = 0;

      for (i = m_nSamples - 2; i >= 0; i--) // backsubstitution for the second derivates
        m_ScndDerivates[i] = m_ScndDerivates[i] * m_ScndDerivates[i + 1] + c[i];
    }

    private double Interpolate(double xVal)
    {
      double retVal = 0;

      // Advances the interval until it contains xVal; beyond the last sample 0 is returned instead
      // of extrapolating.
      while (m_Samples[0, m_IxHi] < xVal)
      {
        m_IxLo++; m_IxHi++;
        if (m_IxHi >= m_nSamples)
          return 0;
      }

      double h = m_Samples[0, m_IxHi] - m_Samples[0, m_IxLo];

      if (h == 0)
        return m_Samples[0, m_IxHi];

      double a, b;
      a = (m_Samples[0, m_IxHi] - xVal) / h;
      b = (xVal - m_Samples[0, m_IxLo]) / h;

      // Standard cubic spline form: linear blend of the two ends plus a correction from their
      // second derivatives, with a and b the weights, summing to 1.
      retVal = (a * m_Samples[1, m_IxLo] + b * m_Samples[1, m_IxHi] +
        (((a * a * a - a) * m_ScndDerivates[m_IxLo] + (b * b * b - b) * m_ScndDerivates[m_IxHi]) * h * h / 6));

      return retVal;

    }

    public int GetXValue(double yVal)
    {
      // BinarySearch needs the precomputed values to be ascending, so the table must be
      // monotonically increasing in y. A miss returns the x of the next larger value.
      int retVal = m_AllValues.BinarySearch(yVal);

      if (retVal < 0)
        return ~retVal + m_FromX;

      return retVal + m_FromX;
    }

    public double GetYValue(int xVal)
    {
      // No range check; x outside the table throws ArgumentOutOfRangeException.
      return (double)m_AllValues[xVal - m_FromX];
    }

    public static bool operator == (SplineTable left, SplineTable right)
    {
      // If both are null, or both are same instance, return true.
      if (object.Equals(left, null))
      {
        if (object.Equals(right, null))
          return true;

        return false;
      }

      return left.Equals(right);
    }

    public static bool operator != (SplineTable left, SplineTable right)
    {
      // If both are null, or both are same instance, return false.
      if (object.Equals(left, null))
      {
        if (object.Equals(right, null))
          return false;

        return true;
      }

      return !left.Equals(right);
    }

    public override bool Equals(object obj)
    {

      // If parameter is null return false.
      if (obj == null)
        return false;

      // Casting a non-SplineTable throws InvalidCastException instead of returning false.
      SplineTable st = (SplineTable)obj;

      if (m_nSamples != st.m_nSamples)
        return false;
      // The interpolation window is part of equality, so equal samples at different search states
      // compare unequal.
      if (m_IxLo != st.m_IxLo || m_IxHi != st.m_IxHi)
        return false;
      if (m_Samples == null && st.m_Samples != null || m_Samples != null && st.m_Samples == null)
        return false;

      if (m_Samples != null && st.m_Samples != null && m_Samples != st.m_Samples)
      {
        for (int i = 0; i < m_Samples.GetLength(0); i++)
          for (int j = 0; j < m_Samples.GetLength(1); j++)
            if (m_Samples[i, j] != st.m_Samples[i, j])
              return false;
      }

      return true;
    }

    public override int GetHashCode()
    {

      return m_nSamples;
    }

  }

  /// <summary>
  /// this class implements a linear interpolation (straight line) table
  /// used for the scaling with zoom, tubuslens and exposure time 
  /// and for IO scaling if SplineTable is not allowed (not 
  /// enough memory, no possibility to reference the members)
  /// </summary>
  public class Interpolation
  {
    private double[,] m_Samples; // the whole table, this should be reference pass through
    private int m_nSamples;      // nuber of samples in the table
    private int m_FromX; // x value of first sample
    private double m_AverageStepWidth;

    private ArrayList m_AllValues;

    public Interpolation()
    {
      m_Samples = null;
      m_AllValues = null;
      m_FromX = 0;
      m_AverageStepWidth = 0;
    }

    public void SetScaleTable(double[,] scaleTable)
    {
      m_Samples = scaleTable;
      m_nSamples = m_Samples.GetLength(1);
      // Row 0 holds AD positions, which must ascend and are treated as integers; row 1 holds
      // scaled values.
      m_FromX = (int)scaleTable[0, 0];

      // fill the interpolation table with interpolated values between adjacent samples
      // from m_FromX until the final entry
      int num = (int)scaleTable[0, m_nSamples - 1] - m_FromX + 1;

      // now init the ArrayList with the calculated values
      m_AllValues = new ArrayList(num);

      // interpolate the Points in between
      double retVal;
      int nextSample = 0;
      for (int n = m_FromX; n < num + m_FromX; n++)
      {
        // On a sample point the stored value is taken and the index moves to the next sample, so
        // between samples it points at the upper end of the segment.
        if (n == (int)scaleTable[0, nextSample])
        {
          retVal = scaleTable[1, nextSample];
          nextSample++;
        }
        else
        {
          // Berechnung der Steigung
          retVal = ((scaleTable[1, nextSample] - scaleTable[1, nextSample - 1]) /
                    (scaleTable[0, nextSample] - scaleTable[0, nextSample - 1])) *
                    (n - scaleTable[0, nextSample - 1]) + scaleTable[1, nextSample - 1];
        }
        m_AllValues.Add(retVal);
      }

      // Mittelwert aller Eintraege berechnen
      double sum = 0;
      for (int i = 1; i < num; i++)
      {
        // The sum telescopes to last minus first, so the average step is (last - first) / (num -
        // 1); for 0..5 over 11 points it is 0.5. A single-point table divides by zero and gives
        // NaN.
        sum = sum + (double)m_AllValues[i] - (double)m_AllValues[i - 1];
      }
      m_AverageStepWidth = sum / (num - 1);
    }

    /// <summary>
    /// The same array is returned, not a copy; ChangeMaxADValue writes into it directly.
    /// </summary>
    internal double[,] GetScaleTable()
    {
      return m_Samples;
    }

    public int GetXValue(double yVal)
    {
      int retVal = m_AllValues.BinarySearch(yVal);

      if (retVal < 0)
        retVal = ~retVal;

      // Values beyond the last entry give one past the last x; values must ascend for the search
      // to be valid.
      return retVal + m_FromX;
    }

    public double AverageStepWidth
    {
      get
      {
        return m_AverageStepWidth;
      }
    }


    public double GetYValue(int xVal)
    {
      // Inputs outside the table clamp to the first or last value.
      if (xVal < m_FromX)
        return (double)m_AllValues[0];
      if (xVal >= m_Samples[0, m_nSamples - 1])
        return (double)m_AllValues[m_AllValues.Count - 1];

      return (double)m_AllValues[xVal - m_FromX];
    }

    public static bool operator == (Interpolation left, Interpolation right)
    {
      // If both are null, or both are same instance, return true.
      if (object.Equals(left, null))
      {
        if (object.Equals(right, null))
          return true;

        return false;
      }

      return left.Equals(right);
    }

    public static bool operator != (Interpolation left, Interpolation right)
    {
      // If both are null, or both are same instance, return false.
      if (object.Equals(left, null))
      {
        if (object.Equals(right, null))
          return false;

        return true;
      }

      return !left.Equals(right);
    }

    public override bool Equals(object obj)
    {

      // If parameter is null return false.
      if (obj == null)
        return false;

      // A non-Interpolation argument throws InvalidCastException.
      Interpolation it = (Interpolation)obj;

      if (m_nSamples != it.m_nSamples)
        return false;
      if (m_Samples == null && it.m_Samples != null || m_Samples != null && it.m_Samples == null)
        return false;

      if (m_Samples != null && it.m_Samples != null && m_Samples != it.m_Samples)
      {
        for (int i = 0; i < m_Samples.GetLength(0); i++)
          for (int j = 0; j < m_Samples.GetLength(1); j++)
            if (m_Samples[i, j] != it.m_Samples[i, j])
              return false;
      }
      return true;
    }

    public override int GetHashCode()
    {

      return m_nSamples;
    }

  }

  /// <summary>
  /// Base for scales that supply their own mapping; MTBScale copies range, factor and offset when
  /// assigned and after ChangeMaxADValue.
  /// </summary>
  public abstract class MTBCustomScale
  {
    // Parameters describe the scale (prozessed)
    protected string m_Unit;
    protected string m_ScaleType;
    protected int m_MaxADValue;
    protected int m_MinADValue;
    protected double m_MaxScaledValue;
    protected double m_MinScaledValue;

    public abstract double ScaleFac { get; }
    public abstract double Offset { get; }

    public abstract void InitFromXML(System.Xml.XmlNode ADNode, System.Xml.XmlNode scaleNode, bool invert);

    public abstract void SetRange(int minAD, int maxAD, double minScaled, double maxScaled);
    public abstract int GetADValue(double scaledValue);
    public abstract double GetScaledValue(int ADValue);

    public MTBCustomScale()
    {
      // Parameters describe the scale (prozessed)
      m_Unit = "";
      m_ScaleType = "";
      m_MinADValue = 0;
      m_MaxADValue = 0;
      m_MinScaledValue = 0;
      m_MaxScaledValue = 0;
    }

    public string Unit
    {
      get { return m_Unit; }
    }

    public string ScaleType
    {
      get { return m_ScaleType; }
    }

    public virtual int MaxADValue
    {
      get { return m_MaxADValue; }
    }

    public virtual int MinADValue
    {
      get { return m_MinADValue; }
    }

    public virtual double MaxScaledValue
    {
      get { return m_MaxScaledValue; }
    }

    public virtual double MinScaledValue
    {
      get { return m_MinScaledValue; }
    }

    public virtual void ClipADValue(ref int ADValue)
    {
      if (ADValue < m_MinADValue)
        ADValue = m_MinADValue;
      else if (ADValue > m_MaxADValue)
        ADValue = m_MaxADValue;
    }

    /// <summary>
    /// Assumes min &lt;= max; otherwise max is checked first and wins.
    /// </summary>
    public virtual void ClipScaledValue(ref double scaledValue)
    {
      if (scaledValue > m_MaxScaledValue)
        scaledValue = m_MaxScaledValue;
      else if (scaledValue < m_MinScaledValue)
        scaledValue = m_MinScaledValue;
    }

    public static bool operator == (MTBCustomScale left, MTBCustomScale right)
    {
      // If both are null, or both are same instance, return true.
      if (object.Equals(left, null))
      {
        if (object.Equals(right, null))
          return true;

        return false;
      }

      return left.Equals(right);
    }

    public static bool operator != (MTBCustomScale left, MTBCustomScale right)
    {
      // If both are null, or both are same instance, return false.
      if (object.Equals(left, null))
      {
        if (object.Equals(right, null))
          return false;

        return true;
      }

      return !left.Equals(right);
    }

    public override bool Equals(object obj)
    {

      // If parameter is null return false.
      if (obj == null)
        return false;

      // Compares through the virtual properties, so derived overrides take part in equality.
      MTBCustomScale s = (MTBCustomScale)obj;

      if (this.ScaleType != s.ScaleType || this.Unit != s.Unit || this.MaxADValue != s.MaxADValue || this.MinADValue != s.MinADValue
        || this.ScaleFac != s.ScaleFac || this.Offset != s.Offset || this.MaxScaledValue != s.MaxScaledValue || this.MinScaledValue != s.MinScaledValue)
        return false;

      return true;
    }

    public override int GetHashCode()
    {

      return MinADValue ^ MaxADValue;
    }

  }


  /// <summary>
  /// Maps raw AD positions to physical values in one of three modes: custom scale, linear factor
  /// and offset, or interpolation table.
  /// </summary>
  public class MTBScale
  {
    // Parameters describe the scale (prozessed)
    private string m_Unit;
    private string m_ScaleType;
    private bool m_IsLinear;
    private double m_ScaleFac;
    private double m_Offset;
    private int m_MaxADValue;
    private int m_MinADValue;
    private double m_MaxScaledValue;
    private double m_MinScaledValue;

    private Interpolation m_Interpolation;
    private MTBCustomScale m_CustomScale;

    public MTBScale(string unit)
    {
      m_Unit = unit;
      m_IsLinear = true;
      m_ScaleFac = 1;
      m_Offset = 0;
      m_Interpolation = null;
      m_CustomScale = null;
    }

    public string Unit
    {
      get { return m_Unit; }
    }

    public string ScaleType
    {
      get { return m_ScaleType; }
    }

    public double ScaleFac
    {
      get
      {
        if (m_CustomScale != null)
          return m_CustomScale.ScaleFac;

        if (m_IsLinear)
          return m_ScaleFac;
        else
          return m_Interpolation.AverageStepWidth;
      }
    }

    public double Offset
    {
      // In table mode this is still the value from the last linear or custom setup, not derived
      // from the table.
      get { return m_Offset; }
    }

    public int MaxADValue
    {
      get { return m_MaxADValue; }
    }

    public int MinADValue
    {
      get { return m_MinADValue; }
    }

    public double MaxScaledValue
    {
      get { return m_MaxScaledValue; }
    }

    public double MinScaledValue
    {
      get { return m_MinScaledValue; }
    }



    public static bool operator == (MTBScale left, MTBScale right)
    {
      // If both are null, or both are same instance, return true.
      if (object.Equals(left, null))
      {
        if (object.Equals(right, null))
          return true;

        return false;
      }

      return left.Equals(right);
    }

    public static bool operator != (MTBScale left, MTBScale right)
    {
      // If both are null, or both are same instance, return false.
      if (object.Equals(left, null))
      {
        if (object.Equals(right, null))
          return false;

        return true;
      }

      return !left.Equals(right);
    }

    public override bool Equals(object obj)
    {
      // If parameter is null return false.
      if (obj == null)
        return false;

      MTBScale s = (MTBScale)obj;

      if (m_Unit != s.m_Unit || m_IsLinear != s.m_IsLinear || m_ScaleType != s.m_ScaleType || m_MaxADValue != s.m_MaxADValue || m_MinADValue != s.m_MinADValue
        || ScaleFac != s.ScaleFac || m_MaxScaledValue != s.m_MaxScaledValue || m_MinScaledValue != s.m_MinScaledValue)
        return false;

      if (m_Interpolation == null && s.m_Interpolation != null || m_Interpolation != null && s.m_Interpolation == null)
        return false;

      // Uses the overloaded operator, so tables are compared by content.
      if (m_Interpolation != null && s.m_Interpolation != null && m_Interpolation != s.m_Interpolation)
        return false;

      if (m_CustomScale == null && s.m_CustomScale != null || m_CustomScale != null && s.m_CustomScale == null)
        return false;

      if (m_CustomScale != null && s.m_CustomScale != null && (!m_CustomScale.Equals(s.m_CustomScale)))
        return false;

      return true;
    }

    public override int GetHashCode()
    {

      return m_MinADValue ^ m_MaxADValue;
    }

    public MTBCustomScale CustomScale
    {
      set
      {
        m_CustomScale = value;
        if (m_CustomScale != null)
        {
          m_Unit = m_CustomScale.Unit;
          m_ScaleType = m_CustomScale.ScaleType;
          m_ScaleFac = m_CustomScale.ScaleFac;
          m_Offset = m_CustomScale.Offset;
          m_MinADValue = m_CustomScale.MinADValue;
          m_MaxADValue = m_CustomScale.MaxADValue;
          m_MinScaledValue = m_CustomScale.MinScaledValue;
          m_MaxScaledValue = m_CustomScale.MaxScaledValue;
          // Clearing linear mode and the table makes all conversions go through the custom scale.
          m_IsLinear = false; // customScale is used instead
          m_Interpolation = null;
        }
      }
      get
      {
        return m_CustomScale;
      }
    }

    public void SetScale(int minAD, int maxAD, double minScaled, double maxScaled)
    {
      m_MinADValue = minAD;
      m_MaxADValue = maxAD;
      // The range is stored ordered, but the factor below keeps the original sign, so a falling
      // scale has a negative factor.
      if (maxScaled > minScaled)
      {
        m_MinScaledValue = minScaled;
        m_MaxScaledValue = maxScaled;
      }
      else
      {
        m_MinScaledValue = maxScaled;
        m_MaxScaledValue = minScaled;
      }

      m_IsLinear = true;
      m_ScaleType = "linear";
      m_CustomScale = null;
      m_Interpolation = null;
      // A zero-width AD range would divide by zero; an identity mapping is used instead.
      if (minAD == maxAD)
      {
        m_ScaleFac = 1;
        m_Offset = 0;
        return;
      }
      // For AD 0..1000 and scaled 0..50 the factor is 0.05 and the offset 0.
      m_ScaleFac = (maxScaled - minScaled) / (maxAD - minAD);
      m_Offset = minScaled - m_ScaleFac * minAD;
    }

    public void SetScaleTable(double[,] scaleTable)
    {
      m_MinADValue = (int)scaleTable[0, 0];
      m_MaxADValue = (int)scaleTable[0, scaleTable.GetLength(1) - 1];
      // With equal first and last AD there is no interval to interpolate, so a linear setup is
      // used.
      if (m_MinADValue == m_MaxADValue)
      {
        SetScale(m_MinADValue, m_MaxADValue, scaleTable[1, 0], scaleTable[1, scaleTable.GetLength(1) - 1]);
      }
      else
      {
        m_Interpolation = new Interpolation();
        m_Interpolation.SetScaleTable(scaleTable);
        m_IsLinear = false;
        m_CustomScale = null;
        m_ScaleType = "interpolation";
        // Scaled limits come from the table's ends; a falling table would store min above max.
        m_MinScaledValue = m_Interpolation.GetYValue(m_MinADValue);
        m_MaxScaledValue = m_Interpolation.GetYValue(m_MaxADValue);
      }
    }

    /// <summary>
    /// needed for magnification changers (Phase etc.): we have Overview and Region Zoom Levels, if overview is used, we
    /// use much less AD values than in Zoom mode. All other values are the same!
    /// This function changes the max. AD Value
    /// </summary>
    /// <param name="maxAD"></param>
    public void ChangeMaxADValue(int maxAD)
    {
      if (m_CustomScale != null)
      {
        m_CustomScale.SetRange(m_MinADValue, maxAD, ScaleFac < 0 ? m_MaxScaledValue : m_MinScaledValue, ScaleFac < 0 ? m_MinScaledValue : m_MaxScaledValue);
        CustomScale = m_CustomScale; // copy the new range, factor and offset
      }
      else if (m_IsLinear)
      {
        // The current scaled range is kept, so the factor changes; doubling the AD range halves
        // the factor.
        SetScale(m_MinADValue, maxAD, ScaleFac < 0 ? m_MaxScaledValue : m_MinScaledValue, ScaleFac < 0 ? m_MinScaledValue : m_MaxScaledValue);
      }
      else // interpolation
      {
        double[,] scaleTable = m_Interpolation.GetScaleTable();
        // Moves the last sample's AD position; this modifies the caller's original array as well.
        // It must stay above the previous sample or interpolation breaks.
        scaleTable[0, scaleTable.GetLength(1) - 1] = maxAD;
        SetScaleTable(scaleTable);
      }
    }


    /// <summary>
    /// preconditions:minADValue <= ADValue <= maxAD value,
    /// minScaledValue <= ScaledValue <= maxScaledValue (this is not given in reality but the next function calls do need it!)
    /// </summary>
    /// <returns></returns>
    public int GetADValue(double scaledValue)
    {
      if (m_CustomScale != null)
        return m_CustomScale.GetADValue(scaledValue);

      if (m_IsLinear)
      {
        double val = (scaledValue - m_Offset) / m_ScaleFac;
        // Rounds halves away from zero; for 2.5 it gives 3 and for -2.5 gives -3.
        return (int)(val < 0 ? val - 0.5 : val + 0.5); // used instead of round
      }
      else // interpolation
      {
        // Values are not clipped first; values past the ends map to one AD past the table.
        return (m_Interpolation.GetXValue(scaledValue));
      }
    }

    /// <summary>
    /// preconditions:minADValue <= ADValue <= maxAD value,
    /// minScaledValue <= ScaledValue <= maxScaledValue (this is not given in reality but the next function calls do need it!)
    /// </summary>
    /// <returns></returns>
    public double GetScaledValue(int ADValue)
    {
      if (m_CustomScale != null)
        return m_CustomScale.GetScaledValue(ADValue);

      if (m_IsLinear)
      {
        return (ADValue * m_ScaleFac + m_Offset);

      }
      else // interpolation
      {
        return (m_Interpolation.GetYValue(ADValue));
      }
    }

  }
}
