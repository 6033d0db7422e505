using System;
using System.Text;
using System.Globalization;
using System.Security;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Static helpers that build XML component fragments as plain strings and merge them into the
  /// user component file. Long names are escaped; other values are inserted unescaped, so one
  /// containing a quote, '&lt;' or '&amp;' yields malformed XML that fails later in
  /// AddToUserComponentsFile.
  /// </summary>
  public class MTBCreateUserComponents
  {
    public enum RefModuleType
    {
      None, Objective, Reflector, Contrast, Optovar, Filter, Beamsplitter, Fluorochrome, Misc
    };

    /// <summary>
    /// if there are 2 microsopes and one is running with an REO reflector changer, its name will it be REO to. Yoy have to create this node if not defined if the user component file!
    /// </summary>
    /// <param name="getEntries"></param>
    /// <returns></returns>
    public static string REOReflector(IGetREOReflectorEntries getEntries)
    {
      // The name is used both as node name and as AutoConfigID, so two entries with the same name
      // collide and the later one replaces the earlier when added.
      StringBuilder p_XMLUserReflComp = new StringBuilder();

      p_XMLUserReflComp.AppendFormat("<Node Name='{0}' Type='REO_Reflector' AutoConfigID='{0}' AutoDefined='true' Version='1.2'>", getEntries.Name);
      p_XMLUserReflComp.AppendFormat("<Configuration Parent='.//ChangerElements'>");
      p_XMLUserReflComp.AppendFormat("<Element Class='MTBCtrlChangerElement,MTBKernel' Name='{0}' Position='0'/>", getEntries.Name);
      p_XMLUserReflComp.AppendFormat("</Configuration>");
      p_XMLUserReflComp.AppendFormat("<Icon>Reflector</Icon>");
      p_XMLUserReflComp.AppendFormat("<PropertyClass>ZENLELIO.MTB.Config.PropReflector</PropertyClass>");
      p_XMLUserReflComp.AppendFormat("</Node>");

      // return string
      return p_XMLUserReflComp.ToString();
    }

    /// <summary>
    /// The reflector definition will be created.
    /// </summary>
    /// <param name="getReflEntries">This interface returns all required information.</param>
    /// <returns></returns>
    public static string Reflector(IGetReflectorEntries getReflEntries)
    {
      if (getReflEntries == null)
      {
        return string.Empty;
      }

      StringBuilder p_XMLUserReflComp = new StringBuilder();

      // Trailing blanks and commas are stripped before parsing; any other text that is not an enum
      // member name makes Enum.Parse throw, and a null module type throws as well.
      RefModuleType p_Type = (RefModuleType)Enum.Parse(typeof(RefModuleType), getReflEntries.x13_ModuleType.TrimEnd(new char[] { ' ', ',' }));
      string p_s13_Class = String.Empty;
      string p_s14_Type = String.Empty;
      string p_s15_TypeIcon = String.Empty;
      // Only Reflector changes the property class; every other type keeps PropBase.
      string p_s16_PropertyType = "PropBase";
      string p_s17_LongName = getReflEntries.x10_LongName;
      // None and Misc match no case, so Class, ModuleType and Icon stay empty strings in the
      // output.
      switch (p_Type)
      {
        case RefModuleType.Reflector:
          p_s13_Class = "MTBCtrlReflector";
          p_s14_Type = "2";
          p_s15_TypeIcon = "Reflector";
          p_s16_PropertyType = "PropReflector";
          // reflector types starting with "User." keep their long name
          if (!getReflEntries.x11_ID.StartsWith("User."))
          {
            // Bit 0 of the features inserts " HE " between short and long name; for example "FS" +
            // " HE " + "Filter" gives "FS HE Filter".
            p_s17_LongName = getReflEntries.x15_ShortName1 + (((getReflEntries.x65_Features & 0x1) > 0) ? " HE " : " ") + getReflEntries.x10_LongName;
          }
          break;
        case RefModuleType.Contrast:
          p_s13_Class = "MTBCtrlContrast";
          p_s14_Type = "3";
          p_s15_TypeIcon = "ContrastElement";
          break;
        case RefModuleType.Optovar:
          p_s13_Class = "MTBCtrlOptovar";
          p_s14_Type = "4";
          p_s15_TypeIcon = "Optovar";
          break;
        case RefModuleType.Filter:
          p_s13_Class = "MTBCtrlChangerElement";
          p_s14_Type = "5";
          p_s15_TypeIcon = "Reflector";
          break;
        case RefModuleType.Beamsplitter:
          p_s13_Class = "MTBCtrlChangerElement";
          p_s14_Type = "6";
          p_s15_TypeIcon = "Reflector";
          break;
        case RefModuleType.Fluorochrome:
          p_s13_Class = "MTBCtrlReflector";
          p_s14_Type = "7";
          p_s15_TypeIcon = "Reflector";
          break;
      }

      // DisplayName gets the possibly prefixed name built above, while LongName further down
      // always keeps the unmodified long name.
      p_XMLUserReflComp.AppendFormat("<Node Name='{0}' Type='Reflector' AutoConfigID='{0}' DisplayName='{1}' AutoDefined='true' Version='1.2'>", getReflEntries.x11_ID, SecurityElement.Escape(p_s17_LongName));
      p_XMLUserReflComp.AppendFormat("<Configuration Parent='.//ChangerElements'>");
      p_XMLUserReflComp.AppendFormat("<Element Class='{0},MTBKernel' Name='{1}' Position='0'>", p_s13_Class, getReflEntries.x11_ID);
      p_XMLUserReflComp.AppendFormat("<Usage>{0}</Usage>", getReflEntries.x12_Usage);

      if (p_Type == RefModuleType.Optovar)
      {
        // Invariant culture keeps the decimal point a dot whatever the user's locale, so the file
        // reads the same on every machine.
        p_XMLUserReflComp.AppendFormat("<Magnification>{0}</Magnification>", getReflEntries.x20_Magnification.ToString(CultureInfo.InvariantCulture));
      }
      else if (p_Type == RefModuleType.Reflector)
      {
        // Up to four wavelength areas; each empty one is dropped by CreateReflectorArea, so the
        // number of Area elements can be zero to four.
        p_XMLUserReflComp.Append(CreateReflectorArea(getReflEntries.x30_ExcLow1, getReflEntries.x31_ExcHigh1, getReflEntries.x32_Splitter1, getReflEntries.x33_EmisLow1, getReflEntries.x34_EmisHigh1));
        p_XMLUserReflComp.Append(CreateReflectorArea(getReflEntries.x40_ExcLow2, getReflEntries.x41_ExcHigh2, getReflEntries.x42_Splitter2, getReflEntries.x43_EmisLow2, getReflEntries.x44_EmisHigh2));
        p_XMLUserReflComp.Append(CreateReflectorArea(getReflEntries.x50_ExcLow3, getReflEntries.x51_ExcHigh3, getReflEntries.x52_Splitter3, getReflEntries.x53_EmisLow3, getReflEntries.x54_EmisHigh3));
        p_XMLUserReflComp.Append(CreateReflectorArea(getReflEntries.x60_ExcLow4, getReflEntries.x61_ExcHigh4, getReflEntries.x62_Splitter4, getReflEntries.x63_EmisLow4, getReflEntries.x64_EmisHigh4));
        p_XMLUserReflComp.AppendFormat("<Features>{0}</Features>", getReflEntries.x65_Features);
      }
      else if (p_Type == RefModuleType.Contrast)
      {
        p_XMLUserReflComp.AppendFormat("<Contrast>{0}</Contrast>", getReflEntries.x21_Contrast);
      }

      p_XMLUserReflComp.AppendFormat("<ACRModuleType>{0}</ACRModuleType>", p_s14_Type);
      p_XMLUserReflComp.AppendFormat("<ACRVersion>1</ACRVersion>");

      // Fluorochromes are written without order number and names.
      if (p_Type != RefModuleType.Fluorochrome)
      {
        p_XMLUserReflComp.AppendFormat("<OrderNo>{0}</OrderNo>", getReflEntries.x14_Ordernumber);
        p_XMLUserReflComp.AppendFormat("<ShortName1>{0}</ShortName1>", getReflEntries.x15_ShortName1);
        p_XMLUserReflComp.AppendFormat("<ShortName2>{0}</ShortName2>", getReflEntries.x16_ShortName2);
        p_XMLUserReflComp.AppendFormat("<LongName>{0}</LongName>", SecurityElement.Escape(getReflEntries.x10_LongName));
      }

      if (p_Type == RefModuleType.Beamsplitter)
      {
        p_XMLUserReflComp.AppendFormat("<Transm>{0}</Transm>", getReflEntries.x29_Transmission);
        p_XMLUserReflComp.AppendFormat("<TransmLow>{0}</TransmLow>", getReflEntries.x2A_LowerTransmission);
        p_XMLUserReflComp.AppendFormat("<TransmHigh>{0}</TransmHigh>", getReflEntries.x2B_UpperTransmission);
        p_XMLUserReflComp.AppendFormat("<Refl>{0}</Refl>", getReflEntries.x26_Reflexion);
        p_XMLUserReflComp.AppendFormat("<ReflLow>{0}</ReflLow>", getReflEntries.x27_LowerReflexion);
        p_XMLUserReflComp.AppendFormat("<ReflHigh>{0}</ReflHigh>", getReflEntries.x28_UpperReflexion);
      }
      else if (p_Type == RefModuleType.Contrast)
      {
        p_XMLUserReflComp.AppendFormat("<TransmLow>{0}</TransmLow>", getReflEntries.x22_LowerTransmission);
        p_XMLUserReflComp.AppendFormat("<TransmHigh>{0}</TransmHigh>", getReflEntries.x23_UpperTransmission);
        p_XMLUserReflComp.AppendFormat("<XShift>{0}</XShift>", getReflEntries.x24_PixelShiftX);
        p_XMLUserReflComp.AppendFormat("<YShift>{0}</YShift>", getReflEntries.x25_PixelShiftY);
      }
      p_XMLUserReflComp.AppendFormat("</Element>");
      p_XMLUserReflComp.AppendFormat("</Configuration>");
      p_XMLUserReflComp.AppendFormat("<Icon>{0}</Icon>", p_s15_TypeIcon);
      p_XMLUserReflComp.AppendFormat("<PropertyClass>ZENLELIO.MTB.Config.{0}</PropertyClass>", p_s16_PropertyType);
      p_XMLUserReflComp.AppendFormat("</Node>");

      return p_XMLUserReflComp.ToString();
    }

    /// <summary>
    /// Returns an empty string when all five values are zero, so unused area slots leave no
    /// element.
    /// </summary>
    private static string CreateReflectorArea(UInt16 exLo, UInt16 exHi, UInt16 splitter, UInt16 emLo, UInt16 emHi)
    {
      StringBuilder p_XMLString = new StringBuilder("");
      if (exLo != 0 || exHi != 0 || splitter != 0 || emLo != 0 || emHi != 0)
      {
        p_XMLString.AppendFormat("<Area>");
        p_XMLString.AppendFormat("<ExcitationLow>{0}</ExcitationLow>", exLo);
        p_XMLString.AppendFormat("<ExcitationHigh>{0}</ExcitationHigh>", exHi);
        p_XMLString.AppendFormat("<Beamsplitter>{0}</Beamsplitter>", splitter);
        p_XMLString.AppendFormat("<EmissionLow>{0}</EmissionLow>", emLo);
        p_XMLString.AppendFormat("<EmissionHigh>{0}</EmissionHigh>", emHi);
        p_XMLString.AppendFormat("</Area>");
      }

      return p_XMLString.ToString();
    }

    /// <summary>
    /// The Objective information will be returned as an XML string.
    /// </summary>
    /// <param name="getObjEntries">This interface returns all required information.</param>
    /// <returns></returns>
    public static string Objective(IGetObjectiveEntries getObjEntries)
    {

      StringBuilder p_XMLUserObjComp = new StringBuilder();

      // Name and AutoConfigID come from the ID and DisplayName from the name; replacing in the
      // user file matches on the ID.
      p_XMLUserObjComp.AppendFormat("<Node Name='{0}' Type='Objective' AutoConfigID='{0}' DisplayName='{1}' AutoDefined='true' Version='1.2'>", getObjEntries.xn7_ID, SecurityElement.Escape(getObjEntries.xn0_Name));
      // Unlike the reflector fragments this parent path has no './/' prefix.
      p_XMLUserObjComp.AppendFormat("<Configuration Parent='ChangerElements'>");
      p_XMLUserObjComp.AppendFormat("<Element Class='MTBCtrlObjective,MTBKernel' Name='{0}' DisplayName='{1}' Position='0'>", getObjEntries.xn7_ID, SecurityElement.Escape(getObjEntries.xn0_Name));
      p_XMLUserObjComp.AppendFormat("<Magnification>{0}</Magnification>", getObjEntries.xn2_Magnification.ToString(CultureInfo.InvariantCulture));
      p_XMLUserObjComp.AppendFormat("<Aperture>{0}</Aperture>", getObjEntries.xn3_Aperture.ToString(CultureInfo.InvariantCulture));
      // Air is always listed first, followed by the supplied immersion value.
      p_XMLUserObjComp.AppendFormat("<Immersion>Air,{0}</Immersion>", getObjEntries.xn4_Immersion);
      p_XMLUserObjComp.AppendFormat("<Contrast>{0}</Contrast>", getObjEntries.xn5_Contrast);
      p_XMLUserObjComp.AppendFormat("<Features>{0}</Features>", getObjEntries.xn8_Features);
      p_XMLUserObjComp.AppendFormat("<WorkingDistance>{0}</WorkingDistance>", getObjEntries.xn6_WorkingDistance);
      p_XMLUserObjComp.AppendFormat("<OrderNo>{0}</OrderNo>", getObjEntries.xn1_OrderID);
      p_XMLUserObjComp.AppendFormat("<ACRModuleType>1</ACRModuleType>");
      p_XMLUserObjComp.AppendFormat("<ACRVersion>1</ACRVersion>");
      p_XMLUserObjComp.AppendFormat("<ACRChip>0</ACRChip>");
      p_XMLUserObjComp.AppendFormat("<Category>{0}</Category>", getObjEntries.xn9_Category);
      p_XMLUserObjComp.AppendFormat("<LongName>{0}</LongName>", SecurityElement.Escape(getObjEntries.xn0_Name));
      // Min and max come from the B and A fields respectively; the order of the field letters is
      // reversed here.
      p_XMLUserObjComp.AppendFormat("<CoverSlipMin>{0}</CoverSlipMin>", getObjEntries.xnB_CoverSlipThicknessMin.ToString(CultureInfo.InvariantCulture));
      p_XMLUserObjComp.AppendFormat("<CoverSlipMax>{0}</CoverSlipMax>", getObjEntries.xnA_CoverSlipThicknessMax.ToString(CultureInfo.InvariantCulture));
      p_XMLUserObjComp.AppendFormat("<TransmLow>{0}</TransmLow>", getObjEntries.xnD_LowerTransmission);
      p_XMLUserObjComp.AppendFormat("<TransmHigh>{0}</TransmHigh>", getObjEntries.xnC_UpperTransmission);

      // Prism 1 - 3 (<100 richtig)
      byte p_PolPrism = getObjEntries.x8n_DICPrism;
      // Prism values of 100 and above mean no prism, and the element is left out.
      if (p_PolPrism < 100)
        p_XMLUserObjComp.AppendFormat("<TLDICPrism>{0}</TLDICPrism>", p_PolPrism);

      p_XMLUserObjComp.AppendFormat("</Element>");
      p_XMLUserObjComp.AppendFormat("</Configuration>");
      p_XMLUserObjComp.AppendFormat("<Icon>Objective</Icon>");
      p_XMLUserObjComp.AppendFormat("<PropertyClass>ZENLELIO.MTB.Config.PropObjective</PropertyClass>");
      p_XMLUserObjComp.AppendFormat("</Node>");

      return p_XMLUserObjComp.ToString();
    }


    /// <summary>
    /// The method adds a component to the active user xml file.
    /// If the supplied userNode already exists it will be replaced.
    /// The method returns the node that was attached.
    /// </summary>
    /// <param name="config">Reference to the Microscop</param>
    /// <param name="componentNode">The xml string to attach to the user components file</param>
    /// <returns></returns>
    public static System.Xml.XmlNode AddToUserComponentsFile(IMTBConfiguration config, string componentNode)
    {
      // Loading the whole file and writing it back replaces it entirely; a concurrent writer
      // between read and write would be overwritten.
      System.Xml.XmlDocument p_XMLDocUserComp = new System.Xml.XmlDocument();
      p_XMLDocUserComp.LoadXml(config.ReadUserComponents());

      // load the XML fragment we are going to add. It must look like the fragment passed back by Objective() or Reflector()
      System.Xml.XmlDocument p_XMLDocNewComp = new System.Xml.XmlDocument();
      // The fragment must be well-formed with a single root element or LoadXml throws and nothing
      // is written.
      p_XMLDocNewComp.LoadXml(componentNode);

      // Node can be "Node" or "Folder", which it is depends upon what we are trying to add
      System.Xml.XmlAttribute p_NodeName = p_XMLDocNewComp.DocumentElement.Attributes["Name"];

      // search if the Name already exists
      System.Xml.XmlNode p_UserXMLNode;

      if (p_NodeName != null)
      {
        // The name is placed inside a quoted XPath literal; a name containing an apostrophe makes
        // the expression invalid and SelectSingleNode throws.
        p_UserXMLNode = p_XMLDocUserComp.SelectSingleNode("/UserComponents/Nodes/Node[@Name='" + p_NodeName.InnerText + "']");
        if (p_UserXMLNode != null)
        {
          // like the name says: remove the prevoius user component with the same name
          p_UserXMLNode.ParentNode.RemoveChild(p_UserXMLNode);
        }
      }

      // copy the XML fragment as we are not allowed attach to external documents or nodes
      System.Xml.XmlNode p_UserComponentNode = p_XMLDocUserComp.ImportNode(p_XMLDocNewComp.DocumentElement, true);

      // finaly attach it to the user component document
      p_XMLDocUserComp["UserComponents"]["Nodes"].AppendChild(p_UserComponentNode);

      // The file is written only after the new node is appended, so a failure above leaves the
      // stored file untouched.
      config.WriteUserComponents(p_XMLDocUserComp.OuterXml);

      // The returned node belongs to the user components document, not to the fragment passed in.
      return p_UserComponentNode;

    }
  }
}
