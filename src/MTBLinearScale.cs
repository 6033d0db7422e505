namespace ZENLELIO.MTB.MicControl
{
  using System.Xml;

  /// <summary>
  /// The plainest custom scale, named by Class='MTBLinearScale' on a ScaledRange: a linear mapping
  /// whose arithmetic is done by an MTBScale.
  /// </summary>
  public class MTBLinearScale : MTBCustomScale
  {
    private MTBScale m_Scale = new MTBScale("");

    public override double ScaleFac
    {
      get { return m_Scale.ScaleFac; }
    }

    public override double Offset
    {
      get { return m_Scale.Offset; }
    }

    /// <summary>
    /// With invert set the scaled Max and Min are swapped, as MTBScales does for its own ranges.
    /// </summary>
    public override void InitFromXML(XmlNode ADNode, XmlNode scaleNode, bool invert)
    {
      m_Unit = scaleNode.Attributes["Unit"].InnerXml;
      double min = MTBTool.GetDoubleAttribute(scaleNode.Attributes, "Min", 0);
      double max = MTBTool.GetDoubleAttribute(scaleNode.Attributes, "Max", 0);
      SetRange(MTBTool.GetIntAttribute(ADNode.Attributes, "Min", 0), MTBTool.GetIntAttribute(ADNode.Attributes, "Max", 0),
        invert ? max : min, invert ? min : max);
    }

    public override void SetRange(int minAD, int maxAD, double minScaled, double maxScaled)
    {
      m_Scale.SetScale(minAD, maxAD, minScaled, maxScaled);
      m_MinADValue = minAD;
      m_MaxADValue = maxAD;
      m_MinScaledValue = m_Scale.MinScaledValue;
      m_MaxScaledValue = m_Scale.MaxScaledValue;
    }

    public override int GetADValue(double scaledValue)
    {
      return m_Scale.GetADValue(scaledValue);
    }

    public override double GetScaledValue(int ADValue)
    {
      return m_Scale.GetScaledValue(ADValue);
    }
  }
}
