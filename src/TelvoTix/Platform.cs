using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace TelvoTix
{
  public abstract class Platform
  {
    protected Platform()
    {
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.1")]
    [DesignerCategory("code")]
    public abstract class Settings
    {
      protected Settings()
      {
      }
    }
  }
}
